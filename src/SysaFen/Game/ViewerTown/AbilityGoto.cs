/*
 * Sends the character to a plot: its own viewer's plot for "house", otherwise the plot of the
 * named viewer. Execute sets a NavMesh destination just in front of the plot, FixedUpdate finishes
 * once the agent is within one unit, and Reset halts the agent and clears its path.
 */
using UnityEngine;
using UnityEngine.AI;

namespace SysaFen.Game.ViewerTown
{
    public class AbilityGoto : Ability
    {
        private NavMeshAgent agentToSteer = null;

        public AbilityGoto(CharacterManager characterManager) : base(characterManager)
        {
            agentToSteer = characterManager.GetComponent<NavMeshAgent>();

        }

        protected override string AbilityCommand() => GameStatics.Player.Command.Goto;
      
        public override void Execute(Animator animator, string[] args)
        {
            base.Execute(animator, args);

            if (args.Length >= 2)
            {
                DevelopablePlot plot = null;

                if (args[1] == "house")
                {
                    Municipality.Instance.GetViewerPlot(character.Viewer, out plot);
                }
                else
                {
                    Municipality.Instance.GetViewerPlot(args[1].TrimStart('@'), out plot);
                }

                // The destination is half a unit along the plot's forward axis. Without a plot, or
                // without a name argument, the ability logs an error and finishes at once, which
                // lets the brain pick another action.
                if (plot != null)
                {
                    // Find the transform to goto
                    Vector3 potentialDestination = plot.transform.position + plot.transform.forward * 0.5f;

                    agentToSteer.isStopped = false;
                    agentToSteer.SetDestination(potentialDestination);

                    description = "Going to the house of " + plot.Building.Owner.Nickname;
                    return;
                }
            }
            DebugLog("Error going to the destination");
            Finish();
        }

        public override void FixedUpdate()
        {
            if (!IsExecuting)
                return;

            currentAnimator?.SetFloat("Speed", agentToSteer.velocity.normalized.magnitude);
       
            // pathPending is checked because remainingDistance is not yet valid while the path is
            // still being computed, and without the check the walk could end before it starts.
            if (agentToSteer.remainingDistance <= 1f && !agentToSteer.pathPending)
            {
                Finish();
            }
        }

        protected override void Reset()
        {
            agentToSteer.isStopped = true;
            agentToSteer.ResetPath();
            

            currentAnimator?.SetFloat("Speed", 0f);

        }

    }
}
