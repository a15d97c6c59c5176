using UnityEngine;

namespace DalleNia.Tooltips
{
    public class TooltipTarget : MonoBehaviour
    {
    }
}
