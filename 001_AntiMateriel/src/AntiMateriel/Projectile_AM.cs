/*
 * A bullet that throws dust puffs where it spawns. After normal impact damage, it hits a building
 * that is still standing a second time, using the extra anti-materiel amount.
 */
using Verse;
using RimWorld;

namespace AntiMateriel
{
	public partial class ProjectileProperties : Verse.ProjectileProperties
	{
		public int damageAmountAntiMateriel;
	}
	
	public class Projectile_AM : Bullet
	{
		public override void SpawnSetup()
		{
			base.SpawnSetup();
			MoteThrower.ThrowDustPuff(base.Position, 2f);
			MoteThrower.ThrowDustPuff(base.Position, 1f);
			MoteThrower.ThrowDustPuff(base.Position, 1f);
			MoteThrower.ThrowDustPuff(base.Position, 1f);
		}

		protected override void Impact(Thing hitThing)
		{
			base.Impact(hitThing);
			AntiMateriel.ProjectileProperties props = def.projectile as ProjectileProperties;
			// The cast gives null when the def uses the base projectile properties, and then only
			// the normal damage applies.
			if (props != null && hitThing != null && !hitThing.Destroyed && hitThing is Building)
			{
				hitThing.TakeDamage(new DamageInfo(def.projectile.damageDef, props.damageAmountAntiMateriel, launcher, ExactRotation.eulerAngles.y, null, equipmentDef));
			}
		}
	}
}
