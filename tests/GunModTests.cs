/*
 * Tests the GunModMCM configuration menu by opening it the way Community Core Library does,
 * through an MCMHost that creates the menu from its injection set and initializes it. Each test
 * changes the menu's filter, flags or selected translation, then calls an apply method, PostClose,
 * a click or Save and Load. It checks the results on the pistol def, recipes and thing categories.
 * InjectionManager's state is reached statically and is shared between tests, so the tests depend
 * on parallel execution being turned off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using CommunityCoreLibrary;
using GunModMCM;
using RimWorld;
using Verse;
using Xunit;

// The GunModMCM menu as Community Core Library starts it; each test starts a new one, which applies the defaults again.
public class GunModTests
{
	/// <summary>
	/// Kept so Save can write this menu's settings to a file that a second host then loads.
	/// </summary>
	private readonly MCMHost host;

	/// <summary>
	/// The cast only succeeds if Program.OpenMenu's injection set names ModConfigurationMenu_GunMod
	/// as its class.
	/// </summary>
	private readonly ModConfigurationMenu_GunMod menu;

	private readonly ThingDef pistol;

	/// <summary>
	/// Program.Load runs before the menu opens, so the menu's initialization finds the guns and
	/// categories it works on.
	/// </summary>
	public GunModTests()
	{
		Program.Load();
		this.host = Program.OpenMenu();
		this.menu = (ModConfigurationMenu_GunMod)this.host.worker;
		this.pistol = ThingDef.Named("Gun_Pistol");
	}

	/// <summary>
	/// A null recipe from Program.BenchRecipe means no bench currently offers the gun.
	/// </summary>
	private static bool Craftable(ThingDef gun) => Program.BenchRecipe(gun) != null;

	/// <summary>
	/// Index 0 is the default option, whose prefix is GunModMCM_Default_; index 1 labels the pistol
	/// "M1911".
	/// </summary>
	private TranslationOption Option(int index) => ((MCMInjectionSet_GunMod)this.menu.InjectionSet).keyedTranslationsFirstIsDefault[index];

	/// <summary>
	/// Passed to Program.Click so the menu is drawn into Program.WindowRect when the click arrives.
	/// </summary>
	private void Draw() => this.menu.DoWindowContents(Program.WindowRect);

	[Fact]
	public void StartSortsTheGunsIntoTheirCategoriesAndAppliesTheDefaults()
	{
		Assert.Contains(this.pistol, ThingCategoryDef.Named("Pistols").childThingDefs);
		Assert.Contains(ThingCategoryDef.Named("Rifles"), ThingDef.Named("Gun_RailRifle").thingCategories);
		Assert.Contains(ThingCategoryDef.Named("GunModMCM_Guns"), ThingCategoryDef.Named("WeaponsRanged").childCategories);
		// Fourteen guns are allowed by the defaults right after start.
		Assert.Equal(14, this.menu.filter.AllowedThingDefs.Count());
		Assert.Equal("GunModMCM_Default_", this.menu.selectedTranslation.prefix);
		Assert.True(Craftable(this.pistol));
	}

	[Fact]
	public void StartWithAnInjectionSetOfAnotherKindLogsAnErrorAndDoesNothingMore()
	{
		TextWriter stderr = Console.Error;
		var error = new StringWriter();
		Console.SetError(error);
		// The injection set is a plain MCMInjectionSet, not an MCMInjectionSet_GunMod.
		// Console.Error is redirected around the construction to capture the logged error, then
		// restored before the asserts.
		var other = (ModConfigurationMenu_GunMod)new MCMHost(new MCMInjectionSet { mcmClass = typeof(ModConfigurationMenu_GunMod) }).worker;
		Console.SetError(stderr);
		Assert.Contains("No MCMInjectionSet_GunMod was supplied", error.ToString());
		Assert.Empty(other.filter.AllowedThingDefs);
		Assert.Null(other.selectedTranslation.prefix);
	}

	[Fact]
	public void CategorizationMovesTheGunsBetweenRangedWeaponsAndTheCacheAndNests()
	{
		ThingCategoryDef ranged = ThingCategoryDef.Named("WeaponsRanged");
		ThingCategoryDef guns = ThingCategoryDef.Named("GunModMCM_Guns");
		ThingCategoryDef cache = ThingCategoryDef.Named("GunModMCMCache_WeaponsRanged");
		// With categorization off, the pistol sits directly under WeaponsRanged. With it on, the
		// pistol moves to the cache category, and Pistols nests two levels deeper: WeaponsRanged,
		// then GunModMCM_Guns, then Pistols.
		InjectionManager.ToggleCategorization(false);
		Assert.DoesNotContain(guns, ranged.childCategories);
		Assert.Contains(this.pistol, ranged.childThingDefs);
		Assert.DoesNotContain(this.pistol, cache.childThingDefs);
		InjectionManager.ToggleCategorization(true);
		Assert.Contains(guns, ranged.childCategories);
		Assert.DoesNotContain(this.pistol, ranged.childThingDefs);
		Assert.Contains(this.pistol, cache.childThingDefs);
		Assert.Equal(ranged.treeNode.nestDepth + 2, ThingCategoryDef.Named("Pistols").treeNode.nestDepth);
	}

	[Fact]
	public void CraftabilityTakesTheRecipesOffTheBenchAndOnlyGivesTheAllowedOnesBack()
	{
		this.menu.ApplyCraftability(false);
		Assert.False(Craftable(this.pistol));
		// The pistol is disallowed while its recipe is off, so turning craftability back on
		// restores only allowed guns such as the LMG.
		this.menu.filter.SetAllow(this.pistol, false);
		this.menu.ApplyCraftability(true);
		Assert.False(Craftable(this.pistol));
		Assert.True(Craftable(ThingDef.Named("Gun_LMG")));
		// Applying craftability again renames the recipe after the gun's current label.
		this.pistol.UpdateLabel("M1911");
		this.menu.ApplyCraftability(true);
		Assert.Equal("Make M1911", DefDatabase<RecipeDef>.GetNamed("Make_Gun_Pistol").LabelCap);
	}

	[Fact]
	public void DesignationRenamesTheGunsTheGameShowsAndTheDefaultNamesThemBack()
	{
		Assert.Equal("Pistol", this.pistol.LabelCap);
		InjectionManager.ApplyTranslations(this.Option(1));
		Assert.Equal("M1911", this.pistol.LabelCap);
		InjectionManager.ApplyTranslations(this.Option(0));
		Assert.Equal("Pistol", this.pistol.LabelCap);
	}

	[Fact]
	public void DisplacementTakesADisallowedGunOutOfTradeAndInventoriesAndBringsItBack()
	{
		// With removeInactive false, a disallowed gun only leaves spawning inventories and becomes
		// sell-only. Setting it to true also hides the gun, blocks equipping, saving and smelting,
		// and destroys it on drop.
		this.menu.filter.SetAllow(this.pistol, false);
		this.menu.ApplyWeaponDisplacement();
		Assert.False(this.pistol.canBeSpawningInventory);
		Assert.Equal(Tradeability.Sellable, this.pistol.tradeability);
		Assert.False(this.pistol.menuHidden);
		Assert.Single(this.pistol.smeltProducts);
		this.menu.removeInactive = true;
		this.menu.ApplyWeaponDisplacement();
		Assert.Equal(Tradeability.None, this.pistol.tradeability);
		Assert.True(this.pistol.menuHidden && this.pistol.destroyOnDrop && !this.pistol.isSaveable);
		Assert.Equal(EquipmentType.None, this.pistol.equipmentType);
		Assert.Empty(this.pistol.smeltProducts);
		this.menu.filter.SetAllow(this.pistol, true);
		this.menu.ApplyWeaponDisplacement();
		Assert.Equal(Tradeability.Buyable, this.pistol.tradeability);
		Assert.True(this.pistol.canBeSpawningInventory && !this.pistol.menuHidden && !this.pistol.destroyOnDrop && this.pistol.isSaveable);
		Assert.Equal(EquipmentType.Primary, this.pistol.equipmentType);
		Assert.Single(this.pistol.smeltProducts);
	}

	[Fact]
	public void ClicksInTheWindowToggleCategorizationAGunInTheFilterAndTheDesignation()
	{
		// y=53 is the categorization checkbox and y=149 the pistol's row in the filter. The click
		// at x=370 opens the designation choice on the window stack, and the next click, handled
		// by the stack, picks M1911.
		Program.Click(10f, 53f, this.Draw);
		Assert.False(InjectionManager.overallCategorization);
		Program.Click(10f, 149f, this.Draw);
		Assert.False(this.menu.filter.Allows(this.pistol));
		Program.Click(370f, 101f, this.Draw);
		Program.Click(10f, 29f, Find.WindowStack.WindowStackOnGUI);
		Assert.Equal("M1911", this.pistol.LabelCap);
	}

	[Fact]
	public void ClosingAppliesTheSettingsAndTakesAnUntickedGunOffTheBenchAndOutOfTrade()
	{
		this.menu.selectedTranslation = this.Option(1);
		this.menu.categorize = false;
		this.menu.filter.SetAllow(this.pistol, false);
		// PostClose applies translation, categorization, craftability and displacement together.
		this.menu.PostClose();
		Assert.Equal("M1911", this.pistol.LabelCap);
		Assert.False(InjectionManager.overallCategorization);
		Assert.False(Craftable(this.pistol));
		Assert.Equal(Tradeability.Sellable, this.pistol.tradeability);
		Assert.False(this.pistol.canBeSpawningInventory);
	}

	[Fact]
	public void SavedSettingsComeBackFromTheFileAndApplyWhenLoaded()
	{
		string file = Path.GetTempFileName();
		this.menu.filter.SetAllow(this.pistol, false);
		this.menu.removeInactive = true;
		this.menu.categorize = false;
		this.menu.selectedTranslation = this.Option(1);
		this.host.Save(file);
		MCMHost reopened = Program.OpenMenu();
		// Loading alone applies the settings, since nothing is called on the reopened menu after
		// Load.
		reopened.Load(file);
		File.Delete(file);
		var loaded = (ModConfigurationMenu_GunMod)reopened.worker;
		Assert.False(loaded.filter.Allows(this.pistol));
		Assert.True(loaded.removeInactive);
		Assert.False(InjectionManager.overallCategorization);
		Assert.Equal("M1911", this.pistol.LabelCap);
		Assert.False(Craftable(this.pistol));
		Assert.Equal(Tradeability.None, this.pistol.tradeability);
	}
}
