/*
 * Sends analytics events over the game's run: one start event once Game is initialized, periodic
 * update events from a coroutine, and an end event on quit. Each event serialises a snapshot from
 * GameStatistics to JSON, adds the game and core versions, logs it, and passes it to
 * MelraVia.Analytics when that is set.
 */
using Newtonsoft.Json.Linq;
using SysaFen.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class StatisticsSender : MonoBehaviour
    {
        private Coroutine cycleCoroutine;

        /// <summary>
        /// If Game is already initialized, the start event goes out at once; otherwise it waits for
        /// the Initialized event.
        /// </summary>
        void Start()
        {
            if (Game.Instance.IsInitialized)
            {
                SendStartStatistic();
                cycleCoroutine = StartCoroutine(ProcessCycleStatistic());
            }
            else
            {
                Game.Instance.Initialized += GameInitialized;
            }

            Game.Instance.Quit += GameQuit;
        }

        /// <summary>
        /// Unsubscribes after the first call, so a repeated Initialized event does not send another
        /// start event or begin a second cycle.
        /// </summary>
        void GameInitialized()
        {
            SendStartStatistic();
            cycleCoroutine = StartCoroutine(ProcessCycleStatistic());

            Game.Instance.Initialized -= GameInitialized;
        }

        /// <summary>
        /// Stops the coroutine after the end event, so no update event follows it.
        /// </summary>
        void GameQuit()
        {
            SendEndStatistic();

            if (cycleCoroutine != null)
            {
                StopCoroutine(cycleCoroutine);
            }
            Game.Instance.Quit -= GameQuit;
        }

        /// <summary>
        /// WaitForSeconds counts scaled game time, so the gaps stretch when Time.timeScale is below
        /// 1.
        /// </summary>
        IEnumerator ProcessCycleStatistic()
        {
            foreach (int duration in GetCycleDurations())
            {
                yield return new WaitForSeconds(duration);
                SendCycleStatistics();
            }
        }

        void SendStartStatistic()
        {
            SendStatistics("VT_START", GameStatistics.GetStartStatistic());
        }

        void SendEndStatistic()
        {
            SendStatistics("VT_END", GameStatistics.GetEndStatistic());
        }

        void SendCycleStatistics()
        {
            SendStatistics("VT_UPDATE", GameStatistics.GetCurrentCycleStatistic());
        }

        /// <summary>
        /// Only the public members of the snapshot end up in the JSON. If Analytics is null, the
        /// event is only logged.
        /// </summary>
        void SendStatistics(string eventName, object statistic)
        {
            JObject jsonObj = JObject.FromObject(statistic);
            jsonObj["game_version"] = MelraVia.GAME_VERSION;
            jsonObj["core_version"] = MelraVia.MELRAVIA_VERSION;

            Debug.Log("== STATISTIC ==\n" + jsonObj);

            if (MelraVia.Analytics != null)
            {
                MelraVia.Analytics.SendRawAnalytic(eventName, jsonObj);
            }
        }

        /// <summary>
        /// Yields the wait before each update: 60 waits of 30 s reach 30 min, 90 of 60 s reach 2 h,
        /// 48 of 5 min reach 6 h, and 72 of 15 min reach 24 h. elapsed adds up only the intervals,
        /// not the time spent sending.
        /// </summary>
        IEnumerable<int> GetCycleDurations()
        {
            (int interval, int until)[] scales = {
                (30, 30 * 60),          // <= 30 min: every 30 s
                (60, 2 * 60 * 60),      // <=  2 h:   every 60 s
                (300, 6 * 60 * 60),     // <=  6 h:   every 5 min
                (900, 24 * 60 * 60)     // <= 24 h:   every 15 min
            };

            int elapsed = 0;
            foreach (var (interval, until) in scales)
            {
                while (elapsed < until)
                {
                    yield return interval;
                    elapsed += interval;
                }
            }

            while (true) yield return 3600; // ab 24 h: jede Stunde
        }
    }
}
