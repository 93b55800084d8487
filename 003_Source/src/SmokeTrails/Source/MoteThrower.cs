/*
 * Spawns one smoke mote at a world position, with random scale, slight spin and slow drift, unless
 * the spot is unsuitable or low-priority motes are saturated.
 */
using Verse;
using RimWorld;
using UnityEngine;

namespace SmokeTrails
{
    public static class MoteThrower
    {
        public static void ThrowSmoke(Vector3 loc, float size)
        {
            if (!loc.ShouldSpawnMotesAt() || MoteCounter.SaturatedLowPriority)
                return;
            MoteThrown moteThrown = (MoteThrown)ThingMaker.MakeThing(ThingDefOf.Mote_Smoke);
            // The size argument multiplies a random base: size 2 gives a scale of 3 to 5.
            moteThrown.ScaleUniform = Rand.Range(1.5f, 2.5f) * size;
            moteThrown.exactRotationRate = Rand.Range(-0.01f, 0.01f);
            moteThrown.exactPosition = loc;
            moteThrown.SetVelocityAngleSpeed(Rand.Range(30, 40), Rand.Range(0.0008f, 0.0012f));
            GenSpawn.Spawn(moteThrown, loc.ToIntVec3());
        }
    }
}
