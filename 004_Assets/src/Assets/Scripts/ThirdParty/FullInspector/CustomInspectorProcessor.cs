/*
 * Sets Full Inspector to pretty-print serialized JSON, emit warnings and use the given root
 * directory.
 */
using UnityEngine;
using FullInspector;

public class CustomFullInspectorSettings : fiSettingsProcessor
{
	public void Process()
	{
		fiSettings.PrettyPrintSerializedJson = true;
		fiSettings.EmitWarnings = true;
		fiSettings.RootDirectory = "Assets/ThirdParty/FullInspector2/";
	}
}
