/*
 * Fills one arena tier reward row from static tier data. The avatar border reward appears only
 * when the tier has one the account does not yet own; otherwise the circuit reward takes its
 * place. The crate shows when the tier has one, and the dynore amount always shows. Border
 * sprites, material and title frame load through caching promises, and the row is highlighted when
 * its ID matches the account's current arena tier.
 */
using DLC;
using RSG;
using TMPro;
using DalleNia.Server;
using DalleNia.Shared;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
  public class ArenaTierReward : MonoBehaviour
  {
    [SerializeField]
    TextMeshProUGUI tierLabel;
    [SerializeField]
    TextMeshProUGUI dynoreAmountLabel;
    [SerializeField]
    TextMeshProUGUI circuitAmountLabel;
    [SerializeField]
    GameObject avatarRewardObj;
    [SerializeField]
    GameObject crateRewardObj;
    [SerializeField]
    GameObject dynoreRewardObj;
    [SerializeField]
    GameObject circuitRewardObj;
    [SerializeField]
    Image avatarFrame;
    [SerializeField]
    Image avatarBacking;
    [SerializeField]
    Image chestIcon;
    [SerializeField]
    Image titleFrame;

    Material frameMaterial;

    public void Init(TierRewardStatic staticData)
    {
      tierLabel.text = new LocalizedString("MENU_ARENA_TIER", staticData.gameData.ID);

      var pa = staticData.gameData.profileReward;
      avatarRewardObj.SetActive(pa != null &&
        !AccountManager.Current.avatarBorders.Contains(pa.gameData.ID));

      crateRewardObj.SetActive(staticData.gameData.crateReward != null);
      // The later branches read activeSelf, the object's own flag set just above, so they follow
      // these choices even when a parent is inactive.
      circuitRewardObj.SetActive(!avatarRewardObj.activeSelf);
      if (avatarRewardObj.activeSelf)
      {
        if (pa.viewData.sprite != null)
        {
          // These callbacks assign the sprite even when the load yields null.
          DalleNiaCaching.cardTextures.Get(pa.viewData.sprite).Then(spr =>
            avatarFrame.sprite = spr);
        }
        if (pa.viewData.background != null)
        {
          DalleNiaCaching.backing.Get(pa.viewData.background).Then(spr =>
            avatarBacking.sprite = spr);
        }
        if (pa.viewData.material != null && pa.viewData.material.isNotNull())
        {
          // The cached material is copied before the distortion texture is set, so the shared
          // asset is left untouched. HasProperty skips materials without that texture slot, and
          // OnDestroy destroys the copy.
          DalleNiaCaching.materials.Get(pa.viewData.material).Then(mat =>
          {
            if (pa.viewData.distortTexture != null && pa.viewData.distortTexture.isNotNull())
            {
              return DalleNiaCaching.textures.Get(pa.viewData.distortTexture).Then(tex =>
              {
                frameMaterial = new Material(mat);
                if (frameMaterial.HasProperty("_DistortTex")) { frameMaterial.SetTexture("_DistortTex", tex); }
                avatarFrame.material = frameMaterial;
              });
            }
            else
            {
              frameMaterial = new Material(mat);
              avatarFrame.material = frameMaterial;
              return Promise.Resolved();
            }
          });
        }
      }
      if (crateRewardObj.activeSelf)
      {
        chestIcon.sprite = staticData.gameData.crateReward.viewData.icon;
      }
      if (circuitRewardObj.activeSelf)
      {
        circuitAmountLabel.text = staticData.gameData.circuitAmount.ToString();
      }
      // Shown for every tier, unlike the other rewards.
      dynoreAmountLabel.text = staticData.gameData.dynoreAmount.ToString();
      DalleNiaCaching.frames.Get(staticData.viewData.tierTitleSprite).Then(spr => titleFrame.sprite = spr);
      SelectableUIHelper.SetSelected(this, staticData.gameData.ID == AccountManager.Current.ArenaTier);
    }

    private void OnDestroy()
    {
      if (frameMaterial != null)
      {
        Destroy(frameMaterial);
      }
    }
  }
}
