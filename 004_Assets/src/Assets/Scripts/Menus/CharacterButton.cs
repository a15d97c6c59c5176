/*
 * Button for one character slot. Init records team, character and unit, then looks up the unit's
 * abilities and hands the leader-spawning card to the child CardTab; the second overload takes the
 * cards from a supplied list instead of the account. A null unit shows the locked sprite instead.
 * Selected and Deselect report to OnSelect subscribers and broadcast a character event.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using DalleNia.Shared;
using DalleNia.State;
using UnityCommon.Singleton;
using DalleNia.Events;

namespace DalleNia.UI.Menus
{
	[UnityEngine.RequireComponent(typeof(UnityEngine.UI.Button))]
	public class CharacterButton : UnityEngine.MonoBehaviour
	{
		public Image icon;
		public Image frame;
		public Image leaderUpgrade;
		public Image supportUpgrade;

		[UnityEngine.SerializeField]
		private UnityEngine.Sprite lockedSprite;

		[UnityEngine.SerializeField]
		private CardTab cardtab;

		[UnityEngine.SerializeField, Sirenix.OdinInspector.ColorPalette("Glows")]
		private UnityEngine.Color[] rarityColors;

		private UnitStatic unitStatic;

		private bool _equipped;
		public int TeamId { get; private set; }
		public int CharacterId { get; private set; }

		public bool Equipped
		{
			get
			{
				return _equipped;
			}

			// Setting true disables the icon's Button and fades the icon to 40% alpha at once,
			// because the duration is 0; setting false restores full alpha and input.
			set
			{
				_equipped = value;

				this.icon.GetComponent<Button>().enabled = !_equipped;

				this.icon.CrossFadeAlpha(_equipped ? 0.4f : 1f, 0f, false);
			}
		}

		public delegate void OnSelectDelegate(CharacterButton button);
		public event OnSelectDelegate OnSelect;

		public UnitStatic staticData
		{
			get { return unitStatic; }
		}

		private void Start()
		{

		}

		public void Init(UnitStatic unit, int team, int character)
		{
			TeamId = team;

			CharacterId = character;

			unitStatic = unit;

			if (unit != null)
			{
				// Only this unit's abilities with nonzero level-0 energy count; a unit with none
				// makes Init throw.
				var abs = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where(x => x.gameData.unitId == (int)unit.unitId && x.gameData.Energy(0) != 0).ToArray();
				if (abs.Length == 0)
				{
					throw new Exception("Spawn Ability for " + unit.unitId + " does not exist");
				}

				icon.gameObject.SetActive(true);
				supportUpgrade.gameObject.SetActive(false);
				leaderUpgrade.gameObject.SetActive(false);

				for (int i = 0; i < abs.Length; i++)
				{
					SnapOn snap = null;
					bool unlocked = false;
					// Owned snap-ons keep the account's level and rarity; the rest fall back to a
					// level-0 SnapOn built from the ability id.
					if (AccountManager.Current.snapOns.ContainsKey((int)abs[i].abilityId))
					{
						snap = AccountManager.Current.snapOns[(int)abs[i].abilityId];
						unlocked = true;
					}
					else
					{
						snap = new SnapOn((int)abs[i].abilityId, 0);
					}

					var gameData = GameAbilityData.Get(snap.snapOnID, snap.level, snap.rarity);
					var id = GameAbilityData.SpawnLeader(gameData.attackType) ? gameData.unitId : gameData.ID;
					var tokenAmount = AccountManager.Current.GetTokenAmount(id, GameAbilityData.SpawnLeader(gameData.attackType));


					var tokensRequired = gameData.SnapOnTokensRequired();

					// Only leader-spawning cards are shown on the tab; the loop does not stop, so
					// if several match, the last one wins.
					if (GameAbilityData.SpawnLeader(gameData.attackType))
					{
						var viewData = SingletonScriptableObjectWithPath<StaticData>.Instance.ability(gameData.ID).viewData;
						cardtab.Init(gameData, viewData);
					}
				}
			}
			else
			{
				icon.gameObject.SetActive(true);
				icon.sprite = lockedSprite;
			}
		}

		public void Init(UnitStatic unit, int team, int character, List<CardData> cards)
		{
			TeamId = team;

			CharacterId = character;

			unitStatic = unit;

			if (unit != null)
			{
				icon.gameObject.SetActive(true);

				supportUpgrade.gameObject.SetActive(false);
				leaderUpgrade.gameObject.SetActive(false);

				foreach (CardData card in cards)
				{
					// Level and rarity come from the caller's list, not from the account.
					var gameData = GameAbilityData.Get((int)card.Id, card.Level, card.Rarity);

					if (GameAbilityData.SpawnLeader(gameData.attackType))
					{
						var id = GameAbilityData.SpawnLeader(gameData.attackType) ? gameData.unitId : gameData.ID;
						var tokenAmount = AccountManager.Current.GetTokenAmount(id, GameAbilityData.SpawnLeader(gameData.attackType));


						var tokensRequired = gameData.SnapOnTokensRequired();

						var viewData = SingletonScriptableObjectWithPath<StaticData>.Instance.ability(gameData.ID).viewData;
						cardtab.Init(gameData, viewData);

						break; // each unit should have one leader card
					}
				}
			}
			else
			{
				icon.gameObject.SetActive(true);
				icon.sprite = lockedSprite;
			}
		}


		public void Selected()
		{
			if (OnSelect != null)
				OnSelect(this);

			// Reads unitStatic.unitId, so it needs a prior Init with a non-null unit.
			SingletonBehaviour<EventManager>.Instance.Send(new DalleNia.Events.CharacterSelectedEvent(unitStatic.unitId));
		}

		public void Deselect()
		{
			// Listeners receive null to mean that nothing is selected.
			if (OnSelect != null)
				OnSelect(null);

			SingletonBehaviour<EventManager>.Instance.Send(new DalleNia.Events.CharacterDeselectedEvent(unitStatic.unitId));
		}
	}
}
