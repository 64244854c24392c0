/*
 * Holds the battle board built from a QuestObject. Build makes one child GameObject per cell, with
 * a collider and a Grid at the height from the quest's height map, and marks cells blocked by map
 * elements or by decorations flagged to block. Lookups check bounds first and return null or 0
 * outside the board.
 */
using UnityEngine;

// The battle board: one Grid per cell, built from the quest's map.
public class MapContainer : MonoBehaviour
{
	private static MapContainer instance;

	// World height of one step of the quest's height map.
	public static float heightUnit = 0.5f;

	public Grid[,] Grids = new Grid[0, 0];
	public int Width;
	public int Height;

	private bool[,] blocked;

	public static MapContainer GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		// The last MapContainer to wake becomes the instance. OnDestroy clears it only while it
		// still points here, so a newer board is not lost.
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Build(QuestObject quest)
	{
		Width = quest.width;
		Height = quest.height;
		Grids = new Grid[Width, Height];
		blocked = new bool[Width, Height];

		for (int x = 0; x < Width; ++x)
		{
			for (int y = 0; y < Height; ++y)
			{
				GameObject go = new GameObject("Cell_" + x + "_" + y);
				go.transform.parent = transform;
				go.AddComponent<BoxCollider>();
				Grid g = go.AddComponent<Grid>();
				g.Init(x, y, quest.GetRawHeight(x, y) * heightUnit);
				Grids[x, y] = g;

				// Elements are stored as x*Height+y, so on a board 4 cells high, cell (2,1) reads
				// index 9.
				blocked[x, y] = quest.map_element != null && quest.map_element[x * Height + y] > 49;
			}
		}

		if (quest.map_decors != null)
		{
			foreach (QuestObject.PropSlot d in quest.map_decors)
			{
				if (d.block == 1 && IsValidGridPos(new Point(d.x, d.y)))
				{
					blocked[d.x, d.y] = true;
				}
			}
		}
	}

	public bool IsValidGridPos(Point p)
	{
		return p.X >= 0 && p.Y >= 0 && p.X < Width && p.Y < Height;
	}

	public bool IsStandable(int x, int y)
	{
		return IsValidGridPos(new Point(x, y)) && !blocked[x, y];
	}

	public Grid GetGrid(Point p)
	{
		if (!IsValidGridPos(p))
		{
			return null;
		}
		return Grids[p.X, p.Y];
	}

	// Terrain height of the cell; 0 outside the map.
	public float GetGridHeight(Point p)
	{
		if (!IsValidGridPos(p))
		{
			return 0;
		}
		return Grids[p.X, p.Y].Height;
	}
}
