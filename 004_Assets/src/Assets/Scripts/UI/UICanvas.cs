/*
 * Once play starts, points the attached canvas at the persistent UI camera; in edit mode the
 * canvas camera is left alone.
 */
using UnityEngine;

namespace DalleNia.UI
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Canvas))]
	public class UICanvas : MonoBehaviour
	{
		Canvas canvas;

		void Awake()
		{
			canvas = GetComponent<Canvas>();
		}

		void Start()
		{
			if (Application.isPlaying)
			{
				canvas.worldCamera = UICamera.Instance.Camera;
			}
		}
	}
}
