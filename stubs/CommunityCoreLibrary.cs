// Stand-in for the Community Core Library mod: mod configuration menus (MCM) made from the injection sets of a mod's ModHelperDef, its checkbox, and recipe recaching.
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace CommunityCoreLibrary
{
	public class ModHelperDef : Def
	{
		public List<MCMInjectionSet> ModConfigurationMenus;
	}

	public class MCMInjectionSet
	{
		public Type mcmClass;
	}

	public abstract class ModConfigurationMenu : IExposable
	{
		public MCMInjectionSet InjectionSet { get; set; }

		public virtual void Initialize()
		{
		}

		// Draws the menu's contents and returns the height they take.
		public abstract float DoWindowContents(Rect rect);

		public virtual void PostClose()
		{
		}

		public virtual void ExposeData()
		{
		}
	}

	// A mod's menu as the library hosts it: made from its injection set and initialized, saved to and loaded from a file.
	public class MCMHost
	{
		public readonly ModConfigurationMenu worker;

		public MCMHost(MCMInjectionSet injectionSet)
		{
			worker = (ModConfigurationMenu)Activator.CreateInstance(injectionSet.mcmClass);
			worker.InjectionSet = injectionSet;
			worker.Initialize();
		}

		public void Save(string filePath)
		{
			Scribe.InitWriting(filePath, "ModConfigurationMenu");
			worker.ExposeData();
			Scribe.FinalizeWriting();
		}

		public void Load(string filePath)
		{
			Scribe.InitLoading(filePath);
			worker.ExposeData();
			Scribe.FinalizeLoading();
		}
	}

	public static class UIWrapper
	{
		// A checkbox with a translated label and tooltip; a click flips the value and hands it to the callback.
		public static void DoCheckbox(Rect rect, ref bool value, string labelKey, string tipKey, Action<bool> valueChangedCallback)
		{
			bool before = value;
			Widgets.LabelCheckbox(rect, labelKey.Translate(), ref value);
			TooltipHandler.TipRegion(rect, tipKey.Translate());
			if (value != before)
				valueChangedCallback?.Invoke(value);
		}
	}

	public static class ThingDef_Extensions
	{
		// The bench's recipe list follows the recipes' recipeUsers again.
		public static void RecacheRecipes(this ThingDef thingDef, bool validateBills)
		{
			thingDef.allRecipesCached = null;
		}
	}
}
