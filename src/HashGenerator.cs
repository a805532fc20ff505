using UnityEngine;
using System.Security.Cryptography;

public class HashGenerator
{
	private int seed;


	public HashGenerator()
	{
		seed = Utils.GetUnixTimestamp();
	}
	
	public void AddSeed(int val)
	{
		seed = safeAdd(seed, val);
		seed = mix(seed);
	}
	
	public void AddSeed(string val)
	{
		if(val != null)
		{
			seed = safeAdd (seed, getIntFromString(val));
			seed = mix(seed);
		}
	}

	/// <summary>
	/// Returns 32 uppercase hex characters. Each one XORs a twister draw, seeded from player data
	/// and timing, with a byte from RNGCryptoServiceProvider and keeps the low four bits.
	/// </summary>
	public static string Generate()
	{
		string[] hex = new string[] {"0","1","2","3","4","5","6","7","8","9","A","B","C","D","E","F"};
		// we ignore the comparison between the hash gen and sendGm seed generator. If they share a seed, then, it's fine
		// we take the idea shared with the hash check still because it uses valuable information and makes it really hard to fake
		int seed = safeAdd(0, (int)GameManager.Instance.UserId);
		// Each field is added and then passed through mix, so the order of the fields changes the
		// seed.
		seed = mix(seed);
		seed = safeAdd(seed, getIntFromString(GameManager.Instance.FirstName));
		seed = mix(seed);
		seed = safeAdd(seed, getIntFromString(GameManager.Instance.FullName));
		seed = mix(seed);
		seed = safeAdd(seed, getIntFromString(GameManager.Instance.Fbuid));
		seed = mix(seed);
		seed = safeAdd(seed, GameManager.Instance.Coins);
		seed = mix(seed);
		seed = safeAdd(seed, Utils.GetUnixTimestamp());
		seed = mix(seed);
		seed = safeAdd(seed, Time.frameCount);
		seed = mix(seed);
		seed = safeAdd(seed, Utils.ParseInt((Time.time * 1000000).ToString()));
		seed = mix(seed);
		seed = safeAdd(seed, Utils.ParseInt((Time.realtimeSinceStartup * 1000000).ToString()));
		MersenneTwister rnd = new MersenneTwister(seed);
		// seed set. generate an MD5 like salt, combined with bytes from the system's cryptographic random source
		byte[] bytes = new byte[32];
		new RNGCryptoServiceProvider().GetBytes(bytes);
		string val = string.Empty;
		for (int i = 0; i < 16; i++)
		{
			// Two draws and two bytes per iteration, so 16 iterations use all 32 bytes.
			val += hex[(rnd.RandomRange(0, 16) ^ bytes[2 * i]) & 0xF] + hex[(rnd.RandomRange(0, 16) ^ bytes[2 * i + 1]) & 0xF];
		}
		return val;
	}
	
	// Add te maximum concern: over a signed integer.
	// Overflow the integer by addition can be watered down by keeping the existing integer below some constant
	private static int safeAdd(int existing, int toAdd)
	{
		// A negative toAdd counts as its magnitude, and the sum is then reduced modulo 2147483640.
		if(toAdd < 0)
			toAdd = -toAdd;
		int maxInt = 2147483640;
		return (int)(((long)existing + toAdd) % maxInt);
	}
	
	// add each letter's ASCII value
	private static int getIntFromString(string str)
	{
		// Addition ignores character order, so strings with the same letters rearranged give the
		// same value.
		int val = 0;
		for (int i = 0; i < str.Length; i++)
		{
			val = safeAdd(val, (int)str[i]);
		}
		return val;
	}
	
	/// <summary>
	/// Takes the first draw of a freshly seeded twister, so the result is in [0, 2147483640) and
	/// depends only on seed.
	/// </summary>
	private static int mix(int seed)
	{
		MersenneTwister rnd = new MersenneTwister(seed);
		return rnd.RandomRange(0, 2147483640);
	}

}
