/*
 * Empty component whose only hook, the virtual ResetArea, does nothing until a subclass overrides
 * it.
 */
using UnityEngine;

namespace MLAgents
{
    public class Area : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {
        }

        public virtual void ResetArea()
        {
        }
    }
}
