// Stand-in for RimWorld's RimWorld namespace: the def it names in code, trade settings and a UI texture.
using UnityEngine;
using Verse;

namespace RimWorld
{
	public static class ThingDefOf
	{
		/// <summary>
		/// Looked up on each access, unlike RimWorld, which fills DefOf fields once.
		/// </summary>
		public static ThingDef Mote_Smoke => ThingDef.Named("Mote_Smoke");
	}

	public enum Tradeability { None, Sellable, Buyable }

	public static class TexUI
	{
		public static readonly Texture2D HighlightTex = new Texture2D();
	}
}
