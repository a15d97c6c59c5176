/*
 * Covers the screen with an image that fades to black and runs a callback. It then waits for a
 * PromotionItem to report that its init is done, fades back to clear and hides the image. Timing
 * uses real time, so Time.timeScale has no effect. A fade requested while one runs is held in a
 * single slot, replacing any earlier queued one. ChangeTask starts it at the next checkpoint, and
 * the running coroutine then stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DaltaRel
{
    public class FadeTransition : MonoBehaviour
    {
        const float duration = .15f;
        public Image fadeImage = null;

        private bool busy;
        private bool initDone;
        private IEnumerator onDeck;

        private void Awake()
        {
            fadeImage.enabled = false;
        }

        public void BeginFade(Action onFaded = null)
        {
            if (busy)
            {
                onDeck = Transition(onFaded);
                return;
            }

            StartCoroutine(Transition(onFaded));
        }

        private IEnumerator Transition(Action onFaded)
        {
            fadeImage.enabled = true;
            busy = true;
            initDone = false;

            float start = Time.realtimeSinceStartup;
            float elapsed = 0f;

            while (elapsed <= duration)
            {
                elapsed = Time.realtimeSinceStartup - start;
                // Lerp clamps t, so once elapsed passes 0.15 s the colour is black; at 0.075 s it
                // moves halfway from its current colour.
                fadeImage.color = Color.Lerp(fadeImage.color, Color.black, elapsed / duration);
                yield return null;
            }

            if (ChangeTask())
            {
                yield break;
            }

            if (onFaded != null)
            {
                // Subscribed before the callback runs, so a signal raised during onFaded itself is
                // still caught.
                PromotionItem.onInitDoneCallback += onInitDone;
                onFaded();
                yield return new WaitWhile(() => { return !initDone; });
                PromotionItem.onInitDoneCallback -= onInitDone;
                if (ChangeTask())
                {
                    yield break;
                }
            }

            start = Time.realtimeSinceStartup;
            elapsed = 0f;

            while (elapsed <= duration)
            {
                fadeImage.color = Color.Lerp(fadeImage.color, Color.clear, elapsed / duration);
                if (ChangeTask())
                {
                    yield break;
                }
                yield return null;
                elapsed = Time.realtimeSinceStartup - start;
            }
            fadeImage.enabled = false;
            busy = false;
            // A fade queued during the last frame of this one starts here, after busy has been
            // cleared.
            ChangeTask();
        }

        private bool ChangeTask()
        {
            if (onDeck == null)
            {
                return false;
            }

            IEnumerator oldDeck = onDeck;
            onDeck = null;

            StartCoroutine(oldDeck);

            return true;
        }

        private void onInitDone()
        {
            initDone = true;
        }
    }
}
