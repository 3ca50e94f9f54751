/*
 * Shows and hides the menu and the HUD as a singleton. The start button's label is reused, so the
 * same button reads CONTINUE after a pause and RESTART after a death. Clicking it hands control to
 * GameManager.StartOrContinue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuManager : MonoBehaviour
{
	private static MenuManager instance;

	[SerializeField] private GameObject m_menu;
	[SerializeField] private Button m_startButton;
	[SerializeField] private Button m_quitButton;
    [SerializeField] private GameObject m_hud;

    public static MenuManager Instance => instance;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		m_startButton.onClick.AddListener(OnStartClick);
		m_quitButton.onClick.AddListener(() => Application.Quit());	
	}

	public void OpenMenu(string btnText)
	{
		// The label is display only, and GameManager decides on its own whether this is a resume
		// or a restart.
		m_startButton.GetComponentInChildren<TMP_Text>().text = btnText;
		m_menu.SetActive(true);
        m_hud.SetActive(false);
	}

	private void OnStartClick()
	{
		m_menu.SetActive(false);
        m_hud.SetActive(true);
		GameManager.Instance.StartOrContinue();
	}
}
