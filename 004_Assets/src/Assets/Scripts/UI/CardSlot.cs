/*
 * Manages one position in the card row: it holds at most one Card, replaces it on each Init and
 * passes enable and disable requests through to it.
 */
using UnityEngine;

namespace DalleNia
{
    public class CardSlot : MonoBehaviour
    {
        public int m_Slot;
        public Card m_Card;
        public bool m_Disabled;

        int team;

        public Color Init(GameObject cardPrefab, DalleNia.State.GameAbilityData data, int team, bool m_Interactable = true)
        {
            this.team = team;
            // Existing children are destroyed first, so the slot holds a single card after each
            // Init.
            ClientUtils.DestroyChildren(transform);

            // create card
            m_Card = Instantiate(cardPrefab)
                .GetComponent<Card>();
            // Passing false for worldPositionStays keeps the prefab's local layout relative to the
            // slot.
            m_Card.transform.SetParent(transform, false);
            // The card is given this slot's m_Slot number, which it later reports on selection,
            // and the returned color comes from Card.Init.
            return m_Card.Init(m_Slot, data, team, m_Interactable);
        }

        public void PlayCard()
        {
            m_Card.Play();
        }

        public void DisableSlot()
        {
            // The flag is set even when the slot is empty, so CardPanel.DeactivateSlot skips this
            // slot afterwards.
            m_Disabled = true;
            if (m_Card!=null)
                m_Card.Disable();
        }

        public void EnableSlot()
        {
            m_Disabled = false;
            if (m_Card!=null)
                m_Card.Enable();
        }
    }
}
