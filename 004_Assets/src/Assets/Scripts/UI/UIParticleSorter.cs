/*
 * On start, takes the sorting order from the same canvas walk as the canvas sorter and raises
 * every particle renderer beneath it, inactive ones included.
 */
using UnityEngine;

namespace DalleNia.UI
{
	public class UIParticleSorter : MonoBehaviour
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
				var particleRenderers = transform.GetComponentsInChildren<ParticleSystemRenderer>(true);

				foreach (var particleRenderer in particleRenderers)
				{
					// Adds rather than assigns, so relative spacing survives: an order of 1 under
					// canvas 10 with offset 0 becomes 11.
					particleRenderer.sortingOrder += sortOrder + offset;
				}
			}
		}
	}
}
