using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SysaFen.Core.PlayerManagement;

namespace SysaFen.Core.Loyalty {
   /// <summary>
   /// One row of a loyalty-point ranking.
   /// </summary>
   public interface IHighscoreEntry {
      string PlayerName { get; }
      string PlayerId { get; }
      string PlayerAvatar { get; }
      int LoyaltyPoints { get; }

   }
   
   public interface ILoyalty {

        /// <summary>
        /// Sends the result of a ranked game.
        /// </summary>
        /// <param name="rankedGameResult">A ranked list of players.</param>
        /// <returns>An awaitable task returning a map of Players to awarded points.</returns>
        Task<Dictionary<IStreamPlayer, int>> SendGameResult(List<IStreamPlayer> rankedGameResult);

        /// <summary>
        /// Sends the result of a team game.
        /// </summary>
        /// <param name="winners">The players on the winning side.</param>
        /// <param name="losers">The players on the losing side.</param>
        /// <returns>An awaitable task returning a map of Players to awarded points.</returns>
        Task<Dictionary<IStreamPlayer, int>> SendTeamGameResult(List<IStreamPlayer> winners, List<IStreamPlayer> losers);
        
        /// <summary>
        /// Returns the highscore with no time limit.
        /// </summary>
        Task<List<IHighscoreEntry>> GetHighscore();

        /// <summary>
        /// Returns only points gained between from and to.
        /// </summary>
        Task<List<IHighscoreEntry>> GetHighscore(DateTimeOffset from, DateTimeOffset to);
   }
}
