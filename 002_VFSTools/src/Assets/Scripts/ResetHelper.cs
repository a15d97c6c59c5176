using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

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

	public static void Reset(string emptyScene, string startScene, Action onReset)
	{
		var reset = new List<IResettable>(resettables);
		resettables.Clear();
		foreach (var resettable in reset)
		{
			resettable.OnReset();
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
