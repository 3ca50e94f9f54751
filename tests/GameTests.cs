/*
 * xUnit tests that build a fresh GameScene for each test, drive it with the same command lines the
 * console accepts, and check Screen text and the scene's objects. At the default frame length of
 * 0.02 s, 50 frames make one second; that is how frame counts map to the times in test names. The
 * helpers find the nearest enemy and measure how directly an enemy faces the player. They also
 * fire at the nearest enemy, and flee while recording each new enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests
{
	/// <summary>
	/// xUnit creates a new instance per test, and the GameScene constructor resets the engine's
	/// static state, so no test sees another's objects or time.
	/// </summary>
	private readonly GameScene m_scene = new GameScene();

	private Transform Player => m_scene.Player.transform;
	private string Screen => m_scene.Screen();
	private static EnemyCube[] Enemies => Object.FindObjectsOfType<EnemyCube>();
	private static FireBall[] FireBalls => Object.FindObjectsOfType<FireBall>();
	private static MagicMask[] DroppedMasks => Object.FindObjectsOfType<MagicMask>().Where(m => m.transform.parent == null).ToArray();

	/// <summary>
	/// Fails the test if any line cannot be read.
	/// </summary>
	private void Play(params string[] lines) => Assert.All(lines, line => Assert.True(m_scene.Play(line)));

	private float Distance(EnemyCube enemy) => (enemy.transform.position - Player.position).magnitude;

	/// <summary>
	/// Returns the cosine of the horizontal angle between the enemy's forward and its direction to
	/// the player; 1 is straight at the player, and 0.999 allows about 2.6 degrees.
	/// </summary>
	private float Facing(EnemyCube enemy)
	{
		Vector3 to = Player.position - enemy.transform.position, forward = enemy.transform.forward;
		return MathF.Cos(MathF.Atan2(to.x, to.z) - MathF.Atan2(forward.x, forward.z));
	}

	private EnemyCube KillNearestEnemy()
	{
		// 400 frames is 8 s, past the enemies' first appearance after about 5 s. Then come one
		// frame of Mouse0 and 12 more frames, after which the nearest enemy's cube must be
		// inactive.
		Play("click Start", "400", "1 Mouse0", "12");
		var enemy = Enemies.OrderBy(Distance).First();
		Assert.False(enemy.transform.GetChild(0).gameObject.activeSelf);
		return enemy;
	}

	/// <summary>
	/// Holds S one frame at a time for 8000 frames (160 s). Each enemy is yielded on the first
	/// frame it is found, with the time and its x, which the spawn timer test uses to group enemies
	/// by spawn point.
	/// </summary>
	private IEnumerable<(EnemyCube enemy, float time, float spawnPoint)> RunFromEnemies()
	{
		var seen = new HashSet<EnemyCube>();
		Play("click Start");
		for (int frame = 0; frame < 8000; frame++)
		{
			Play("1 S");
			foreach (var enemy in Enemies.Where(seen.Add))
				yield return (enemy, Time.time, enemy.transform.position.x);
		}
	}

	private static Vector4 Look(MagicMask mask, string property) => mask.GetComponent<VisualEffect>().GetVector4(property);

	[Fact]
	public void StartHidesTheMenuShowsTheHudLocksTheCursorAndCountsTheTime()
	{
		Play("click Start", "160");
		// 160 frames is 3.2 s.
		Assert.StartsWith("menu off | hud 00:03 | cursor Locked", Screen);
		Assert.False(Cursor.visible);
	}

	[Fact]
	public void EscapePausesOnlyARunAndStartContinuesIt()
	{
		Play("1 Escape");
		Assert.StartsWith("menu START | hud off | cursor None", Screen);
		Play("click Start", "210", "1 Escape", "100 W");
		Assert.StartsWith("menu CONTINUE | hud off | cursor None | player 0.0 0.5 0.0", Screen);
		Assert.Empty(Enemies);
		Play("click Start");
		Assert.StartsWith("menu off | hud 00:04", Screen);
		Play("60", "1 Escape");
		var enemy = Enemies.First();
		var position = enemy.transform.position;
		Play("50");
		Assert.Equal(position, enemy.transform.position);
		Play("click Start", "50");
		Assert.Contains(enemy, Enemies);
		Assert.NotEqual(position, enemy.transform.position);
	}

	[Fact]
	public void WalkingFollowsTheViewNoFasterDiagonallyAndLookingStopsAt90Degrees()
	{
		Play("click Start", "10 x=450 y=300", "50 W");
		Assert.StartsWith("player 2.0 0.5 0.0 yaw 90 pitch -60", Screen.Split(" | ")[3]);
		// Halves the frame length; it stays until the next GameScene resets it.
		Time.deltaTime = 0.01f;
		Play("100 W D");
		// 100 frames at 0.01 s is the same 1 s that moved the player 2 units straight ahead, so a
		// 2-unit diagonal shows the speed is no higher.
		Assert.Equal(2f, (Player.position - new Vector3(2f, 0.5f, 0f)).magnitude, 0.01f);
		Play("20 y=1000", "50 W");
		Assert.Contains("player 3.4 0.5 -1.4 yaw 90 pitch -90", Screen);
	}

	[Fact]
	public void SpaceJumpsFromTheGroundAndInTheAirOnlyWithTheBlueMask()
	{
		// The empty "10" line releases Space, so the second Space is a new press again.
		Play("click Start", "1 Space", "10", "1 Space", "25");
		Assert.InRange(Player.position.y, 2f, 6f);
		Play("100", "1 E", "1 Space", "10", "1 Space", "25");
		Assert.True(Player.position.y > 7f);
	}

	[Fact]
	public void EPutsOnTheBlueMaskAndQTheWeaponMask()
	{
		Play("click Start", "1 E");
		Assert.Equal(MaskType.Blue, m_scene.PlayerMask.MaskType);
		Play("1 Q");
		Assert.Equal(MaskType.Red, m_scene.PlayerMask.MaskType);
	}

	[Theory]
	[InlineData(MaskType.Red, 1, 1.5f)]
	[InlineData(MaskType.Green, 3, 0.5f)]
	[InlineData(MaskType.Cyan, 1, 7f)]
	[InlineData(MaskType.Purple, 6, 1.5f)]
	[InlineData(MaskType.Blue, 0, 0f)]
	public void CastingThrowsTheWornMasksFireballsEachWithAFireSound(MaskType mask, int count, float reach)
	{
		Play("click Start");
		m_scene.PlayerMask.ActivateMask(mask);
		Play("1 Mouse0", "10");
		Assert.Equal(count, FireBalls.Length);
		Assert.All(FireBalls, f => Assert.True(f.transform.position.z > 1f + reach && f.GetComponent<AudioSource>() is { isPlaying: true, resource: not null }));
	}

	[Fact]
	public void AFireballIsGoneTwoSecondsAfterItHitsSomething()
	{
		Play("click Start", "1 Mouse0", "130");
		Assert.Single(FireBalls);
		Play("30");
		Assert.Empty(FireBalls);
	}

	[Fact]
	public void EverySpawnPointSpawnsAnEnemyFacingThePlayerFiveSecondsIntoTheRun()
	{
		Play("click Start", "245");
		Assert.Empty(Enemies);
		Play("10");
		Assert.Equal(3, Enemies.Length);
		Assert.All(Enemies, e => Assert.True(Facing(e) > 0.999f));
	}

	[Fact]
	public void SpawnTimersShrinkToNoLessThanTwoToFourSeconds()
	{
		// Pairs each enemy with the next one seen at the same spawn x and keeps only gaps ending
		// after 120 s.
		var gaps = RunFromEnemies().GroupBy(s => s.spawnPoint).SelectMany(g => g.Zip(g.Skip(1)))
			.Where(g => g.Second.time > 120f).Select(g => g.Second.time - g.First.time).ToList();
		Assert.NotEmpty(gaps);
		Assert.All(gaps, gap => Assert.InRange(gap, 1.99f, 4.03f));
	}

	[Fact]
	public void EnemiesTurnToAndMoveTowardThePlayerWhileTheRunRuns()
	{
		Play("click Start", "255");
		var enemy = Enemies.OrderBy(Distance).First();
		float distance = Distance(enemy);
		Play("50");
		Assert.Equal(distance - 1.2f, Distance(enemy), 0.05f);
		Play("50 D", "100");
		Assert.True(Facing(enemy) > 0.99f);
	}

	[Fact]
	public void AFireballKillsAnEnemyWhichDropsItsMaskAndIsRemovedThreeSecondsLater()
	{
		var enemy = KillNearestEnemy();
		Assert.Equal(1u, enemy.GetComponent<VisualEffect>().GetUInt("Kill"));
		Assert.True(enemy.GetComponent<AudioSource>().isPlaying);
		var mask = Assert.Single(DroppedMasks);
		Play("50");
		// 0.15 is half the mask's 0.3 box, so the mask rests on the ground, whose top is at y 0.
		Assert.Equal(0.15f, mask.transform.position.y, 0.001f);
		Play("95");
		Assert.Equal(3, Enemies.Length);
		Play("10");
		Assert.Equal(2, Enemies.Length);
		Play("90");
		Assert.Single(DroppedMasks);
		Play("10");
		Assert.Empty(DroppedMasks);
	}

	[Fact]
	public void WalkingIntoADroppedMaskPutsItOnAndTheDeadEnemyKillsNobody()
	{
		var enemy = KillNearestEnemy();
		var type = DroppedMasks.Single().MaskType;
		Assert.NotEqual(MaskType.Red, type);
		Play("80 W");
		Assert.Empty(DroppedMasks);
		Assert.Equal(type, m_scene.PlayerMask.MaskType);
		Play("1 E", "1 Q");
		Assert.Equal(type, m_scene.PlayerMask.MaskType);
		Play("30 W");
		Assert.True(Player.position.z > enemy.transform.position.z - 1f);
		Assert.StartsWith("menu off", Screen);
	}

	[Fact]
	public void EnemiesWearWeightedRandomMasksColouredThroughTheirEffect()
	{
		var masks = RunFromEnemies().Select(s => s.enemy.GetComponentInChildren<MagicMask>()).ToList();
		var mostWorn = masks.GroupBy(m => m.MaskType).OrderByDescending(g => g.Count()).Select(g => g.Key);
		Assert.Equal(new[] { MaskType.Red, MaskType.Green, MaskType.Cyan, MaskType.Purple }, mostWorn);
		foreach (var mask in masks)
		{
			m_scene.PlayerMask.ActivateMask(mask.MaskType);
			Assert.Equal(Look(m_scene.PlayerMask, "Mask Emission"), Look(mask, "Mask Emission"));
		}
	}

	[Theory]
	[InlineData(MaskType.Red, 1f, 0f, 0f, 4.1f)]
	[InlineData(MaskType.Green, 0f, 1f, 0f, 4.1f)]
	[InlineData(MaskType.Blue, 0f, 0f, 1f, 5.1f)]
	[InlineData(MaskType.Cyan, 0f, 1f, 1f, 3.5f)]
	[InlineData(MaskType.Purple, 65f / 255f, 0f, 1f, 4.1f)]
	public void EachMaskTypeHasItsColourAndExposure(MaskType type, float r, float g, float b, float exposure)
	{
		m_scene.PlayerMask.ActivateMask(type);
		// Emission is the colour scaled by 2 to the exposure; for 4.1 that is about 17.1.
		float intensity = MathF.Pow(2f, exposure);
		Assert.Equal(new Vector4(r, g, b, 1f), Look(m_scene.PlayerMask, "Mask Color"));
		Assert.Equal(new Vector4(r * intensity, g * intensity, b * intensity, 1f), Look(m_scene.PlayerMask, "Mask Emission"));
	}

	[Fact]
	public void AnEnemyTouchingThePlayerEndsTheRunAndStartBeginsANewOne()
	{
		// 600 frames is 12 s.
		Play("click Start", "600");
		Assert.StartsWith("menu RESTART | hud off | cursor None", Screen);
		Assert.True(Cursor.visible);
		Play("click Start", "1");
		Assert.Contains("hud 00:00", Screen);
		Assert.Empty(Enemies);
		Play("245");
		Assert.Empty(Enemies);
		Play("10");
		Assert.Equal(3, Enemies.Length);
	}

	[Fact]
	public void QuitEndsTheGame()
	{
		Play("click Quit");
		Assert.True(Application.quitRequested);
	}
}
