/*
 * Root component of a town inhabitant. Initialize sets up the label, registers the character with
 * the game statistics, installs an NPC brain and applies a random texture variant. Ownership
 * changes swap the brain between NPC and player kinds, and Update and FixedUpdate are forwarded to
 * brain and movement each frame. Ability changes from the movement are raised again as
 * OnActivityChanged.
 */
using UnityEngine;
using UnityEngine.AI;

namespace SysaFen.Game.ViewerTown
{
    [RequireComponent(typeof(NavMeshAgent))]
    public class CharacterManager : MonoBehaviour
    {
        public event System.Action<Ability> OnActivityChanged = delegate { };
        public Viewer Viewer { get; private set; }

        public CharacterStatistics Statistics { get; private set; } = new CharacterStatistics();

        [SerializeField] private CharacterMovement characterMovement = null;
        [SerializeField] private float[] textureOffsets = new float[1];


        private CharacterBrain characterBrain;

        [SerializeField] private CharacterUI characterUI = null;

        public CharacterUI UI => characterUI;

        public void Initialize()
        {
            characterUI.Initialize("");

            GameStatistics.AddCharacter(this);

            ChangeCharacterOwner(null);
            
            var skinMesh = GetComponentInChildren<SkinnedMeshRenderer>();

            // Picks one of textureOffsets at random and shifts the base map horizontally; e.g.
            // offsets {0, 0.25} select either the unshifted texture or one shifted a quarter along
            // U.
            skinMesh.material.SetTextureOffset("_BaseMap", new Vector2(textureOffsets[Random.Range(0, textureOffsets.Length)], 0f)); 

            characterMovement.CurrentAbilitychanged += (ability) =>
            {
                OnActivityChanged.Invoke(ability);
            };
        }

        public void HandleInput(Viewer viewer, string message)
        {
            characterBrain?.HandleInput(message);
        }

        void Update()
        {
            characterBrain?.Update();
            characterMovement?.Update();
        }

        void FixedUpdate()
        {

            characterBrain?.FixedUpdate();
            characterMovement?.FixedUpdate();
        }

        public Ability GetCurrentAbility()
        {

            return characterMovement.GetCurrentAbility();
        }

        public void TakeControl(Viewer viewer)
        {

            ChangeCharacterOwner(viewer);
        }

        public void LoseControl()
        {
            ChangeCharacterOwner(null);
        }

        /// <summary>
        /// The old brain is destroyed first, which stops any running ability. Movement is
        /// initialized before the brain because the brain subscribes to movement events in
        /// Initialize. The NPC brain also starts an ability at once, which needs the abilities that
        /// movement creates.
        /// </summary>
        private void ChangeCharacterOwner(Viewer viewer)
        {
            if (characterBrain != null)
            {
                characterBrain.Destroy();
                characterBrain = null;
            }

            if(viewer == null)
            {
                characterBrain = new CharacterBrainNPC();
                
                characterMovement.Initialize(this, characterBrain);
                characterBrain.Initialize(this, characterMovement);
                
                return;
            }

            characterUI.SetName(viewer.Nickname);
            this.Viewer = viewer;

            characterBrain = new CharacterBrainPlayer(viewer);
            characterMovement.Initialize(this, characterBrain);
            characterBrain.Initialize(this, characterMovement);
        }
    }
}
