/*
 * Keeps this camera alive across scene loads and exposes it so UI canvases can render through it.
 */
using UnityEngine;
using UnityCommon.Singleton;

namespace DalleNia.UI
{
	[RequireComponent(typeof(Camera))]
	public class UICamera : SingletonBehaviour<UICamera>
	{
		Camera camera;
		public Camera Camera => camera;

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
			camera = GetComponent<Camera>();
		}
	}
}
