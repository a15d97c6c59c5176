/*
 * Builds a credits list from entries set in the inspector and scrolls it from top to bottom on
 * repeat. Awake pads the layout root by one viewport height above and below, so the text starts
 * below the view and ends above it. Init then clones one group per entry and forces a layout
 * rebuild so the content height is current. Only after that does it start the scroll tween.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Localization;
using DalleNia.UI.Popups.States;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class CreditsPopup : PopupBehaviour<CreditsPopupState>
    {
        /// <summary>
        /// One heading with its lines, where both are localization keys that become LocalizedString
        /// objects when shown.
        /// </summary>
        [System.Serializable]
        public class CreditEntry
        {
            [MTFKey(typeof(string))]
            public string header;

            [MTFKey(typeof(string))]
            public List<string> entries;
        }

        public List<CreditEntry> credits;
        public GameObject creditGroupTemplate;
        public LayoutGroup creditsRoot;
        public ScrollRect creditScrollRect;
        public RectTransform entryHolder;
        private TemplateHelper templateHelper;

        /// <summary>
        /// Seconds of scrolling per viewport height of content, so larger values scroll more
        /// slowly.
        /// </summary>
        [Range(1, 10)]
        public float speed = 4;

        private void Awake()
        {
            templateHelper = new TemplateHelper(transform);
            templateHelper.Register(creditGroupTemplate);

            // padding is a RectOffset reference, so writing padding.top changes the root's own
            // padding just as the line above does for bottom.
            var padding = creditsRoot.padding;
            var viewportRect = creditScrollRect.viewport.rect;
            int viewportHeight = Mathf.RoundToInt(viewportRect.height);
            creditsRoot.padding.bottom = viewportHeight;
            padding.top = viewportHeight;
        }

        public override void Init(CreditsPopupState state)
        {
            base.Init(state);

            foreach (var creditEntry in credits)
            {
                var newEntry = templateHelper.Instantiate(creditGroupTemplate, entryHolder);
                var creditScroll = newEntry.GetComponent<CreditGroup>();
                creditScroll.Init(creditEntry.header, creditEntry.entries.Select(x => new LocalizedString(x)).ToList());
            }

            // Without this immediate rebuild, the content height read below might not include the
            // new groups yet.
            LayoutRebuilder.ForceRebuildLayoutImmediate(creditsRoot.transform as RectTransform);

            // The duration grows with the content: speed 4, content 3000 px and viewport 600 px
            // give a 20-second scroll. It starts after a half-second delay and loops forever.
            creditScrollRect.DOVerticalNormalizedPos(0, speed * (creditsRoot.transform as RectTransform).rect.height / creditScrollRect.viewport.rect.height)
                .SetDelay(1f / 2f)
                .SetLoops(-1)
                .OnComplete(() =>
                {
                    creditScrollRect.verticalNormalizedPosition = 1;
                }).SetEase(Ease.Linear);
        }
    }
}
