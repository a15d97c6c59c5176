/*
 * Gives its GameObject a tooltip on Awake, using tooltipTextId as the description text.
 */
using UnityEngine;

namespace DalleNia.Tooltips
{
    public class ToolTipComponent: MonoBehaviour
    {
        public string tooltipTextId = string.Empty;
        
        void Awake()
        {
            DalleNiaTooltip.AddTooltip(gameObject, tooltipTextId);
        }
    }
    
}
