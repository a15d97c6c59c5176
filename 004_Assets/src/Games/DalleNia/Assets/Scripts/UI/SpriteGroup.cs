using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia.UI
{
	[HideMonoScript]
	[CreateAssetMenu(menuName = "DalleNia/UI/SpriteGroup")]
	public class SpriteGroup : ScriptableObject
	{
		public Sprite DefaultSprite;
		public Sprite ActiveSprite;
		public Sprite DisabledSprite;
	}
}
