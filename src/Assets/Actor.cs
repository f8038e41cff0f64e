/*
 * Drives an ML-Agents agent that walks over a square plot and stacks blocks on free ground,
 * rewarded by how closely each stack's height matches nearby buildings. Each episode clears the
 * agent's records, drops it at a random spot and has Citybuilder regenerate the city; both scripts
 * use the same Box_container, which holds generated and agent-placed blocks alike. A build action
 * records the new stack in being_built_index, and the next move scores it with Analyse_building
 * and adds that score as reward.
 */
using UnityEngine;
using Unity.MLAgents;
using System.Collections.Generic;
using System;
using TMPro;

using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Policies;

public class Actor : Agent
{
	CharacterController controller;
	/// <summary>
	/// Half-width of the square the agent may walk in, and the scale that normalises observed
	/// positions.
	/// </summary>
	private float border = 100f;

	private int block_pocket = 0;

	public GameObject building_template;
	public GameObject ct;
	public Citybuilder ct_access;
	public Transform container;
	/// <summary>
	/// Index into built of the stack placed since the last move, or -1 when no stack awaits
	/// scoring.
	/// </summary>
	private int being_built_index = -1;
	public TextMeshProUGUI text_caption;
	/// <summary>
	/// built holds each stack's bottom block and heights its block count at the same index, so the
	/// two lists must grow together.
	/// </summary>
	List<GameObject> built;
	List<int> heights;
	int steps_without_building;

	int action_time;

	public override void Initialize()
    {
		controller = GetComponent<CharacterController>();
		ct_access = ct.GetComponent<Citybuilder>();
		container = ct.transform.Find("Box_container").transform;
	}
    public override void CollectObservations(VectorSensor sensor)
    {
		// Positions inside the border map to about -1..1; the flag is true when no stack awaits
		// scoring.
		sensor.AddObservation(transform.position.x / border);
		sensor.AddObservation(transform.position.z / border);
		sensor.AddObservation(being_built_index == -1);

	}

    public override void OnEpisodeBegin()
    {
		built = new List<GameObject>();
		heights = new List<int>();
		being_built_index = -1;
		float start_x = UnityEngine.Random.Range(-1f * border, border);
		float start_z = UnityEngine.Random.Range(-1f * border, border);

		transform.position = new Vector3(start_x, transform.position.y, start_z);
		ct_access.Create_city();
	}
    public bool Place_building()
    {
		being_built_index = -1;
		Vector3 target_position = transform.position;
		target_position.y--;

		int max_height_new = 1;
		int index = -1;

		// Any own stack within 10 units blocks building unless the agent stands exactly over its
		// base, in which case the new block goes on top of it.
		for(int i = 0; i < built.Count; i++)
        {
			if(Vector3.Distance(target_position, built[i].transform.position) < 10f)
            {
				if (built[i].transform.position == target_position)
				{
					max_height_new = heights[i] + 1;
					index = i; 
				}
				else
				{
					return false;
				}
            }
        }
		for(int i = 0; i < ct_access.buildings.Count; i++)
        {
			if (Vector3.Distance(target_position, ct_access.buildings[i].transform.position) < 10f)
			{
				return false;
			}
		}
		for (int i = 0; i < ct_access.street_blocks.Count; i++)
		{
			if (Vector3.Distance(target_position, ct_access.street_blocks[i].transform.position) < 10f)
			{
				return false;
			}
		}
		for (int i = 0; i < ct_access.road_blocks.Count; i++)
		{
			if (Vector3.Distance(target_position, ct_access.road_blocks[i].transform.position) < 10f)
			{
				return false;
			}
		}
		// Stacks stop at nine blocks; each new block is raised 10 units per block already below
		// it, so the fourth sits 30 above the base.
		if(max_height_new < 10)
        {
			target_position.y += (max_height_new - 1) * 10f;
			GameObject bb = Instantiate(building_template, target_position, Quaternion.identity, container);
			bb.tag = "1";
			if(max_height_new == 1)
            {
				index = built.Count;
				built.Add(bb);
				heights.Add(1);

            }
			else
            {
				heights[index] += 1;
            }
			// The base's tag stores the height as "b" plus the count, which Analyse_building reads
			// back.
			built[index].tag = "b" + max_height_new.ToString();
			being_built_index = index;
			return true;
        }
		return false;


	}

	/// <summary>
	/// Scores a stack against same-level blocks within 20 units using their upper median height.
	/// Example: neighbours tagged 3, 1, 2 sort to 1, 2, 3, giving median 2; a stack of 5 differs by
	/// 3 and scores -3/9, about -0.33, while a stack of 3 scores +1. With no neighbours it scores
	/// -1.
	/// </summary>
	public float Analyse_building(int index)
    {
		float r = 0;
		bool exists_center = false;
		GameObject target = built[index];
		int target_height = heights[index];
		List<GameObject> buildings_around = new List<GameObject>();
		float distance_treshold = 20f;
		for (int i = 0; i < container.childCount; i++)
		{
			GameObject obj = container.GetChild(i).gameObject;
			
			if(Math.Abs(obj.transform.position.y - target.transform.position.y) <= 2f)
            {
				string n = obj.name;
				if (n == "B_2(Clone)")
				{
					float dist = Vector3.Distance(target.transform.position, obj.transform.position);
					if (dist <= distance_treshold && dist > 0.1f)
					{
						buildings_around.Add(obj);
						if (n == "B_2(Clone)")
						{
							exists_center = true;
						}


					}
				}
			}
			
		}
		Debug.Log("buildings_around: "+buildings_around.Count.ToString());
		if (buildings_around.Count!=0 && exists_center!=false)
		{
			int[] heights = new int[buildings_around.Count];
			for(int i = 0; i < buildings_around.Count; i ++)
            {
				heights[i] = Int32.Parse(buildings_around[i].transform.tag);
			}
			float median_height;
			if (heights.Length != 0)
			{
				Array.Sort(heights);
				median_height = heights[heights.Length / 2];
			}
			else
			{
				median_height = 0;
			}
			float sigma = 1f;
			float difference = Math.Abs(Int32.Parse(target.tag.Substring(1)) - median_height);
			if(difference <= sigma)
            {
				r += 1f;
            }
			else
			{
				r += -1f * (difference / 9);
			}
			
		}
		else
		{
			r = -1f;
		}
		Debug.Log("building reward: " + r.ToString());
		return r;
    }

	void Evaluate()
    {
		float cumulative_reward = 0;
		for(int i = 0; i < built.Count;i++)
        {
			cumulative_reward += Analyse_building(i);
        }
		Debug.Log("cumulative_reward: " + cumulative_reward.ToString());
		EndEpisode();
	}

    public override void OnActionReceived(ActionBuffers actions)
    {
		Vector3 controlSignal = Vector3.zero;
		int move_choice = actions.DiscreteActions[0];
		// Every step costs 0.01; a build attempt adds 0.1, and a failed one takes that back.
		AddReward(-0.01f);
		steps_without_building += 1;
        switch (move_choice)
        {
			case 1:
                // Only the current position is checked, so a step that starts inside the border
                // may finish past it.
                if (transform.position.z < border)
                {

					controlSignal = transform.forward * 1f * 5;
				}
				break;
			case 2:
                if (transform.position.z > (-1f)*border)
                {
					controlSignal = transform.forward * -1f * 5;
				}
				break;
			case 3:
                if (transform.position.x < border)
                {
					controlSignal = transform.right * 1f * 5;
				}
				break;
			case 4:
                if (transform.position.x > (-1f)*border)
                {
					controlSignal = transform.right * -1f * 5;
				}
				break;
			case 5:
				AddReward(0.1f);
				bool build_try = Place_building();
				if (!build_try)
				{
					AddReward(-0.1f);
					Debug.Log("Unable to build");
				}
				steps_without_building = 0;
                break;
        }

		if (controlSignal != Vector3.zero)
		{
			
			// A stack is scored only when the agent moves away, so floors added in place are
			// judged at their final height.
			if(being_built_index != -1)
            {
				float r = Analyse_building(being_built_index);
				Debug.Log("the score of the latest building built: " + r.ToString());
				AddReward(r);
				being_built_index = -1;
			}
			
			
			controlSignal = transform.TransformDirection(controlSignal);
			controller.center = new Vector3(0f, 20f, 0f);
			controller.Move(controlSignal);
			controller.center = new Vector3(0f, 0f, 0f);
		}


		text_caption.text = this.GetCumulativeReward().ToString() + "\n" + StepCount.ToString() + "/" + MaxStep.ToString();


	}
    public override void Heuristic(in ActionBuffers actionsOut)
    {
		var discreteActionsOut = actionsOut.DiscreteActions;
		discreteActionsOut[0] = 0;

		// After the first two calls, keys are read on every second call, and other calls send
		// action 0, which does nothing; D, W, A, S, then Space take priority in that order.
		if (action_time > 1)
		{
			if (Input.GetKey(KeyCode.D))
			{

				discreteActionsOut[0] = 3;

			}
			else if (Input.GetKey(KeyCode.W))
			{

				discreteActionsOut[0] = 1;
			}
			else if (Input.GetKey(KeyCode.A))
			{

				discreteActionsOut[0] = 4;

			}
			else if (Input.GetKey(KeyCode.S))
			{

				discreteActionsOut[0] = 2;

			}
			else if (Input.GetKey(KeyCode.Space))
			{

				discreteActionsOut[0] = 5;

			}
			
			action_time = 0;
		}

		action_time++;
	}
}
