/*
 * Gives this canvas the sorting order of the canvas chain above it plus an offset, and Resort can
 * be called again after reparenting.
 */
using UnityEngine;

namespace DalleNia.UI
{
	[RequireComponent(typeof(Canvas))]
	public class UICanvasSorter : MonoBehaviour
	{
		public int offset;

		Canvas canvas;

		void Awake()
		{
			canvas = GetComponent<Canvas>();
		}

		void Start()
		{
			Resort();
		}

		public void Resort()
		{
			if (canvas == null)
			{
				return;
			}
			
			int sortOrder = 0;
			Transform current = transform;

			// GetComponentInParent starts at the object itself, so the first hit is this canvas;
			// the walk then climbs from each canvas's parent and stops at the first canvas that
			// overrides sorting.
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

			// A result of zero or below leaves the canvas as it is; an ancestor order of 10 with
			// offset 2 gives 12.
			if (sortOrder > 0)
			{
				canvas.overrideSorting = true;
				canvas.sortingOrder = sortOrder + offset;
			}
		}
	}
}
