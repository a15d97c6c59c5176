/*
 * Fills the news popup from one native ad: Init keeps the ad and loads its local main image into a
 * RawImage as a nested coroutine. Closing hides the PromotionPage on the same object, destroys the
 * object once hidden and tells NewsOnLaunchConfig. A click reports the ad's placement name and id
 * to CrossPromotion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SOLVEDEX;

namespace DaltaRel
{
    public class NewsOnLaunchItem : MonoBehaviour
    {
        public RawImage mainImage = null;

        private NativeAd nativeAd;

        public IEnumerator Init(NativeAd native)
        {
            nativeAd = native;

            if (mainImage)
            {
                string path = string.Empty;
                path = native.mainImagePath;
                yield return LoadImage(mainImage, path);
            }
            else
            {
                Debug.LogError("mainImage not found");
            }
        }

        IEnumerator LoadImage(RawImage image, string filename)
        {
            WWW www = null;
            if (!string.IsNullOrEmpty(filename))
            {
                filename = "file://" + filename;
                www = new WWW(filename);
            }
            if (www == null)
            {
                yield break;
            }
            yield return www;
            Texture2D tmp = www.texture;
            tmp.anisoLevel = 0;
            tmp.Compress(false);
            tmp.Apply();
            image.texture = tmp;
            var fitter = image.gameObject.GetComponent<AspectRatioFitter>();
            if (fitter != null)
            {
                // Width over height: a 1024x512 texture gives 2, so the fitter keeps the picture's
                // proportions.
                fitter.aspectRatio = (float)image.texture.width / image.texture.height;
            }
        }

        public void OnCloseClicked()
        {
            gameObject.GetComponent<PromotionPage>().Hide(
                () =>
                {
                    Destroy(gameObject);
                });
            NewsOnLaunchConfig.Instance.CloseNewsOnLaunch();
        }

        public void OnClicked()
        {
            Debug.Log("feature clicked");
            CrossPromotion.onPromoClicked(nativeAd.placementName, nativeAd.id);
        }

        public void CleanUp()
        {
            if (mainImage != null)
            {
                // Frees the texture that LoadImage created for this item.
                Destroy(mainImage.texture);
            }
        }
    }
}
