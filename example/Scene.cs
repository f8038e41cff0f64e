// The start, an example that plays the editor's part: it builds the scene that the scripts expect and steps
// the agent as the ML-Agents Academy does, with the keys held read from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents.Sensors;
using TMPro;

public static class Scene
{
	// the scene as the editor sets it, and its first frame
	public static Actor Start(int max_step)
	{
		GameObject city = new GameObject("City");
		Citybuilder city_builder = city.AddComponent<Citybuilder>();
		// Box_container sits under City before Start; the actor takes that child as its container.
		new GameObject("Box_container").transform.parent = city.transform;
		city_builder.building_block = new GameObject("B_2");
		city_builder.road_block = new GameObject("Road");
		city_builder.street_block = new GameObject("Street");
		// Start runs after the blocks are set, as in the editor.
		city.SendMessage("Start");

		GameObject agent = new GameObject("Agent");
		agent.transform.position = new Vector3(0f, 6f, 0f);
		agent.AddComponent<CharacterController>();
		Actor actor = agent.AddComponent<Actor>();
		actor.ct = city;
		actor.building_template = new GameObject("Floor");
		actor.text_caption = new GameObject("Caption").AddComponent<TextMeshProUGUI>();
		actor.MaxStep = max_step;
		// This first step begins the episode and counts as step 1.
		actor.EnvironmentStep();
		return actor;
	}

	// one typed line: its keys (w, a, s, d, space) held for two steps, as the heuristic reads them every second step
	public static void Press(Actor actor, string keys)
	{
		// Each character becomes the KeyCode with its char code: only lower-case w, a, s, d and
		// space match.
		Input.held = new HashSet<KeyCode>(keys.Select(c => (KeyCode)c));
		actor.EnvironmentStep();
		actor.EnvironmentStep();
	}

	static void Main(string[] args)
	{
		Actor actor = Start(args.Length > 0 ? int.Parse(args[0]) : 1000);
		for (string line; (line = Console.ReadLine()) != null;)
		{
			Press(actor, line);
			VectorSensor sensor = new VectorSensor();
			actor.CollectObservations(sensor);
			Console.WriteLine(actor.text_caption.text.Replace("\n", "  step ") + "  observations " + string.Join(" ", sensor.observations));
		}
	}
}
