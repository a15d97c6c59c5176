using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia.UI
{
	[HideMonoScript]
	[CreateAssetMenu(menuName = "DalleNia/UI/ColorRefGroup")]
	public class ColorRefGroup : ScriptableObject
	{
		public ColorRef DefaultColor;
		public ColorRef ActiveColor;
		public ColorRef DisabledColor;
	}
}
