/*
 * Makes this object trail target in x and z at the horizontal offset it had in Start, while
 * keeping its own height.
 */
using UnityEngine;

namespace MLAgents
{
    public class CameraFollow : MonoBehaviour
    {
        public Transform target;

        private Vector3 offset;

        void Start()
        {
            offset = gameObject.transform.position - target.position;
        }

        void Update()
        {
            Vector3 newTarget = new Vector3(target.position.x + offset.x,
                transform.position.y, target.position.z + offset.z);
            gameObject.transform.position = newTarget;
        }
    }
}
