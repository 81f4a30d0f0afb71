/*
 * Makes the character walk after another viewer's character named in the command. Execute resolves
 * the target, narrows the agent's stopping distance and starts a coroutine on the character that
 * re-targets the agent at a short interval. FixedUpdate counts elapsed time and finishes after
 * maxFollowTime seconds. Reset stops the coroutine, halts the agent and restores the stopping
 * distance that Execute saved.
 */
using UnityEngine;
using UnityEngine.AI;

namespace SysaFen.Game.ViewerTown
{
    public class AbilityFollow : Ability
    {
        
        private NavMeshAgent agentToSteer = null;

        private NavMeshAgent agentToFollow = null;
        private CharacterManager charToFollow = null;

        /// <summary>
        /// Seconds of following before the ability finishes on its own.
        /// </summary>
        private float maxFollowTime = 300;
        private float currentFollowTime = 0f;

        private float stopWalkDistance = 2f;
        /// <summary>
        /// Within this distance, a target that has a path has that path copied instead of a fresh
        /// destination being computed.
        /// </summary>
        private float getSamePathDistance = 2.75f;

        private float originalStopDistance;

        Coroutine coDestinationUpdate = null;

        public AbilityFollow(CharacterManager characterManager) : base(characterManager)
        {
            agentToSteer = characterManager.GetComponent<NavMeshAgent>();
            originalStopDistance = agentToSteer.stoppingDistance;
        }

        protected override string AbilityCommand() => GameStatics.Player.Command.Follow;
        public override void Execute(Animator animator, string[] args)
        {
            base.Execute(animator, args);

            agentToFollow = null;

            // Expects args like [command, "@name"] or [command, "stop"]; fewer arguments or an
            // unknown name end in Stop, so no finish event follows.
            if (args.Length >= 2)
            {
                if (args[1] == "stop")
                {
                    Stop();
                    return;
                }

                if (SocietyManagement.Instance.GetCharacterManager(args[1].TrimStart('@'), out CharacterManager target))
                {
                    agentToSteer.isStopped = false;

                    charToFollow = target;

                    agentToFollow = charToFollow.GetComponent<NavMeshAgent>();

                    currentFollowTime = 0f;

                    coDestinationUpdate = this.character.StartCoroutine(DestinationUpdate());

                    description = "Following " + agentToFollow.GetComponent<CharacterManager>().Viewer.Nickname;

                    // CharacterMovement stops a running ability before executing again, and that
                    // runs Reset, so the value read here is the restored one rather than the
                    // narrowed one.
                    originalStopDistance = agentToSteer.stoppingDistance;

                    agentToSteer.stoppingDistance = stopWalkDistance;

                    return;
                }
                else
                {
                    Stop();
                    return;
                }
            }

            Stop();
        }

        public override void FixedUpdate()
        {
            if (!IsExecuting || agentToFollow == null)
                return;

            currentFollowTime += Time.fixedDeltaTime;

            if (currentFollowTime > maxFollowTime)
            {
                Finish();
                return;
            }

            // normalized.magnitude is 1 while moving and 0 while still, so Speed acts as a moving
            // or not-moving switch.
            currentAnimator?.SetFloat("Speed", agentToSteer.velocity.normalized.magnitude);
        }

        System.Collections.IEnumerator DestinationUpdate()
        {
            while(IsExecuting)
            {
                float distance = Vector3.Distance(agentToFollow.transform.position, character.transform.position);
                
                // Re-targets while the target moves faster than 0.1 or is at least
                // stopWalkDistance away; a still target within 2 units leaves the agent's current
                // order alone.
                if (agentToFollow.velocity.magnitude > 0.1f || distance >= stopWalkDistance)
                {
                    if (agentToFollow.hasPath && distance < getSamePathDistance)
                    {
                        
                        agentToSteer.SetPath(agentToFollow.path);
                    }
                    else
                    {
                        agentToSteer.SetDestination(agentToFollow.transform.position);
                    }

                }

                // The wait varies between 0.7 and 0.75 seconds, so several followers do not all
                // re-path on the same frame.
                yield return new WaitForSeconds(Random.Range(0.7f, 0.75f));
            }
        }

        protected override void Reset()
        {
            // The coroutine is stopped first so it cannot issue a new destination after the agent
            // has been halted.
            if (coDestinationUpdate != null)
            {
                this.character.StopCoroutine(coDestinationUpdate);
                coDestinationUpdate = null;
            }

            agentToFollow = null;
            charToFollow = null;
            agentToSteer.isStopped = true;
            agentToSteer.stoppingDistance = originalStopDistance;


            currentAnimator?.SetFloat("Speed", 0f);
        }
    }
}
