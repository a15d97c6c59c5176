/*
 * Runs the in-match HUD canvas: it binds to the UI camera, hides the player and enemy panels,
 * shows a timed status banner when sudden death starts, and handles pausing. Init decides, from
 * the tutorial flag and battle mode, whether the back button pauses the game or is locked, and
 * whether the pause button shows. Pausing freezes time and pushes a pause popup whose resume and
 * quit handlers send the unpause event or load the empty scene.
 */
using System;
using System.Collections;
using UnityCommon.Singleton;
using UnityEngine;

public class InGameHud : MonoBehaviour
{
	public DalleNia.PlayerUI playerUI;

	public DalleNia.PlayerUI enemyUI;

	public GameObject pauseButton;

	public TMPro.TMP_Text statusText;

	public Animator statusTextAnimator;

	public bool showDamageNumbers = true;

	public bool showHealthBars = true;

	public float cameraVal;

	private static Action afx;

	private void Start()
	{
		GetComponent<Canvas>().worldCamera = UnityCommon.Singleton.SingletonBehaviour<DalleNia.UI.UICamera>.Instance.Camera;
		if (this.playerUI != null)
		{
			// Panels start hidden; nothing in this class sets them active again.
			this.playerUI.gameObject.SetActive(false);
		}
		if (this.enemyUI != null)
		{
			this.enemyUI.gameObject.SetActive(false);
		}
		// Paired with the Unsubscribe in OnDestroy.
		UnityCommon.Singleton.SingletonBehaviour<DalleNia.EventManager>.Instance.Subscribe<DalleNia.Events.SuddenDeathStartedEvent>(new DalleNia.EventManager.EventDelegate<DalleNia.Events.SuddenDeathStartedEvent>(this.SuddenDeathStarted));
	}

	private void OnDestroy()
	{
		// Exists is checked so teardown does not go through Instance for a singleton that is no
		// longer there.
		if (UnityCommon.Singleton.SingletonBehaviour<DalleNia.EventManager>.Exists)
		{
			UnityCommon.Singleton.SingletonBehaviour<DalleNia.EventManager>.Instance.Unsubscribe<DalleNia.Events.SuddenDeathStartedEvent>(new DalleNia.EventManager.EventDelegate<DalleNia.Events.SuddenDeathStartedEvent>(this.SuddenDeathStarted));
		}
		if (UnityCommon.Singleton.SingletonBehaviour<DalleNia.UI.UIManager>.Exists)
		{
			// Undoes either branch of Init: the lock for tutorial or arena games and the
			// registration otherwise.
			DalleNia.UI.UIManager.BackButtonHelper.Unlock();
			DalleNia.UI.UIManager.BackButtonHelper.Unregister(new Action(this.PauseGame));
		}
	}

	public void Init()
	{
		// The back button pauses only outside tutorials and arena battles; in those it is locked
		// instead.
		if (!UnityCommon.Singleton.SingletonBehaviour<DalleNia.Tutorial.TutorialManager>.Instance.TutorialActive() && DalleNia.GameManager_Local.Instance.GetCurrentGameState().battleMode != DalleNia.State.GameState.BattleMode.ARENA)
		{
			DalleNia.UI.UIManager.BackButtonHelper.Register(new Action(this.PauseGame), base.gameObject);
		}
		else
		{
			DalleNia.UI.UIManager.BackButtonHelper.Lock();
		}
		if (this.pauseButton != null)
		{
			// Same condition as above, so the pause button shows exactly when the back button
			// pauses.
			this.pauseButton.SetActive(!UnityCommon.Singleton.SingletonBehaviour<DalleNia.Tutorial.TutorialManager>.Instance.TutorialActive() && DalleNia.GameManager_Local.Instance.GetCurrentGameState().battleMode != DalleNia.State.GameState.BattleMode.ARENA);
		}
		if (this.playerUI != null)
		{
			this.playerUI.Init();
		}
		if (this.enemyUI != null)
		{
			this.enemyUI.Init();
		}
	}

	private void SuddenDeathStarted(DalleNia.Events.SuddenDeathStartedEvent e)
	{
		base.StartCoroutine(this.SuddenDeathAnimCo());
	}

	private IEnumerator SuddenDeathAnimCo()
	{
		this.PlayText((DalleNia.LocalizedString)"SUDDEN_DEATH");
		// WaitForSeconds follows Time.timeScale, so a pause during these two seconds holds the
		// banner up.
		yield return new WaitForSeconds(2f);
		this.HideText();
		yield break;
	}

	public void PauseGame()
	{
		// Ignored during tutorials.
		if (UnityCommon.Singleton.SingletonBehaviour<DalleNia.Tutorial.TutorialManager>.Instance.TutorialActive())
		{
			return;
		}
		UnityCommon.Singleton.SingletonBehaviour<DalleNia.EventManager>.Instance.Send<DalleNia.Events.RoundPauseEvent>(new DalleNia.Events.RoundPauseEvent(true));
		// This class sets time scale back to 1 only in QuitGame; the resume handler below sends
		// just the unpause event.
		Time.timeScale = 0f;
		DalleNia.UI.Popups.States.PauseGamePopupState pausePopupState = new DalleNia.UI.Popups.States.PauseGamePopupState();
		pausePopupState.OnQuit += new Action(this.QuitGame);
		pausePopupState.OnResume += delegate()
		{
			UnityCommon.Singleton.SingletonBehaviour<DalleNia.EventManager>.Instance.Send<DalleNia.Events.RoundPauseEvent>(new DalleNia.Events.RoundPauseEvent(false));
		};
		UnityCommon.Singleton.SingletonBehaviour<DalleNia.UI.PopupManager>.Instance.PushPopup(pausePopupState, null);
	}

	public void PlayText(DalleNia.LocalizedString text)
	{
		// The text is set before the In flag is raised, so the banner animates in with the new
		// string.
		this.statusText.text = (string)text;
		this.statusTextAnimator.SetBool("In", true);
	}

	public void HideText()
	{
		this.statusTextAnimator.SetBool("In", false);
	}

	public void QuitGame()
	{
		UnityCommon.Singleton.SingletonBehaviour<DalleNia.UI.UIManager>.Instance.LoadScene("Empty");
		// Time scale is reset after the scene load is requested, undoing the freeze from
		// PauseGame.
		Time.timeScale = 1f;
	}
}
