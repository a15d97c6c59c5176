using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DLC;
using Newtonsoft.Json;
using RSG;
using Sirenix.OdinInspector;
using DalleNia.State;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace DalleNia
{
    [Serializable]
    public class StaticData : SingletonScriptableObjectWithPath<StaticData>, IScriptablePath
    {
        public string ScriptableObjectPath
        {
            get { return "Assets/StaticData/StaticData.asset"; }
        }

        public AbilityDataList allAbilities;
        public LeaderBonusDataList allLeaderBonuses;
        public UnitDataList allUnits;
        public MissionChainDataList allMissionChains;
        public AllRewards allRewards;
        public CrateDataList allCrates;
        public AllProfileAvatars allProfileAvatars;
        public AllAchievements allAchievements;
        public AllInAppPurchases allInAppPurchases;
        public AllLoginRewards allLoginRewards;
        public AllTierRewards allTierRewards;
        public EventMissionChainDataList allEventMissionChains;
        public AllTutorials allTutorials;
		public AllLevels allLevels;

        public static IEnumerator PerformLoad(StaticDataRef staticdataref, Promise promise = null)
        {
            var request = new WaitForObjLoadRequest<StaticData>(staticdataref);
            yield return request;
            instance_ = request.Result;
            promise?.Resolve();
        }

        public static void reset()
        {
            instance_ = null;
        }

        public UnitStatic unit(int id)
        {
            return allUnits.units.FirstOrDefault(x => x.gameData.ID == id);
        }

        public AbilityStatic ability(int id)
        {
            return allAbilities.abilities.FirstOrDefault(x => x.gameData.ID == id);
        }


        public LeaderBonusStatic leaderBonus(int id)
        {
            return allLeaderBonuses.leaderBonuses.FirstOrDefault(x => x.gameData.ID == id);
        }

        public MissionChainStatic mission(int id)
        {
            return allMissionChains.missionchain.FirstOrDefault(x => x.gameData.ID == id);
        }

        public EventMissionChainStatic eventMission(int id)
        {
            return allEventMissionChains.missionchain.FirstOrDefault(x => x.gameData.ID == id);
        }

        public RewardStatic reward(int id)
        {
            return allRewards.rewards.FirstOrDefault(x => x.gameData.ID == id);
        }

        public CrateStatic crate(CrateType type)
        {
            return allCrates.crates.FirstOrDefault(x => x.Type == type);
        }

        #region === External data cotrollers ===

        public static void ExportToJson(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Add view data etc to ignore list
                IgnorableSerializerContractResolver ignorableResolver = new IgnorableSerializerContractResolver();
                ignorableResolver.Ignore(typeof(ViewMissionChainData));
                ignorableResolver.Ignore(typeof(ViewMissionData));
                ignorableResolver.Ignore(typeof(ViewRewardData));
                ignorableResolver.Ignore(typeof(ViewProfileAvatarData));
                ignorableResolver.Ignore(typeof(ViewAbilityData));
                ignorableResolver.Ignore(typeof(ViewUnitData));
                ignorableResolver.Ignore(typeof(ViewCrateData));
                ignorableResolver.Ignore(typeof(ViewInAppPurchaseData));
                ignorableResolver.Ignore(typeof(ViewCurrencyPackData));
                ignorableResolver.Ignore(typeof(ViewPurchasableCrateData));
                ignorableResolver.Ignore(typeof(ViewFeaturedPackData));
                ignorableResolver.Ignore(typeof(ViewTierRewardData));
                ignorableResolver.Ignore(typeof(ViewSubscriptionData));
                ignorableResolver.Ignore(typeof(AllTutorials));

                StaticData jsonObject = StaticData.Instance;

                string jsonString;
                jsonString = JsonConvert.SerializeObject(jsonObject, new JsonSerializerSettings { ContractResolver = ignorableResolver, NullValueHandling = NullValueHandling.Ignore });

                if (!string.IsNullOrEmpty(ServerSettings.StaticDataKey))
                { DalleNia.Shared.XOREncrypt.encryptString(jsonString, ServerSettings.StaticDataKey); }

                File.WriteAllText(path, jsonString);
            }
        }
        #endregion
    }
}
