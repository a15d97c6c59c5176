/*
 * Popup showing a unit's ability name, description and stat rows, sized by how many stats apply.
 * Init(GameUnitData) looks up the unit's base ability at its level with BASIC rarity, localizes
 * the name and description from the ability id's enum name, and then calls PopulateStats. Open and
 * Close play optional sounds, and Close destroys the popup.
 */
using Localization;
using Sirenix.OdinInspector;
using DalleNia.State;
using DalleNia.UI.Menus;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class ModInfoPopup : MonoBehaviour
    {
        /// <summary>
        /// More valid stats than this make the popup itself grow.
        /// </summary>
        protected const int MIN_VALID_STATS = 4;
        protected const int EXTRA_STAT_HEIGHT = 95;
        protected const int MINION_HEADER_HEIGHT = 50;
        protected const int ATTACKEFFECT_DESCRIPTION_HEIGHT = 55;

        [BoxGroup("Stats")]
        public ModStatBase[] stats;

        public GameObject modStatPrefab;
        public GameObject statHolderObj;
        public GameObject minionInfoObj;
        public GameObject layoutObj;
        public GameObject arrowObj;
        public Image unitSpawned;

        public TMPro.TextMeshProUGUI abilityName;
        public TMPro.TextMeshProUGUI abilityDesc;

        public TMPro.TextMeshProUGUI minionName;

        public GameUnitData UnitData { get; protected set; }
        public GameAbilityData AbilityData { get; protected set; }

        protected bool upgradeable;

        [SerializeField]
        protected float defaultRectTransformHeight;

        [SerializeField]
        protected AudioClipRef openSFX;

        [SerializeField]
        protected AudioClipRef closeSFX;
        
        public virtual void Init(GameUnitData unitData)
        {
            UnitData = unitData;
            // Ability lookup uses the unit's base ability id and level with rarity fixed at BASIC.
            AbilityData = GameAbilityData.Get(UnitData.baseAbilityId, UnitData.level, Rarity.BASIC);

            if (UnitData != null)
            {
                var aID = ((AbilityId) AbilityData.ID).ToString();

                if (abilityName != null)
                {
                    abilityName.text = aID.Localize_Get();
                }
                
                if (abilityDesc != null)
                {
                    // The description key is the ability key with "_DESC" appended.
                    abilityDesc.text = (aID + "_DESC").Localize_Get();
                }

                PopulateStats();
            }
        }

        public virtual void Init(GameAbilityData abilityData)
        {
        }

        /// <summary>
        /// Adds one stat row for each entry in stats that reports valid info for the current
        /// ability, then resizes three rects by rounded rows of three. Example: 5 valid stats give
        /// round(1.67)=2, so the holder is 95+190=285 high and the layout is 295. Since 5 exceeds
        /// 4, the popup grows by 190, plus 50 if minion info is shown. With 0 stats the holder is
        /// hidden, but heights are still set.
        /// </summary>
        protected virtual void PopulateStats()
        {
            var validStats = 0f;

            for (int i = 0; i < stats.Length; i++)
            {
                var statInfo = stats[i].GetInfo(AbilityData);

                if (statInfo.valid)
                {
                    GameObject go = GameObject.Instantiate(modStatPrefab);
                    go.transform.SetParent(statHolderObj.transform, false);
                    // Scale is reset after parenting so the row keeps unit size under the holder.
                    go.transform.localScale = Vector3.one;

                    UIModStat uiStat = go.GetComponent<UIModStat>();

                    uiStat.Init(statInfo, upgradeable);

                    validStats += 1;
                }
            }

            statHolderObj.SetActive(validStats > 0);

            RectTransform statHolderRectTransform = statHolderObj.GetComponent<RectTransform>();
            statHolderRectTransform.sizeDelta = new Vector2(statHolderRectTransform.sizeDelta.x, EXTRA_STAT_HEIGHT + (EXTRA_STAT_HEIGHT * Mathf.RoundToInt(validStats / 3f)));

            RectTransform layoutRectTransform = layoutObj.GetComponent<RectTransform>();
            layoutRectTransform.sizeDelta = new Vector2(layoutRectTransform.sizeDelta.x, EXTRA_STAT_HEIGHT + 10 + (EXTRA_STAT_HEIGHT * Mathf.RoundToInt(validStats / 3f)));

            RectTransform rect = GetComponent<RectTransform>();

            var extra = (minionInfoObj != null && minionInfoObj.activeSelf) ? MINION_HEADER_HEIGHT : 0;
            if (validStats > MIN_VALID_STATS)
            {
                extra += (EXTRA_STAT_HEIGHT * Mathf.RoundToInt(validStats / 3f));
            }
            // Height is rebuilt from the serialized default each time, not added to the current
            // height.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, defaultRectTransformHeight + extra);
        }

        public virtual void Open()
        {
            if (openSFX != null)
            {
                SFXManager.Instance.PlayOneShot(openSFX);
            }
        }

        public virtual void Close()
        {
            if (closeSFX != null)
            {
                SFXManager.Instance.PlayOneShot(closeSFX);
            }
            Destroy(gameObject);
        }
    }
}
