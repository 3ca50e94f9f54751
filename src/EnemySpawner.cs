/*
 * Spawns enemy prefabs from every child transform of this object, each child keeping its own
 * countdown. After each spawn the wait at that point shrinks until it bottoms out. GameManager
 * switches spawning on and off through SetSpawnerEnabled. CleanUpEnemies destroys every enemy
 * spawned so far, resets all countdowns and turns spawning back on. Spawning needs
 * GameManager.Instance.Player, because each new enemy is turned to face it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
	/// <summary>
	/// Holds the countdown state of one spawn point: the seconds left until its next spawn, and the
	/// current bounds for the next random wait.
	/// </summary>
	[System.Serializable]
	private class Helper
	{
		public Transform SpawnLocation;
		public float SpawnTimer;
		public float MinSpawnTime;
		public float MaxSpawnTime;
	}

	private static EnemySpawner instance;

	[SerializeField] private GameObject m_enemyPrefab;
	[SerializeField] private Transform m_enemyParent;
	/// <summary>
	/// Awake replaces this list with one entry per child transform, so any serialized contents are
	/// discarded.
	/// </summary>
	[SerializeField] private List<Helper> m_spawnLocations;

	private bool m_isSpawning;
	/// <summary>
	/// Holds every enemy ever spawned since the last cleanup, including ones already destroyed by a
	/// fireball.
	/// </summary>
	private List<GameObject> m_enemies;

	public static EnemySpawner Instance => instance;

	public void SetSpawnerEnabled(bool isEnabled)
	{
		m_isSpawning = isEnabled;
	}

	public void CleanUpEnemies()
	{
		StartCoroutine(CleanUp());
	}

	private IEnumerator CleanUp()
	{
		m_isSpawning = false;

		for (int i = 0; i < m_enemies.Count; i++)
		{
			Destroy(m_enemies[i]);
		}
		m_enemies.Clear();

		// A fresh run gets its first spawn after 5 seconds, against 2 seconds at startup, and the
		// 15–30 second bounds start over.
		foreach (var loc in m_spawnLocations)
		{
			loc.SpawnTimer = 5f;
			loc.MinSpawnTime = 15f;
			loc.MaxSpawnTime = 30f;
		}


		m_isSpawning = true;

		yield return null;
	}

	private void Awake()
	{
		instance = this;

		m_spawnLocations = new List<Helper>();
		m_enemies = new List<GameObject>();
		for (int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i);
			m_spawnLocations.Add(new Helper() { SpawnLocation = child, SpawnTimer = 2f, MinSpawnTime = 15f, MaxSpawnTime = 30f });
		}
	}

	private void Update()
	{
		if (!m_isSpawning)
			return;

		for (int i = 0; i < m_spawnLocations.Count; i++)
		{
			SpawnLogic(m_spawnLocations[i]);
		}
	}

	private void SpawnLogic(Helper spawner)
	{
		spawner.SpawnTimer -= Time.deltaTime;
		if (spawner.SpawnTimer < 0f)
		{
			SpawnEnemy(spawner.SpawnLocation);
			// The next wait is drawn before the bounds shrink by 20%. Starting from 15/30, the
			// bounds go to 12/24, then 9.6/19.2, and so on, until the clamps hold them at a floor
			// of 2 and 4 seconds.
			spawner.SpawnTimer = Random.Range(spawner.MinSpawnTime, spawner.MaxSpawnTime);
			spawner.MinSpawnTime *= 0.8f;
			spawner.MaxSpawnTime *= 0.8f;
			if (spawner.MinSpawnTime < 2f)
			{
				spawner.MinSpawnTime = 2f;
			}
			if (spawner.MaxSpawnTime < 4f)
			{
				spawner.MaxSpawnTime = 4f;
			}
		}
	}

	private void SpawnEnemy(Transform location)
	{
		GameObject go = Instantiate(m_enemyPrefab, m_enemyParent);

        Vector3 directionToPlayer = GameManager.Instance.Player.transform.position - location.position;
        // This uses the same fixed 0.5 upward tilt as EnemyCube.FollowPlayer, so a new enemy
        // starts already facing the player.
        directionToPlayer.y = 0.5f;

        Quaternion targetRotation = Quaternion.LookRotation(directionToPlayer, Vector3.up);

        go.transform.SetPositionAndRotation(location.position, targetRotation);

		go.SetActive(true);
		m_enemies.Add(go);
	}
}
