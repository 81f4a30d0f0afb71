/*
 * Appends one comma-separated line to analytics.log in the working directory for each game start
 * and game end reported by an IAnalyticsReporter. Start rows carry the timestamp and the starting
 * viewer count. End rows carry the end timestamp, start timestamp, both viewer counts, player
 * count and interaction total, so the two kinds of row differ in column count.
 */
using SysaFen.Core.PlayerManagement;
using System;
using System.IO;

namespace SysaFen.Core.Analytics
{
    public class AnalyticsFileWriter
    {
        private const string ANALYTICS_FILE = "analytics.log";

        public AnalyticsFileWriter(IAnalyticsReporter analyticsManager)
        {
            analyticsManager.ReportGameStart += Analytics_ReportGameStart;
            analyticsManager.ReportGameEnd += Analytics_ReportGameEnd;
        }

        private void Analytics_ReportGameEnd(DateTimeOffset startTimestamp, DateTimeOffset endTimestamp, int viewersAtStart, int viewersAtEnd, int playerCount, int totalInteractions)
        {
            Log(endTimestamp, 
                startTimestamp.ToString("u"),
                viewersAtStart.ToString(),
                viewersAtEnd.ToString(),
                playerCount.ToString(),
                totalInteractions.ToString());
        }

        private void Analytics_ReportGameStart(DateTimeOffset timestamp, int viewersAtStart)
        {
            
            Log(timestamp, viewersAtStart.ToString());
        }

        private void Log(DateTimeOffset timestamp, params string[] list)
        {
            // The "u" format converts a DateTimeOffset to UTC and prints it with a trailing Z, so
            // every timestamp column shares one zone whatever the local offset.
            File.AppendAllText(ANALYTICS_FILE,
                $"{timestamp.ToString("u")},{string.Join(",", list)}{Environment.NewLine}");
        }
    }
}
