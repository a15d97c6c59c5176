using System.Collections.Generic;
using FullInspector;
using DalleNia.Shared;
using DalleNia.State;
using System.Linq;
using Newtonsoft.Json;

namespace DalleNia
{
    public class MissionChainDataList : BaseScriptableObject
    {
        /// <summary>
        /// All three lookups scan this list linearly. Where IDs repeat, the first entry wins.
        /// </summary>
        public List<MissionChainStatic> missionchain;

        /// <summary>
        /// Retrieves the Mission view data for the given ID.
        /// </summary>
        /// <returns>The Mission view data or null if not found.</returns>
        public ViewMissionChainData GetMissionChainViewData(int id)
        {
            // Returns only the view half of the entry. Use the indexer to get both halves.
            for (int i = 0; i < missionchain.Count; i++)
            {
                if (missionchain[i].gameData.ID == id)
                {
                    return missionchain[i].viewData;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the mission chain with the given ID or null if there's no mission with that id.
        /// </summary>
        public MissionChainStatic this[int id]
        {
            get
            {
                // FirstOrDefault gives null when no entry has this ID. A null element in the list
                // throws.
                return missionchain.FirstOrDefault(x => x.gameData.ID == id);
            }
        }

        public DalleNia.Shared.MissionChainData GetMissionChainData(int id)
        {
            for (int i = 0; i < missionchain.Count; i++)
            {
                if (missionchain[i].gameData.ID == id)
                {
                    return missionchain[i].gameData;
                }
            }
            return null;
        }
    }
}
