using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using DalleNia;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class CrateStatic : FullInspector.BaseScriptableObject
    {
        public int Amount
        {
            get
            {
                CrateData data = crateRewards.Values.FirstOrDefault();

                if (data != null)
                {
                    if (data.SoftCurrency > 0)
                    {
                        return data.SoftCurrency;
                    }
                    else if (data.HardCurrency > 0)
                    {
                        return data.HardCurrency;
                    }
                    else if (data.GuaranteedRewards.Count > 0)
                    {
                        return data.GuaranteedRewards.First().Value;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("crate_type")]
        public CrateType Type { get; set; }

        [JsonProperty("num_keys_required")]
        public int NumKeysRequired { get; set; }

        [JsonProperty("unlock_time")]
        public int UnlockTime { get; set; }

        public Dictionary<int, CrateData> crateRewards;

        public CrateData getGameData(int level)
        {
            for (int i = level; i > 0; i--)
            {
                if (crateRewards.ContainsKey(i))
                {
                    return crateRewards[i];
                }
            }
            return null;
        }

        public bool checkForCrateLevel(int level)
        {
            if (crateRewards.ContainsKey(level))
            {
                return true;
            }
            return false;
        }

        public bool IsLockedCrate()
        {
            return Type == CrateType.BASIC ||
                   Type == CrateType.COMMON ||
                   Type == CrateType.AWESOME ||
                   Type == CrateType.EPIC ||
                   Type == CrateType.MEGA_EPIC;
        }

        public ViewCrateData viewData { get; set; }

        public LocalizedString GetToolTipText()
        {
            CrateData data = getGameData(AccountManager.Current.level);
            LocalizedString tipText = (LocalizedString)string.Empty;
            if (data == null && !IsLockedCrate())
            {
                return tipText;
            }
            if (IsLockedCrate() || data.TotalPossibleCharacterToken > 0 || data.TotalSnapOns > 0)
            {
                tipText = new LocalizedString("CRATE_KEY_REWARD", new object[] {1, Localization.MTFLocalizationManagerStringExtensions.Localize_Get("CRATE_" + Type.ToString())});
            }
            else if (data.SoftCurrency > 0)
            {
                tipText = new LocalizedString("GOLD_REWARD", new object[] {data.SoftCurrency});
            }
            else if (data.HardCurrency > 0)
            {
                tipText = new LocalizedString("DYNORE_REWARD", new object[] {data.HardCurrency});
            }
            else
            {
                foreach (KeyValuePair<RewardStatic, int> pair in data.GuaranteedRewards)
                {
                    string locKey = pair.Key.gameData.type + "_REWARD";
                    object[] values = new object[2];
                    values[0] = pair.Value;
                    switch (pair.Key.gameData.type)
                    {
                        case RewardType.ARENA_CARDS:
                            locKey = null;
                            break;
                        case RewardType.CHARACTER_TOKEN:
                            values[1] = Localization.MTFLocalizationManagerStringExtensions.Localize_Get(pair.Key.gameData.characterId.ToString());
                            break;
                        case RewardType.SNAPON_TOKEN:
                            values[1] = Localization.MTFLocalizationManagerStringExtensions.Localize_Get(pair.Key.gameData.abilityId.ToString());
                            break;
                        case RewardType.SUBSCRIPTION_TOKEN:
                            locKey = null;
                            break;
                    }

                    if (locKey != null)
                    {
                        tipText = new LocalizedString(locKey, values);
                    }

                    break;
                }
            }

            return tipText;
        }
    }
}
