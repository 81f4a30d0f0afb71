/*
 * Game lifecycle contract: initialize, start, pause, resume, end and reset calls, each with a
 * matching event, plus external loader registration, handing control back and repeating rounds.
 */
using System;

namespace SysaFen.Core.GamePhaseUtil {
   public interface IGamePhaseManager {
      event Action OnGameInitialize;
      event Action OnGameStart;
      event Action OnGamePause;
      event Action OnGameResume;
      event Action OnGameReset;
      event Action OnGameEnd;

      void InitializeGame();
      void StartGame();
      void PauseGame();
      void ResumeGame();
      void EndGame();
      void ResetGame();

      void ReturnControl(Action gameRestarter);
      void RegisterExternalGameLoader(Action gameLoader);
      void RepeatCurrentGame(int numberOfRounds);
   }
}
