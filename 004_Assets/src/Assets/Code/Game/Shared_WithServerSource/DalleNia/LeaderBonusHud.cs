/*
 * Drives a leader-bonus indicator through three states, each shown by toggling child objects:
 * locked, enabled (charging, with a spinning glow and a radial fill) and active. Init attaches a
 * tooltip built from static leader-bonus data and picks the starting state, and UpdateTimer then
 * feeds charge progress, switching to active once the fill reaches one.
 */
using DalleNia.State;
using DalleNia.Tooltips;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia
{
	public class LeaderBonusHud : MonoBehaviour
	{
		public void Init(AbilityId captainAbility, GameLeaderBonusData lbd)
		{
			if (lbd != null)
			{
				LeaderBonusStatic data = SingletonScriptableObjectWithPath<StaticData>.Instance.allLeaderBonuses.Get(lbd.ID);
				DalleNiaTooltip.AddTooltip(base.gameObject, (LocalizedString)data.Description, (LocalizedString)data.leaderBonusId.ToString());
			}
			// With no captain ability the bonus starts active; otherwise it starts charging. A
			// null bonus leaves the state untouched.
			if (captainAbility == AbilityId.NONE && lbd != null)
			{
				this.SetState(LeaderBonusHud.State.ACTIVE);
			}
			else if (lbd != null)
			{
				this.SetState(LeaderBonusHud.State.ENABLED);
			}
		}

		private void Start()
		{
			this.fillImage.fillAmount = 0f;
		}

		private void Update()
		{
			if (this.state == LeaderBonusHud.State.ENABLED)
			{
				// Turns by a fixed 10 degrees each frame, so spin speed follows frame rate.
				this.chargingGlowObj.transform.Rotate(Vector3.back * 10f);
			}
		}

		public void SetState(LeaderBonusHud.State state)
		{
			// Repeat calls with the current state return here, so each UpdateTimer call below one
			// does not zero the fill it just set.
			if (this.state == state)
			{
				return;
			}
			// Everything is hidden first, so each case only switches on its own objects.
			this.lockedObj.SetActive(false);
			this.chargeObj.SetActive(false);
			this.chargingGlowObj.SetActive(false);
			this.activeObj.SetActive(false);
			switch (state)
			{
			case LeaderBonusHud.State.LOCKED:
				this.lockedObj.SetActive(true);
				break;
			case LeaderBonusHud.State.ENABLED:
				this.lockedObj.SetActive(false);
				this.chargeObj.SetActive(true);
				this.chargingGlowObj.SetActive(true);
				this.fillImage.fillAmount = 0f;
				break;
			case LeaderBonusHud.State.ACTIVE:
				this.lockedObj.SetActive(false);
				this.chargeObj.SetActive(false);
				this.chargingGlowObj.SetActive(false);
				this.activeObj.SetActive(true);
				break;
			}
			this.state = state;
		}

		public void UpdateTimer(float amount)
		{
			// Clamped at 1: 1.3 becomes 1 and switches to ACTIVE, while 0.4 keeps or sets ENABLED.
			this.fillImage.fillAmount = Mathf.Min(amount, 1f);
			if (this.fillImage.fillAmount == 1f)
			{
				this.SetState(LeaderBonusHud.State.ACTIVE);
			}
			else
			{
				this.SetState(LeaderBonusHud.State.ENABLED);
			}
		}

		[SerializeField]
		private GameObject lockedObj;

		[SerializeField]
		private GameObject chargeObj;

		[SerializeField]
		private GameObject chargingGlowObj;

		[SerializeField]
		private GameObject activeObj;

		[SerializeField]
		private Image fillImage;

		/// <summary>
		/// Defaults to LOCKED, the first enum value, so SetState(LOCKED) on a fresh instance
		/// returns early without showing the locked object.
		/// </summary>
		private LeaderBonusHud.State state;

		public enum State
		{
			LOCKED,
			ENABLED,
			ACTIVE
		}
	}
}
