using UnityCommon.Util;

namespace UnityCommon.Anim2D
{
    [System.Serializable]
    public class AnimPropertiesDictionary : UDictionary<string, AnimData2DProperties>
    {
    }
}
