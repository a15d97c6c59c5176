// Stand-in for the Logs Viewer's Reporter: while enabled it keeps the log messages the player reports (it draws nothing).
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    public readonly List<string> logs = new List<string>();

    void OnEnable() { Application.logMessageReceived += Keep; }
    void OnDisable() { Application.logMessageReceived -= Keep; }
    void Keep(string condition, string stackTrace, LogType type) { logs.Add(type + ": " + condition); }
}
