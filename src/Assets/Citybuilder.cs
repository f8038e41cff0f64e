/*
 * Generates a random city inside Box_container: a road row, one to four street lines in each
 * direction, then buildings placed beside them and stacked to random heights. Create_city clears
 * the container, lays the roads first because building placement picks its neighbours from the
 * road and street lists, and then places 25 buildings. Check_possibility is the spacing test, and
 * the public lists let Actor test its own placements against the city.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class Citybuilder : MonoBehaviour
{
	public GameObject building_block;
	public GameObject road_block;
	public GameObject street_block;
	public List<GameObject> road_blocks;
	public List<GameObject> street_blocks;
	public List<GameObject> buildings;
	public Transform container;

	/// <summary>
	/// Fisher–Yates shuffle in place; the int Random.Range excludes its upper bound, so n + 1 lets
	/// an element stay where it is.
	/// </summary>
	public static void Shuffle<T>(IList<T> list)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = UnityEngine.Random.Range(0, n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	/// <summary>
	/// Returns false as soon as any road, street or building lies closer than distance to target;
	/// empty lists pass.
	/// </summary>
	public bool Check_possibility(Vector3 target, float distance)
    {
		
		foreach(GameObject road_piece in road_blocks)
        {
			Vector3 target_road = road_piece.transform.position;
			if (Vector3.Distance(target, target_road) < distance)
			{
				return false;
			}
		}
		foreach (GameObject street_piece in street_blocks)
		{
			Vector3 target_street = street_piece.transform.position;
			if (Vector3.Distance(target, target_street) < distance)
			{
				return false;
			}
		}
		foreach (GameObject building_piece in buildings)
		{
			Vector3 target_building = building_piece.transform.position;
			if (Vector3.Distance(target, target_building) < distance)
			{
				return false;
			}
		}


		return true;
	}

    private void Create_Road_System()
    {
        // Create an empty road system 
        float court_size = 100f;
		road_blocks = new List<GameObject>();
		street_blocks = new List<GameObject>();

		// The int Random.Range(0, 1) always yields 0, so the road row is always laid.
		if (UnityEngine.Random.Range(0, 1) == 0)
		{
			float x_road = 10f;
			float x_lanes = court_size / x_road;
			float x_pos = UnityEngine.Random.Range(-x_lanes, x_lanes);
			// Twenty blocks 10 apart run along x from -100 to 90 at a random z between -100 and
			// 100.
			for (int i = (int)-x_lanes; i < (int)x_lanes; i++)
			{
				Vector3 target = new Vector3(i * x_road, 0f, x_pos * x_road);
				GameObject block = Instantiate(road_block, target, Quaternion.identity, container);
				block.tag = "road";
				road_blocks.Add(block);
			}
		}



		// Range(0, 4) yields 0 to 3 and the loop is inclusive, so one to four lines are laid, each
		// of 40 blocks 5 apart from -100 to 95.
		int x_half_streets = UnityEngine.Random.Range(0, 4);
		for (int k = 0; k <= x_half_streets; k++)
		{
			float x_road_str = 5f;
			float x_lanes_str = court_size / x_road_str;
			float x_pos_str = UnityEngine.Random.Range(-x_lanes_str, x_lanes_str);
			for (int i = (int)-x_lanes_str; i < (int)x_lanes_str; i++)
			{
				Vector3 target = new Vector3(x_pos_str * x_road_str, 0f, i * x_road_str);
				GameObject block = Instantiate(street_block, target, Quaternion.identity, container);
				block.tag = "road";
				street_blocks.Add(block);
			}
		}

		int z_half_streets = UnityEngine.Random.Range(0, 4);
		for (int k = 0; k <= z_half_streets; k++)
		{
			float z_road_str = 5f;
			float z_lanes_str = court_size / z_road_str;
			float z_pos_str = UnityEngine.Random.Range(-z_lanes_str, z_lanes_str);

			for (int i = (int)-z_lanes_str; i < (int)z_lanes_str; i++)
			{
				Vector3 target = new Vector3(i * z_road_str, 0f, z_pos_str * z_road_str);
				GameObject block = Instantiate(street_block, target, Quaternion.identity, container);
				block.tag = "road";
				street_blocks.Add(block);
			}
		}
	}

	public void Create_Buildings_System(int total_buildings = 100)
	{ // Generates an array of building on the existing road system
		// Each attempt takes a road block with offset 20 or a street block with offset 10 and
		// tries its four neighbours in random order; the first with nothing closer than the offset
		// gets a building 5 units up.
		buildings = new List<GameObject>();
		int counter_val = 1000;
		while (total_buildings > 0)
		{
			GameObject neighbour = street_block;
			float distance = -1;
			int rand = UnityEngine.Random.Range(0, 2);
			int index_chose = -1;
			switch (rand)
            {
                case 0:
					index_chose = UnityEngine.Random.Range(0, road_blocks.Count);
					neighbour = road_blocks[index_chose];
					distance = 20f;
                    break;
				case 1:
					index_chose = UnityEngine.Random.Range(0, street_blocks.Count);
					neighbour = street_blocks[index_chose];
					distance = 10f;
					break;
            }

			Vector3 target_location = neighbour.transform.localPosition;
			List<Vector3> possible_places = new List<Vector3>();

			Vector3 right_place = target_location;
			right_place.x += distance;
			possible_places.Add(right_place);


			Vector3 left_place = target_location;
			left_place.x -= distance;
			possible_places.Add(left_place);

			Vector3 front_place = target_location;
			front_place.z += distance;
			possible_places.Add(front_place);

			Vector3 back_place = target_location;
			back_place.z -= distance;
			possible_places.Add(back_place);

			Shuffle(possible_places);

			foreach(Vector3 poss in possible_places)
            {
				if(Check_possibility(poss, distance))
                {
					Vector3 building_position = poss;
					building_position.y += 5f;
					buildings.Add(Instantiate(building_block, building_position, Quaternion.identity, container));
					total_buildings--;
					break;
				}
            }

			// Caps the loop at about a thousand attempts, so fewer buildings than asked may be
			// placed when space runs out.
			if(counter_val == 0)
            {
				break;
            }
			counter_val--;
			
		}
		// Each building gets a count below height_limit; for build_n 3, extra blocks go at y 10
		// and 20 and the base is tagged "3".
		int height_limit = UnityEngine.Random.Range(1, 10);
		
		foreach (GameObject build in buildings)
        {

			int build_n = UnityEngine.Random.Range(1, height_limit);
			for (int i = 1; i < build_n; i++)
			{
				Vector3 up = build.transform.position;
				up.y = 10 * i;
				Instantiate(building_block, up, Quaternion.identity, container);
			}
			build.tag = build_n.ToString();
		}


	}
	// Start is called before the first frame update
	void Start()
	{
		container = transform.Find("Box_container").transform;
	}

	public void Create_city()
	{
        // Destroy is deferred to the end of the frame, so the child count does not shrink while
        // this index loop runs.
        for (int i = 0; i < container.transform.childCount; i++)
        {
			Destroy(container.transform.GetChild(i).gameObject);
		}
		Create_Road_System();
		Create_Buildings_System(25);

	}

	// Update is called once per frame
	void Update()
	{

	}

}
