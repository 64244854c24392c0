using UnityEngine;

// A cell coordinate on the battle map; as a skill range, X and Y are the two range ends. A value:
// an assignment copies it, so a note or a unit that takes a cell's position keeps its own.
public struct Point
{
	public int X;
	public int Y;

	public Point(int x, int y)
	{
		X = x;
		Y = y;
	}

	public Point(Point p)
	{
		X = p.X;
		Y = p.Y;
	}

	public int Min
	{
		get { return Mathf.Min(X, Y); }
	}

	public int Max
	{
		get { return Mathf.Max(X, Y); }
	}

	public int AbsMin
	{
		get { return Mathf.Min(Mathf.Abs(X), Mathf.Abs(Y)); }
	}

	// Negative coordinates mark "no cell", e.g. (-1, -1) or int.MinValue + 1.
	public bool IsValid()
	{
		return X >= 0 && Y >= 0;
	}

	public int ManhattanDistance(Point p)
	{
		return Mathf.Abs(X - p.X) + Mathf.Abs(Y - p.Y);
	}

	public bool Equal(Point p)
	{
		return X == p.X && Y == p.Y;
	}

	public void Assign(Point p)
	{
		X = p.X;
		Y = p.Y;
	}

	public static Point operator +(Point a, Point b)
	{
		return new Point(a.X + b.X, a.Y + b.Y);
	}

	public static Point operator -(Point a, Point b)
	{
		return new Point(a.X - b.X, a.Y - b.Y);
	}

	public static Point operator *(Point a, int b)
	{
		return new Point(a.X * b, a.Y * b);
	}

	public static bool operator ==(Point a, Point b)
	{
		return a.X == b.X && a.Y == b.Y;
	}

	public static bool operator !=(Point a, Point b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is Point && this == (Point)obj;
	}

	public override int GetHashCode()
	{
		return X * 397 ^ Y;
	}

	public override string ToString()
	{
		return "(" + X + "," + Y + ")";
	}
}
