// Stand-in routing setting (no Unity or websocket-sharp original): maps the production URLs the code names to local stand-in servers.
using System;
using System.Collections.Generic;

/// <summary>
/// Reads the environment variable STANDIN_ROUTES, a comma-separated list of <c>prefix=replacement</c>
/// pairs such as <c>https://api.twitch.tv=http://127.0.0.1:5101,wss://irc-ws.chat.twitch.tv=ws://127.0.0.1:5102</c>.
/// A URL starting with a prefix (compared without case) gets that prefix replaced; the longest matching prefix
/// wins. Without the variable, or without a match, URLs are returned unchanged. The variable is read on every
/// call, so a process may change it at run time.
/// </summary>
internal static class StandInRoutes
{
    public const string Variable = "STANDIN_ROUTES";

    private static readonly object sync = new object();
    private static string parsedFrom;
    private static List<KeyValuePair<string, string>> routes = new List<KeyValuePair<string, string>>();

    public static string Map(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return url;
        }

        string best = null;
        string replacement = null;
        foreach (var route in Routes())
        {
            if (url.StartsWith(route.Key, StringComparison.OrdinalIgnoreCase)
                && (best == null || route.Key.Length > best.Length))
            {
                best = route.Key;
                replacement = route.Value;
            }
        }
        return best == null ? url : replacement + url.Substring(best.Length);
    }

    private static List<KeyValuePair<string, string>> Routes()
    {
        string setting = Environment.GetEnvironmentVariable(Variable) ?? "";
        lock (sync)
        {
            if (setting != parsedFrom)
            {
                var parsed = new List<KeyValuePair<string, string>>();
                foreach (string pair in setting.Split(','))
                {
                    int eq = pair.IndexOf('=');
                    if (eq <= 0)
                    {
                        continue;
                    }
                    string prefix = pair.Substring(0, eq).Trim();
                    string target = pair.Substring(eq + 1).Trim();
                    if (prefix.Length > 0)
                    {
                        parsed.Add(new KeyValuePair<string, string>(prefix, target));
                    }
                }
                routes = parsed;
                parsedFrom = setting;
            }
            return routes;
        }
    }
}
