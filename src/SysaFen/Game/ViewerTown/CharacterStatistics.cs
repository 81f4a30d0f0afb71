/*
 * Per-character activity counters; each Increase method bumps one counter and raises
 * OnStatisticsChanged.
 */
using System;

namespace SysaFen.Game.ViewerTown
{

    public class CharacterStatistics
    {
        public int Waves { get; private set; } = 0;
        public int Messages { get; private set; } = 0;
        public int Destinations { get; private set; } = 0;
        /// <summary>
        /// Setting this directly changes the value without raising OnStatisticsChanged;
        /// IncreaseClickedOn does raise it.
        /// </summary>
        public int ClickedOn { get; set; } = 0;

        public event System.Action OnStatisticsChanged = delegate { };

        /// <summary>
        /// Maps an exact command word to its counter: the Goto command to Destinations and the
        /// Cheer command to Waves. Other commands, such as follow, are not counted.
        /// </summary>
        public void IncreaseCommand(string command)
        {
            switch(command)
            {
                case GameStatics.Player.Command.Goto:
                    IncreaseGoTos();
                    break;
                case GameStatics.Player.Command.Cheer:
                    IncreaseWaves();
                    break;
                default:
                    break;
            }
        }

        public void IncreaseWaves()
        {
            Waves++;
            OnStatisticsChanged.Invoke();
        }

        public void IncreaseGoTos()
        {
            Destinations++;
            OnStatisticsChanged.Invoke();
        }

        public void IncreaseMessages()
        {
            Messages++;
            OnStatisticsChanged.Invoke();
        }

        public void IncreaseClickedOn()
        {
            ClickedOn++;
            OnStatisticsChanged.Invoke();
        }
    }
}
