/*
 * Drives a character owned by a viewer from that viewer's chat lines. Lines starting with the
 * command prefix run an ability and count it in the statistics, and other lines become speech and
 * chat history. An idle coroutine performs a random ability 7.5 seconds after it starts, and a
 * successful command cancels it. It is started at initialization, after each finished ability, and
 * after speech when nothing is running.
 */
using System.Collections;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    [System.Serializable]
    public class CharacterBrainPlayer : CharacterBrain
    {
        private Viewer viewer;
        private Coroutine idleCoroutine;

        public CharacterBrainPlayer(Viewer viewer)
        {
            this.viewer = viewer;
        }

        public override void Destroy()
        {
            base.Destroy();

            characterMovement.ExecutedAbilityFinished -= OnAbilityFinished;
            if (idleCoroutine != null)
            {
                character.StopCoroutine(idleCoroutine);
                idleCoroutine = null;
            }
        }

        public override void Initialize(CharacterManager character, CharacterMovement characterMovement)
        {
            base.Initialize(character, characterMovement);

            characterMovement.ExecutedAbilityFinished += OnAbilityFinished;

            if (idleCoroutine == null)
            {
                idleCoroutine = character.StartCoroutine(IdleCoroutine());
            }
        }

        public override void HandleInput(string input) 
        {
            if (input.Length > 0 && input[0] == GameStatics.Player.Command.Prefix)
            {
                // Execute ability
                input = input.TrimStart(GameStatics.Player.Command.Prefix).ToLower();
                // E.g. the prefix followed by "Goto  @Bob" becomes ["goto", "@bob"]: the prefix is
                // trimmed, the text lowercased and split on spaces with empty entries dropped. A
                // line of only the prefix gives no args and runs nothing.
                string[] args = input.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                // Statistics match args[0] exactly, whereas abilities match by prefix, so a longer
                // word that still runs an ability is not counted.
                if (characterMovement.ExecuteAbility(args))
                {
                    StopIdleRoutine();
                    // Update statistics
                    character.Statistics.IncreaseCommand(args[0]);
                }
            }
            else if (characterMovement.Talk(input))
            {
                ChatHistoryManager.AddMessage(character.Viewer, input);
                // Update statistics
                character.Statistics.IncreaseMessages();

                // A running idle timer is not restarted by speech, so chat does not delay an
                // action that is already scheduled.
                if (idleCoroutine == null && characterMovement.GetCurrentAbility() == null)
                {
                    idleCoroutine = character.StartCoroutine(IdleCoroutine());
                }
            }
        }

        private void OnAbilityFinished()
        {
            if (idleCoroutine == null)
            {
                idleCoroutine = character.StartCoroutine(IdleCoroutine());
            }
        }

        private void StopIdleRoutine()
        {
            if (idleCoroutine != null)
            {
                character.StopCoroutine(idleCoroutine);
                idleCoroutine = null;
            }
        }

        private IEnumerator IdleCoroutine()
        {
            yield return new WaitForSeconds(7.5f);

            int triesLeft = 5;
            bool abilityExecuted = false;
            while (triesLeft > 0 && !abilityExecuted)
            {
                abilityExecuted = characterMovement.ExecuteRandomAbility();
                triesLeft--;
            }

            if (abilityExecuted)
            {
                idleCoroutine = null;
            }
            else
            {
                // When all five tries fail, the coroutine starts a fresh copy of itself and stores
                // its handle, so StopIdleRoutine can still cancel the pending wait.
                idleCoroutine = character.StartCoroutine(IdleCoroutine());
            }
        }
    }
}
