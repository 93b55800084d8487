/*
 * Lets a Mod Configuration Menu choose which ranged weapons are active, whether they can be
 * crafted, whether they are grouped into sub-categories, and which translation set names them.
 * InjectionManager relabels defs and moves weapons and GunModMCM_ categories around the
 * ThingCategoryDef tree through CategoryHandler, while ModConfigurationMenu_GunMod draws the
 * options and applies them. Initialize first ties vanilla and mod weapons to categories and
 * snapshots the original properties of every def in the fixed filter into DefPropertyCaching.
 * After that, translations, craftability, categorization and displacement are applied from those
 * snapshots. The same four steps run again after saved settings load and when the window closes,
 * so each restores a def from its snapshot rather than from its current state.
 */
using CommunityCoreLibrary;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;

namespace GunModMCM
{
    /// <summary>
    /// Holds the category and label machinery. The static constructor looks up the WeaponsRanged
    /// and cache categories by name, so those defs are expected to be loaded before the class is
    /// first used.
    /// </summary>
    public static class InjectionManager
    {
        /// <summary>
        /// Reflection handle to the private cachedLabelCap field of Def, written by UpdateLabel.
        /// </summary>
        private static readonly FieldInfo cachedLabelCapInfo;

        /// <summary>
        /// While categorization is on, weapons are moved here so they keep a category link after
        /// being taken out of WeaponsRanged.
        /// </summary>
        private static readonly ThingCategoryDef mcmWRcache;

        /// <summary>
        /// Parent that the GunModMCM_ categories are attached to when categorization is on.
        /// </summary>
        private static readonly ThingCategoryDef weaponsRanged;

        /// <summary>
        /// Each row pairs a vanilla weapon defName ([i,0]) with a category defName ([i,1]).
        /// </summary>
        private static readonly string[,] baseGameCategorization;

        /// <summary>
        /// Makes InjectCategorizationIntoVanilla run only once per session.
        /// </summary>
        public static bool baseGameCategorized;

        /// <summary>
        /// Makes InjectCategorizationIntoMods run only once per session.
        /// </summary>
        public static bool modsCategorized;

        /// <summary>
        /// Last applied categorization state. It starts false, so the first call must pass initial
        /// to force the work when false is requested.
        /// </summary>
        public static bool overallCategorization;

        /// <summary>
        /// Sets the label and empties cachedLabelCap by reflection, so the stale capitalised text
        /// of the old label is not kept.
        /// </summary>
        public static void UpdateLabel(this Def def, string label)
        {
            def.label = label;
            InjectionManager.cachedLabelCapInfo.SetValue(def, "");
        }

        /// <summary>
        /// Depth-first over cat and its sub-categories. When categorized, each weapon is removed
        /// from WeaponsRanged and added to the cache category. Otherwise it is added straight to
        /// WeaponsRanged and removed from the cache, so it still appears there after its
        /// sub-category is detached.
        /// </summary>
        private static void CacheCategoriesRecursive(ThingCategoryDef cat, bool shouldBeCategorized)
        {
            foreach (ThingCategoryDef child in cat.childCategories)
            {
                InjectionManager.CacheCategoriesRecursive(child, shouldBeCategorized);
            }
            foreach (ThingDef thingDef in cat.childThingDefs)
            {
                CategoryHandler.ChangeDefAndCategory(thingDef, InjectionManager.weaponsRanged, !shouldBeCategorized);
                CategoryHandler.ChangeDefAndCategory(thingDef, InjectionManager.mcmWRcache, shouldBeCategorized);
            }
        }

        /// <summary>
        /// Requests that match overallCategorization are ignored unless initial is set, so repeated
        /// toggles cost nothing.
        /// </summary>
        public static void ToggleCategorization(bool shouldBeCategorized, bool initial = false)
        {
            if (shouldBeCategorized != InjectionManager.overallCategorization || initial)
            {
                // Every category whose defName contains GunModMCM_ is attached under WeaponsRanged
                // or detached from it, and then its weapons are moved.
                foreach (ThingCategoryDef category in from def in DefDatabase<ThingCategoryDef>.AllDefs
                                                      where def.defName.Contains("GunModMCM_")
                                                      select def)
                {
                    CategoryHandler.ChangeCategories(InjectionManager.weaponsRanged, category, shouldBeCategorized);
                    InjectionManager.CacheCategoriesRecursive(category, shouldBeCategorized);
                }
                // Reparenting changes depths, so the subtree is renumbered from one below
                // WeaponsRanged. If WeaponsRanged is at depth 2, its children get 3 and their
                // children get 4.
                InjectionManager.weaponsRanged.treeNode.SetNestLevelRecursive(InjectionManager.weaponsRanged.treeNode.nestDepth + 1);
                InjectionManager.overallCategorization = shouldBeCategorized;
            }
        }

        /// <summary>
        /// Looks up each key as prefix plus defName. Defs without such a key keep their current
        /// label. With prefix P, Gun_Pistol is looked up under PGun_Pistol.
        /// </summary>
        public static void ApplyTranslations(TranslationOption translationOption)
        {
            foreach (ThingDef thingDef in from def in DefDatabase<ThingDef>.AllDefs
                                          where Translator.CanTranslate(translationOption.prefix + def.defName)
                                          select def)
            {
                InjectionManager.UpdateLabel(thingDef, Translator.Translate(translationOption.prefix + thingDef.defName));
            }
        }

        public static void InjectCategorizationIntoVanilla()
        {
            if (!InjectionManager.baseGameCategorized)
            {
                for (int i = 0; i < InjectionManager.baseGameCategorization.GetLength(0); i++)
                {
                    // Each row is resolved by name. AssociateDefAndCategory skips links that
                    // already exist, so a row that repeats adds nothing twice.
                    CategoryHandler.AssociateDefAndCategory(ThingDef.Named(InjectionManager.baseGameCategorization[i, 0]), ThingCategoryDef.Named(InjectionManager.baseGameCategorization[i, 1]));
                }
                InjectionManager.baseGameCategorized = true;
            }
        }

        /// <summary>
        /// Mod weapons opt in through weapon tags. Each tag containing GunModMCM_ names a category
        /// after its first ten characters are dropped, so "GunModMCM_Rifles" gives "Rifles". A
        /// weapon with several such tags joins several categories.
        /// </summary>
        public static void InjectCategorizationIntoMods()
        {
            if (!InjectionManager.modsCategorized)
            {
                foreach (ThingDef thingDef in from def in DefDatabase<ThingDef>.AllDefs
                                              where !def.weaponTags.NullOrEmpty() && def.weaponTags.Any((string tag) => tag.Contains("GunModMCM_"))
                                              select def)
                {
                    foreach (string categoryName in from tag in thingDef.weaponTags
                                                    where tag.Contains("GunModMCM_")
                                                    select tag.Substring(10))
                    {
                        CategoryHandler.AssociateDefAndCategory(thingDef, ThingCategoryDef.Named(categoryName));
                    }
                }
                InjectionManager.modsCategorized = true;
            }
        }

        static InjectionManager()
        {
            InjectionManager.cachedLabelCapInfo = typeof(Def).GetField("cachedLabelCap", BindingFlags.Instance | BindingFlags.NonPublic);
            InjectionManager.mcmWRcache = ThingCategoryDef.Named("GunModMCMCache_WeaponsRanged");
            InjectionManager.weaponsRanged = ThingCategoryDef.Named("WeaponsRanged");
            InjectionManager.baseGameCategorization = new string[,]
            {
                {
                    "Gun_Pistol",
                    "Pistols"
                },
                {
                    "Gun_PumpShotgun",
                    "Shotguns"
                },
                {
                    "Gun_SurvivalRifle",
                    "Rifles"
                },
                {
                    "Gun_AssaultRifle",
                    "Rifles"
                },
                {
                    "Gun_SniperRifle",
                    "SniperRifles"
                },
                {
                    "Gun_PDW",
                    "SubMachineGuns"
                },
                {
                    "Gun_HeavySMG",
                    "SubMachineGuns"
                },
                {
                    "Gun_LMG",
                    "MachineGuns"
                },
                {
                    "Gun_IncendiaryLauncher",
                    "HeavyWeapons"
                },
                {
                    "Gun_ChargeRifle",
                    "ChargeRifles"
                },
                {
                    "Gun_IncendiaryLauncher",
                    "HeavyWeapons"
                },
                {
                    "Gun_Minigun",
                    "HeavyWeapons"
                },
                {
                    "Gun_DoomsdayRocket",
                    "HeavyWeapons"
                },
                {
                    "Gun_TripleRocket",
                    "HeavyWeapons"
                }
            };
        }
    }
    /// <summary>
    /// The settings window. Its fields are the player's choices, and the Apply methods turn those
    /// choices into changes on the defs.
    /// </summary>
    public class ModConfigurationMenu_GunMod : ModConfigurationMenu
    {
        /// <summary>
        /// Height the filter widget returned on the previous draw, used to size the filter group on
        /// the next one. It is zero on the first draw.
        /// </summary>
        private float cachedViewHeight;

        public bool canBeCrafted = true;

        public bool categorize = true;

        /// <summary>
        /// Weapons the player keeps active. Defs in the fixed filter but outside this one are
        /// treated as inactive by ApplyWeaponDisplacement and lose their benches in
        /// ApplyCraftability.
        /// </summary>
        public ThingFilter filter;

        /// <summary>
        /// When true, inactive weapons are also hidden, unsaveable, destroyed on drop, untradeable
        /// and unsmeltable, not only kept out of spawned inventories.
        /// </summary>
        public bool removeInactive;

        public TranslationOption selectedTranslation;

        private Vector2 scrollPosition;

        public List<DefPreviousProperties> previousProperties;

        /// <summary>
        /// Casts InjectionSet on every access. Initialize checks the type with "as" before using
        /// it.
        /// </summary>
        private MCMInjectionSet_GunMod Props
        {
            get
            {
                return (MCMInjectionSet_GunMod)base.InjectionSet;
            }
        }

        /// <summary>
        /// Only weapons whose recipeMaker lists benches are handled. Each one's Make_ recipe is
        /// rebuilt from the snapshot, not from its current bench list.
        /// </summary>
        public void ApplyCraftability(bool shouldBeCraftable)
        {
            foreach (ThingDef def in from def in this.Props.fixedIngredientFilter.AllowedThingDefs
                                     where !def.recipeMaker.recipeUsers.NullOrEmpty()
                                     select def)
            {
                // Returns a default value with null lists if the def was never cached. PrepareFor
                // in Initialize caches the same fixed-filter defs that are iterated here.
                DefPreviousProperties previous = DefPropertyCaching.GetNamed(def.defName);
                RecipeDef recipe = DefDatabase<RecipeDef>.GetNamed("Make_" + def.defName, false);
                // Relabels the recipe from the weapon's current label, so it follows any
                // translation applied beforehand.
                InjectionManager.UpdateLabel(recipe, Translator.Translate("RecipeMake", def.label));
                // Cleared first, so a weapon that is disabled or inactive is left with no benches.
                // The snapshot list is copied back instead of shared, so a later Clear leaves the
                // snapshot intact.
                recipe.recipeUsers.Clear();
                if (shouldBeCraftable && this.filter.Allows(def))
                {
                    recipe.recipeUsers = previous.recipeUsers.ListFullCopyOrNull();
                }
                // Uses the snapshot's bench list, because the recipe's own list may now be empty.
                // Each bench recaches, so its bills show the recipe's addition or removal.
                previous.recipeUsers.ForEach(delegate(ThingDef user)
                {
                    user.RecacheRecipes(true);
                });
            }
        }

        /// <summary>
        /// Active weapons get every snapshotted property back. Inactive ones stop spawning in
        /// inventories and are either softly demoted or fully removed, depending on removeInactive.
        /// </summary>
        public void ApplyWeaponDisplacement()
        {
            foreach (ThingDef def in this.Props.fixedIngredientFilter.AllowedThingDefs)
            {
                DefPreviousProperties previous = DefPropertyCaching.GetNamed(def.defName);
                if (this.filter.Allows(def))
                {
                    def.tradeability = previous.tradeability;
                    def.canBeSpawningInventory = previous.canBeSpawningInventory;
                    def.destroyOnDrop = previous.destroyOnDrop;
                    def.isSaveable = previous.isSaveable;
                    def.menuHidden = previous.menuHidden;
                    def.equipmentType = previous.equipmentType;
                    def.smeltProducts = previous.smeltProducts.ListFullCopyOrNull();
                }
                else
                {
                    def.canBeSpawningInventory = false;
                    // With removeInactive false, each flag keeps its snapshot value. With it true,
                    // the weapon is destroyed on drop, not saved, hidden from menus and not
                    // equippable.
                    def.destroyOnDrop = (this.removeInactive || previous.destroyOnDrop);
                    def.isSaveable = (!this.removeInactive && previous.isSaveable);
                    def.menuHidden = (this.removeInactive || previous.menuHidden);
                    def.equipmentType = (this.removeInactive ? EquipmentType.None : previous.equipmentType);
                    if (this.removeInactive)
                    {
                        def.tradeability = Tradeability.None;
                        def.smeltProducts.Clear();
                    }
                    else
                    {
                        // Inactive weapons may still be sold but no longer bought. Values ordered
                        // above Sellable are capped to Sellable, and lower ones pass through
                        // unchanged.
                        def.tradeability = ((previous.tradeability > Tradeability.Sellable) ? Tradeability.Sellable : previous.tradeability);
                        def.smeltProducts = previous.smeltProducts.ListFullCopyOrNull();
                    }
                }
            }
        }

        /// <summary>
        /// Lays out 24-pixel rows top to bottom: three checkboxes end at 72, a gap brings curY to
        /// 96, the translation row ends at 120, another gap gives 144, and the filter starts there.
        /// </summary>
        public override float DoWindowContents(Rect rect)
        {
            GameFont font = Text.Font;
            float curY = 0f;
            Rect removeInactiveRect = new Rect(0f, curY, rect.width, 24f);
            UIWrapper.DoCheckbox(removeInactiveRect, ref this.removeInactive, Props.removeInactiveKey, Props.removeInactiveDescriptionKey, null);
            curY += removeInactiveRect.height;
            Rect craftRect = new Rect(0f, curY, rect.width, 24f);
            // This callback, like the categorize one, applies a change the moment the box is
            // toggled. removeInactive has no callback and takes effect in PostClose.
            UIWrapper.DoCheckbox(craftRect, ref this.canBeCrafted, Props.toggleRecipesKey, Props.toggleRecipesDescriptionKey, delegate(bool toggle)
            {
                this.ApplyCraftability(toggle);
            });
            curY += craftRect.height;
            Rect categorizeRect = new Rect(0f, curY, rect.width, 24f);
            UIWrapper.DoCheckbox(categorizeRect, ref this.categorize, Props.categorizeKey, Props.categorizeDescriptionKey, delegate(bool toggle)
            {
                InjectionManager.ToggleCategorization(toggle);
            });
            curY += categorizeRect.height;
            curY += 24f;
            TextAnchor anchor = Text.Anchor;
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleLeft;
            string text = Translator.Translate(Props.designationTypeKey);
            float labelWidth = Text.CalcSize(text).x;
            Rect labelRect = new Rect(28f, curY, labelWidth, 24f);
            Widgets.DrawHighlightIfMouseover(labelRect);
            if (Mouse.IsOver(labelRect))
            {
                GUI.DrawTexture(labelRect, TexUI.HighlightTex);
            }
            TooltipHandler.TipRegion(labelRect, Translator.Translate(Props.designationTypeDescriptionKey));
            Widgets.Label(labelRect, text);
            // Starts 24 pixels after the label and leaves 24 on the right. A label of width 100
            // ends at 128, so the button spans from 152 to rect.width minus 24.
            Rect buttonRect = new Rect(labelRect.xMax + 24f, curY, rect.width - (labelRect.xMax + 48f), labelRect.height);
            if (Widgets.TextButton(buttonRect, this.selectedTranslation.Label.CapitalizeFirst(), true, false))
            {
                List<FloatMenuOption> list = new List<FloatMenuOption>();
                foreach (TranslationOption localOption in this.Props.keyedTranslationsFirstIsDefault)
                {
                    // localOption is a fresh variable on each pass, so each menu entry captures
                    // its own option and applies it as soon as it is picked.
                    FloatMenuOption item = new FloatMenuOption(localOption.Label.CapitalizeFirst(), delegate
                    {
                        this.selectedTranslation = localOption;
                        InjectionManager.ApplyTranslations(localOption);
                    }, MenuOptionPriority.Medium, null, null);
                    list.Add(item);
                }
                Find.WindowStack.Add(new FloatMenu(list, false));
            }
            Text.Anchor = anchor;
            curY += labelRect.height;
            curY += 24f;
            // Sized by the last returned height, because the widget reports its height only after
            // drawing.
            Rect filterRect = new Rect(0f, curY, rect.width, this.cachedViewHeight);
            GUI.BeginGroup(filterRect);
            this.cachedViewHeight = TynanPls.ThingFilterUI.DoThingFilterConfigWindow(filterRect.AtZero(), ref this.scrollPosition, this.filter, this.Props.fixedIngredientFilter, 4, !this.categorize, true, null, null);
            GUI.EndGroup();
            curY += filterRect.height;
            Text.Font = font;
            // Total height used: 144 plus the filter height from the previous draw.
            return curY;
        }

        /// <summary>
        /// Translations come before craftability so that recipe labels are rebuilt from the new
        /// weapon labels.
        /// </summary>
        public override void PostClose()
        {
            InjectionManager.ApplyTranslations(this.selectedTranslation);
            this.ApplyWeaponDisplacement();
            InjectionManager.ToggleCategorization(this.categorize);
            this.ApplyCraftability(this.canBeCrafted);
        }

        /// <summary>
        /// Absent values fall back to the defaults given. Once vars are loaded, all four apply
        /// steps rerun so the defs match the restored settings.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Deep.LookDeep<ThingFilter>(ref this.filter, "filter");
            Scribe_Values.LookValue<bool>(ref this.removeInactive, "removeInactive", false, false);
            Scribe_Values.LookValue<bool>(ref this.canBeCrafted, "canBeCrafted", true, false);
            Scribe_Values.LookValue<bool>(ref this.categorize, "categorize", true, false);
            Scribe_Deep.LookDeep<TranslationOption>(ref this.selectedTranslation, "selectedTranslation");
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                InjectionManager.ApplyTranslations(this.selectedTranslation);
                this.ApplyCraftability(this.canBeCrafted);
                InjectionManager.ToggleCategorization(this.categorize);
                this.ApplyWeaponDisplacement();
            }
        }

        /// <summary>
        /// Order matters here. Categories are injected before toggling, snapshots are taken before
        /// any apply step reads them, and the filter is filled before displacement checks it.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            InjectionManager.InjectCategorizationIntoVanilla();
            InjectionManager.InjectCategorizationIntoMods();
            this.filter = new ThingFilter();
            MCMInjectionSet_GunMod gunModInjectionSet = this.InjectionSet as MCMInjectionSet_GunMod;
            if (gunModInjectionSet != null)
            {
                this.InjectionSet = gunModInjectionSet;
                this.Props.ResolveReferences();
                DefPropertyCaching.PrepareFor(this.Props.fixedIngredientFilter);
                // Copied, so the player's edits never change the injection set's default filter.
                this.filter.CopyFrom(this.Props.defaultIngredientFilter);
                this.filter.ResolveExtension();
                // The first option is the default. If the list is empty, FirstOrDefault yields an
                // option with a null prefix.
                this.selectedTranslation = this.Props.keyedTranslationsFirstIsDefault.FirstOrDefault();
                InjectionManager.ApplyTranslations(this.selectedTranslation);
                this.ApplyCraftability(this.canBeCrafted);
                // initial forces the work even when categorize equals the starting false state of
                // overallCategorization.
                InjectionManager.ToggleCategorization(this.categorize, true);
                this.ApplyWeaponDisplacement();
            }
            else
            {
                Log.Error("No MCMInjectionSet_GunMod was supplied, initialization cancelling..");
            }
        }
    }
    /// <summary>
    /// Carries the menu's data: the fixed set of weapons it controls, the default active set, the
    /// translation options and the language keys for labels and tooltips. Its constructor binds it
    /// to ModConfigurationMenu_GunMod.
    /// </summary>
    public class MCMInjectionSet_GunMod : MCMInjectionSet
    {
        public ThingFilter fixedIngredientFilter = new ThingFilter();

        /// <summary>
        /// The first element is used as the initial selection.
        /// </summary>
        public List<TranslationOption> keyedTranslationsFirstIsDefault;

        public ThingFilter defaultIngredientFilter;

        public string categorizeKey;

        public string categorizeDescriptionKey;

        public string removeInactiveKey;

        public string removeInactiveDescriptionKey;

        public string designationTypeKey;

        public string designationTypeDescriptionKey;

        public string toggleRecipesKey;

        public string toggleRecipesDescriptionKey;

        public MCMInjectionSet_GunMod()
        {
            this.mcmClass = typeof(ModConfigurationMenu_GunMod);
        }

        /// <summary>
        /// Resolves both filters and turns off their hit point and quality controls. It sets the
        /// private disallowedSpecialFilters list to every SpecialThingFilterDef by reflection. A
        /// missing default filter becomes a copy of the fixed one, so every controlled weapon
        /// starts out active.
        /// </summary>
        public void ResolveReferences()
        {
            if (fixedIngredientFilter != null)
            {
                fixedIngredientFilter.ResolveReferences();
            }
            fixedIngredientFilter.allowedHitPointsConfigurable = false;
            fixedIngredientFilter.allowedQualitiesConfigurable = false;
            typeof(ThingFilter).GetField("disallowedSpecialFilters", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(fixedIngredientFilter, new List<SpecialThingFilterDef>(DefDatabase<SpecialThingFilterDef>.AllDefs));

            if (defaultIngredientFilter == null)
            {
                defaultIngredientFilter = new ThingFilter();
                if (fixedIngredientFilter != null)
                {
                    defaultIngredientFilter.CopyFrom(fixedIngredientFilter);
                }
            }
            defaultIngredientFilter.ResolveReferences();
            defaultIngredientFilter.allowedHitPointsConfigurable = false;
            defaultIngredientFilter.allowedQualitiesConfigurable = false;
            typeof(ThingFilter).GetField("disallowedSpecialFilters", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(defaultIngredientFilter, new List<SpecialThingFilterDef>(DefDatabase<SpecialThingFilterDef>.AllDefs));
        
        }
    }
	/// <summary>
	/// Only prefix is saved. The display label is looked up lazily under prefix plus
	/// "TranslationOption" and cached until it is empty again.
	/// </summary>
	public struct TranslationOption : IExposable
	{
		public string prefix;

		private string cachedLabel;

		public string Label
		{
			get
			{
				if (this.cachedLabel.NullOrEmpty())
				{
					this.cachedLabel = (this.prefix + "TranslationOption").Translate();
				}
				return this.cachedLabel;
			}
		}

		public void ExposeData()
		{
			Scribe_Values.LookValue<string>(ref this.prefix, "prefix", null, false);
		}
	}
    /// <summary>
    /// Every change updates both sides of a link, the def's or child's list and the category's
    /// list, so the two views stay in step.
    /// </summary>
    public static class CategoryHandler
    {
        /// <summary>
        /// Adds each side only when missing, so repeated calls leave one link.
        /// </summary>
        public static void AssociateDefAndCategory(ThingDef def, ThingCategoryDef cat)
        {
            if (!def.thingCategories.Contains(cat))
            {
                def.thingCategories.Add(cat);
            }
            if (!cat.childThingDefs.Contains(def))
            {
                cat.childThingDefs.Add(def);
            }
        }

        /// <summary>
        /// Matches by defName and removes every matching entry, including duplicates.
        /// </summary>
        public static void DissociateDefAndCategory(ThingDef def, ThingCategoryDef cat)
        {
            def.thingCategories.RemoveAll((ThingCategoryDef x) => x.defName == cat.defName);
            cat.childThingDefs.RemoveAll((ThingDef x) => x.defName == def.defName);
        }

        public static void ChangeDefAndCategory(ThingDef def, ThingCategoryDef cat, bool associate)
        {
            if (associate)
            {
                CategoryHandler.AssociateDefAndCategory(def, cat);
                return;
            }
            CategoryHandler.DissociateDefAndCategory(def, cat);
        }

        public static void AssociateCategories(ThingCategoryDef parent, ThingCategoryDef child)
        {
            child.parent = parent;
            if (!parent.childCategories.Contains(child))
            {
                parent.childCategories.Add(child);
            }
        }

        /// <summary>
        /// Clears the child's parent whatever it was, then drops every entry in the parent with the
        /// child's defName.
        /// </summary>
        public static void DissociateCategories(ThingCategoryDef parent, ThingCategoryDef child)
        {
            child.parent = null;
            parent.childCategories.RemoveAll((ThingCategoryDef x) => x.defName == child.defName);
        }

        public static void ChangeCategories(ThingCategoryDef parent, ThingCategoryDef child, bool associate)
        {
            if (associate)
            {
                CategoryHandler.AssociateCategories(parent, child);
                return;
            }
            CategoryHandler.DissociateCategories(parent, child);
        }
    }
    
    public static class ThingCategoryNodeDatabase_Extension
    {
		/// <summary>
		/// Sets the depth of every category below node, but not of node itself. Each level down
		/// gets one more than the level above.
		/// </summary>
		public static void SetNestLevelRecursive(this TreeNode_ThingCategory node, int nestDepth)
		{
			foreach (ThingCategoryDef child in node.catDef.childCategories)
			{
				child.treeNode.nestDepth = nestDepth;
				child.treeNode.SetNestLevelRecursive(nestDepth + 1);
			}
		}
    }
	/// <summary>
	/// Each DeepCopy returns the same value for the three listed members and throws
	/// ArgumentException for any other value.
	/// </summary>
	public static class DeepCopyExtensions
	{
		public static Tradeability DeepCopy(this Tradeability tradeability)
		{
			switch (tradeability)
			{
			case Tradeability.None:
				return Tradeability.None;
			case Tradeability.Sellable:
				return Tradeability.Sellable;
			case Tradeability.Buyable:
				return Tradeability.Buyable;
			default:
				throw new ArgumentException();
			}
		}

		public static EquipmentType DeepCopy(this EquipmentType equipmentType)
		{
			switch (equipmentType)
			{
			case EquipmentType.None:
				return EquipmentType.None;
			case EquipmentType.Primary:
				return EquipmentType.Primary;
			case EquipmentType.Secondary:
				return EquipmentType.Secondary;
			default:
				throw new ArgumentException();
			}
		}
	}
	/// <summary>
	/// Snapshot of the def properties that the menu later overwrites, taken before any change so
	/// that each apply step can restore them.
	/// </summary>
	public struct DefPreviousProperties
	{
		public string defName;

		public Tradeability tradeability;

		public bool canBeSpawningInventory;

		public List<ThingDef> recipeUsers;

		public EquipmentType equipmentType;

		public bool destroyOnDrop;

		public bool isSaveable;

		public bool menuHidden;

		public List<ThingCount> smeltProducts;

		public DefPreviousProperties(ThingDef def)
		{
			this.defName = def.defName;
			this.canBeSpawningInventory = def.canBeSpawningInventory;
			this.destroyOnDrop = def.destroyOnDrop;
			this.isSaveable = def.isSaveable;
			this.menuHidden = def.menuHidden;
			this.tradeability = def.tradeability.DeepCopy();
			this.equipmentType = def.equipmentType.DeepCopy();
			// The lists are copied, so later edits to the def's lists do not alter the snapshot. A
			// null list stays null.
			this.smeltProducts = def.smeltProducts.ListFullCopyOrNull();
			this.recipeUsers = def.recipeMaker.recipeUsers.ListFullCopyOrNull();
		}
	}
	/// <summary>
	/// Global store of snapshots, filled by PrepareFor and read by name.
	/// </summary>
	public static class DefPropertyCaching
	{
		public static List<DefPreviousProperties> AllProperties = new List<DefPreviousProperties>();

		/// <summary>
		/// Returns the first match, or a default value with a null defName and null lists when
		/// there is none.
		/// </summary>
		public static DefPreviousProperties GetNamed(string defName)
		{
			return (from x in AllProperties
			        where x.defName == defName
			        select x).FirstOrDefault();
		}

		/// <summary>
		/// Appends one snapshot per allowed def on each call, so a second call adds duplicates and
		/// GetNamed keeps returning the earliest.
		/// </summary>
		public static void PrepareFor(ThingFilter filter)
		{
			foreach (ThingDef thingDef in filter.AllowedThingDefs)
			{
				AllProperties.Add(new DefPreviousProperties(thingDef));
			}
		}
	}
    public static class ThingFilterExtensions
    {
        /// <summary>
        /// Gives any filter the same setup as ResolveReferences: references resolved, hit point and
        /// quality controls off, and every special filter disallowed.
        /// </summary>
        public static void ResolveExtension(this ThingFilter thingFilter)
        {
            thingFilter.ResolveReferences();
            thingFilter.allowedHitPointsConfigurable = false;
            thingFilter.allowedQualitiesConfigurable = false;
            typeof(ThingFilter).GetField("disallowedSpecialFilters", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(thingFilter, new List<SpecialThingFilterDef>(DefDatabase<SpecialThingFilterDef>.AllDefs));
        }
    }
}
