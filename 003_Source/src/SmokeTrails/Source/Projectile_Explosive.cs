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
            this.ticksToSmokeStart = base.StartingTicksToImpact - projectileProperties.smokeTickStart;
            this.ticksToApex = base.StartingTicksToImpact - projectileProperties.smokeTickApex;
            this.ticksToSmokeEnd = base.StartingTicksToImpact - projectileProperties.smokeTickEnd;
            this.initialized = true;
        }

        private Vector3 PreviousPosition(float i)
        {
            Vector3 vector = (this.destination - this.origin) * (float)(1.0 - ((double)this.ticksToImpact - (double)i) / (double)base.StartingTicksToImpact);
            return this.origin + vector + Vector3.up * def.Altitude;
        }

        public override void Tick()
        {
            base.Tick();
            if (!this.initialized)
                this.Initialize();
            if (this.ticksToImpact > this.ticksToSmokeEnd  && this.ticksToImpact <= this.ticksToSmokeStart)
            {
                if (this.ticksToImpact >= this.ticksToApex)
                    MoteThrower.ThrowSmoke(this.PreviousPosition(Rand.Range(1.5f, 2.5f)), this.smokeIntensityRange.LerpThroughRange(1f - (float)((double)(this.ticksToImpact - this.ticksToApex) * 1.0 / (this.ticksToSmokeStart - (double)this.ticksToApex))));
                else
                    MoteThrower.ThrowSmoke(this.PreviousPosition(Rand.Range(1.5f, 2.5f)), this.smokeIntensityRange.LerpThroughRange((float)((double)(this.ticksToImpact - this.ticksToSmokeEnd) * 1.0 / (this.ticksToApex - (double)this.ticksToSmokeEnd))));
            }
        }
    }
}
