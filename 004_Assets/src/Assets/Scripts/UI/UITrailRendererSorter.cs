/*
 * On start, takes the sorting order from the canvas chain above this object and adds it plus an
 * offset to every trail renderer beneath, inactive ones included.
 */
using UnityEngine;

namespace DalleNia.UI
{
	public class UITrailRendererSorter : MonoBehaviour
	{
		public int offset;

		void Start()
		{
			int sortOrder = 0;
			Transform current = transform;

			while (current != null)
			{
				Canvas parent = current.GetComponentInParent<Canvas>();
				
				if (parent == null)
				{
					break;
				}
				
				current = parent.transform.parent;
				sortOrder = parent.sortingOrder;

				if (parent.overrideSorting)
				{
					break;
				}
			}

			if (sortOrder > 0)
			{
				var trailRenderers = transform.GetComponentsInChildren<TrailRenderer>(true);

				foreach (var trailRenderer in trailRenderers)
				{
					// Adds rather than assigns, so an order of 2 under canvas 5 with offset 1
					// becomes 8.
					trailRenderer.sortingOrder += sortOrder + offset;
				}
			}
		}
	}
}
