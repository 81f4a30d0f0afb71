// Stand-in for UnityEngine's Rigidbody (Unity is not available here): a body moved by its velocity each fixed step; no gravity, no collision response.
namespace UnityEngine
{
    /// <summary>
    /// Each fixed step the body moves by velocity * Time.fixedDeltaTime; the trigger overlaps are
    /// checked once per fixed step (see <see cref="Physics"/>). Derives from Behaviour here so the
    /// player loop steps it.
    /// </summary>
    public class Rigidbody : Behaviour
    {
        public Vector3 velocity { get; set; }

        private void FixedUpdate()
        {
            Physics.BeforeBodyStep();
            if (velocity.sqrMagnitude > 0f)
            {
                transform.position += velocity * Time.fixedDeltaTime;
            }
        }
    }
}
