/*
 * Fills this object's child card slots with ability cards, tracks which slot is selected, and
 * locks cards according to the latest CardsDisableEvent. InitSlots must run first: it collects the
 * slots, clears the selection to -1, deals cards and subscribes to the event, which OnDestroy
 * later unsubscribes. Every generated card reports selection back through CardSelected, which
 * either plays the selected card or moves the selection and deselects the others. The lock state
 * from the last event is kept and reapplied whenever a card is generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityCommon.Singleton;
using DalleNia.Events;
using DalleNia.State;

namespace DalleNia
{
    public class CardPanel : MonoBehaviour
    {
        [HideInInspector]
        public CardSlot[] m_Slots;
        [HideInInspector]
        public int m_SlotSelected { get; set; }

        int team;

        bool lockCards;
        /// <summary>
        /// Stays null until the first event arrives; updateLockedCards reads it only when lockCards
        /// is true, so the default false keeps it unread.
        /// </summary>
        List<AbilityId> lockedWhiteList;


        public Card SelectedCard
        {
            get
            {
                if (m_SlotSelected < 0)
                    return null;

                return m_Slots[m_SlotSelected].m_Card;
            }
        }

        void Awake()
        {
        }

        void OnDestroy()
        {
            if (SingletonBehaviour<EventManager>.Exists)
                EventManager.Instance.Unsubscribe<CardsDisableEvent>(onCardsDisableEvent);
        }

        public void InitSlots(GameObject cardObj, List<GameAbilityData> data, int team)
        {
            this.team = team;
            m_Slots = GetComponentsInChildren<CardSlot>();
            m_SlotSelected = -1;

            // The count is taken before the loop because cards are dealt from the front and
            // removed, which consumes the caller's list: with 5 abilities and 3 slots, 3 are dealt
            // and 2 remain in the list.
            var length = data.Count;
            for (int i = 0; i < m_Slots.Length; i++)
            {
                if (i < length)
                {
                    GenerateCard(i, cardObj, data[0]);
                    data.RemoveAt(0);
                }
            }
            EventManager.Instance.Subscribe<CardsDisableEvent>(onCardsDisableEvent);
        }

        public void ClearSlots()
        {
            for (int i = 0; i < m_Slots.Length; i++)
            {
                if (m_Slots[i] != null && m_Slots[i].m_Card != null)
                    m_Slots[i].m_Card = null;
            }
        }

        public void onCardsDisableEvent(CardsDisableEvent e)
        {
            lockCards = e.cardsDisabled;
            lockedWhiteList = e.whiteList;
            updateLockedCards();
        }

        // card unable to play
        public void lockUnselected()
        {
            for (int i = 0; i < m_Slots.Length; i++)
            {
                if (m_Slots[i].m_Card != null && i != m_SlotSelected)
                    m_Slots[i].m_Card.SetLocked(true);
            }
        }
        // card unable to play
        public void updateLockedCards()
        {
            for (int i = 0; i < m_Slots.Length; i++)
            {
                if (m_Slots[i].m_Card != null)
                    m_Slots[i].m_Card.SetLocked(m_Slots[i] == null || (lockCards && !lockedWhiteList.Contains((AbilityId)m_Slots[i].m_Card.GameData.ID)));
            }
        }
        // disable slot if no card
        public void DetermineSlotsActivation()
        {
            for (int i = 0; i < m_Slots.Length; i++)
            {
                if (m_Slots[i] != null && m_Slots[i].m_Card != null)
                {
                    m_Slots[i].EnableSlot();
                }
                else
                {
                    m_Slots[i].DisableSlot();
                }
            }
        }

        public void RefreshSlots(GameObject cardObj, List<GameAbilityData> data, int unitId)
        {
            var adata = data;

            for (int i = 0; i < m_Slots.Length; i++)
            {
                // Only slots whose card belongs to unitId are redealt, each getting a random index
                // in [0, Count) from the game's shared generator; every slot must hold a card
                // here.
                if (m_Slots[i].m_Card.Leader == unitId)
                {
                    var r = GameManager_Local.Instance.gameRandom.Next(0, adata.Count);
                    GenerateCard(i, cardObj, adata[r]);
                }
            }
        }

        public void DeactivateSlot()
        {
            // Walks backward from the last slot and disables only the highest-index slot that is
            // still enabled, so repeated calls shrink the panel from the end.
            for (int i = m_Slots.Length - 1; i >= 0; i--)
            {
                if (!m_Slots[i].m_Disabled)
                {
                    m_Slots[i].DisableSlot();

                    break;
                }
            }
        }

        public void CancelSelection()
        {
            m_Slots[m_SlotSelected].m_Card.Deselect();
            m_SlotSelected = -1;
        }

        public void CardSelected(int slot)
        {
            // slot is always -1 if card was played, or the index of the slot 
            if (slot == -1)
            {
                // A value of -1 means the selected card was played, so m_SlotSelected must still
                // be valid at this point; the selection becomes -1 right after.
                m_Slots[m_SlotSelected].PlayCard();
            }

            m_SlotSelected = slot;
           
            // then deselect everything else
            for (int i = 0; i < m_Slots.Length; i++)
            {
                if (!m_Slots[i].m_Disabled && m_Slots[i].m_Slot != m_SlotSelected && m_Slots[i].m_Card != null)
                    m_Slots[i].m_Card.Deselect();
            }
        }

        public void GenerateCard(int idx, GameObject cardPrefab, GameAbilityData data)
        {
            // create card
            m_Slots[idx].Init(cardPrefab, data, team);
            m_Slots[idx].m_Card.OnSelected += CardSelected;
            // Reapplies the stored lock state so the new card follows the current disable event.
            updateLockedCards();
        }

        public bool CardExists(int abilityId)
        {
            for (int i = 0; i < m_Slots.Length; i++)
            {
                if (m_Slots[i] != null && m_Slots[i].m_Card != null && m_Slots[i].m_Card.GameData.ID == abilityId)
                    return true;
            }

            return false;
        }

        internal void PlayCard(int slot)
        {
            m_Slots[slot].PlayCard();
            // Clearing the reference after playing makes CardExists and DetermineSlotsActivation
            // treat this slot as empty.
            m_Slots[slot].m_Card = null;
        }
    }
}
