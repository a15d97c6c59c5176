/*
 * Drives a selectable event card that moves to a target spot and swaps its details menu in and out
 * with a slide animation. Clicking more info or battle records which details to show, jumps the
 * card to its parent's position and notifies OnSelect. StartTransition sets the target that Update
 * eases the card toward. When the move ends in a details state, the card opens its details menu
 * through ShowMenuCo, which hands the current content to the outgoing animator and the new menu to
 * the incoming one. Closing runs the same slide with no new menu, then notifies OnClose.
 */
using Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DalleNia.UI.Menus
{
    public class EventButton : MonoBehaviour
    {
        Animator anim;
        [SerializeField] Animator animIn, animOut;
        [SerializeField] MissionDetailsMenu missionDetails;
        [SerializeField] TMPro.TextMeshProUGUI battleButtonLabel;
        public System.Action<EventButton> OnSelect, OnClose;
        MenuState state = MenuState.SELECTED;
        bool transitioning { get; set; }
        public Vector3 StartPosition { get; set; }
        public Vector3 TargetPosition { get; set; }
        public bool Transition { get; set; }
        public GameObject DefaultParent { get; internal set; }

        void Update()
        {
            // Each frame covers 20% of the remaining distance, so 100 units becomes 80, then 64,
            // and so on. Once within 1 unit, the card snaps to the target and, in either details
            // state, opens its menu.
            if (Transition && Vector3.Distance(TargetPosition, transform.localPosition) > 1)
                transform.localPosition = Vector3.Lerp(transform.localPosition, TargetPosition, 0.2f);
            else if(Transition)
            {
                Transition = false;
                transform.localPosition = TargetPosition;
                TargetPosition = Vector3.zero;
                if(state == MenuState.MISSION_DETAILS || state == MenuState.EVENT_DETAILS)
                {
                    Open();
                    anim.SetTrigger("open");
                }
            }
        }

        /// <summary>
        /// Must run before any transition ends in Open, because Open's trigger uses anim.
        /// </summary>
        public void Init()
        {
            anim = GetComponent<Animator>();
            anim.SetTrigger("selected");
        }

        public void OnClick_MoreInfo()
        {
            state = MenuState.EVENT_DETAILS;
            transform.localPosition = transform.parent.localPosition;
            OnSelect?.Invoke(this);
        }

        public void OnClick_BattleButton()
        {
            state = MenuState.MISSION_DETAILS;
            transform.localPosition = transform.parent.localPosition;
            OnSelect?.Invoke(this);
        }

        public void OnClick_Close()
        {
            StartCoroutine(CloseMenuCo());
        }

        System.Collections.IEnumerator CloseMenuCo()
        {
            state = MenuState.CLOSED;

            yield return StartCoroutine(ShowMenuCo(default));

            OnClose?.Invoke(this);
            anim.SetTrigger("selected");

        }

        public enum MenuState
        {
            CLOSED, SELECTED, EVENT_DETAILS, MISSION_DETAILS
        }

        public void StartTransition(Vector3 position)
		{
            TargetPosition = position;
            Transition = true;
		}

        System.Collections.IEnumerator ShowMenuCo(GameObject menuInstance)
        {
            transitioning = true;

            if (menuInstance != null)
                menuInstance.SetActive(true);


            // The current content moves to the outgoing animator so both slide at the same time;
            // with a null menu, the old content just slides out.
            foreach (Transform t in animIn.transform)
                t.SetParent(animOut.gameObject.transform, false);

            if (menuInstance != null)
                menuInstance.transform.SetParent(animIn.gameObject.transform, false);

            animIn.SetTrigger("SlideIn");
            animOut.SetTrigger("SlideOut");

            yield return null;

            // After one frame for the triggers to apply, this waits for the slide-out to finish
            // and then hides everything it carried.
            while (animOut.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                yield return null;

            foreach (Transform t in animOut.gameObject.transform)
                t.gameObject.SetActive(false);

            transitioning = false;
        }

        void Open()
        {
            EventManager.Instance.Send(new Events.CurrentTeamShowEvent(false));
            StartCoroutine(ShowMenuCo(missionDetails.gameObject));

            battleButtonLabel.text = "GO!";
        }

        void Close()
        {
            OnClose?.Invoke(this);
        }
    }
}
