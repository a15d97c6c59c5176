/*
 * Shows one dialog box that slides in from one of three anchors, dims the screen through the touch
 * blocker, and slides back out when closed. Init loads and parents the box prefab once, then
 * initDialogBox fills in the layout, portrait and text. It starts the slide-in only when the
 * anchor changes or the dialog is not yet showing. The blocker's fade-in callback marks the dialog
 * as showing and stamps startTime, which gates both the auto-dismiss check in Update and manual
 * closing. CloseDialog slides the root back to the off-screen offset it came from; once the
 * blocker fades out, the dialog manager removes this dialog and the state is closed.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Audio;
using DalleNia.Events;

namespace DalleNia.UI.Dialogs
{
	public class Dialog : DialogBehaviourBase
	{
        /// <summary>
        /// Created on the first Init and reused by later calls; it stays null until the
        /// asynchronous prefab load completes.
        /// </summary>
        private DialogBox dialogBox;
        public PrefabRef dialogBoxPrefab;
        public RectTransform root;
        public RectTransform centerAnchor;
        public RectTransform topAnchor;
        public RectTransform bottomAnchor;

        /// <summary>
        /// Reads and writes the dialogState field from the base class, which Init sets.
        /// </summary>
        public DialogState State { get { return dialogState; } private set { dialogState = value; } }
        private DialogState.Location selectedAnchor = DialogState.Location.CENTER;

        /// <summary>
        /// Set true only by the blocker's fade-in callback; until then every non-forced close is
        /// refused.
        /// </summary>
        private bool isShowing = false;
        private bool isClosing = false;

        private float startTime = 0f;
        private float transitionTime = 0.35f;
        
        private Ease transitionEase = Ease.OutQuad;

        public override void Init(DialogState state)
        {
            base.Init(state);


            if (dialogBox == null)
            {
                // The load is asynchronous, so the box is filled in from the callback; until the
                // load resolves, dialogBox stays null and initDialogBox does nothing.
                DalleNiaCaching.tutorialObjects.Get(dialogBoxPrefab).Then(prefab =>
                {
                    GameObject inst = Instantiate(prefab);
                    if (inst)
                    {
                        inst.transform.SetParent(root, false);

                        dialogBox = inst.GetComponentInChildren<DialogBox>();
                        initDialogBox(state);
                    }
                });
            }
            else
                initDialogBox(state);
        }

        public void initDialogBox(DialogState state)
        {
            if (dialogBox)
            {
                dialogBox.SetLayout(state.layout);

                DalleNiaCaching.portraits.Get(state.portrait)
                    .Then(spr => dialogBox.SetPortrait(spr));

                dialogBox.SetBodyText(state.message);

                // While already showing at the same anchor, a new state only swaps the text and
                // portrait. The sound, slide and blocker run again only on an anchor change or
                // before the first fade-in has completed.
                if (selectedAnchor != state.location || !isShowing)
                {
                    selectedAnchor = state.location;

                    if (slideInSound != null)
                        SFXManager.Instance.PlayOneShot(slideInSound);

                    switch (selectedAnchor)
                    {
                        case DialogState.Location.CENTER:
                            root.anchorMin = centerAnchor.anchorMin;
                            root.anchorMax = centerAnchor.anchorMax;
                            // Each case snaps root to the chosen anchor and places it off screen:
                            // 2000 left for CENTER, 500 up for TOP, 500 down for BOTTOM. It then
                            // tweens root back to zero after state.startDelay; CloseDialog reuses
                            // the same offsets.
                            root.anchoredPosition = new Vector2(-2000, 0);
                            DOTween.To(() => root.anchoredPosition, x => root.anchoredPosition = x, Vector2.zero, transitionTime).SetEase(transitionEase).SetDelay(state.startDelay);
                            break;

                        case DialogState.Location.TOP:
                            root.anchorMin = topAnchor.anchorMin;
                            root.anchorMax = topAnchor.anchorMax;
                            root.anchoredPosition = new Vector2(0, 500);
                            DOTween.To(() => root.anchoredPosition, x => root.anchoredPosition = x, Vector2.zero, transitionTime).SetEase(transitionEase).SetDelay(state.startDelay);
                            break;

                        case DialogState.Location.BOTTOM:
                            root.anchorMin = bottomAnchor.anchorMin;
                            root.anchorMax = bottomAnchor.anchorMax;
                            root.anchoredPosition = new Vector2(0, -500);
                            DOTween.To(() => root.anchoredPosition, x => root.anchoredPosition = x, Vector2.zero, transitionTime).SetEase(transitionEase).SetDelay(state.startDelay);
                            break;
                    }

                    // The blocker receives CloseDialog as its handler along with minViewTime, and
                    // its fade-in callback starts the view timer.
                    TouchBlocker.Instance.TouchScreen(true, "dialog", new TouchBlocker.FadeInfo(new Color(0, 0, 0, 0.6f), () =>
                    {
                        isShowing = true;
                        startTime = Time.realtimeSinceStartup;
                    }, state.startDelay), CloseDialog, this.State.minViewTime);
                }
            }
        }

        void Update()
        {
            // Before the fade-in, startTime is 0 and this can fire early, but CloseDialog refuses
            // until isShowing is set. After closing begins, the isClosing check ends each repeated
            // call.
            if(this.State.autoDismiss && (Time.realtimeSinceStartup - startTime) >= this.State.minViewTime)
            {
                this.CloseDialog();
            }
        }

        public override void Close()
        {
            CloseDialog();
        }

        public bool CloseDialog()
        {
            return CloseDialog(false);
        }

        /// <summary>
        /// Returns true only when the close actually starts. A non-forced call is refused before
        /// the fade-in and within minViewTime. While the teletype is still typing, the call skips
        /// it to the end and is refused. With keepBlockerUpOnClose set, the call only sends a close
        /// event and leaves the dialog up. force skips all of these checks but not the isClosing
        /// guard.
        /// </summary>
        public bool CloseDialog(bool force = false)
        {
            if (isClosing)
                return false;

            if (!force)
            {
                // don't allow closing right away when opening.
                if (!isShowing)
                    return false;

                if (Time.realtimeSinceStartup - startTime < this.State.minViewTime)
                    return false;

                if (!dialogBox.teleType.isDone())
                {
                    dialogBox.teleType.skip();
                    return false;
                }

                if (dialogState.keepBlockerUpOnClose)
                {
                    EventManager.Instance.Send(new DialogCloseEvent(this.GetType().ToString()));
                    return false;
                }
            }


            // Set before any tween starts, so later calls from Update or the blocker return
            // immediately.
            isClosing = true;

			if (slideOutSound != null)
				SFXManager.Instance.PlayOneShot(slideOutSound);


            switch (selectedAnchor)
            {
				case DialogState.Location.CENTER:	DOTween.To(() => root.anchoredPosition, x => root.anchoredPosition = x, new Vector2(-2000, 0), transitionTime).SetEase(transitionEase); break;
				case DialogState.Location.TOP:		DOTween.To(() => root.anchoredPosition, x => root.anchoredPosition = x, new Vector2(0, 500), transitionTime).SetEase(transitionEase); break;
				case DialogState.Location.BOTTOM:	DOTween.To(() => root.anchoredPosition, x => root.anchoredPosition = x, new Vector2(0, -500), transitionTime).SetEase(transitionEase); break;
			}

			// Removal waits for the blocker's fade-out. PopDialog then destroys this object and
			// may show the next queued state, after which the state's OnClose listeners and close
			// event run.
			TouchBlocker.Instance.TouchScreen(false, "dialog", new TouchBlocker.FadeInfo(new Color(0, 0, 0, 0), () =>
            {
                UIManager.Instance.dialogManager.PopDialog(this);
                dialogState.Close();
            }));

            return true;
        }
    }
}
