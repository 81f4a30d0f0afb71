/*
 * Owns a character's abilities and the single one currently running. ExecuteAbility picks the
 * first ability whose command matches, stopping any running one first. Update polls the running
 * ability, and once it reports finished, clears it and raises ExecutedAbilityFinished, which the
 * brains use to start their next action. CurrentAbilitychanged is raised whenever the running
 * ability is replaced or cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace SysaFen.Game.ViewerTown
{
    [System.Serializable]
    public class CharacterMovement
    {
        public event System.Action ExecutedAbilityFinished = delegate { };
        public event System.Action<Ability> CurrentAbilitychanged = delegate { };

        [SerializeField] bool canTalk = true;

        protected CharacterManager character;
        protected CharacterBrain characterBrain;
        protected NavMeshAgent agent;
        protected Animator animator;

        private Ability[] abilities;
        private Ability executingAbility;


        public virtual void Initialize(CharacterManager character, CharacterBrain characterBrain)
        {
            this.characterBrain = characterBrain;
            this.character = character;
            // Recreated on each Initialize, so a new owner gets fresh ability instances; array
            // order decides which ability wins when several commands share a prefix.
            abilities = new Ability[] { new AbilityGoto(character), new AbilityWave(character), new AbilityFollow(character) };
            agent = character.GetComponent<NavMeshAgent>();
            animator = character.GetComponentInChildren<Animator>();
        }

        public virtual void Destroy()
        {
            StopExecutingAbility();
        }
        
        public bool Talk(string input)
        {
            if (canTalk)
            {
                character.UI.HandleTalk(input);
                return true;
            }

            return false;
        }

        public bool ExecuteAbility(string[] args)
        {

            // Returns false for empty args or when no command matches, leaving any running ability
            // untouched.
            if (args.Length != 0)
            {
                string command = args[0];

                foreach(var ability in abilities)
                {
                    if (ability != null && ability.IsValid(command))
                    {
                        StopExecutingAbility();

                        executingAbility = ability;
                        executingAbility.Execute(animator, args);

                        CurrentAbilitychanged.Invoke(executingAbility);

                        return true;
                    }
                }

            }

            return false;
        }

        public void Update()
        {
            if(executingAbility != null)
            {
                executingAbility.Update();

                if(executingAbility.IsFinished)
                {
                    executingAbility = null;

                    // The finish handler may already start a new ability, and the next line passes
                    // the field's current value, so listeners then receive that new ability rather
                    // than null.
                    ExecutedAbilityFinished.Invoke();
                    CurrentAbilitychanged.Invoke(executingAbility);
                }
            }
        }

        internal void FixedUpdate()
        {
            if (executingAbility != null)
            {
                executingAbility.FixedUpdate();
            }
        }

        public Ability GetCurrentAbility()
        {
            return executingAbility;
        }

        public bool ExecuteRandomAbility()
        {
            // Follow is never chosen at random. For goto, the nickname of a random plot's owner is
            // added; if no plot or owner is found, goto runs with no target and finishes at once.
            var commands = new string[] { GameStatics.Player.Command.Goto, GameStatics.Player.Command.Cheer };

            List<string> args = new List<string>();
           
            var command = commands[UnityEngine.Random.Range(0, commands.Length)];

            args.Add(command);

            if(command == GameStatics.Player.Command.Goto && Municipality.Instance.GetRandomPlot(out DevelopablePlot plot))
            {
                if(Municipality.Instance.GetViewer(plot, out Viewer viewer))
                    args.Add(viewer.Nickname);
            }

            return ExecuteAbility(args.ToArray());
        }

        private void StopExecutingAbility()
        {
            // Only a still-executing ability is stopped; one that has finished but not yet been
            // polled is simply replaced.
            if (executingAbility != null && executingAbility.IsExecuting)
            {
                executingAbility.Stop();
                executingAbility = null;

                CurrentAbilitychanged.Invoke(executingAbility);
            }
        }
    }
}
