// A table of random numbers made from a seed by a fixed LCG, so the same seed gives the same
// rolls on every machine. Reading past the end wraps to the start.
public class RandomTable {

	public enum Distribution {
		Uniform,
	}

	int[] table;
	int index;
	int seed;

	public RandomTable(int seed, int size, Distribution distribution)
	{
		this.seed = seed;
		table = new int[size];
		uint s = (uint)seed;
		for (int i = 0; i < size; i++)
		{
			s = s * 1664525u + 1013904223u;
			// the top 24 bits, a value in [0, 2^24)
			table[i] = (int)(s >> 8);
		}
	}

	public int Seed { get { return seed; } }

	public int Size { get { return table.Length; } }

	public int Index { get { return index; } }

	public void OverrideIdx(int idx)
	{
		index = idx % table.Length;
	}

	// An int in [min, max), like UnityEngine.Random.Range; the next roll of the table.
	public int Range(int min, int max)
	{
		int r = min + (int)(((long)table[index] * (max - min)) >> 24);
		index = (index + 1) % table.Length;
		return r;
	}
}
