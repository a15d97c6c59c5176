/*
 * Holds the list of event mission chains and looks them up by chain ID or by mission type. Each
 * lookup is a linear scan that returns null when nothing matches.
 */
using UnityEngine;
using DalleNia.Shared;
using System.Collections.Generic;
using System.Linq;
using FullInspector;

namespace DalleNia
{
    public class EventMissionChainDataList : BaseScriptableObject
    {
        public List<EventMissionChainStatic> missionchain;

        public ViewMissionChainData GetMissionChainViewData(int id)
        {
            for (int i=0;i<missionchain.Count;i++)
            {
                if (missionchain[i].gameData.ID == id)
                    return missionchain[i].viewData;
            }
            return null;
        }
        
        /// <summary>
        /// Finds by gameData.ID rather than by position, unlike indexing missionchain directly.
        /// </summary>
        public EventMissionChainStatic this[int id]
        {
            get
            {
                return missionchain.FirstOrDefault(x => x.gameData.ID == id);
            }
        }

        public EventMissionChainData GetMissionChainData(int id)
        {
            for (int i = 0; i < missionchain.Count; i++)
            {
                if (missionchain[i].gameData.ID == id)
                    return missionchain[i].gameData;
            }
            return null;
        }
        
        /// <summary>
        /// Returns only the first chain of the given type when several share it.
        /// </summary>
        public EventMissionChainStatic GetMissionChainStatic(MissionChainData.MissionType type)
        {
            return missionchain.FirstOrDefault(x => x.gameData.type == type);
        }
    }

}
