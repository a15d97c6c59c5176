/*
 * Keeps a single selection across all list rows: Select tints this row's Image with a highlight
 * colour and resets the previously selected row, held in the static current field, to white. Start
 * clears the tint, and each row needs an Image component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DaltaRel
{
    public class ListItem : MonoBehaviour
    {
        private static readonly Color selColor = new Color(0.7921f, 0.8549f, 0.9412f, 1f);

        protected static ListItem current = null;
        private Image background;

        private void Awake()
        {
            background = GetComponent<Image>();
        }

        public void Start()
        {
            DeSelect();
        }

        public void Select()
        {
            if (current != null)
            {
                current.DeSelect();
            }

            current = this;

            background.color = selColor;
        }

        public void DeSelect()
        {
            background.color = Color.white;
        }
    }
}
