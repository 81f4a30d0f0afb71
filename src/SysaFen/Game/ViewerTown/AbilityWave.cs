/*
 * Plays a wave sound and holds the animator's isCheering flag for one second, then finishes. The
 * timing coroutine runs on the character and is not kept, so it checks IsExecuting before
 * finishing; if the ability was stopped earlier, Reset has already cleared the flag.
 */
using System.Collections;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class AbilityWave : Ability
    {
        public AbilityWave(CharacterManager characterManager) : base(characterManager)
        {
        }
        protected override string AbilityCommand() => GameStatics.Player.Command.Cheer;
        public override void Execute(Animator animator, string[] args)
        {
            base.Execute(animator, args);

            // The sound is optional; the animation runs without it.
            if(AudioManager.Instance.GetCharacterSound(Sound.Character.Wave, out AudioClip clip) && clip != null)
            {
                audioSource?.PlayOneShot(clip); 
            }
            
            
            character.StartCoroutine(CheerRoutine());
        }

        private IEnumerator CheerRoutine()
        {
            description = "Cheering!";
            currentAnimator.SetBool("isCheering", true);
            yield return new WaitForSeconds(1f);

            if(IsExecuting)
            {
                currentAnimator.SetBool("isCheering", false);
                Finish();
            }
            
        }

        protected override void Reset()
        {
            currentAnimator.SetBool("isCheering", false);
        }
    }
}
