// Stand-in for RimWorld's Verse: defs and their loading, keyed text, filters, saving, the UI calls, and a map of things with projectiles and motes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Reflection;
using RimWorld;
using UnityEngine;

namespace Verse
{
	public class Def
	{
		public string defName;
		public string label;
		private string cachedLabelCap;

		public string LabelCap => cachedLabelCap.NullOrEmpty() ? (cachedLabelCap = label.CapitalizeFirst()) : cachedLabelCap;
	}

	public class ThingDef : Def
	{
		public Type thingClass = typeof(Thing);
		public int maxHitPoints = 100;
		public float Altitude;
		public ProjectileProperties projectile;
		public RecipeMakerProperties recipeMaker;
		public List<string> weaponTags;
		public List<ThingCategoryDef> thingCategories = new List<ThingCategoryDef>();
		public Tradeability tradeability = Tradeability.Buyable;
		public bool canBeSpawningInventory = true;
		public bool destroyOnDrop;
		public bool isSaveable = true;
		public bool menuHidden;
		public EquipmentType equipmentType;
		public List<ThingCount> smeltProducts = new List<ThingCount>();
		internal List<RecipeDef> allRecipesCached;

		// The recipes made at this bench, cached until RecacheRecipes.
		public List<RecipeDef> AllRecipes => allRecipesCached ??= DefDatabase<RecipeDef>.AllDefs.Where(r => r.recipeUsers.Contains(this)).ToList();

		public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
	}

	public class RecipeMakerProperties
	{
		public List<ThingDef> recipeUsers;
	}

	public class RecipeDef : Def
	{
		public List<ThingDef> recipeUsers;
	}

	public class ThingCategoryDef : Def
	{
		public ThingCategoryDef parent;
		public List<ThingCategoryDef> childCategories = new List<ThingCategoryDef>();
		public List<ThingDef> childThingDefs = new List<ThingDef>();
		public TreeNode_ThingCategory treeNode;

		public IEnumerable<ThingDef> DescendantThingDefs => childCategories.SelectMany(c => c.DescendantThingDefs).Concat(childThingDefs);

		public static ThingCategoryDef Named(string defName) => DefDatabase<ThingCategoryDef>.GetNamed(defName);
	}

	public class TreeNode_ThingCategory
	{
		public ThingCategoryDef catDef;
		public int nestDepth;
	}

	public class SpecialThingFilterDef : Def
	{
	}

	public class DamageDef : Def
	{
	}

	public class ThingCount
	{
		public ThingDef thingDef;
		public int count;
	}

	public enum EquipmentType { None, Primary, Secondary }

	public static class DefDatabase<T> where T : Def
	{
		public static IEnumerable<T> AllDefs => PlayDataLoader.defs.OfType<T>();

		public static T GetNamed(string defName, bool errorOnFail = true)
		{
			T def = AllDefs.FirstOrDefault(d => d.defName == defName);
			if (def == null && errorOnFail)
				Log.Error("No " + typeof(T).Name + " named " + defName);
			return def;
		}
	}

	// The host's loading of mods: each root's Defs/**/*.xml (a field a child element, a list <li> items,
	// Class="..." for a subclass, a def named by its defName) and Languages/English/Keyed/*.xml,
	// then the implied Make_ recipes and the category links.
	public static class PlayDataLoader
	{
		internal static readonly List<Def> defs = new List<Def>();

		public static void LoadAllPlayData(params string[] modRoots)
		{
			var loaded = new List<(Def def, XmlElement xml)>();
			foreach (string root in modRoots)
			{
				foreach (XmlElement xml in Elements(root, "Defs"))
				{
					Def def = (Def)Activator.CreateInstance(TypeNamed(xml.Name));
					def.defName = xml["defName"].InnerText;
					defs.Add(def);
					loaded.Add((def, xml));
				}
				foreach (XmlElement xml in Elements(root, "Languages/English/Keyed"))
					Translator.keyed[xml.Name] = xml.InnerText;
			}
			foreach (var (def, xml) in loaded)
				Fill(def, xml);
			foreach (ThingDef thing in DefDatabase<ThingDef>.AllDefs.Where(d => d.recipeMaker != null).ToList())
				defs.Add(new RecipeDef { defName = "Make_" + thing.defName, label = "RecipeMake".Translate(thing.label), recipeUsers = thing.recipeMaker.recipeUsers.ListFullCopyOrNull() });
			foreach (ThingCategoryDef cat in DefDatabase<ThingCategoryDef>.AllDefs)
			{
				cat.treeNode = new TreeNode_ThingCategory { catDef = cat };
				for (ThingCategoryDef parent = cat.parent; parent != null; parent = parent.parent)
					cat.treeNode.nestDepth++;
				cat.parent?.childCategories.Add(cat);
			}
			foreach (ThingDef thing in DefDatabase<ThingDef>.AllDefs)
				thing.thingCategories.ForEach(cat => cat.childThingDefs.Add(thing));
		}

		private static IEnumerable<XmlElement> Elements(string root, string folder)
		{
			string dir = Path.Combine(root, folder);
			foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>())
			{
				var doc = new XmlDocument();
				doc.Load(file);
				foreach (XmlElement xml in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
					yield return xml;
			}
		}

		private static Type TypeNamed(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null) ?? typeof(Def).Assembly.GetTypes().First(t => t.Name == name);

		private static void Fill(object obj, XmlElement xml)
		{
			foreach (XmlElement child in xml.ChildNodes.OfType<XmlElement>())
			{
				// An element with no matching field leaves field null, and the next line throws.
				// RimWorld's loader logs an XML error and goes on.
				FieldInfo field = obj.GetType().GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				field.SetValue(obj, Read(child, field.FieldType));
			}
		}

		private static object Read(XmlElement xml, Type type)
		{
			if (xml.HasAttribute("Class"))
				type = TypeNamed(xml.GetAttribute("Class"));
			if (typeof(Def).IsAssignableFrom(type))
				return defs.First(d => type.IsInstanceOfType(d) && d.defName == xml.InnerText);
			if (type == typeof(Type))
				return TypeNamed(xml.InnerText);
			if (type.IsEnum)
				return Enum.Parse(type, xml.InnerText);
			if (type == typeof(string) || type.IsPrimitive)
				return Convert.ChangeType(xml.InnerText, type, CultureInfo.InvariantCulture);
			object obj = Activator.CreateInstance(type);
			if (obj is IList list)
			{
				foreach (XmlElement li in xml.ChildNodes.OfType<XmlElement>())
					list.Add(Read(li, type.GetGenericArguments()[0]));
			}
			else
				Fill(obj, xml);
			return obj;
		}
	}

	public class ThingFilter : IExposable
	{
		private List<string> categories = new List<string>();
		private HashSet<ThingDef> allowedDefs = new HashSet<ThingDef>();
		internal List<SpecialThingFilterDef> disallowedSpecialFilters = new List<SpecialThingFilterDef>();
		public bool allowedHitPointsConfigurable = true;
		public bool allowedQualitiesConfigurable = true;

		public IEnumerable<ThingDef> AllowedThingDefs => allowedDefs;

		public bool Allows(ThingDef def) => allowedDefs.Contains(def);

		public void SetAllow(ThingDef def, bool allow)
		{
			if (allow)
				allowedDefs.Add(def);
			else
				allowedDefs.Remove(def);
		}

		public void CopyFrom(ThingFilter other)
		{
			// Copies only the allowed defs. RimWorld's also copies the disallowed special filters
			// and the allowed hit point and quality ranges.
			allowedDefs = new HashSet<ThingDef>(other.allowedDefs);
		}

		public void ResolveReferences()
		{
			allowedDefs.UnionWith(categories.SelectMany(c => ThingCategoryDef.Named(c).DescendantThingDefs));
		}

		public void ExposeData()
		{
			// Saves only the allowed defs, as one comma-joined value. RimWorld's saves them as a
			// list, along with the special filters and the hit point and quality ranges.
			string allowed = string.Join(",", allowedDefs.Select(d => d.defName));
			Scribe_Values.LookValue(ref allowed, "allowedDefs");
			if (Scribe.mode == LoadSaveMode.LoadingVars)
				allowedDefs = new HashSet<ThingDef>(allowed.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(ThingDef.Named));
		}
	}

	public static class Translator
	{
		internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

		public static bool CanTranslate(this string key) => keyed.ContainsKey(key);

		public static string Translate(this string key, params object[] args) => keyed.TryGetValue(key, out string text) ? string.Format(text, args) : key;
	}

	public static class Gen
	{
		public static string CapitalizeFirst(this string str) => str.NullOrEmpty() ? str : char.ToUpper(str[0]) + str.Substring(1);

		public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);

		public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;

		public static List<T> ListFullCopyOrNull<T>(this List<T> list) => list == null ? null : new List<T>(list);

		public static Rect AtZero(this Rect rect) => new Rect(0f, 0f, rect.width, rect.height);

		public static IntVec3 ToIntVec3(this Vector3 vect) => new IntVec3((int)MathF.Floor(vect.x), 0, (int)MathF.Floor(vect.z));

		public static bool ShouldSpawnMotesAt(this Vector3 loc)
		{
			IntVec3 cell = loc.ToIntVec3();
			return cell.x >= 0 && cell.z >= 0 && cell.x < Find.Map.Size.x && cell.z < Find.Map.Size.z;
		}
	}

	public static class Log
	{
		public static void Error(string text)
		{
			// Writes to standard error, where RimWorld's adds the message to the game's log.
			Console.Error.WriteLine("Error: " + text);
		}
	}

	public interface IExposable
	{
		void ExposeData();
	}

	public enum LoadSaveMode { Inactive, Saving, LoadingVars }

	// Saving and loading through an XML file: each value an element, each deep-saved object an element holding its values.
	public static class Scribe
	{
		public static LoadSaveMode mode;
		internal static XmlDocument doc;
		internal static XmlNode curParent;
		private static string path;

		public static void InitWriting(string filePath, string documentElementName)
		{
			path = filePath;
			doc = new XmlDocument();
			curParent = doc.AppendChild(doc.CreateElement(documentElementName));
			mode = LoadSaveMode.Saving;
		}

		public static void FinalizeWriting()
		{
			doc.Save(path);
			mode = LoadSaveMode.Inactive;
		}

		public static void InitLoading(string filePath)
		{
			doc = new XmlDocument();
			doc.Load(filePath);
			curParent = doc.DocumentElement;
			mode = LoadSaveMode.LoadingVars;
		}

		public static void FinalizeLoading()
		{
			mode = LoadSaveMode.Inactive;
		}
	}

	public static class Scribe_Values
	{
		public static void LookValue<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				if (forceSave || !Equals(value, defaultValue))
					Scribe.curParent.AppendChild(Scribe.doc.CreateElement(label)).InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
				return;
			}
			XmlNode node = Scribe.curParent[label];
			value = node == null ? defaultValue : (T)Convert.ChangeType(node.InnerText, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	public static class Scribe_Deep
	{
		public static void LookDeep<T>(ref T target, string label, params object[] ctorArgs)
		{
			XmlNode parent = Scribe.curParent;
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				Scribe.curParent = parent.AppendChild(Scribe.doc.CreateElement(label));
				((IExposable)target).ExposeData();
			}
			else
			{
				Scribe.curParent = parent[label];
				object loaded = Activator.CreateInstance(typeof(T), ctorArgs);
				((IExposable)loaded).ExposeData();
				target = (T)loaded;
			}
			Scribe.curParent = parent;
		}
	}

	public enum GameFont { Small }

	public static class Text
	{
		public static GameFont Font;
		public static TextAnchor Anchor;

		/// <summary>
		/// A fixed 7 units per character and 24 high, where RimWorld measures the text in the
		/// current font.
		/// </summary>
		public static Vector2 CalcSize(string text) => new Vector2(text.Length * 7f, 24f);
	}

	public static class Mouse
	{
		public static bool IsOver(Rect rect) => rect.Contains(Event.current.mousePosition - GUI.offset);
	}

	public static class TooltipHandler
	{
		/// <summary>
		/// Shows nothing, unlike RimWorld, which shows the tip while the mouse is over the rect.
		/// </summary>
		public static void TipRegion(Rect rect, string tip)
		{
		}
	}

	// Draws as text: on a Repaint each control prints its place and what it shows; a MouseDown goes to the first control under the mouse.
	public static class Widgets
	{
		public static void Label(Rect rect, string label)
		{
			Draw(rect, label);
		}

		public static bool TextButton(Rect rect, string label, bool drawBackground, bool doMouseoverSound)
		{
			Draw(rect, "[" + label + "]");
			return Clicked(rect);
		}

		public static void LabelCheckbox(Rect rect, string label, ref bool checkOn)
		{
			if (Clicked(rect))
				checkOn = !checkOn;
			Draw(rect, (checkOn ? "[x] " : "[ ] ") + label);
		}

		/// <summary>
		/// Draws nothing; RimWorld highlights the rect while the mouse is over it.
		/// </summary>
		public static void DrawHighlightIfMouseover(Rect rect)
		{
		}

		private static void Draw(Rect rect, string text)
		{
			if (Event.current.type == EventType.Repaint)
				Console.WriteLine($"{rect.x + GUI.offset.x,5} {rect.y + GUI.offset.y,5}  {text}");
		}

		private static bool Clicked(Rect rect)
		{
			if (Event.current.type != EventType.MouseDown || !Mouse.IsOver(rect))
				return false;
			Event.current.Use();
			return true;
		}
	}

	public enum MenuOptionPriority { Medium }

	public class FloatMenuOption
	{
		public string label;
		public Action action;

		/// <summary>
		/// Ignores the priority, the mouseover action and the revalidate target, which RimWorld's
		/// option keeps.
		/// </summary>
		public FloatMenuOption(string label, Action action, MenuOptionPriority priority, Action mouseoverGuiAction, Thing revalidateClickTarget)
		{
			this.label = label;
			this.action = action;
		}
	}

	// A menu of options drawn as buttons; the one clicked runs and the menu closes.
	public class FloatMenu
	{
		private readonly List<FloatMenuOption> options;

		public FloatMenu(List<FloatMenuOption> options, bool colonistOrders)
		{
			this.options = options;
		}

		public void DoWindowContents(Rect inRect)
		{
			for (int i = 0; i < options.Count; i++)
			{
				if (Widgets.TextButton(new Rect(inRect.x, inRect.y + 24f * i, inRect.width, 24f), options[i].label, true, false))
				{
					Find.WindowStack.windows.Remove(this);
					options[i].action();
				}
			}
		}
	}

	public class WindowStack
	{
		public readonly List<FloatMenu> windows = new List<FloatMenu>();

		public void Add(FloatMenu window)
		{
			windows.Add(window);
		}

		public void WindowStackOnGUI()
		{
			foreach (FloatMenu window in windows.ToList())
				window.DoWindowContents(new Rect(0f, 0f, 200f, 24f));
		}
	}

	public class Map
	{
		public IntVec3 Size;
		public List<Thing> things = new List<Thing>();
	}

	public static class Find
	{
		public static Map Map;
		public static WindowStack WindowStack = new WindowStack();
	}

	public record struct IntVec3(int x, int y, int z)
	{
		public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);
	}

	public class Thing
	{
		public ThingDef def;
		public IntVec3 Position;
		public int HitPoints;
		public bool Destroyed;

		public virtual void SpawnSetup()
		{
		}

		public virtual void Tick()
		{
		}

		public void TakeDamage(DamageInfo dinfo)
		{
			// Subtracts the amount straight from hit points, where RimWorld's goes through the
			// damage def's worker.
			HitPoints -= dinfo.Amount;
			if (HitPoints <= 0)
				Destroy();
		}

		public void Destroy()
		{
			Destroyed = true;
			Find.Map.things.Remove(this);
		}
	}

	public class Building : Thing
	{
	}

	public struct BodyPartDamageInfo
	{
	}

	public record struct DamageInfo(DamageDef Def, int Amount, Thing Instigator, float Angle, BodyPartDamageInfo? Part, ThingDef Source);

	public class ProjectileProperties
	{
		public DamageDef damageDef;
		public int damageAmountBase;
		public float speed = 100f;
		public float explosionRadius;
	}

	// Flies from origin to destination, a cell each tick at speed 100, and on arrival impacts the thing at the destination.
	public abstract class Projectile : Thing
	{
		public Vector3 origin;
		public Vector3 destination;
		public int ticksToImpact;
		public Thing launcher;
		public ThingDef equipmentDef;

		public int StartingTicksToImpact => Math.Max(1, (int)MathF.Round((destination - origin).magnitude / (def.projectile.speed / 100f)));

		public Vector3 ExactPosition => origin + (destination - origin) * (1f - (float)ticksToImpact / StartingTicksToImpact);

		public Quaternion ExactRotation => new Quaternion { eulerAngles = new Vector3(0f, MathF.Atan2(destination.x - origin.x, destination.z - origin.z) * 180f / MathF.PI, 0f) };

		public void Launch(Thing launcher, Vector3 origin, IntVec3 targetCell)
		{
			this.launcher = launcher;
			this.origin = origin;
			destination = targetCell.ToVector3Shifted();
			ticksToImpact = StartingTicksToImpact;
		}

		public override void Tick()
		{
			ticksToImpact--;
			Position = ExactPosition.ToIntVec3();
			if (ticksToImpact <= 0)
				Impact(ThingsWithin(0.5f).FirstOrDefault());
		}

		protected List<Thing> ThingsWithin(float radius) => Find.Map.things.Where(t => !(t is Projectile || t is MoteThrown) && (t.Position.ToVector3Shifted() - destination).magnitude <= radius).ToList();

		protected virtual void Impact(Thing hitThing)
		{
			Destroy();
		}
	}

	public class Bullet : Projectile
	{
		protected override void Impact(Thing hitThing)
		{
			base.Impact(hitThing);
			hitThing?.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, launcher, ExactRotation.eulerAngles.y, null, equipmentDef));
		}
	}

	// Explodes at its destination: each thing within the explosion radius takes the damage.
	public class Projectile_Explosive : Projectile
	{
		protected override void Impact(Thing hitThing)
		{
			base.Impact(hitThing);
			foreach (Thing thing in ThingsWithin(def.projectile.explosionRadius))
				thing.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, launcher, 0f, null, equipmentDef));
		}
	}

	public class MoteThrown : Thing
	{
		public float ScaleUniform;
		public float exactRotationRate;
		public Vector3 exactPosition;
		public Vector3 velocity;

		public void SetVelocityAngleSpeed(float angle, float speed)
		{
			velocity = new Vector3(MathF.Sin(angle * MathF.PI / 180f), 0f, MathF.Cos(angle * MathF.PI / 180f)) * speed;
		}

		/// <summary>
		/// Only moves the mote. RimWorld's motes also age and are destroyed at the end of their
		/// lifetime, while here they stay on the map.
		/// </summary>
		public override void Tick()
		{
			exactPosition += velocity;
		}
	}

	public static class MoteCounter
	{
		public static bool SaturatedLowPriority => Find.Map.things.OfType<MoteThrown>().Count() >= 250;
	}

	public static class MoteThrower
	{
		public static void ThrowDustPuff(IntVec3 cell, float scale)
		{
			Vector3 loc = cell.ToVector3Shifted();
			if (!loc.ShouldSpawnMotesAt() || MoteCounter.SaturatedLowPriority)
				return;
			MoteThrown mote = (MoteThrown)ThingMaker.MakeThing(ThingDef.Named("Mote_DustPuff"));
			mote.ScaleUniform = 1.9f * scale;
			mote.exactPosition = loc;
			GenSpawn.Spawn(mote, cell);
		}
	}

	public static class ThingMaker
	{
		public static Thing MakeThing(ThingDef def)
		{
			Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
			thing.def = def;
			thing.HitPoints = def.maxHitPoints;
			return thing;
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(Thing thing, IntVec3 loc)
		{
			thing.Position = loc;
			Find.Map.things.Add(thing);
			thing.SpawnSetup();
			return thing;
		}
	}

	public static class Rand
	{
		private static readonly Random random = new Random();

		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

		public static int Range(int min, int max) => random.Next(min, max);
	}

	public record struct FloatRange(float min, float max)
	{
		public float LerpThroughRange(float lerpPct) => min + (max - min) * lerpPct;
	}
}
