using System;
using SysaFen.Core.Unity;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Drives a character from its viewer's chat.
    /// </summary>
    [System.Serializable]
    public class CharacterBrainPlayer : CharacterBrain
    {
        public CharacterBrainPlayer(Viewer viewer)
        {
            this.viewer = viewer;
        }

        Viewer viewer;

        public override void HandleInput(string input)
        {
            if (input.StartsWith("!"))
            {
                // "!goto house" becomes ["goto","house"]. Unknown commands fall back to being
                // shown as speech, "!" included.
                if (!characterMovement.ExecuteAbility(input.TrimStart('!').TrimEnd().Split(' ')))
                {
                    characterMovement.Talk(input);
                }
            }
            else
            {
                characterMovement.Talk(input);
            }
        }
    }
}
