using UnityEngine;
using System.Collections.Generic;

// Scoring helpers for AI moves: a lower score is a better cell to stand on.
public class EnemyAI {

	// Raised while an AI unit moves or acts; the unit's own move and action code lowers it.
	public static bool unitIsActing = false;

	// How far pos's distance to dest is from range.
	public static int CalculateScoreAdv(Point pos, Point dest, int range)
	{
		return Mathf.Abs(pos.ManhattanDistance(dest) - range);
	}

	// Best over the path cells: steps off the path count double, plus how far that cell is
	// from being range steps before the path's end.
	public static int CalculateScoreAdvPath(Point pos, LinkedList<Grid> path, int range)
	{
		int best = int.MaxValue;
		int left = path.Count - 1;
		foreach (Grid g in path)
		{
			int score = pos.ManhattanDistance(g.pos) * 2 + Mathf.Abs(left - range);
			if (score < best)
				best = score;
			left--;
		}
		return best;
	}

	// Every position whose distance from center lies in [shortestRange, longestRange], on the map or not.
	public static List<Point> GetRawPosInRange(Point center, int longestRange, int shortestRange)
	{
		List<Point> result = new List<Point>();
		for (int dx = -longestRange; dx <= longestRange; dx++)
		{
			for (int dy = -longestRange; dy <= longestRange; dy++)
			{
				int d = Mathf.Abs(dx) + Mathf.Abs(dy);
				if (d >= shortestRange && d <= longestRange)
					result.Add(new Point(center.X + dx, center.Y + dy));
			}
		}
		return result;
	}
}
