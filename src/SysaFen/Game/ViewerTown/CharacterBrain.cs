/*
 * Base for the logic that decides a character's actions, either from chat input or on its own. It
 * holds the character and movement passed to Initialize, and Destroy stops any running ability
 * through the movement.
 */
namespace SysaFen.Game.ViewerTown
{
    [System.Serializable]
    public abstract class CharacterBrain
    {
        protected CharacterManager character;
        protected CharacterMovement characterMovement;

        public abstract void HandleInput(string input);

        public virtual void Initialize(CharacterManager character, CharacterMovement characterMovement)
        {
            this.character = character;
            this.characterMovement = characterMovement;
        }

        public virtual void Destroy()
        {
            characterMovement.Destroy();
        }

        public virtual void Update() { }

        public virtual void FixedUpdate() { }
    }
}
