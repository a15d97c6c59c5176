/*
 * Row of three mod buttons for one character. Awake creates the buttons once, making the first the
 * leader button and the rest support buttons, and LoadMods reuses them on every load. LoadMods
 * maps each of the unit's abilities with nonzero level-0 energy onto a button, locked or unlocked
 * from account data, and wires drag handlers only to unlocked buttons. While one card is dragged,
 * BeginDragCards, DragCards and DropCards move the other buttons with it and relay each step to
 * the row's own actions. Unlock makes a locked button draggable and forwards it through OnUnlock.
 */
using System;
using System.Collections.Generic;
using DalleNia.Shared;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using System.Linq;
using DalleNia.State;

namespace DalleNia.UI.Menus
{
	public class CharacterButtonListItem : MonoBehaviour
	{
		// Events

		public event Action<CharacterButtonListItem> OnSelect;

		public Action<ModButton> OnBeginDrag;

		public Action<ModButton> OnDrag;

		public Action<ModButton> OnDrop;

		public Action<ModButton> OnUnlock;

		public int LeaderId { get; private set; }

        [SerializeField]
		private GameObject dropAreaObj;

		[SerializeField]
		private GameObject inUseObj;

		public bool Locked { get; private set; }
		public bool BeingUsed { get; private set; }
		public UnitStatic UnitStaticData { get; private set; }
		public int CharacterId { get; private set; }


		public RectTransform modButtonRoot;

		public GameObject modButtonPrefab;

		[NonSerialized]
		public ModButton leaderButton;

		[NonSerialized]
		public List<ModButton> supportButtons = new List<ModButton>();

		public Image backgroundTab;
		public Image backgroundTabValid;
		public Image backgroundTabInvalid;

		/// <summary>
		/// Buttons filled by the latest LoadMods; Disable, SetInUse, SetIsNew and the drag handlers
		/// act on this list.
		/// </summary>
		private List<ModButton> modButtons = new List<ModButton>();

		private void Awake()
		{
			// instantiate mod buttons

			for (int i = 0; i < 3; i++)
			{
				// Index 0 becomes leaderButton, and indexes 1 and 2 become the supportButtons.
				var modButtonObj = UnityEngine.Object.Instantiate(modButtonPrefab, modButtonRoot);

                var modButton = modButtonObj.GetComponent<ModButton>();

                modButton.transform.localPosition = Vector3.zero;

				if (i == 0)
					leaderButton = modButton;
				else
					supportButtons.Add(modButton);

			}

            backgroundTabInvalid.gameObject.SetActive(false);
            backgroundTabValid.gameObject.SetActive(false);
			dropAreaObj.gameObject.SetActive(false);
        }

		public void Init(UnitStatic unit, int team, int character, bool inUse = false, bool locked = false)
		{
			UnitStaticData = unit;

			Locked = locked;

			BeingUsed = inUse;

			LoadMods(unit);
		}

		public void LoadMods(UnitStatic unit)
		{
			// Only the list is cleared; the three button objects are kept and re-initialized
			// below.
			modButtons.Clear();

			var abs = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where(x => x.gameData.unitId == (int)unit.unitId
				 && x.gameData.Energy(0) != 0).ToArray();

			int supportButtonsUsed = 0;

			for (int i = 0; i < abs.Length; i++)
			{
				ModButton mod = null;

				// setup leader ability

				if (GameAbilityData.SpawnLeader(abs[i].gameData.attackType))
				{
					LeaderId = abs[i].gameData.unitId;

					mod = leaderButton;
				}
				else
				{
					// Non-leader abilities take support buttons in the order they appear in the
					// static list.
					mod = supportButtons[supportButtonsUsed];

					supportButtonsUsed++;
				}

                // Without an account entry for the character, every ability shows as a locked
                // level-0 card.
                if (unit && AccountManager.Current.Characters.ContainsKey((UnitName)unit.gameData.ID))
                {
                    SnapOn snap = null;

					bool unlocked = false;

					// try to grab config of mod

					if (AccountManager.Current.Characters[(UnitName)unit.gameData.ID].unlocked)
					{
						snap = AccountManager.Current.snapOns[(int)abs[i].abilityId];

						unlocked = true;
					}
					else
					{
						snap = new SnapOn((int)abs[i].abilityId, 0);
					}

					var gameData = GameAbilityData.Get(snap.snapOnID, snap.level, snap.rarity);

					// The last argument is the locked flag, which is true when the character is
					// not unlocked.
					mod.Init(gameData, 0, (int)unit.unitId, i, (unlocked == false ? true : false));

					// only draggable if unlocked
					if (unlocked)
					{
						// Removing each handler before adding it keeps exactly one subscription
						// when LoadMods runs again through Refresh.
						mod.OnBeginDrag -= BeginDragCards;
						mod.OnDrag -= DragCards;
						mod.OnDrop -= DropCards;

						mod.OnBeginDrag += BeginDragCards;
						mod.OnDrag += DragCards;
						mod.OnDrop += DropCards;
					}
					else
					{
						mod.OnUnlock -= Unlock;
						mod.OnUnlock += Unlock;
					}

					mod.gameObject.SetActive(true);
                }
                else
                {
                    var snap = new SnapOn((int)abs[i].abilityId, 0);

                    var gameData = GameAbilityData.Get(snap.snapOnID, snap.level, snap.rarity);

                    mod.Init(gameData, 0, (int)unit.unitId, i, true);

                    mod.gameObject.SetActive(true);
                }


				// leaderButton.IsNew is checked for every mod, so a new leader unlocks the whole
				// row and clears Locked before the check after the loop.
				if (leaderButton.IsNew)
				{
					this.Locked = false;

					mod.Unlock(true);
				}

				// Reapplies the row's in-use state to each reused button.
				mod.SetInUse(this.BeingUsed, false);


				modButtons.Add(mod);
			}

			// disable based on if character is locked
			if (Locked)
			{
				Disable();
			}
		}

        public void Disable()
        {
            foreach (var item in modButtons)
            {
                item.Lock();
            }
        }

        public void SetInUse(bool inUse)
        {
            this.BeingUsed = inUse;

			this.inUseObj.SetActive(inUse);

            foreach (var item in modButtons)
            {
                item.SetInUse(inUse, false);
            }
        }

		public void SetIsNew(bool isNew)
		{
			foreach (var modBtn in modButtons)
			{
				// Passing false leaves the buttons as they are; it does not undo an earlier
				// unlock.
				if (isNew)
				{
					modBtn.Unlock(true);
				}
			}
		}

		public void Refresh(bool inUse)
		{
			// SetInUse updates BeingUsed first, so LoadMods passes the new value on to each
			// button.
			SetInUse(inUse);

			LoadMods(this.UnitStaticData);
		}

		private void BeginDragCards(ModButton card)
		{
			if (OnBeginDrag != null)
				OnBeginDrag(card);

			// drag all mods
			foreach (var modBtn in modButtons)
			{
				if (modBtn != card)
				{
					// The other buttons jump to the dragged card's position and move under its
					// parent; SetParent with true keeps their world position.
					modBtn.DragCard(card.transform.position);

                    modBtn.transform.SetParent(card.transform.parent, true);
                }
			}

			// Puts the leader above the other cards while dragging.
			leaderButton.transform.SetAsLastSibling();
		}

		private void DragCards(ModButton card)
		{
			foreach (var modBtn in modButtons)
			{
				if (modBtn != card)
				{
					modBtn.DragCard(card.transform.position);
					
				}
			}

			if (OnDrag != null)
				OnDrag(card);
		}

		private void DropCards(ModButton card)
		{
			foreach (var modBtn in modButtons)
			{
				if (modBtn != card)
				{
					modBtn.DropCard();
				}

				// apply selected btn to the leader, if it isnt null
				if (modBtn.selectedBtn != null)
				{
					// If several buttons hold a selection, the last one in the list wins.
					leaderButton.selectedBtn = modBtn.selectedBtn;
				}

                // Each button is moved last in turn, so after the loop the sibling order matches
                // modButtons.
                modBtn.transform.SetAsLastSibling();
            }

			if (OnDrop != null)
				OnDrop(card);
		}

		public void Unlock(ModButton modBtn)
		{
			modBtn.OnBeginDrag -= BeginDragCards;
			modBtn.OnDrag -= DragCards;
			modBtn.OnDrop -= DropCards;

			modBtn.OnBeginDrag += BeginDragCards;
			modBtn.OnDrag += DragCards;
			modBtn.OnDrop += DropCards;

            // Assigning null drops every handler, so the button reports its unlock only once.
            modBtn.OnUnlock = null;

            if (OnUnlock != null)
				OnUnlock(modBtn);
		}
	}
}
