using UnityEngine;

namespace DaltaRel
{
    // Scrolls the promotion list down through its items on its own, from the selected item on, and starts over at the end.
    public class AutoScroll : MonoBehaviour
    {
        public Transform content;
        public float speed = 40f;

        private bool scrolling;

        public void UpdateList(int selectedIndex)
        {
            if (content.childCount > 0)
            {
                SetOffset(-content.GetChild(Mathf.Clamp(selectedIndex, 0, content.childCount - 1)).localPosition.y);
            }
        }

        public void StartScroll()
        {
            scrolling = true;
        }

        public void StopScroll()
        {
            scrolling = false;
        }

        private void Update()
        {
            if (!scrolling || content.childCount == 0)
            {
                return;
            }

            float end = -content.GetChild(content.childCount - 1).localPosition.y;
            float offset = content.localPosition.y + speed * Time.deltaTime;
            SetOffset(offset > end ? 0f : offset);
        }

        private void SetOffset(float offset)
        {
            Vector3 position = content.localPosition;
            position.y = offset;
            content.localPosition = position;
        }
    }
}
