/*
 * Runs the session as a singleton. It owns the elapsed-time display, pausing on Escape, starting
 * or resuming play, and ending the run when the player dies. m_runGame marks a run in progress and
 * m_runTimer marks active play. Their combination lets StartOrContinue tell a resume after a pause
 * apart from a fresh start after death or at launch. Pausing and ending both hand control to
 * MenuManager and switch off EnemySpawner.
 */
using UnityEngine;
using TMPro;


public class GameManager : MonoBehaviour
{
	[SerializeField] private TMP_Text m_timer;

	private static GameManager instance;
	private PlayerMovement m_player;
	private float m_currentTimer;
	private bool m_runTimer, m_runGame;

	public static GameManager Instance => instance;

	public PlayerMovement Player => m_player;

    public bool RunTimer => m_runTimer;

    private void Awake()
	{
        Application.runInBackground = true;

        instance = this;
		// Player is found once here, and EnemyCube and EnemySpawner read it every frame.
		m_player = FindFirstObjectByType<PlayerMovement>();
	}

	private void Update()
	{
		// Escape only pauses during a run, so pressing it on the restart menu does nothing.
		if (Input.GetKeyDown(KeyCode.Escape) && m_runGame)
		{
            m_runTimer = false;
			m_player.SetPlayerActive(false);
			MenuManager.Instance.OpenMenu("CONTINUE");
			EnemySpawner.Instance.SetSpawnerEnabled(false);
		}

        if (m_runTimer)
            m_currentTimer += Time.deltaTime;

        ShowTimer();
    }

    private void ShowTimer()
    {
        // For 125.7 seconds, minutes is 2 and seconds is 5, which shows as "02:05".
        int minutes = Mathf.FloorToInt(m_currentTimer / 60f);
        int seconds = Mathf.FloorToInt(m_currentTimer - minutes * 60f);

        string minute = minutes.ToString();
        if (minutes < 10)
        {
            minute = "0" + minutes.ToString();
        }

        string second = seconds.ToString();
        if (seconds < 10)
        {
            second = "0" + seconds.ToString();
        }

        m_timer.text = minute + ":" + second;
    }

	public void StartOrContinue()
	{
		m_player.SetPlayerActive(true);
        m_runTimer = true;

		// After a pause the run resumes with its enemies and timer intact. Otherwise
		// CleanUpEnemies wipes the field, restarts spawning itself and the timer is reset to zero.
		if (m_runGame)
			EnemySpawner.Instance.SetSpawnerEnabled(true);
		else
		{
			EnemySpawner.Instance.CleanUpEnemies();
			m_currentTimer = 0f;
		}

		m_runGame = true;
	}

	public void KillPlayer()
	{
        m_runTimer = false;
		// Clearing m_runGame makes the next StartOrContinue a fresh run rather than a resume.
		m_runGame = false;
		m_player.SetPlayerActive(false);
		MenuManager.Instance.OpenMenu("RESTART");
		EnemySpawner.Instance.SetSpawnerEnabled(false);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
	}
}
