/*
 * Marker component for a card slot, so CharacterList can find and hide it.
 */
using UnityEngine;

namespace DalleNia.UI.Menus
{
    public class EmptyCardSlot : MonoBehaviour
    {
    }
}
