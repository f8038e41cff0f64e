// Stand-in for the ML-Agents package (Unity.MLAgents): not the trainer nor a model, only the Agent's members
// that the scripts call and one decision step as the Academy runs it with the heuristic policy.
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
	public class Agent : MonoBehaviour
	{
		public int MaxStep;
		public int StepCount { get; private set; }
		float cumulative_reward;
		bool initialized;
		readonly ActionBuffers actions = new ActionBuffers();

		public virtual void Initialize() { }
		public virtual void OnEpisodeBegin() { }
		public virtual void CollectObservations(VectorSensor sensor) { }
		public virtual void OnActionReceived(ActionBuffers actions) { }
		public virtual void Heuristic(in ActionBuffers actionsOut) { }

		public void AddReward(float increment) { cumulative_reward += increment; }
		public float GetCumulativeReward() => cumulative_reward;

		public void EndEpisode()
		{
			cumulative_reward = 0f;
			StepCount = 0;
			OnEpisodeBegin();
		}

		public void EnvironmentStep()
		{
			if (!initialized)
			{
				initialized = true;
				Initialize();
				OnEpisodeBegin();
			}
			CollectObservations(new VectorSensor());
			Heuristic(actions);
			StepCount++;
			OnActionReceived(actions);
			if (MaxStep > 0 && StepCount >= MaxStep)
			{
				EndEpisode();
			}
			Object.End_frame();
		}
	}
}

namespace Unity.MLAgents.Actuators
{
	public class ActionBuffers
	{
		// one discrete branch
		public readonly int[] DiscreteActions = new int[1];
	}
}

namespace Unity.MLAgents.Sensors
{
	public class VectorSensor
	{
		public readonly List<float> observations = new List<float>();
		public void AddObservation(float observation) { observations.Add(observation); }
		public void AddObservation(bool observation) { observations.Add(observation ? 1f : 0f); }
	}
}

namespace Unity.MLAgents.Policies
{
	/// <summary>
	/// Only HeuristicOnly here; ML-Agents also has Default and InferenceOnly.
	/// </summary>
	public enum BehaviorType { HeuristicOnly }
}
