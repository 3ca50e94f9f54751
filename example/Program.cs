using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.VFX;
using Object = UnityEngine.Object;

var scene = new GameScene();
Console.WriteLine(scene.Screen());
// Stops at end of input or once a script asks to quit; an unreadable line is echoed with a prefix
// and the scene is not advanced.
for (string line; !Application.quitRequested && (line = Console.ReadLine()) != null;)
	Console.WriteLine(!scene.Play(line) ? "cannot read: " + line : Application.quitRequested ? "quit" : scene.Screen());

public class GameScene
{
	public readonly GameObject Player;
	private readonly GameObject m_menu, m_hud;
	private readonly Button m_startButton, m_quitButton;
	private readonly TMP_Text m_timer;
	public readonly MagicMask PlayerMask;

	public GameScene()
	{
		// Fixes number formatting and parsing to a dot decimal separator, so x= and y= values and
		// the F1 numbers in Screen read the same on every machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Clears the engine's static lists, time, input and random seed, so each new scene, such
		// as one per test, starts from the same state.
		Engine.Reset();

		var ground = Place(y: -0.5f);
		ground.layer = 10;
		// A collider with no Rigidbody makes this box a floor for the stub's falling bodies; its
		// top is at y 0.
		ground.AddComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);

		var fireBall = Place();
		// Kept inactive as a template: FindObjectsOfType skips inactive objects, so it gets no
		// Awake or Update and takes no part in collisions.
		fireBall.SetActive(false);
		fireBall.tag = "FireBall";
		fireBall.AddComponent<Rigidbody>().mass = 0.1f;
		fireBall.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
		Add<FireBall>(fireBall, "m_fireSounds", new List<AudioResource> { new AudioResource(), new AudioResource(), new AudioResource() },
			"m_audioSource", fireBall.AddComponent<AudioSource>());

		Player = Place(y: 0.5f);
		Player.tag = "Player";
		Player.AddComponent<Rigidbody>();
		Player.AddComponent<BoxCollider>();
		// Place takes world coordinates, so on the player at y 0.5 the mask sits at local offset
		// (0, 0.3, 0.5).
		PlayerMask = Mask(Player, 0f, 0.8f, 0.5f);
		Add<PlayerMovement>(Player, "m_fireballPrefab", fireBall, "m_mask", PlayerMask);

		var enemy = Place();
		enemy.SetActive(false);
		enemy.AddComponent<BoxCollider>();
		enemy.AddComponent<Rigidbody>().isKinematic = true;
		// Created before the mask, so the cube is child 0, which Screen and the tests check to
		// tell a living enemy.
		var cube = Place(enemy);
		var enemyMask = Mask(enemy, 0f, 0.3f, 0.6f);
		enemyMask.gameObject.layer = 9;
		Add<EnemyCube>(enemy, "m_enemyEffect", enemy.AddComponent<VisualEffect>(), "m_mask", enemyMask, "m_cube", cube,
			"m_audioSource", enemy.AddComponent<AudioSource>());

		var enemies = Place();
		var spawner = Place();
		Place(spawner, 0f, 0.5f, 8f);
		Place(spawner, 15f, 0.5f, 15f);
		Place(spawner, -15f, 0.5f, 15f);
		Add<EnemySpawner>(spawner, "m_enemyPrefab", enemy, "m_enemyParent", enemies.transform);

		m_hud = Place();
		m_hud.SetActive(false);
		m_timer = Place(m_hud).AddComponent<TMP_Text>();
		m_menu = Place();
		m_startButton = Place(m_menu).AddComponent<Button>();
		Place(m_startButton.gameObject).AddComponent<TMP_Text>().text = "START";
		m_quitButton = Place(m_menu).AddComponent<Button>();
		var managers = Place();
		Add<GameManager>(managers, "m_timer", m_timer);
		Add<MenuManager>(managers, "m_menu", m_menu, "m_startButton", m_startButton, "m_quitButton", m_quitButton, "m_hud", m_hud);

		// Runs Awake, Start and one Update for every active script, so the first Screen already
		// shows their setup.
		Engine.Step();
	}

	private static GameObject Place(GameObject parent = null, float x = 0f, float y = 0f, float z = 0f)
	{
		var go = new GameObject();
		// The parent is set before the position so that x, y and z are world coordinates.
		go.transform.SetParent(parent?.transform);
		go.transform.position = new Vector3(x, y, z);
		return go;
	}

	/// <summary>
	/// Takes alternating field names and values and sets private instance fields declared on T
	/// itself; a name that is not such a field gives null from GetField and throws.
	/// </summary>
	private static T Add<T>(GameObject go, params object[] fieldsAndValues) where T : Component, new()
	{
		var component = go.AddComponent<T>();
		for (int i = 0; i < fieldsAndValues.Length; i += 2)
			typeof(T).GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, fieldsAndValues[i + 1]);
		return component;
	}

	private static MagicMask Mask(GameObject wearer, float x, float y, float z)
	{
		var mask = Place(wearer, x, y, z);
		var box = mask.AddComponent<BoxCollider>();
		box.size = new Vector3(0.3f, 0.3f, 0.3f);
		// The disabled collider leaves the mask out of the stub's collisions and raycasts until it
		// is enabled.
		box.enabled = false;
		var rb = mask.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		return Add<MagicMask>(mask, "m_maskEffect", mask.AddComponent<VisualEffect>(), "m_collider", box, "m_rb", rb);
	}

	public bool Play(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// A click reports success even when its button is hidden; in that case it does nothing.
		var button = words is ["click", "Start"] ? m_startButton : words is ["click", "Quit"] ? m_quitButton : null;
		if (button != null && button.gameObject.activeInHierarchy)
			button.onClick.Invoke();
		if (button != null)
			return true;

		float x = 0f, y = 0f;
		// Words after the frame count are either x=/y= mouse values, captured into x and y as the
		// filter runs, or key names; "10 W x=450" holds W and mouse x 450 for 10 frames.
		// Enum.IsDefined rejects number words such as "3", which Enum.TryParse accepts.
		var keys = words.Skip(1).Where(w => !(w.StartsWith("x=") && float.TryParse(w[2..], out x) || w.StartsWith("y=") && float.TryParse(w[2..], out y))).ToList();
		if (words.Length == 0 || !int.TryParse(words[0], out int frames) || !keys.All(k => Enum.TryParse(k, out KeyCode key) && Enum.IsDefined(key)))
			return false;
		// Hold replaces the held set, so a key counts as newly pressed only on the first frame of
		// a line that holds it after a line that did not.
		Input.Hold(keys.Select(Enum.Parse<KeyCode>), x, y);
		for (int i = 0; i < frames; i++)
			Engine.Step();
		return true;
	}

	public string Screen()
	{
		Vector3 p = Player.transform.position, e = Player.transform.rotation.eulerAngles;
		// An enemy counts as alive while its first child is active; the tuples sort by distance,
		// then mask type, so the nearest comes first.
		var alive = Object.FindObjectsOfType<EnemyCube>().Where(c => c.transform.GetChild(0).gameObject.activeSelf)
			.Select(c => ((c.transform.position - p).magnitude, c.GetComponentInChildren<MagicMask>().MaskType)).Order().ToList();
		return $"menu {(m_menu.activeSelf ? m_startButton.GetComponentInChildren<TMP_Text>().text : "off")} | hud {(m_hud.activeSelf ? m_timer.text : "off")}"
			+ $" | cursor {Cursor.lockState} | player {p.x:F1} {p.y:F1} {p.z:F1} yaw {MathF.Round(e.y) % 360f + 0f} pitch {MathF.Round(e.x > 180f ? e.x - 360f : e.x) + 0f}"
			+ $" | mask {PlayerMask.MaskType} | enemies {alive.Count}{(alive.Count > 0 ? $" nearest {alive[0].magnitude:F1} {alive[0].MaskType}" : "")}"
			+ $" | fireballs {Object.FindObjectsOfType<FireBall>().Length} | masks {Object.FindObjectsOfType<MagicMask>().Count(m => m.transform.parent == null)}";
	}
}
