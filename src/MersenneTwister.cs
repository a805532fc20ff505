/*
 * Pseudo-random generator holding 624 32-bit words: seedMT fills them from the seed by a multiply
 * chain, RandomInt regenerates every word in one batch once all are used and tempers each word it
 * returns, and RandomRange folds that output into a range.
 */
using System;
using System.Collections.Generic;

public class MersenneTwister
{
	private const int N = 624;
	private const int M = 397;
	private const UInt64 MATRIX_A = 0x9908b0dfUL;
	private const UInt64 UPPER_MASK = 0x80000000UL;
	private const UInt64 LOWER_MASK = 0x7fffffffUL;
	private const UInt64 DEFAULT_SEED = 4357UL;
	
	private const UInt64 TEMPERING_MASK_B = 0x9d2c5680UL;
	private const UInt64 TEMPERING_MASK_C = 0xefc60000UL;
	
	private List<UInt64> mt;
	private int mti = N+1;

	public MersenneTwister()
	{
		seedMT(DEFAULT_SEED);
	}

	public MersenneTwister(int seed)
	{
		seedMT((UInt64)seed);
	}
	
	private static UInt64 TEMPERING_SHIFT_U(UInt64 y)
	{
		return y >> 11;
	}
	
	private static UInt64 TEMPERING_SHIFT_S(UInt64 y)
	{
		return y << 7;
	}
	
	private static UInt64 TEMPERING_SHIFT_T(UInt64 y)
	{
		return y << 15;
	}
	
	private static UInt64 TEMPERING_SHIFT_L(UInt64 y)
	{
		return y >> 18;
	}

	private void seedMT(UInt64 seed)
	{
		mt = new List<UInt64>();
		for (int i = 0; i < N; i++)
		{
			mt.Add(0);
		}
		// A negative int seed is sign-extended by the UInt64 cast, and the mask keeps only its low
		// 32 bits.
		mt[0] = seed & 0xffffffffUL;
		
		// The loop leaves mti at N, so the first RandomInt call regenerates the whole state before
		// returning anything.
		for (mti = 1; mti < N; mti++)
		{
			mt[mti] = (69069UL * mt[mti-1]) & 0xffffffffUL;
		}
	}

	private UInt64 RandomInt()
	{
		// Generate N numbers at a time
		UInt64 y;
		if (mti >= N)
		{
			int kk;
			
			for (kk = 0; kk < N-M; kk++)
			{
				y = (mt[kk]&UPPER_MASK)|(mt[kk+1]&LOWER_MASK);
				mt[kk] = mt[kk+M] ^ (y >> 1) ^ ((y&0x1) == 0 ? 0UL : MATRIX_A); 
			}
			
			for (; kk < N-1; kk++)
			{
				y = (mt[kk]&UPPER_MASK)|(mt[kk+1]&LOWER_MASK);
				mt[kk] = mt[kk+(M-N)] ^ (y >> 1) ^ ((y&0x1) == 0 ? 0UL : MATRIX_A); 
			}
			
			y = (mt[N-1]&UPPER_MASK)|(mt[0]&LOWER_MASK);
			mt[N-1] = mt[M-1] ^ (y >> 1) ^ ((y&0x1) == 0 ? 0UL : MATRIX_A); 
			
			mti = 0;
		}
		y = mt[mti++];
		
		y ^= TEMPERING_SHIFT_U(y);
		y ^= TEMPERING_SHIFT_S(y) & TEMPERING_MASK_B;
		y ^= TEMPERING_SHIFT_T(y) & TEMPERING_MASK_C;
		y ^= TEMPERING_SHIFT_L(y);
		
		// Left shifts in 64-bit arithmetic can set bits above 32, so the result is masked back to
		// 32 bits.
		return y & 0xffffffffUL;
	}
	
	public int RandomRange(int lo, int hi)
	{
		// The cast keeps the low 32 bits as a signed, possibly negative int, and Math.Abs of the
		// remainder yields 0 to hi - lo - 1, so RandomRange(0, 16) gives 0 to 15. When hi equals
		// lo this divides by zero.
		return Math.Abs((int)RandomInt() % (hi - lo)) + lo;
	}
}
