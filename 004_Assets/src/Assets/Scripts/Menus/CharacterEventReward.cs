/*
 * Toggle for picking one character as an event reward. Init sets the unit, loads its event token
 * sprite and joins a toggle group. Every toggle change then passes the unit to the callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using DalleNia.State;
using DLC;

namespace DalleNia.UI.Menus
{
	[RequireComponent(typeof(Toggle))]
	public class CharacterEventReward : MonoBehaviour
	{
		[SerializeField]
		Image characterIcon;

		UnitName unitId;

		System.Action<UnitName> SelectCharacter;

		void Start()
		{
			GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
			{
				// value is ignored, so turning the toggle off also reports the unit.
				OnToggleCharacter(unitId);
			});
		}

		void Update()
		{
		}

		public void Init(UnitName unitId, ToggleGroup tg, System.Action<UnitName> callback)
		{
			this.unitId = unitId;

			var unitData = StaticData.Instance.allUnits.GetUnitAvatarData((int)unitId);

			if (unitData.eventTokenSprite != null)
			{
				DalleNiaCaching.tokens.Get(unitData.eventTokenSprite)
					.Then(spr =>
					{
						characterIcon.sprite = spr;
					});
			}

			GetComponent<Toggle>().group = tg;

			// Callbacks accumulate across repeated Init calls.
			if (callback != null)
				SelectCharacter += callback;
		}

		private void OnToggleCharacter(UnitName unitId)
		{
			if (SelectCharacter != null)
				SelectCharacter(unitId);
		}
	}
}
