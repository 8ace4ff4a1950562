using System.Collections.Generic;
using UnityEngine;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
    public void LogEvent(string eventName, Dictionary<string, object> parameters) { }
}
