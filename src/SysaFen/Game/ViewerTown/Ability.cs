/*
 * Base for character actions that are started by chat commands or picked at random.
 * CharacterMovement chooses an ability whose command prefix matches and calls Execute. It then
 * ticks Update and FixedUpdate and polls IsFinished. A subclass ends itself with Finish, or is
 * ended from outside with Stop, and both run the subclass cleanup in Reset.
 */
using System;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    [Serializable]
    public abstract class Ability
    {
        public bool IsExecuting { get; private set; }
        public bool IsFinished { get; private set; }

        protected Animator currentAnimator = null;
        protected AudioSource audioSource = null;

        protected string description = "";


        protected CharacterManager character;

        public Ability(CharacterManager characterManager)
        {
            character = characterManager;
        }

        protected abstract void Reset();

        protected abstract string AbilityCommand();
        /// <summary>
        /// The match is by prefix, so any command word that begins with the ability's command
        /// string also selects this ability.
        /// </summary>
        public bool IsValid(string command) => command.StartsWith(AbilityCommand());

        public virtual void Execute(Animator animationController, string[] args)
        {
            currentAnimator = animationController;

            // Looked up on the first Execute and reused afterwards; it stays null if the character
            // has no AudioSource, and AbilityWave copes with that through a null-conditional call.
            if (audioSource == null)
            {
                audioSource = character.GetComponent<AudioSource>();
            }

            IsExecuting = true;
            IsFinished = false;
        }
        public virtual void Update()
        {
        }

        public virtual void FixedUpdate() { }

        /// <summary>
        /// Leaves IsFinished false, so CharacterMovement does not treat a stopped ability as
        /// completed and raises no finish event for it.
        /// </summary>
        public void Stop()
        {
            IsExecuting = false;
            IsFinished = false;
            description = "";
            Reset();
        }

        /// <summary>
        /// Sets IsFinished, which CharacterMovement.Update polls to clear the ability and raise
        /// ExecutedAbilityFinished.
        /// </summary>
        protected void Finish()
        {
            IsExecuting = false;
            IsFinished = true;
            description = "";
            Reset();
        }

        protected void DebugLog(string msg)
        {
            if(character != null && character.Viewer != null)
            {
                Debug.Log(character.Viewer.Nickname + ": " + msg);
            }
            
        }
        
        public string GetDescription()
        {
            return description;
        }
    }
}
