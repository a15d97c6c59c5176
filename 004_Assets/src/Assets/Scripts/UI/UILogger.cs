/*
 * Appends every received log message, newline-separated, to a static buffer shown in a Text; the
 * buffer outlives instances, and Clear empties it for all of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILogger : MonoBehaviour
{
	public Text text;

	public static string logBuffer = string.Empty;

	void Start()
	{
		Application.logMessageReceived += Application_logMessageReceived;

		if (text != null)
		{
			text.text = logBuffer;
		}
	}

	void Application_logMessageReceived(string condition, string stackTrace, LogType type)
	{
		logBuffer += condition + "\n";

		if (text != null)
		{
			text.text = logBuffer;
		}
	}
	
	public void Clear()
	{
		logBuffer = string.Empty;

		if (text != null)
		{
			text.text = logBuffer;
		}
	}
}
