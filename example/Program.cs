// The example: does the host's part (RimWorld's and Community Core Library's) with the three mods and prints what came of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CommunityCoreLibrary;
using GunModMCM;
using UnityEngine;
using Verse;

public static class Program
{
	/// <summary>
	/// The 400 by 800 rect the menu draws into; the fixed click points in Main are chosen against
	/// the layout it prints.
	/// </summary>
	public static readonly Rect WindowRect = new Rect(0f, 0f, 400f, 800f);

	private static bool loaded;

	// Loads the mods' assemblies and the defs and keyed strings of Core, GunModMCM and this content mod, once per process as the game does.
	public static void Load()
	{
		if (loaded)
			return;
		loaded = true;
		string root = AppContext.BaseDirectory;
		// Walks up from the build output to the folder that holds stubs, and takes it as the root
		// that the three mod folders below are found under.
		while (!Directory.Exists(Path.Combine(root, "stubs")))
			root = Path.GetDirectoryName(root);
		// Loaded by name so that their types are in the AppDomain before the def loader looks up
		// def and Class names among the loaded assemblies.
		foreach (string mod in new[] { "AntiMateriel", "GunModMCM", "SmokeTrails" })
			Assembly.Load(mod);
		// A 40 by 40 map: dust puffs are only thrown at cells inside it.
		Find.Map = new Map { Size = new IntVec3(40, 1, 40) };
		// Core comes first; a keyed string in a later root replaces one with the same key.
		// Cross-references between defs are filled only after every root is read, so their order
		// does not matter.
		PlayDataLoader.LoadAllPlayData(Path.Combine(root, "stubs", "Core"), Path.Combine(root, "002_GunModMCM", "src"), Path.Combine(root, "example"));
	}

	public static Thing Spawn(string defName, int x, int z) => GenSpawn.Spawn(ThingMaker.MakeThing(ThingDef.Named(defName)), new IntVec3(x, 0, z));

	// Spawns the projectile, launches it at a cell and ticks the map until it has impacted (or for 1000 ticks).
	public static void Fire(string defName, IntVec3 from, IntVec3 to)
	{
		var projectile = (Projectile)Spawn(defName, from.x, from.z);
		projectile.Launch(null, from.ToVector3Shifted(), to);
		// Ticks a copy of the list, since a tick can spawn motes or destroy things and so change
		// Find.Map.things while it is walked.
		for (int tick = 0; tick < 1000 && !projectile.Destroyed; tick++)
			Find.Map.things.ToList().ForEach(thing => thing.Tick());
	}

	/// <summary>
	/// Main counts these before and after a shot and prints the difference.
	/// </summary>
	public static List<MoteThrown> Motes(string defName) => Find.Map.things.OfType<MoteThrown>().Where(mote => mote.def.defName == defName).ToList();

	// One frame in which the mouse goes down at (x, y).
	public static void Click(float x, float y, Action draw)
	{
		Event.current = new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) };
		draw();
		// A fresh Event has the first EventType, Repaint, so the next draw prints again instead of
		// taking a click.
		Event.current = new Event();
	}

	// The gun's recipe that its bench offers, if any.
	public static RecipeDef BenchRecipe(ThingDef gun) => ThingDef.Named("TableMachining").AllRecipes.FirstOrDefault(recipe => recipe.defName == "Make_" + gun.defName);

	// The GunModMCM menu as Community Core Library makes it from the mod's ModHelperDef.
	public static MCMHost OpenMenu() => new MCMHost(DefDatabase<ModHelperDef>.GetNamed("GunModMCM").ModConfigurationMenus[0]);

	public static void Main()
	{
		Load();
		// Groups the loaded defs by their runtime class, printing counts such as "12 ThingDef".
		Console.WriteLine("Loaded: " + string.Join(", ", DefDatabase<Def>.AllDefs.GroupBy(def => def.GetType().Name).Select(group => group.Count() + " " + group.Key)));

		Console.WriteLine("\n== Projectiles ==");
		foreach (Thing target in new[] { Spawn("Wall", 20, 10), Spawn("Crate", 20, 14) })
		{
			// Taken before the shot so that the line below can show what this one shot changed.
			int puffs = Motes("Mote_DustPuff").Count, hitPoints = target.HitPoints;
			Fire("Bullet_AntiMateriel", new IntVec3(5, 0, target.Position.z), target.Position);
			Console.WriteLine($"Anti-materiel bullet at a {target.def.label}: {Motes("Mote_DustPuff").Count - puffs} dust puffs, hit points {hitPoints} -> {target.HitPoints}");
		}
		Thing crate = Spawn("Crate", 35, 30);
		Fire("Shell_Smoke", new IntVec3(5, 0, 30), crate.Position);
		// Assumes the shell threw at least one smoke mote; Min and Max on an empty list throw.
		List<float> smoke = Motes("Mote_Smoke").Select(mote => mote.ScaleUniform).ToList();
		Console.WriteLine($"Smoke shell: {smoke.Count} smoke motes, sizes {string.Join(" ", smoke.Select(size => size.ToString("0.0")))} (smallest {smoke.Min():0.00}, largest {smoke.Max():0.00}); crate at its target: hit points 100 -> {crate.HitPoints}");

		Console.WriteLine("\n== GunModMCM, started by Community Core Library ==");
		MCMHost host = OpenMenu();
		var menu = (ModConfigurationMenu_GunMod)host.worker;
		PrintTree(ThingCategoryDef.Named("WeaponsRanged"));
		// A local function so that Click can redraw the same menu with a mouse-down event set.
		void Draw() => menu.DoWindowContents(WindowRect);

		Console.WriteLine("\n== The menu window ==");
		Draw();
		Console.WriteLine("\nClicks: remove inactive, categorize, the pump shotgun's row, the designation button");
		// During each Click frame, only the first control drawn under the point reacts; nothing is
		// printed, because the event is not a Repaint.
		Click(10f, 5f, Draw);
		Click(10f, 53f, Draw);
		Click(10f, 173f, Draw);
		Click(370f, 101f, Draw);
		Console.WriteLine("The float menu:");
		// Drawn with a Repaint event, so the float menu opened by the last click prints its
		// options.
		Find.WindowStack.WindowStackOnGUI();
		Console.WriteLine("Click: its second option");
		// The float menu stacks its options 24 high from y = 0, so y = 29 lands on the second one.
		Click(10f, 29f, Find.WindowStack.WindowStackOnGUI);
		Console.WriteLine("\n== The menu window after the clicks ==");
		Draw();

		menu.PostClose();
		Console.WriteLine("\n== Closed: the guns now ==");
		PrintTree(ThingCategoryDef.Named("WeaponsRanged"));

		string file = Path.Combine(Path.GetTempPath(), "GunModMCM.xml");
		host.Save(file);
		Console.WriteLine($"\n== Saved to {file}; click categorize again ==");
		// Toggled after the save so that the load below visibly restores the saved value.
		Click(10f, 53f, Draw);
		Console.WriteLine($"categorize {menu.categorize}, {ThingCategoryDef.Named("WeaponsRanged").childCategories.Count} categories under ranged weapons");
		host.Load(file);
		Console.WriteLine($"Loaded: categorize {menu.categorize}, remove inactive {menu.removeInactive}, names {menu.selectedTranslation.Label}, pump shotgun allowed {menu.filter.Allows(ThingDef.Named("Gun_PumpShotgun"))}");
		PrintTree(ThingCategoryDef.Named("WeaponsRanged"));
	}

	private static void PrintTree(ThingCategoryDef category)
	{
		// Two spaces per nesting level: a category at depth 2 is indented 4.
		string indent = new string(' ', 2 * category.treeNode.nestDepth);
		Console.WriteLine(indent + category.LabelCap);
		category.childCategories.ForEach(PrintTree);
		foreach (ThingDef gun in category.childThingDefs)
		{
			// Prints "no recipe" when the machining table offers no Make_ recipe for the gun.
			Console.WriteLine($"{indent}  - {gun.LabelCap}: {BenchRecipe(gun)?.LabelCap ?? "no recipe"} at the machining table, {gun.tradeability}");
		}
	}
}
