using System;
using UnityEngine;

#if ODIN_INSPECTOR
using Sirenix.OdinInspector;
#endif

namespace UnityCommon.Anim2D
{
    [System.Serializable]
    public class AnimData2DNode
    {
        public enum Type
        {
            Node,
            Sprite,
            ParticleSystem,
        }

        public Type NodeType;

        public string Name;
#if ODIN_INSPECTOR
        [ShowInInspector]
#endif
        [SerializeField]
        public AnimPropertiesDictionary Properties;

        public Vector3 OffsetPos;
        public float ImageScale;
        public float Parallax_X;
        public float Parallax_Y;

        public const int NodeBezierProperties_PosX = 0;
        public const int NodeBezierProperties_PosY = 1;
        public const int NodeBezierProperties_PosZ = 2;
        public const int NodeBezierProperties_ScaleX = 3;
        public const int NodeBezierProperties_ScaleY = 4;
        public const int NodeBezierProperties_Rotation = 5;
        public const int NodeBezierProperties_TotalNum = 6;
        static public int NumBezierCurves
        {
            get
            {
                return NodeBezierProperties_TotalNum;
            }
        }

        public AnimData2DBezierFrameArray[] BezierFramesTypes;
        public Shader RenderTypeShader;
        public int[] ImageIndexLocal2Global;

        int shaderID;
        bool hasShaderID;
        public int GetShaderID()
        {
            if ( !hasShaderID)
            {
                hasShaderID = true;
                shaderID = RenderTypeShader.GetInstanceID();
            }
            return shaderID;
        }

        public GameObject ParticleSystemPrefab;
    }

    class AnimData2DSprite
    {
        public const int SpriteBezierProperties_ColorR = 6;
        public const int SpriteBezierProperties_ColorG = 7;
        public const int SpriteBezierProperties_ColorB = 8;
        public const int SpriteBezierProperties_Opacity = 9;
        public const int SpriteBezierProperties_ImageIndex = 10;
        public const int SpriteBezierProperties_HFlip = 11;
        public const int SpriteBezierProperties_VFlip = 12;
        public const int SpriteBezierProperties_TotalCount = 13;

        static public int NumBezierCurves
        {
            get
            {
                return SpriteBezierProperties_TotalCount;
            }
        }
    }
    class AnimData2DParticleSystem
    {
        public const int SpriteBezierProperties_ColorR = 6;
        public const int SpriteBezierProperties_ColorG = 7;
        public const int SpriteBezierProperties_ColorB = 8;
        public const int SpriteBezierProperties_Opacity = 9;
        public const int SpriteBezierProperties_EmissionRate = 10;
        public const int SpriteBezierProperties_TotalCount = 11;

        static public int NumBezierCurves
        {
            get
            {
                return SpriteBezierProperties_TotalCount;
            }
        }
    }
}
