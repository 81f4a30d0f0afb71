using System.Collections.Generic;
using System.Linq;
using SysaFen.Game.ViewerTown;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Game
{
    public class TownCharacterTests
    {
        private static List<Ability> Started(CharacterManager character)
        {
            var started = new List<Ability>();
            character.OnActivityChanged += ability =>
            {
                if (ability != null)
                {
                    started.Add(ability);
                }
            };
            return started;
        }

        /// <summary>
        /// G7: a quiet viewer's character idles 7.5 s and then does something by itself; a character without a viewer (an
        /// NPC) starts something at once and the next thing as soon as one ends, and ignores chat; characters spawn in front
        /// of their plots; new destinations are viewer plots.
        /// </summary>
        [Fact]
        public void CharactersIdleAndNpcsKeepBusy()
        {
            using (var town = new TownScene(plotsPerDistrict: 8))
            {
                town.Start();
                foreach (Viewer viewer in town.Society.Players)
                {
                    Assert.True(town.Municipality.GetViewerPlot(viewer, out DevelopablePlot plot));
                    Assert.Equal(plot.transform.position + plot.transform.forward * 2f, town.Character(viewer.Nickname).transform.position);
                }
                var alice = town.Character("Alice");
                var idle = Started(alice);
                Engine.RunUntil(() => false, 7.4f);
                Assert.Empty(idle);
                Assert.True(Engine.RunUntil(() => idle.Count > 0, 0.2f), "no idle ability after 7.5 s");

                // Chat while a command runs leaves it running: no idle ability takes over.
                town.Chat("Bob", "!follow Alice");
                town.Chat("Bob", "right behind you");
                Engine.RunUntil(() => false, 8f);
                Assert.IsType<AbilityFollow>(town.Character("Bob").GetCurrentAbility());

                var carla = town.Character("Carla");
                var npc = Started(carla);
                carla.LoseControl();
                Assert.Single(npc);
                Assert.True(Engine.RunUntil(() => npc.Count >= 2, 6f), "the NPC did not go on");
                town.Chat("Carla", "hello");
                Assert.False(carla.GetComponentInChildren<SpeechBubble>(true).gameObject.activeSelf);

                var plots = town.Municipality.GetViewerPlots().Select(p => p.transform.position).ToList();
                for (int i = 0; i < 20; i++)
                {
                    Assert.Contains(town.Destinations.GetNewDestinationForNPC(), plots);
                }
            }
        }

        /// <summary>
        /// With no plot to give, a viewer still joins (a warning, an empty district each time) and its character spawns in
        /// the spawn sphere on the ground; NPC destinations fall back to the spawn too.
        /// </summary>
        [Fact]
        public void WithoutPlotsCharactersSpawnInTheSphere()
        {
            using (var town = new TownScene(plotsPerDistrict: 0))
            {
                town.Spawn.transform.position = new Vector3(100f, 3f, 100f);
                town.Start();
                Assert.Equal(0, town.Municipality.BuildingCount);
                Assert.Equal(6, town.Districts.NumDistricts);
                Assert.True(SysaFen.Tests.CoreSandbox.Logged(LogType.Warning, "[Municipality] No free plot for Alice"));
                foreach (var character in GameStatistics.GetCharacterStats())
                {
                    Vector3 p = character.transform.position;
                    Assert.Equal(0f, p.y);
                    Assert.InRange(Vector3.Distance(p, new Vector3(100f, 0f, 100f)), 0f, 5f);
                }
                Vector3 destination = town.Destinations.GetNewDestinationForNPC();
                Assert.InRange(Vector3.Distance(destination, new Vector3(100f, 0f, 100f)), 0f, 5f);
            }
        }
    }
}
