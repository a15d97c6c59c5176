namespace UnityCommon.Anim2D
{
    [System.Serializable]
    public class AnimData2DBezierFrameArray
    {
    }
}
