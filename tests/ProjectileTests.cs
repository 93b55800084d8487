using System.Collections.Generic;
using System.Linq;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The projectiles fired in the example's host, each at its own row of the map.
public class ProjectileTests
{
	/// <summary>
	/// Every test reloads the one shared game, which is why the assembly turns off parallel runs.
	/// </summary>
	public ProjectileTests()
	{
		Program.Load();
	}

	[Fact]
	public void AntiMaterielBulletThrowsFourDustPuffsWhenSpawned()
	{
		// Motes left by earlier tests stay counted, so only the difference is checked.
		int before = Program.Motes("Mote_DustPuff").Count;
		Program.Fire("Bullet_AntiMateriel", new IntVec3(5, 0, 1), new IntVec3(20, 0, 1));
		Assert.Equal(4, Program.Motes("Mote_DustPuff").Count - before);
	}

	[Fact]
	public void AntiMaterielBulletDoesItsExtraDamageToABuilding()
	{
		Thing wall = Program.Spawn("Wall", 20, 3);
		Program.Fire("Bullet_AntiMateriel", new IntVec3(5, 0, 3), wall.Position);
		// The wall's 300 hit points lose the bullet's 20 and 60 more for being a building.
		Assert.Equal(300 - 20 - 60, wall.HitPoints);
	}

	[Fact]
	public void AntiMaterielBulletDoesOnlyItsOwnDamageToAThingThatIsNoBuilding()
	{
		Thing crate = Program.Spawn("Crate", 20, 5);
		Program.Fire("Bullet_AntiMateriel", new IntVec3(5, 0, 5), crate.Position);
		Assert.Equal(100 - 20, crate.HitPoints);
	}

	[Fact]
	public void SmokeShellTrailsSmokeThatRisesToTheApexAndFallsThenExplodes()
	{
		Thing crate = Program.Spawn("Crate", 35, 20);
		int before = Program.Motes("Mote_Smoke").Count;
		Program.Fire("Shell_Smoke", new IntVec3(5, 0, 20), crate.Position);
		List<float> sizes = Program.Motes("Mote_Smoke").Skip(before).Select(mote => mote.ScaleUniform).ToList();
		// One mote a tick from 2 to 18 ticks after launch; its size is 1.5 to 2.5 times 0.1 at the start, 3 at the apex (7 ticks) and about 0.36 at the end.
		Assert.Equal(16, sizes.Count);
		Assert.InRange(sizes[0], 0.15f, 0.25f);
		Assert.InRange(sizes[5], 4.5f, 7.5f);
		Assert.InRange(sizes[15], 0.5f, 1f);
		Assert.Equal(100 - 50, crate.HitPoints);
	}
}
