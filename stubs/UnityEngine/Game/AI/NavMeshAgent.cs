// Stand-in for UnityEngine.AI's NavMeshAgent (Unity is not available here): walks straight from corner to corner of its path at its speed.
namespace UnityEngine.AI
{
    /// <summary>
    /// SetDestination makes a straight path from where the agent stands; each frame (Update) the agent
    /// moves towards the next corner by speed * Time.deltaTime, turns to face where it walks, and stops
    /// within stoppingDistance of the last corner. No acceleration: velocity is speed or zero.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3[] corners;
        private int nextCorner;
        private Vector3 target;

        public float speed { get; set; } = 3.5f;

        public float stoppingDistance { get; set; }

        public bool isStopped { get; set; }

        public bool updateRotation { get; set; } = true;

        public Vector3 velocity { get; private set; }

        public bool hasPath
        {
            get { return corners != null; }
        }

        /// <summary>Paths are made at once here, never pending.</summary>
        public bool pathPending
        {
            get { return false; }
        }

        public Vector3 destination
        {
            get { return corners != null ? target : transform.position; }
            set { SetDestination(value); }
        }

        /// <summary>The distance left along the path's corners; 0 without a path.</summary>
        public float remainingDistance
        {
            get { return corners != null ? RemainingFrom(transform.position) : 0f; }
        }

        /// <summary>The path being walked, from where the agent stands to its end.</summary>
        public NavMeshPath path
        {
            get
            {
                var result = new NavMeshPath();
                if (corners != null)
                {
                    var points = new Vector3[corners.Length - nextCorner + 1];
                    points[0] = transform.position;
                    System.Array.Copy(corners, nextCorner, points, 1, corners.Length - nextCorner);
                    result.Points = points;
                }
                return result;
            }
            set { SetPath(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            Begin(new[] { target });
            return true;
        }

        /// <summary>Follows the path's corners after its first one (the path's start).</summary>
        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.Points.Length == 0)
            {
                return false;
            }
            var points = path.Points;
            var rest = new Vector3[points.Length > 1 ? points.Length - 1 : 1];
            System.Array.Copy(points, points.Length > 1 ? 1 : 0, rest, 0, rest.Length);
            Begin(rest);
            return true;
        }

        public void ResetPath()
        {
            corners = null;
            velocity = Vector3.zero;
        }

        private void Begin(Vector3[] points)
        {
            corners = points;
            nextCorner = 0;
            target = points[points.Length - 1];
        }

        private void Update()
        {
            velocity = Vector3.zero;
            if (corners == null || isStopped)
            {
                return;
            }
            Vector3 start = transform.position;
            Vector3 position = start;
            float budget = Mathf.Min(speed * Time.deltaTime, RemainingFrom(position) - stoppingDistance);
            while (budget > 0f && nextCorner < corners.Length)
            {
                Vector3 corner = corners[nextCorner];
                float left = Vector3.Distance(position, corner);
                if (budget >= left)
                {
                    position = corner;
                    budget -= left;
                    nextCorner++;
                }
                else
                {
                    position += (corner - position) / left * budget;
                    budget = 0f;
                }
            }
            nextCorner = Mathf.Min(nextCorner, corners.Length - 1);
            Vector3 moved = position - start;
            if (moved.sqrMagnitude <= 0f)
            {
                return;
            }
            transform.position = position;
            velocity = moved.normalized * speed;
            var flat = new Vector3(moved.x, 0f, moved.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }

        private float RemainingFrom(Vector3 position)
        {
            float sum = 0f;
            for (int i = nextCorner; i < corners.Length; i++)
            {
                sum += Vector3.Distance(position, corners[i]);
                position = corners[i];
            }
            return sum;
        }
    }
}
