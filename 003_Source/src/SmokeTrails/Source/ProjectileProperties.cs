/*
 * Adds smoke trail timing, counted in ticks after launch, and a smoke size range.
 */
using Verse;

namespace SmokeTrails
{
    public class ProjectileProperties : Verse.ProjectileProperties
    {
        public int smokeTickStart = 2;
        public int smokeTickApex = 7;
        public int smokeTickEnd = 18;
        public FloatRange smokeIntensityRange = new FloatRange(0.1f, 3f);
    }
}
