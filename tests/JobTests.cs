/*
 * Checks the city and the agent's jobs through the scene that Scene.Start builds. Each test starts
 * a fresh scene and drives it with Scene.Press, which holds keys for two EnvironmentStep calls. It
 * then reads back rewards, observations, the caption and the children of the agent's container.
 * Input.held is a static stub member kept between tests, so each test sets the keys itself before
 * stepping. Reward sums are compared to four decimals, since they add floats step by step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using Xunit;

// The jobs of ../shared/SCOPE.md, through the scene of the start.
public class JobTests
{
	// nothing of the city comes within 30 of this spot
	static readonly Vector3 free_spot = new Vector3(200f, 6f, 200f);

	/// <summary>
	/// Scene.Start has already run one step, so the episode begins wherever the scene puts the
	/// agent, and only then does the agent jump to free_spot; later steps start from there.
	/// </summary>
	static Actor Start_at_free_spot(int max_step = 1000)
	{
		Actor actor = Scene.Start(max_step);
		actor.transform.position = free_spot;
		return actor;
	}

	/// <summary>
	/// Picks direct children of the container by exact name; the stub Instantiate names a clone
	/// after its original plus "(Clone)", so "Floor(Clone)" picks the agent's floors and
	/// "B_2(Clone)" the city's.
	/// </summary>
	static List<Transform> Children(Actor actor, string name)
	{
		return Enumerable.Range(0, actor.container.childCount).Select(actor.container.GetChild).Where(c => c.gameObject.name == name).ToList();
	}

	/// <summary>
	/// One child per road and street block, plus for each building the floor count its tag holds,
	/// e.g. 20 roads, 80 streets and buildings tagged 3 and 5 give 108.
	/// </summary>
	static int City_size(Citybuilder city) => city.road_blocks.Count + city.street_blocks.Count + city.buildings.Sum(b => int.Parse(b.tag));

	[Fact]
	public void City_generation()
	{
		Actor actor = Scene.Start(1000);
		Citybuilder city = actor.ct_access;
		Assert.Equal(20, city.road_blocks.Count);
		Assert.Single(city.road_blocks.Select(r => r.transform.position.z).Distinct());
		Assert.Equal(0, city.street_blocks.Count % 40);
		Assert.InRange(city.street_blocks.Count, 80, 320);
		Assert.InRange(city.buildings.Count, 1, 25);
		Assert.Equal(City_size(city), actor.container.childCount);
		List<Transform> floors = Children(actor, "B_2(Clone)");
		foreach (GameObject building in city.buildings)
		{
			// A building object sits at y 5, so its ground spot is 5 lower; the floors counted
			// next are matched by x and z only.
			Vector3 ground = building.transform.position - new Vector3(0f, 5f, 0f);
			Assert.Equal(5f, building.transform.position.y);
			Assert.InRange(int.Parse(building.tag), 1, 8);
			Assert.Equal(int.Parse(building.tag), floors.Count(f => f.position.x == ground.x && f.position.z == ground.z));
			Assert.All(city.road_blocks.Concat(city.street_blocks).Concat(city.buildings).Where(b => b != building),
				b => Assert.True(Vector3.Distance(ground, b.transform.position) >= 10f));
		}
	}

	[Fact]
	public void Check_possibility_keeps_the_distance_from_roads_streets_and_buildings()
	{
		Citybuilder city = Scene.Start(1000).ct_access;
		foreach (List<GameObject> pieces in new[] { city.road_blocks, city.street_blocks, city.buildings })
		{
			GameObject piece = new GameObject("piece");
			piece.transform.position = new Vector3(210f, 0f, 200f);
			pieces.Add(piece);
			// A piece exactly 10 away passes a distance of 10 and fails 10.5, so equality is
			// allowed; each list is tried alone and the piece removed after.
			Assert.True(city.Check_possibility(new Vector3(200f, 0f, 200f), 10f));
			Assert.False(city.Check_possibility(new Vector3(200f, 0f, 200f), 10.5f));
			pieces.Remove(piece);
		}
	}

	[Fact]
	public void Episode_start()
	{
		Actor actor = Scene.Start(1000);
		Assert.Same(actor.ct.GetComponent<Citybuilder>(), actor.ct_access);
		Assert.Same(actor.ct.transform.Find("Box_container"), actor.container);
		Assert.Equal(6f, actor.transform.position.y);
		Assert.InRange(actor.transform.position.x, -100f, 100f);
		Assert.InRange(actor.transform.position.z, -100f, 100f);
	}

	[Fact]
	public void Observations()
	{
		Actor actor = Start_at_free_spot();
		VectorSensor sensor = new VectorSensor();
		actor.CollectObservations(sensor);
		// At free_spot the observations read 2, 2 and 1; after one build the third drops to 0.
		Assert.Equal(new[] { 2f, 2f, 1f }, sensor.observations);
		Scene.Press(actor, " ");
		sensor = new VectorSensor();
		actor.CollectObservations(sensor);
		Assert.Equal(0f, sensor.observations[2]);
	}

	[Fact]
	public void Moving_costs_each_step_and_scores_the_building_left()
	{
		Actor actor = Scene.Start(1000);
		foreach ((string key, Vector3 move) in new[] { ("w", new Vector3(0f, 0f, 5f)), ("s", new Vector3(0f, 0f, -5f)), ("d", new Vector3(5f, 0f, 0f)), ("a", new Vector3(-5f, 0f, 0f)) })
		{
			Vector3 before = actor.transform.position;
			Scene.Press(actor, key);
			Assert.True(actor.transform.position == before + move);
		}
		// Start's step plus four presses of two steps make 9 steps at -0.01 each.
		Assert.Equal(-0.09f, actor.GetCumulativeReward(), 4);
		actor.transform.position = free_spot;
		Scene.Press(actor, " ");
		Scene.Press(actor, "s");
		// nothing of the city around: the building scores -1
		Assert.Equal(-0.09f - 0.04f + 0.1f - 1f, actor.GetCumulativeReward(), 4);
		// nor is an own tower a city building: the next, 15 from the first, scores -1 too
		Scene.Press(actor, "s");
		// These two moves put the agent 15 from the first building before the second build.
		Scene.Press(actor, "s");
		Scene.Press(actor, " ");
		Scene.Press(actor, "s");
		// Six presses since the first check are 12 steps (-0.12); two floors add 0.1 each and each
		// building left scores -1.
		Assert.Equal(-0.09f - 0.12f + 0.2f - 2f, actor.GetCumulativeReward(), 4);
	}

	[Fact]
	public void Moving_stops_at_the_border()
	{
		Actor actor = Scene.Start(1000);
		actor.transform.position = new Vector3(100f, 6f, 0f);
		Scene.Press(actor, "d");
		// Starting at x 100, one d press would reach 105, so x stays at 100.
		Assert.Equal(100f, actor.transform.position.x);
	}

	[Fact]
	public void Building_stacks_floors()
	{
		Actor actor = Start_at_free_spot();
		Scene.Press(actor, " ");
		Scene.Press(actor, " ");
		List<Transform> floors = Children(actor, "Floor(Clone)");
		Assert.Equal(new[] { 5f, 15f }, floors.Select(f => f.position.y));
		Assert.All(floors, f => Assert.True(f.position.x == 200f && f.position.z == 200f));
		Assert.Equal("b2", floors[0].tag);
		// Start's step and two presses are five steps (-0.05); two floors add 0.1 each.
		Assert.Equal(-0.05f + 0.2f, actor.GetCumulativeReward(), 4);
	}

	[Fact]
	public void Building_is_refused_above_nine_floors_beside_an_own_building_and_beside_a_street()
	{
		Actor actor = Start_at_free_spot();
		for (int i = 0; i < 10; i++)
		{
			Scene.Press(actor, " ");
		}
		Assert.Equal(9, Children(actor, "Floor(Clone)").Count);
		Scene.Press(actor, "d");
		Scene.Press(actor, " ");
		// Stands the agent 6 above the first street block, the height it moves at.
		actor.transform.position = actor.ct_access.street_blocks[0].transform.position + new Vector3(0f, 6f, 0f);
		Scene.Press(actor, " ");
		Assert.Equal(9, Children(actor, "Floor(Clone)").Count);
		// 27 steps and nine floors: the refusals add nothing
		Assert.Equal(-0.27f + 0.9f, actor.GetCumulativeReward(), 4);
	}

	[Fact]
	public void Scoring_against_the_median_of_the_city_buildings_around()
	{
		Actor actor = Start_at_free_spot();
		Scene.Press(actor, " ");
		// three around (median 5), one above the level and one beyond 20: left out
		foreach ((float x, float y, float z, string tag) in new[] { (215f, 5f, 200f, "2"), (200f, 5f, 215f, "5"), (185f, 5f, 200f, "7"), (200f, 10f, 185f, "Untagged"), (200f, 5f, 179f, "9") })
		{
			Object.Instantiate(actor.ct_access.building_block, new Vector3(x, y, z), Quaternion.identity, actor.container).tag = tag;
		}
		// With a one-floor tower among city buildings of median 5 the score is -4/9; after three
		// more floors it reaches 1.
		Assert.Equal(-4f / 9f, actor.Analyse_building(0), 4);
		for (int i = 0; i < 3; i++)
		{
			Scene.Press(actor, " ");
		}
		Assert.Equal(1f, actor.Analyse_building(0));
	}

	[Fact]
	public void Caption_shows_reward_and_steps()
	{
		Actor actor = Scene.Start(1000);
		Scene.Press(actor, "");
		// Start's step and the press's two give -0.03 and step 3 of 1000, on two lines.
		Assert.Equal("-0.03\n3/1000", actor.text_caption.text);
	}

	[Fact]
	public void Keys_are_read_every_second_step()
	{
		Actor actor = Scene.Start(1000);
		ActionBuffers actions = new ActionBuffers();
		foreach ((KeyCode[] keys, int action) in new[] { (new[] { KeyCode.W }, 1), (new[] { KeyCode.S }, 2), (new[] { KeyCode.D }, 3), (new[] { KeyCode.A }, 4), (new[] { KeyCode.Space }, 5), (new KeyCode[0], 0) })
		{
			Input.held = new HashSet<KeyCode>(keys);
			actor.Heuristic(actions);
			// The first call of each pair writes 0 whatever is held; the second maps W, S, D, A
			// and Space to 1 to 5 and no key to 0.
			Assert.Equal(0, actions.DiscreteActions[0]);
			actor.Heuristic(actions);
			Assert.Equal(action, actions.DiscreteActions[0]);
		}
	}

	[Fact]
	public void Episode_end_begins_the_next_clean()
	{
		Actor actor = Start_at_free_spot(5);
		Scene.Press(actor, " ");
		// the second floor on the last step
		Scene.Press(actor, " ");
		// With MaxStep 5, Start's step and two presses reach step 5, so EndEpisode resets
		// StepCount and the container holds the city alone again.
		Assert.Equal(0, actor.StepCount);
		Assert.Equal(City_size(actor.ct_access), actor.container.childCount);
		Scene.Press(actor, "w");
		// Only the two steps of the new episode count.
		Assert.Equal(-0.02f, actor.GetCumulativeReward(), 4);
	}
}
