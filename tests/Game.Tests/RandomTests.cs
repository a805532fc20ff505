/*
 * Two Mersenne Twisters seeded 42 must match draw for draw, a seed of 43 must differ at least once
 * in 1000 rounds, and RandomRange excludes its upper bound.
 */
using Xunit;

public class RandomTests
{
	[Fact]
	public void MersenneTwisterRepeatsPerSeedAndStaysInRange()
	{
		MersenneTwister a = new MersenneTwister(42), b = new MersenneTwister(42), c = new MersenneTwister(43);
		bool differs = false;
		for (int i = 0; i < 1000; i++) {
			int x = a.RandomRange(0, 16);
			Assert.Equal(x, b.RandomRange(0, 16));
			Assert.InRange(x, 0, 15);
			differs |= x != c.RandomRange(0, 16);
			Assert.InRange(a.RandomRange(-5, 5), -5, 4);
			b.RandomRange(-5, 5);
			c.RandomRange(-5, 5);
		}
		Assert.True(differs);
	}
}
