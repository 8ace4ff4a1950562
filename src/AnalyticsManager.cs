using System.Collections.Generic;
using System.Text;

/// <summary>
/// Records game events (level loads and completions, pack choices). Events are only written to
/// the log; nothing is sent anywhere.
/// </summary>
public class AnalyticsManager : Singleton<AnalyticsManager>
{
    /// <summary>
    /// Logs an event with its parameters.
    /// </summary>
    public void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        StringBuilder text = new StringBuilder();
        if (parameters != null)
        {
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                if (text.Length > 0)
                {
                    text.Append(", ");
                }
                text.Append(parameter.Key).Append('=').Append(parameter.Value);
            }
        }
        Logger.Info("Analytics event '{0}' {{{1}}}", eventName, text.ToString());
    }
}
