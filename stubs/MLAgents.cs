// A small working replacement for the C# side of Unity's ML-Agents toolkit (its 0.x API), written from the
// scripts' calls. The trainer (Python over gRPC) is not rebuilt: whoever plays it, the example or a test,
// hands the Academy its decisions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MLAgents
{
    public class Agent : MonoBehaviour
    {
        // what the trainer's side reads after a step
        public readonly List<float> observations = new List<float>();
        public float reward { get; private set; }
        public bool done { get; private set; }
        bool started;

        public virtual void AgentReset() { }

        public virtual void CollectObservations() { }

        public virtual void AgentAction(float[] vectorAction, string textAction) { }

        public void AddVectorObs(Vector3 observation)
        {
            observations.Add(observation.x);
            observations.Add(observation.y);
            observations.Add(observation.z);
        }

        public void SetReward(float reward) => this.reward = reward;

        public void Done() => done = true;

        // reset before the first step and on the step after Done(), observe, ask the trainer, act
        internal void Step(Func<Agent, float[]> trainer)
        {
            if (!started || done)
            {
                AgentReset();
                started = true;
                done = false;
            }
            observations.Clear();
            CollectObservations();
            reward = 0f;
            AgentAction(trainer(this), "");
        }
    }

    public class Academy : MonoBehaviour
    {
        // plays the trainer: gets an agent that has its observations, gives back its action
        public Func<Agent, float[]> trainer;

        void FixedUpdate()
        {
            foreach (Agent agent in gameObject.scene.objects.SelectMany(o => o.components.OfType<Agent>()).ToArray())
            {
                agent.Step(trainer);
            }
        }
    }
}
