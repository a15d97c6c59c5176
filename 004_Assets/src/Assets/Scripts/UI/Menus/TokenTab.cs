/*
 * Shows a unit's token icon on a tab. Init stores the unit's view data and lock flag, shows the
 * card count label and requests the token sprite from the token cache. SetLocked reloads that
 * sprite from the stored view data, so Init must run before it. ReadyForUpgrade turns the glow and
 * upgrade fill on or off together.
 */
using UnityCommon.Promises;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DalleNia.State;

namespace DalleNia.UI.Menus
{
    public class TokenTab : MonoBehaviour
    {
        [SerializeField] Image leaderIcon;
        [SerializeField] Image cardCounterFill;

        [SerializeField] Image upgradeFill;
        [SerializeField] GameObject    glowObj;

        [SerializeField] TextMeshProUGUI cardCountLabel;
        [SerializeField] TextMeshProUGUI tokenText;

        public bool Locked { get; private set; }
        private ViewUnitData view;

        public void Init(UnitStatic unitStatic, bool locked = false)
        {
            view = unitStatic.viewData;
            this.Locked = locked;
            this.cardCountLabel.gameObject.SetActive(true);
            // The sprite is assigned when the cache promise resolves, possibly after Init returns;
            // a null tokenSprite leaves the current icon as it is.
            if (this.view.tokenSprite != null) DalleNiaCaching.tokens.Get(this.view.tokenSprite).Then(delegate (Sprite spr){ this.leaderIcon.sprite = spr;});
        }

        public void ReadyForUpgrade(bool ready)
        {
            this.glowObj.SetActive(ready);
            this.upgradeFill.gameObject.SetActive(ready);
        }

        public void SetLocked()
        {
            if (this.view.tokenSprite != null) DalleNiaCaching.tokens.Get(this.view.tokenSprite).Then(delegate (Sprite spr){ this.leaderIcon.sprite = spr;});
        }
    }
}
