/*
 * Declares delegate signatures for game start, game end and raw named events, and an interface
 * that exposes one event of each. The end report carries start and end timestamps, viewer counts
 * at both ends, player count and total interactions.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SysaFen.Core.Analytics {

   public delegate void ReportGameStart(DateTimeOffset timestamp, int viewersAtStart);
   public delegate void ReportGameEnd(DateTimeOffset startTimestamp, DateTimeOffset endTimestamp, int viewersAtStart, int viewersAtEnd, int playerCount, int totalInteractions);
   public delegate void ReportRawEvent(string eventName, JObject payload);
   
   public interface IAnalyticsReporter {

      event ReportGameStart ReportGameStart;
      event ReportGameEnd ReportGameEnd;
      event ReportRawEvent ReportRawEvent;
   }
}
