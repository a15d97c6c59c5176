using UnityEngine;

namespace DalleNia.Tooltips
{
    public interface ITooltipHandler
    {
        GameObject CreateTooltip();
    }
}
