/*
 * Runs a scene-persistent loading door as a singleton. CloseDoor and OpenDoor drive an Animator
 * and return promises that resolve once the close or open animation state has ended and a
 * LoadingScreenDoorEvent has been sent. Optional string keys are reference-counted, so the door
 * reopens only after every key that closed it has been released. While closed it raises Unity's
 * async texture-upload budget and shows a random tip.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Localization;
using RSG;
using DalleNia.Events;
using DalleNia.Tutorial;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DalleNia.UI
{
	public class LoadingScreen : SingletonBehaviour<LoadingScreen>
	{
		[SerializeField]
		private TMP_Text tipLabel;
		[SerializeField]
		private GameObject tipObj;
		[SerializeField]
		[MTFKey(typeof(string))]
		private List<string> tipIds;
		[SerializeField] private AudioClipRef doorOpenSfx;
		[SerializeField] private AudioClipRef doorCloseSfx;
		public bool IsClosed => isClosed;
		private bool isClosed = false;
		private Animator anim;
		/// <summary>
		/// Per-key count of outstanding CloseDoor calls; a key is removed when its count drops to
		/// 0.
		/// </summary>
		private Dictionary<string, int> lockStates = new Dictionary<string, int>();

		private void Awake()
		{
			DontDestroyOnLoad(this.gameObject);
			this.anim = this.GetComponent<Animator>();
		}

		private void SetupTip()
		{
			var tutorialCompleted = TutorialManager.Instance.HasInitialTutorialBeenCompleted();
			if(tutorialCompleted)
			{
				this.tipObj.SetActive(true);
				// Random.Range with ints excludes the upper bound, so any index into tipIds can be
				// picked; an empty list would throw here.
				this.tipLabel.text = this.tipIds[UnityEngine.Random.Range(0, this.tipIds.Count)].Localize_Get();
			}
			else
			{
				this.tipObj.SetActive(false);
			}
			
		}

		/// <summary>
		/// Repeated calls while already closed only add to the key count and resolve at once.
		/// </summary>
		public IPromise CloseDoor(string key = null)
		{
			if (key != null)
			{
				if (!this.lockStates.ContainsKey(key))
					this.lockStates.Add(key, 0);
				this.lockStates[key]++;
			}
			var p = new Promise();
			if (this.isClosed)
			{
				p.Resolve();
				return p;
			}
			if(SingletonBehaviour<TooltipManager>.Exists) TooltipManager.Instance.RemoveAllTooltips();
			this.SetupTip();
			this.isClosed = true;
			// A larger upload time slice and buffer while the door hides the screen; OpenDoor sets
			// them back to 2 and 4.
			QualitySettings.asyncUploadTimeSlice = 4;
			QualitySettings.asyncUploadBufferSize = 16;
			this.anim.SetTrigger("close");
			SFXManager.Instance.PlayOneShot(doorCloseSfx);
			this.StartCoroutine(this.WaitForAnimation(p));
			return p;
		}

		/// <summary>
		/// For example, after CloseDoor("a") and CloseDoor("b"), OpenDoor("a") resolves at once but
		/// leaves the door shut until OpenDoor("b"). A null key also cannot open while any key is
		/// held.
		/// </summary>
		public IPromise OpenDoor(string key = null)
		{
			if(key != null && this.lockStates.ContainsKey(key))
			{
				this.lockStates[key]--;
				if (this.lockStates[key] <= 0)
					this.lockStates.Remove(key);
			}
			var p = new Promise();
			if (!this.isClosed || this.lockStates.Count > 0)
			{
				p.Resolve();
				return p;
			}
			this.isClosed = false;
			QualitySettings.asyncUploadTimeSlice = 2;
			QualitySettings.asyncUploadBufferSize = 4;
			this.anim.SetTrigger("open");
			SFXManager.Instance.PlayOneShot(doorOpenSfx);
			this.StartCoroutine(this.WaitForAnimation(p, true));
			return p;
		}

		private IEnumerator WaitForAnimation(Promise promise = null, bool opened = false)
		{
			// Skips a frame so the trigger has moved the Animator into the Open or Close state
			// before polling.
			yield return null;
			while (this.anim.GetCurrentAnimatorStateInfo(0).IsName(opened ? "Open" : "Close"))
				yield return null;
			EventManager.Instance.Send(new LoadingScreenDoorEvent(opened));
			promise.Resolve();
			yield break;
		}
	}
}
