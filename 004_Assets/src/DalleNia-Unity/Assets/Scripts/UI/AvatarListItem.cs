/*
 * Shows one entry in a profile picker in one of two modes, set by which Init overload is used.
 * Border mode shows the frame and background and hides the avatar; avatar mode hides the frame and
 * shows the unit sprite. Sprites and materials come from caching promises and are assigned
 * whenever each load completes. Select saves the choice on the current account through whichever
 * event has listeners, and OnDestroy frees the one material copy an item may own.
 */
using DLC;
using RSG;
using TMPro;
using DalleNia.State;
using DalleNia.Tooltips;
using System;
using System.Linq;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Shared;

namespace DalleNia.UI
{
  public class AvatarListItem : MonoBehaviour
  {
    /// <summary>
    /// Which of these two events has listeners decides what Select saves; a border listener wins
    /// over an avatar listener.
    /// </summary>
    public event Action<AvatarListItem> onAvatarSelected;
    public event Action<AvatarListItem> onAvatarBorderSelected;

    public Image avatar;
    public Image bg;
    public Image frame;
    public GameObject check;

    /// <summary>
    /// Stays -1 unless the border overload of Init ran, just as AvatarId stays -1 unless the avatar
    /// overload ran.
    /// </summary>
    public int BorderId { get; set; } = -1;

    public int AvatarId { get; set; } = -1;

    ProfileAvatarStatic avatarFrameStatic;
    AbilityStatic avatarStatic;

    bool selected = false;
    Material frameMaterial;

    public void Init(ProfileAvatarStatic avatarFrameStatic, bool unlocked)
    {
      check.SetActive(false);
      frame.gameObject.SetActive(true);
      BorderId = avatarFrameStatic.gameData.ID;
      this.avatarFrameStatic = avatarFrameStatic;
      // With no frame sprite reference, loading, lock styling and the tooltip are all skipped;
      // only the avatar image is still hidden.
      if (this.avatarFrameStatic.viewData.sprite != null)
      {
        DalleNiaCaching.cardTextures.Get(avatarFrameStatic.viewData.sprite).Then(spr =>
        {
          if (spr != null)
          {
            frame.sprite = spr;
          }
        });
        DalleNiaCaching.backing.Get(this.avatarFrameStatic.viewData.background).Then(spr =>
        {
          if (spr != null)
          {
            bg.sprite = spr;
          }
        });
        if (unlocked)
        {
          if (this.avatarFrameStatic.viewData.material != null && this.avatarFrameStatic.viewData.material.isNotNull())
          {
            // The cached material is copied with new Material so that setting the distortion
            // texture affects only this item, and the copy is kept for OnDestroy. Both branches
            // return a promise so the callback has a single return type.
            DalleNiaCaching.materials.Get(this.avatarFrameStatic.viewData.material).Then(mat =>
            {
              if (this.avatarFrameStatic.viewData.distortTexture != null && this.avatarFrameStatic.viewData.distortTexture.isNotNull())
              {
                return DalleNiaCaching.textures.Get(this.avatarFrameStatic.viewData.distortTexture).Then(tex =>
                {
                  this.frameMaterial = new Material(mat);
                  this.frameMaterial.SetTexture("_DistortTex", tex);
                  this.frame.material = this.frameMaterial;
                });
              }
              else
              {
                this.frameMaterial = new Material(mat);
                this.frame.material = this.frameMaterial;
                return Promise.Resolved();
              }
            });
          }
        }
        else
        {
          // For a locked border the button is grayed, its Button component is disabled so clicks
          // do nothing, and an unlock tooltip is added.
          var btn = GetComponent<Button>();
          UIHelper.SetGrayscale(btn.targetGraphic.gameObject, true);
          btn.enabled = unlocked;
          DalleNiaTooltip.AddTooltip(gameObject, "BORDER_UNLOCK_TOOLTIP");
        }
      }
      avatar.gameObject.SetActive(false);
    }

    public void Init(AbilityStatic avatarStatic, bool unlocked)
    {
      check.SetActive(false);
      frame.gameObject.SetActive(false);
      this.avatarStatic = avatarStatic;
      AvatarId = (int)avatarStatic.unitId;
      var spriteRef = avatarStatic.viewData.sprite;
      if (spriteRef != null)
      {
        DalleNiaCaching.cardTextures.Get(spriteRef).Then(spr =>
          {
            if (spr != null)
            {
              avatar.sprite = spr;
            }
          });
        // Avatars get the same lock handling, again only when a sprite reference exists.
        if (!unlocked)
        {
          var btn = GetComponent<Button>();
          UIHelper.SetGrayscale(btn.targetGraphic.gameObject, true);
          btn.enabled = unlocked;
          DalleNiaTooltip.AddTooltip(gameObject, "AVATAR_UNLOCK_TOOLTIP");
        }
        else
        {
          // Unlocked avatars show the border currently selected on the account.
          UpdateFrame();
        }
      }
    }

    public void Select()
    {
      selected = true;
      if (onAvatarBorderSelected != null)
      {
        AccountManager.Current.SetAvatarBorder(avatarFrameStatic.gameData.ID);
        onAvatarBorderSelected(this);
      }
      else if (onAvatarSelected != null)
      {
        AccountManager.Current.SetAvatar((UnitName)avatarStatic.gameData.unitId);
        onAvatarSelected(this);
      }
      check.SetActive(true);
    }

    public void Deselect()
    {
      selected = false;
      check.SetActive(false);
    }

    public void UpdateFrame()
    {
      // Finds the account's selected border by ID in the static list, replaces avatarFrameStatic
      // with it and loads its frame and background sprites.
      var templateVip = SingletonScriptableObjectWithPath<StaticData>.Instance.allProfileAvatars.avatars.FirstOrDefault(x => x.gameData.ID == AccountManager.Current.selectedAvatarBorder);
      avatarFrameStatic = templateVip;
      if (avatarFrameStatic.viewData.sprite != null)
      {
        DalleNiaCaching.cardTextures.Get(avatarFrameStatic.viewData.sprite).Then(spr =>
        {
          if (spr != null)
          {
            frame.sprite = spr;
          }
        });
        DalleNiaCaching.backing.Get(avatarFrameStatic.viewData.background).Then(spr =>
        {
          if (spr != null)
          {
            bg.sprite = spr;
          }
        });
      }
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
