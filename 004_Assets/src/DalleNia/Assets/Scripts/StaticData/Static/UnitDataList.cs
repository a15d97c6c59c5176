using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace DalleNia.State
{
    public class UnitDataList : ScriptableObject
    {
        [JsonProperty("units")]
        public UnitStatic[] units;

        public UnitStatic GetUnitStatic(int unitId)
        {
            return units.FirstOrDefault(x => x.gameData.ID == unitId);
        }

        public ViewUnitData GetUnitAvatarData(int unitId)
        {
            UnitStatic unit = GetUnitStatic(unitId);
            return unit != null ? unit.viewData : null;
        }

        public GameUnitData[] GetUnitDataList()
        {
            return units.Select(x => x.gameData).ToArray();
        }
    }
}
