/*
 * Leaves a smoke trail behind an explosive projectile during a window early in its flight. On the
 * first tick, the tick offsets from the properties become ticksToImpact thresholds. Each tick
 * inside the window then throws one puff just behind the projectile, growing up to the apex and
 * shrinking after it.
 */
using Verse;
using UnityEngine;

namespace SmokeTrails
{
    public class Projectile_Explosive : Verse.Projectile_Explosive
    {
        private int ticksToSmokeStart;
        private int ticksToApex;
        private int ticksToSmokeEnd;
        private bool initialized;
        private FloatRange smokeIntensityRange;

        private void Initialize()
        {
            var projectileProperties = this.def.projectile as ProjectileProperties;
            this.smokeIntensityRange = projectileProperties.smokeIntensityRange;
            // With 30 starting ticks and the defaults 2, 7 and 18, the thresholds become 28, 23
            // and 12.
            this.ticksToSmokeStart = base.StartingTicksToImpact - projectileProperties.smokeTickStart;
            this.ticksToApex = base.StartingTicksToImpact - projectileProperties.smokeTickApex;
            this.ticksToSmokeEnd = base.StartingTicksToImpact - projectileProperties.smokeTickEnd;
            this.initialized = true;
        }

        private Vector3 PreviousPosition(float i)
        {
            // Lerps from origin to destination at the flight fraction reached i ticks earlier,
            // raised to the def's altitude.
            return this.origin + (this.destination - this.origin) * (float)(1.0 - (this.ticksToImpact - (double)i) / base.StartingTicksToImpact) + Vector3.up * def.Altitude;
        }

        public override void Tick()
        {
            base.Tick();
            if (!this.initialized)
                this.Initialize();
            if (this.ticksToImpact > this.ticksToSmokeEnd  && this.ticksToImpact <= this.ticksToSmokeStart)
            {
                // Before the apex the fraction climbs from 0 at start to 1 at apex, then falls
                // toward 0 near end.
                if (this.ticksToImpact >= this.ticksToApex)
                    MoteThrower.ThrowSmoke(this.PreviousPosition(Rand.Range(1.5f, 2.5f)), this.smokeIntensityRange.LerpThroughRange(1f - (float)(this.ticksToImpact - this.ticksToApex) / (this.ticksToSmokeStart - this.ticksToApex)));
                else
                    MoteThrower.ThrowSmoke(this.PreviousPosition(Rand.Range(1.5f, 2.5f)), this.smokeIntensityRange.LerpThroughRange((float)(this.ticksToImpact - this.ticksToSmokeEnd) / (this.ticksToApex - this.ticksToSmokeEnd)));
            }
        }
    }
}
