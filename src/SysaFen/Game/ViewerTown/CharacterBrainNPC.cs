/*
 * Keeps an unowned character busy by starting a random ability on initialization and again each
 * time one finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    [System.Serializable]
    public class CharacterBrainNPC : CharacterBrain
    {
        private Vector3 destination = Vector3.zero;
        public override void HandleInput(string input)
        {
        }
        public override void Initialize(CharacterManager character, CharacterMovement movement)
        {
            base.Initialize(character, movement);

            characterMovement.ExecutedAbilityFinished += OnAbilityFinished;

            ExecuteNewAbility();
        }

        public override void Destroy()
        {
            // Stopping the ability here raises no finish event, so no new ability is started while
            // the brain is torn down.
            base.Destroy();

            characterMovement.ExecutedAbilityFinished -= OnAbilityFinished;
            if (retryRoutine != null)
            {
                character.StopCoroutine(retryRoutine);
                retryRoutine = null;
            }
        }

        private void OnAbilityFinished()
        {
            ExecuteNewAbility();
        }
        

        const int TRIES = 5;

        Coroutine retryRoutine = null;

        /// <summary>
        /// Tries up to TRIES random abilities in a row; if all fail, one retry coroutine is
        /// scheduled, and the null check keeps a second one from starting while one waits.
        /// </summary>
        private bool ExecuteNewAbility(int tries = TRIES)
        {
            if(tries == 0)
            {
                if (retryRoutine == null)
                    retryRoutine = character.StartCoroutine(RetryExecution(TRIES));
                return false;
            }

            if (characterMovement.ExecuteRandomAbility())
            {
                return true;
            }

            return ExecuteNewAbility(tries - 1); 
        }

        IEnumerator RetryExecution(int seconds)
        {
            // The argument is TRIES, so the wait is 5 seconds before another round of 5 attempts.
            yield return new WaitForSeconds(seconds);
            retryRoutine = null;
            ExecuteNewAbility(TRIES); 
        }
    }
}
