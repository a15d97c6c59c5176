using UnityEngine;
using TaggedLogger;

/// <summary>
/// Load a <c>TaggedLogger.Settings</c> asset into  <c>TaggedLogger.Output</c>
/// so settings are available to the Tagged Logger Settings window and at runtime.
/// </summary>
/// <remarks>
/// Place this script on a gameobject in your first scene to ensure your settings are ready when needed.
/// </remarks>
public class TaggedLogger_RuntimeLoader : MonoBehaviour {
	public Settings settings;

	private static Settings Settings { get; set; }

	private static Settings GetSettings() {
		return Settings;
	}

	// Set up
	void Awake() {
		DontDestroyOnLoad(gameObject);
		// Output pulls settings through this static delegate, so it keeps working after scene
		// loads.
		Output.GetSettings = GetSettings;
		Settings = settings;
	}

	// Clean up
	void OnDestroy() {
		// Detaches the delegate so Output stops reading these settings once the loader is gone.
		Output.GetSettings = null;
	}

}
