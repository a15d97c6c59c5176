using System;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewRewardData
    {
    }
}
