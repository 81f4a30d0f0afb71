/*
 * Runs an unattended camera tour across the districts. Activate sets IsRunning and, on first use,
 * initializes once DistrictManager is ready. Initialize places the rig above the first district
 * and starts a coroutine that runs every fixed step but acts only while IsRunning. With more than
 * two districts, the rig flies toward a point offset above the goal district. With two or fewer,
 * it holds a fixed height and turns to face each goal in turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class CameraMovementIdle : MonoBehaviour
    {
        [SerializeField]
        Vector3 offset = new Vector3(0, 20, 0);
        [SerializeField]
        float offsetHeightForSmallDistricts = 13f;
        [SerializeField]
        float speed = 100f;

        District startDistrict;
        District currentDistrict;
        District previousDistrict;
        Rigidbody rigidBody;

        public bool IsRunning { get; private set; }
        bool IsInitialized = false;

        public void Activate()
        {
            if(!IsInitialized)
            {
                if (!DistrictManager.Instance.IsInitialized)
                {
                    DistrictManager.Instance.OnInitialized += Initialize;
                }
                else
                {
                    Initialize();
                }
            }            
            IsRunning = true;
        }

        public void Deactivate()
        {
            IsRunning = false;
            // rigidBody is set by Initialize, which may still wait for the district manager.
            if (rigidBody != null)
                rigidBody.velocity = Vector3.zero;
        }

        /// <summary>
        /// If DistrictManager has no first district yet, IsInitialized stays false and the next
        /// Activate tries again.
        /// </summary>
        void Initialize()
        {
            rigidBody = GetComponent<Rigidbody>();

            startDistrict = DistrictManager.Instance.GetFirstDistrict();
            if(startDistrict != null)
            {
                currentDistrict = startDistrict;
                previousDistrict = startDistrict;
                currentDistrict = startDistrict;

                transform.position = currentDistrict.transform.position + offset;
                transform.LookAt(currentDistrict.transform);

                StartCoroutine(HandleIdleMovement());
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Tries the four grid directions in random order and stops at the first neighbour that is
        /// not the district just left. If the previous district is the only neighbour, the tour
        /// goes back there. With no neighbours, the goal stays unchanged.
        /// </summary>
        void SetNextGoal()
        {
            District newDistrict = null;
            List<District> neighbours = new List<District>();
            var directionsToSearch = new Int2[]
            {
                Int2.forward,
                Int2.right,
                Int2.back,
                Int2.left
            };
            Utilities.Shuffle(directionsToSearch);
            foreach (var direction in directionsToSearch)
            {
                neighbours.Add(currentDistrict.GetNeighbourInDirection(direction));
            }
            foreach (var neighbour in neighbours)
            {
                if(neighbour != null && currentDistrict != neighbour)
                {
                    newDistrict = neighbour;
                    if (previousDistrict != neighbour)
                        break;
                }
            }
            if (newDistrict != null)
            {
                previousDistrict = currentDistrict;
                currentDistrict = newDistrict;
            }
        }

        IEnumerator HandleIdleMovement()
        {
            while (true)
            {
                if (IsRunning)
                {
                    if (DistrictManager.Instance.NumDistricts > 2)
                    {
                        // Coming within 10 units of the hover point above the goal counts as
                        // arriving.
                        if (Vector3.Distance(currentDistrict.transform.position + offset, transform.position) < 10f)
                        {
                            SetNextGoal();
                        }
                        // Equals (goal + offset) minus position, the vector to the hover point;
                        // the velocity always has magnitude speed.
                        var toGoal = currentDistrict.transform.position - transform.position + offset;
                        rigidBody.velocity = toGoal.normalized * speed;
                        Quaternion rotationWeWant = Quaternion.LookRotation(currentDistrict.transform.position - transform.position);
                        // Lerping by fixedDeltaTime turns only a small share of the remaining
                        // angle each step, about 2% at a 0.02 s step, so the view eases toward the
                        // goal.
                        transform.rotation = Quaternion.Lerp(transform.rotation, rotationWeWant, 1f * Time.fixedDeltaTime);
                    }
                    else
                    {
                        Vector3 pos = transform.position;
                        // With few districts the rig holds its height and only rotates, and a goal
                        // counts as reached once the view is within 5 degrees of it.
                        pos.y = offsetHeightForSmallDistricts;
                        transform.position = pos;
                        Quaternion rotationWeWant = Quaternion.LookRotation(currentDistrict.transform.position - transform.position);
                        if(Quaternion.Angle(transform.rotation, rotationWeWant) < 5f)
                        {
                            SetNextGoal();
                        }
                        transform.rotation = Quaternion.Lerp(transform.rotation, rotationWeWant, 0.3f * Time.fixedDeltaTime);
                    }
                }
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
