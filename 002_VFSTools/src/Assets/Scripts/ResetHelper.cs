using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class ResetHelper
{
	static List<IResettable> resettables = new List<IResettable>();

	public static void Register(IResettable resettable)
	{
		if (!resettables.Contains(resettable))
		{
			resettables.Add(resettable);
		}
	}

	// A restart of the game from the empty scene: the registered objects reset themselves, and what the running game
	// keeps across scenes (the start in progress, the managers) ends with it, so the start scene begins anew; what
	// they run stops at once, as Destroy waits for the frame's end.
	public static void Reset(string emptyScene, string startScene, Action onReset)
	{
		var reset = new List<IResettable>(resettables);
		resettables.Clear();
		foreach (var resettable in reset)
		{
			resettable.OnReset();
		}

		var kept = new GameObject("ResetHelper");
		Object.DontDestroyOnLoad(kept);
		foreach (var root in kept.scene.GetRootGameObjects())
		{
			foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				behaviour.StopAllCoroutines();
				behaviour.CancelInvoke();
			}
			Object.Destroy(root);
		}

		SceneManager.LoadSceneAsync(emptyScene).completed += op =>
		{
			if (onReset != null)
			{
				onReset();
			}
			SceneManager.LoadSceneAsync(startScene);
		};
	}
}
