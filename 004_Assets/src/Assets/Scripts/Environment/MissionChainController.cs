/*
 * Scrolls a horizontal list of mission chain menus and pans the content so that the chain being
 * opened comes into view. AddMission builds each chain menu and subscribes to its state changes.
 * Opening a chain routes through ToggleMissionChain into the FocusOnTarget coroutine, which
 * records it in selectedChain and eases the content toward it. Closing clears selectedChain. Drag
 * callbacks share the same selectedChain and snap tween: a drag that starts outside the open chain
 * closes it and restores elastic scrolling.
 */
namespace DalleNia {
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using DalleNia.Events;
    using DalleNia.State;
    using DalleNia.UI;
    using UnityCommon.Utility;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using static DalleNia.Shared.GameConstants;

    [RequireComponent(typeof(ScrollRect))]
    public class MissionChainController : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {

        public GameObject missionChainPrefab;
        public RectTransform contentRect;

        private ScrollRect scrollRect;
        private Tweener snapTween;
        /// <summary>
        /// The chain currently open. It is set by FocusOnTarget and cleared on close, or when a
        /// drag starts outside it.
        /// </summary>
        private MissionChainMenu selectedChain = null;

        private void Awake() {
            this.scrollRect = this.GetComponent<ScrollRect>();
        }

        public MissionChainMenu AddMission(MissionChainStatic mission) {
            MissionStatic lastSelectedMission = AccountManager.Current.CurrentMission;
            DifficultySetting lastDifficulty = AccountManager.Current.CurrentDifficulty;

            var newMission = UnityEngine.Object.Instantiate(this.missionChainPrefab, contentRect);
            var chainMenu = newMission.GetComponent<MissionChainMenu>();
            // Every state other than CLOSED counts as open, so moving between the list and the
            // details of one chain calls FocusOnTarget again with the same chain.
            chainMenu.OnStateChanged += (MissionChainMenu.MenuState state) => this.ToggleMissionChain(chainMenu, state != MissionChainMenu.MenuState.CLOSED);

            // The chain restores the account's last selected mission only when it is the account's
            // current chain. Every other chain gets -1, which it takes to mean that no mission was
            // selected before.
            chainMenu.Init(mission, AccountManager.Current.CurrentMissionChain == null || AccountManager.Current.CurrentMissionChain.ID != mission.gameData.ID ? -1 : lastSelectedMission.gameData.ID, lastDifficulty);
            return chainMenu;
        }

        private void ToggleMissionChain(MissionChainMenu chain, bool toggle) {
            this.StartCoroutine(this.FocusOnTarget(chain, toggle));
        }

        public void OnBeginDrag(PointerEventData eventData) {
            // A drag that starts inside the open chain turns the ScrollRect off, so the content
            // does not scroll under it. OnEndDrag turns it back on.
            if (this.selectedChain != null && eventData.rawPointerPress != null && eventData.rawPointerPress.transform.IsChildOf(selectedChain.transform)) {
                this.scrollRect.enabled = false;
                return;
            }
            
            this.scrollRect.enabled = true;
            this.StopSnap();

            if (this.selectedChain != null) {
                // Close reaches FocusOnTarget through OnStateChanged, which also clears
                // selectedChain. Clearing it here as well keeps the state right even if no handler
                // ran.
                this.selectedChain.Close();
                this.selectedChain = null;
            }

            this.scrollRect.movementType = ScrollRect.MovementType.Elastic;
        }

        public void OnDrag(PointerEventData eventData) {
            
        }

        public void OnEndDrag(PointerEventData eventData) {
            this.scrollRect.enabled = true;
            this.StopSnap();
        }

        private void StopSnap() {
            if (this.snapTween != null)
                this.snapTween.Kill();
            this.snapTween = null;
        }

        private IEnumerator FocusOnTarget(MissionChainMenu chain, bool toggle) {
            if (toggle) {
                // If another mission was open, close it (except if it was the same chain)
                if (selectedChain != null && selectedChain != chain)
                    selectedChain.Close();
                this.selectedChain = chain;
            } else {
                this.selectedChain = null;
                this.scrollRect.enabled = true;
            }

            // While a chain is open, Unrestricted lets the content sit beyond its normal bounds so
            // the chain can be centred. Elastic pulls it back once nothing is open. Zeroing the
            // velocity stops leftover inertia from fighting the pan.
            this.scrollRect.movementType = toggle ? ScrollRect.MovementType.Unrestricted : ScrollRect.MovementType.Elastic;
            this.scrollRect.velocity = Vector2.zero;
            // Closing only resets the scrolling and selection state. It does no panning.
            if (!toggle)
                yield break;

            yield return null; // Wait for the chain to recalculate its height

            var animator = chain.GetComponent<Animator>();

            // The target is measured again on every frame because the chain's layout changes while
            // it opens. Progress is dt/0.3, clamped and eased by SmoothStep. For example, at dt =
            // 0.15 the content sits halfway, and the last frame clamps to 1, so it ends exactly on
            // the target.
            float startPos = this.scrollRect.content.anchoredPosition.x;
            float dt = 0f;
            float transitionTime = 0.3f;
            while (dt < transitionTime) {
                yield return null;
                dt += Time.deltaTime;    
                float targetPos = GetRelativeChildPos(chain.transform as RectTransform).x;
                this.scrollRect.content.anchoredPosition = new Vector2(Mathf.SmoothStep(startPos, targetPos, Mathf.Clamp01(dt / transitionTime)), this.scrollRect.content.anchoredPosition.y);
            }
        }

        public void SnapTo(RectTransform targetChild, float snapTime = 0.3f) {
            float targetPos = GetRelativeChildPos(targetChild).x;

            this.snapTween = scrollRect.content.DOAnchorPosX(targetPos, snapTime);
            // With a snap time of 0 the tween completes at once, so the content jumps straight to
            // the target.
            if (snapTime == 0)
                this.snapTween.Complete();
            this.scrollRect.velocity = Vector2.zero;
        }

        public Vector2 GetRelativeChildPos(RectTransform target) {
            //make sure that it is up to date
            Canvas.ForceUpdateCanvases();
     
            // Both points are brought into the scroll view's local space, and the content position
            // minus the target position is returned. For example, content at x 0 and target at x
            // 400 give -400, which shifts the content left by the target's offset.
            return this.scrollRect.transform.InverseTransformPoint(this.scrollRect.content.position) - this.scrollRect.transform.InverseTransformPoint(target.position);
        }
    }
}
