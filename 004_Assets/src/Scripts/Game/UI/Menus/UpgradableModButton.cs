/*
 * Plays a mod button's upgrade from old to new visuals. PrepareUpgradeAnim must be called while
 * frame and backing still show the old look. PlayUpgradeAnim then copies the new sprites and
 * materials from a preloaded button into newFrame and newBacking and puts the old ones back on the
 * main images. It fires the animator's "upgrade" trigger and returns a promise that resolves when
 * the animation ends.
 */
using System.Collections;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus {
    public class UpgradableModButton : ModButton {
        public Image frame;
        public Image newFrame;
        public Image backing;
        public Image newBacking;

        private Sprite oldFrame;
        private Sprite oldBacking;
        private Material oldFrameMaterial;
        private Material oldBackingMaterial;

        public void PrepareUpgradeAnim() {
            oldFrame = frame.sprite;
            oldFrameMaterial = frame.material;
            
            oldBacking = backing.sprite;
            oldBackingMaterial = backing.material;
        }

        /// <summary>
        /// Resets the main images to the captured old visuals, so the animation starts from the old
        /// look with the new look staged.
        /// </summary>
        public IPromise PlayUpgradeAnim(UpgradableModButton preloadedButton) {
            newFrame.sprite = preloadedButton.frame.sprite;
            newFrame.material = preloadedButton.frame.material;
            
            newBacking.sprite = preloadedButton.backing.sprite;
            newBacking.material = preloadedButton.backing.material;

            frame.sprite = oldFrame;
            frame.material = oldFrameMaterial;

            backing.sprite = oldBacking;
            backing.material = oldBackingMaterial;
            
            Promise promise = new Promise();
            StartCoroutine(UpgradeAnimCo(promise));

            return promise;
        }

        public void PlayLevelAnim(UpgradableModButton preloadedButton) {
            levelLabel.text = preloadedButton.levelLabel.text;
        }

        /// <summary>
        /// Waits one frame after the trigger so the animator can enter the new state. It then
        /// resolves the promise once layer 0's normalizedTime reaches 1.
        /// </summary>
        IEnumerator UpgradeAnimCo(Promise promise) {
            animator.SetTrigger("upgrade");
            yield return null;

            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) {
                yield return null;
            }

            promise.Resolve();
        }

        /// <summary>
        /// Copies the staged visuals onto the main frame and backing so the new look stays after
        /// the animation.
        /// </summary>
        private void ApplyNewFrame() {
            frame.sprite = newFrame.sprite;
            frame.material = newFrame.material;

            backing.sprite = newBacking.sprite;
            backing.material = newBacking.material;
        }
    }
}
