using UnityEngine;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace UnityCommon.Anim2D
{
    public class AnimData2D : ScriptableObject
    {
        public struct CacheData
        {
            [System.NonSerialized]
            public Texture[]	ImagesTexture;

            [System.NonSerialized]
            public int[]	ImageIDs;

            [System.NonSerialized]
            public float[] ImageSizes;

            [System.NonSerialized]
            public float[] ImageUVs;

            [System.NonSerialized]
            public float[] ImagePackOffset;

            public const int ImageSize_ofs_Count = 2;
            public const int ImageSize_ofs_W = 0;
            public const int ImageSize_ofs_H = 1;

            public const int ImageUV_ofs_Count = 4;
            public const int ImageUV_ofs_U1 = 0;
            public const int ImageUV_ofs_U2 = 1;
            public const int ImageUV_ofs_V1 = 2;
            public const int ImageUV_ofs_V2 = 3;

            public const int ImagePackOffset_ofs_Count = 2;
            public const int ImagePackOffset_ofs_X = 0;
            public const int ImagePackOffset_ofs_Y = 1;

            public void Clear()
            {
                ImagesTexture = null;
                ImageIDs	= null;
                ImageSizes	= null;
                ImageUVs	= null;
                ImagePackOffset = null;
            }
            public void Init(List<Sprite> Images)
            {
                bool Refresh = false;

                if (Refresh || ImageIDs == null)
                {
                    ImageIDs = new int[Images.Count];
                    for (int i = 0; i < Images.Count; i++)
                    {
                        if (Images[i] != null && Images[i].texture != null)
                        {
                            Images[i].texture.setupMip(-0.5f);
                            ImageIDs[i] = Images[i].texture.GetInstanceID();
                        }
                        else
                        {
                            ImageIDs[i] = Texture2D.whiteTexture.GetInstanceID();
                        }
                    }
                }

                if (Refresh || ImageSizes == null)
                {
                    ImageSizes = new float[Images.Count * ImageSize_ofs_Count];
                    for (int i = 0; i < Images.Count; i++)
                    {
                        if (Images[i] != null && Images[i].texture != null)
                        {
                            ImageSizes[i * ImageSize_ofs_Count + ImageSize_ofs_W] = Images[i].textureRect.width;
                            ImageSizes[i * ImageSize_ofs_Count + ImageSize_ofs_H] = Images[i].textureRect.height;
                        }
                        else
                        {
                            ImageSizes[i * ImageSize_ofs_Count + ImageSize_ofs_W] = 32;
                            ImageSizes[i * ImageSize_ofs_Count + ImageSize_ofs_H] = 32;
                        }
                    }
                }

                if (Refresh || ImageUVs == null)
                {
                    ImageUVs = new float[Images.Count * ImageUV_ofs_Count];
                    for (int i = 0; i < Images.Count; i++)
                    {
                        if (Images[i] != null && Images[i].texture != null)
                        {
                            ImageUVs[i * ImageUV_ofs_Count + ImageUV_ofs_U1] = Images[i].textureRect.xMin * Images[i].texture.texelSize.x;
                            ImageUVs[i * ImageUV_ofs_Count + ImageUV_ofs_U2] = Images[i].textureRect.xMax * Images[i].texture.texelSize.x;
                            ImageUVs[i * ImageUV_ofs_Count + ImageUV_ofs_V1] = Images[i].textureRect.yMin * Images[i].texture.texelSize.y;
                            ImageUVs[i * ImageUV_ofs_Count + ImageUV_ofs_V2] = Images[i].textureRect.yMax * Images[i].texture.texelSize.y;
                        }
                    }
                }

                if (Refresh || ImagePackOffset == null)
                {
                    ImagePackOffset = new float[ImagePackOffset_ofs_Count * Images.Count];
                    for (int i = 0; i < Images.Count; i++)
                    {
                        if (Images[i] !=null && Images[i].texture != null)
                        {
                            if (Images[i].packed == true)
                            {
                                ImagePackOffset[i * ImagePackOffset_ofs_Count + ImagePackOffset_ofs_X] = (Images[i].rect.width - Images[i].textureRect.width) * 0.5f - Images[i].textureRectOffset.x + Images[i].pivot.x;
                                ImagePackOffset[i * ImagePackOffset_ofs_Count + ImagePackOffset_ofs_Y] = (Images[i].rect.height - Images[i].textureRect.height) * 0.5f - Images[i].textureRectOffset.y - Images[i].pivot.y;
                            }
                            else
                            {
                                ImagePackOffset[i * ImagePackOffset_ofs_Count + ImagePackOffset_ofs_X] = Images[i].pivot.x;
                                ImagePackOffset[i * ImagePackOffset_ofs_Count + ImagePackOffset_ofs_Y] = -Images[i].pivot.y;
                            }
                        }
                    }
                }

                if (Refresh || ImagesTexture == null)
                {
                    ImagesTexture = new Texture[Images.Count];
                    for (int i = 0; i < Images.Count; i++)
                    {
						if (Images[i] != null && Images[i].texture != null)
						{
							ImagesTexture[i] = Images[i].texture;
						}
						else
						{
							ImagesTexture[i] = Texture2D.whiteTexture;
						}
                    }
                }
            }
        }
        [System.NonSerialized]
        public CacheData cache = new CacheData();

		public float StartTime;
		public float EndTime;
		public bool Looping;

        public List<Sprite> Images = new List<Sprite>();

        public AnimData2DNode[] Nodes;
        public AnimData2DNode[] ParticleNodes;
        public Vector2 size = new Vector2(250, 250);

        [SerializeField]
        public AnimPropertiesDictionary Properties = new AnimPropertiesDictionary();

        public void InitCache()
        {
            cache.Init(Images);
        }


        public void ClearCache()
        {
            cache.Clear();
        }

        public int GetImageID(int imageindex)
        {
            return cache.ImageIDs[imageindex];
        }
        public void GetImageSize(int imageindex, out float w, out float h)
        {
            w = cache.ImageSizes[imageindex * AnimData2D.CacheData.ImageSize_ofs_Count + AnimData2D.CacheData.ImageSize_ofs_W];
            h = cache.ImageSizes[imageindex * AnimData2D.CacheData.ImageSize_ofs_Count + AnimData2D.CacheData.ImageSize_ofs_H];            
        }
        public void GetImageUV(int imageindex, out float u1, out float v1, out float u2, out float v2)
        {
            u1 = cache.ImageUVs[imageindex * AnimData2D.CacheData.ImageUV_ofs_Count + AnimData2D.CacheData.ImageUV_ofs_U1];
            u2 = cache.ImageUVs[imageindex * AnimData2D.CacheData.ImageUV_ofs_Count + AnimData2D.CacheData.ImageUV_ofs_U2];
            v1 = cache.ImageUVs[imageindex * AnimData2D.CacheData.ImageUV_ofs_Count + AnimData2D.CacheData.ImageUV_ofs_V1];
            v2 = cache.ImageUVs[imageindex * AnimData2D.CacheData.ImageUV_ofs_Count + AnimData2D.CacheData.ImageUV_ofs_V2];
        }

        public void GetImagePackOffset(int imageindex, out float packing_ofsx, out float packing_ofsy)
        {
            packing_ofsx = cache.ImagePackOffset[imageindex * AnimData2D.CacheData.ImagePackOffset_ofs_Count + AnimData2D.CacheData.ImagePackOffset_ofs_X];
            packing_ofsy = cache.ImagePackOffset[imageindex * AnimData2D.CacheData.ImagePackOffset_ofs_Count + AnimData2D.CacheData.ImagePackOffset_ofs_Y];
        }
    }

    [System.Serializable]
	public class AnimData2DProperties
	{
		public bool bakedBaseline = false;
		public float timeScale = 1.0f;

		public override bool Equals(object obj)
		{
			AnimData2DProperties op1 = obj as AnimData2DProperties;
			if (op1 != null)
			{
				return (op1.timeScale == this.timeScale) && (op1.bakedBaseline == this.bakedBaseline);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static bool operator ==(AnimData2DProperties left, AnimData2DProperties right)
		{
			return (!object.ReferenceEquals(left, null) && left.Equals(right))
				|| (!object.ReferenceEquals(right, null) && right.Equals(left))
				|| (object.ReferenceEquals(left, null) && object.ReferenceEquals(right, null));
		}

		public static bool operator !=(AnimData2DProperties left, AnimData2DProperties right)
		{
			return !((!object.ReferenceEquals(left, null) && left.Equals(right))
				|| (!object.ReferenceEquals(right, null) && right.Equals(left))
				|| (object.ReferenceEquals(left, null) && object.ReferenceEquals(right, null)));
		}
	}
}
