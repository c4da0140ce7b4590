// Stand-in for UnityEngine.AI's NavMeshAgent on a flat NavMesh everywhere: only what the plug-in, the
// game stand-in and the host call.
namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType
    {
        LowQualityObstacleAvoidance
    }

    public class NavMeshAgent : Behaviour
    {
        private bool _hasPath;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
        public bool isStopped { get; set; }
        public Vector3 destination { get; private set; }
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public Vector3 velocity { get; set; }

        public Vector3 desiredVelocity
        {
            get
            {
                var way = Flat(destination - transform.position);
                if (!_hasPath || isStopped || way.magnitude <= stoppingDistance) return Vector3.zero;
                return way.normalized * speed;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            destination = target;
            _hasPath = true;
            return true;
        }

        private void Update()
        {
            velocity = Vector3.zero;
            var way = Flat(destination - transform.position);
            var left = way.magnitude - stoppingDistance;
            if (!_hasPath || isStopped || left <= 0f || Time.deltaTime <= 0f) return;

            // Moves in a straight line on the flat plane at full speed from the first frame,
            // ignoring acceleration, autoBraking, radius and avoidance, unlike Unity, which
            // follows a NavMesh path and speeds up at the agent's acceleration.
            var step = Mathf.Min(speed * Time.deltaTime, left);
            if (step <= 0f) return;
            var direction = way / way.magnitude;
            transform.position += direction * step;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction),
                angularSpeed * Time.deltaTime);
            velocity = direction * step / Time.deltaTime;
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
    }
}
