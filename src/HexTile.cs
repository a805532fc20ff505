/*
 * Models one cell of a hex board in offset coordinates: x is the column, whose parity picks the
 * neighbour offsets, and y is the row. With Top gravity, odd columns sit half a cell lower.
 * GetNeighbor combines the offset with the board's Gravity and asks HexBoard.GetTile, which may
 * return null; the walk, ring and line queries chain these lookups and stop at the first null.
 * Distance and direction-towards work in cube coordinates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HexTile {

	public enum Direction
	{
		Top,
		TopLeft,
		TopRight,
		Bot,
		BotLeft,
		BotRight
	};

	public enum Gravity
	{
		Top,
		Bottom
	};
	/// <summary>
	/// Indexed [gravity][direction] as {dx, dy} for even columns; the Bottom block is the Top block
	/// with the upper and lower directions swapped, so Top under Bottom gravity is +1 in y instead
	/// of -1.
	/// </summary>
	protected static int[][][] neighborhoodByGravityEven = 
	{
		new int[][]{
			new int[]{0, -1},	// Top
			new int[]{-1, -1},	// TopLeft
			new int[]{1, -1},	// TopRight
			new int[]{0, 1},	// Bot
			new int[]{-1, 0},	// BotLeft
			new int[]{1, 0},	// BotRight
		},
		new int[][]{
			new int[]{0, 1},	// Top
			new int[]{-1, 0},	// TopLeft
			new int[]{1, 0},	// TopRight
			new int[]{0, -1},	// Bot
			new int[]{-1, -1},	// BotLeft
			new int[]{1, -1},	// BotRight
		}
	};

	/// <summary>
	/// The odd-column table; with Top gravity, TopLeft of (3, 4) is (2, 4), while TopLeft of (2, 4)
	/// from the even table is (1, 3).
	/// </summary>
	protected static int[][][] neighborhoodByGravityOdd = 
	{
		new int[][]{
			new int[]{0, -1},	// Top
			new int[]{-1, 0},	// TopLeft
			new int[]{1, 0},	// TopRight

			new int[]{0, 1},	// Bot
			new int[]{-1, 1},	// BotLeft
			new int[]{1, 1},	// BotRight

		},
		new int[][]{
			new int[]{0, 1},	// Top
			new int[]{-1, 1},	// TopLeft
			new int[]{1, 1},	// TopRight

			new int[]{0, -1},	// Bot
			new int[]{-1, 0},	// BotLeft
			new int[]{1, 0},	// BotRight
		}
	};

	/// <summary>
	/// Under Bottom gravity, each direction maps to its vertical mirror before its vector is looked
	/// up.
	/// </summary>
	protected static Direction[][] directionsByGravity =
	{
		new Direction[]
		{
			Direction.Top,
			Direction.TopLeft,
			Direction.TopRight,
			Direction.Bot,
			Direction.BotLeft,
			Direction.BotRight,
		},

		new Direction[]
		{
			Direction.Bot,
			Direction.BotLeft,
			Direction.BotRight,
			Direction.Top,
			Direction.TopLeft,
			Direction.TopRight,
		}
	};

	/// <summary>
	/// Unit vectors with y up, in Direction order; 0.8660254 is the cosine of 30 degrees.
	/// </summary>
	protected static Vector2[] directionVectors = new Vector2[6] {
		new Vector2(0.0f, 1.0f),
		new Vector2(-0.8660254f, 0.5f),
		new Vector2(0.8660254f, 0.5f),
		new Vector2(0.0f, -1.0f),
		new Vector2(-0.8660254f, -0.5f),
		new Vector2(0.8660254f, -0.5f) 
	};

	public enum VirtualDirection
	{
		Left,
		Right
	};

	protected static Direction[][] virtualDirectionArrays = 
	{
		new Direction[]{ Direction.BotLeft, Direction.TopLeft }, // left	
		new Direction[]{ Direction.BotRight, Direction.TopRight } // right	
	};

	protected static Direction[] oppositeDirections =
	{
		Direction.Bot, 		// Top
		Direction.BotRight, // TopLeft
		Direction.BotLeft, 	// TopRight
		Direction.Top,		// Bot
		Direction.TopRight,	// BotLeft 
		Direction.TopLeft	// BotRight 
	};
	
	
	public static int NUM_DIRECTIONS = 6;
	public static Direction[] DIRECTIONS = new Direction[6]
	{
		Direction.Top,
		Direction.TopLeft,
		Direction.TopRight,
		Direction.Bot,
		Direction.BotLeft,
		Direction.BotRight
	};

	public static Gravity[] GRAVITIES = new Gravity[]
	{
		Gravity.Top,
		Gravity.Bottom
	};

	protected int x;
	public int X { get { return x; } private set { } }

	protected int y;	
	public int Y { get { return y; } private set { } }

	protected HexBoard board;
	public HexBoard Board { get { return board; } private set { } }

	public HexTile(int x, int y, HexBoard board)
	{
		this.x = x;
		this.y = y;
		this.board = board;
	}

	public HexTile GetNeighborGravityTop(Direction direction, bool checkVisibility = true)
	{
		bool isEven = (x % 2) == 0;
		// The offsets of Top gravity, whatever the board's gravity.
		int[] offset = isEven ? neighborhoodByGravityEven[0][(int)direction] : neighborhoodByGravityOdd[0][(int)direction];
		return Board.GetTile(x + offset[0], y + offset[1], checkVisibility);
	}

	public HexTile GetNeighbor(Direction direction, bool checkVisibility = true)
	{
		bool isEven = (x % 2) == 0;
		// Casting to int ties the tables to the declaration order of Gravity and Direction.
		int[] offset = isEven? neighborhoodByGravityEven[(int)Board.Gravity][(int)direction] : neighborhoodByGravityOdd[(int)Board.Gravity][(int)direction];
		return Board.GetTile(x + offset[0], y + offset[1], checkVisibility);
	}

	public int GetDistance(HexTile tile)
	{
		return getDistanceTiles(this, tile);
	}

	static int getDistanceTiles(HexTile left, HexTile right)
	{		
		CubeCoords leftCube = left.getCubeCoords();
		CubeCoords rightCube = right.getCubeCoords();

		// Example: (0, 0) and (1, 0) give cubes (0, 0, 0) and (1, -1, 0), so (1 + 1 + 0) / 2 = 1.
		return (Mathf.Abs(leftCube.x - rightCube.x) + Mathf.Abs(leftCube.y - rightCube.y) + Mathf.Abs(leftCube.z - rightCube.z)) / 2;
	}

	protected class CubeCoords
	{
		public int x;
		public int y;
		public int z;

		public CubeCoords(){}

		public CubeCoords(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	CubeCoords getCubeCoords()
	{
		int x = this.x;
		// Subtracting x & 1 makes the numerator even, so the division is exact for negative
		// columns too: x = -1 gives (-1 - 1) / 2 = -1. The three values always sum to zero.
		int z = this.y - (this.x - (this.x & 1)) / 2;
		int y = -x-z;
		return new CubeCoords(x, y, z);
	}
	
	HexTile getOffsetCoords(CubeCoords cube)
	{
		// Inverts getCubeCoords from x and z alone; GetTile with visibility checking may return
		// null.
		return board.GetTile(cube.x, cube.z + (cube.x - (cube.x & 1)) / 2, true);
	}

	public Direction GetDirectionTowards(HexTile tile)
	{
		return getDirectionTowards(this, tile);
	}

	/// <summary>
	/// Takes the point one step along the cube line toward toTile, rounds it to a cell, and returns
	/// the GetNeighbor direction that reaches that cell. If no direction matches, including when
	/// the cell is null, it returns Bot.
	/// </summary>
	protected static Direction getDirectionTowards(HexTile fromTile, HexTile toTile)
	{
		CubeCoords fromCube = fromTile.getCubeCoords();
		CubeCoords toCube = toTile.getCubeCoords();

		int distance = getDistanceTiles(fromTile, toTile);

		float x = interpolateDistance(1.0f, distance, fromCube.x, toCube.x);
		float y = interpolateDistance(1.0f, distance, fromCube.y, toCube.y);
		float z = interpolateDistance(1.0f, distance, fromCube.z, toCube.z);

		CubeCoords interpolatedCube = roundCubeCoords(x, y, z);

		HexTile neighbor = fromTile.getOffsetCoords(interpolatedCube);

		foreach(Direction direction in DIRECTIONS)
		{
			if(neighbor != null && fromTile.GetNeighbor(direction) == neighbor) return direction;
		}
		return Direction.Bot;
	}

	protected static float interpolateDistance(float i, int N, int fromCoord, int toCoord)
	{
		// With i = 1, N = 3 and coordinates 0 to 3, this gives 0 * (2/3) + 3 * (1/3) = 1.
		return fromCoord * (1.0f - i / N) + toCoord * i / N;
	}

	protected static CubeCoords roundCubeCoords(float x, float y, float z)
	{
		int rx = Mathf.RoundToInt(x);
		int ry = Mathf.RoundToInt(y);
		int rz = Mathf.RoundToInt(z);

		float dx = Mathf.Abs(rx - x);
		float dy = Mathf.Abs(ry - y);
		float dz = Mathf.Abs(rz - z);

		// Rounding each coordinate separately can break x + y + z = 0, so the coordinate that
		// moved most is rebuilt from the other two. Example: (0.6, -0.3, -0.3) rounds to (1, 0,
		// 0); x moved 0.4, the most, so x becomes 0.
		if (dx > dy && dx > dz)
			rx = -ry - rz;
		else if (dy > dz)
			ry = -rx - rz;
		else rz = -rx - ry;

		return new CubeCoords(rx, ry, rz);
	}

	/// <summary>
	/// The result keeps the order of dirs and skips null cells; a direction listed twice adds its
	/// tile twice.
	/// </summary>
	public List<HexTile> GetNeighbors(List<Direction> dirs = null, bool checkVisibility = true)
	{
		if(dirs == null) dirs = new List<Direction>(){Direction.Top, Direction.TopLeft, Direction.TopRight, Direction.Bot, Direction.BotLeft, Direction.BotRight};

		List<HexTile> result = new List<HexTile>();
		
		foreach(Direction direction in dirs)
		{
			HexTile neighbor = GetNeighbor(direction, checkVisibility);
			if(neighbor != null) 
			{
				result.Add(neighbor);
			}
		}

		return result;
	}

	/// <summary>
	/// Breadth-first search: each pass keeps only the unvisited neighbours of the previous ring, so
	/// the result holds the tiles first reached in exactly distance steps along dirs. A distance of
	/// 0 returns just this tile. Visibility is always checked.
	/// </summary>
	public List<HexTile> GetNeighbors(int distance, List<Direction> dirs = null)
	{
		if(dirs == null) dirs = new List<Direction>(){Direction.Top, Direction.TopLeft, Direction.TopRight, Direction.Bot, Direction.BotLeft, Direction.BotRight};

		List<HexTile> visited = new List<HexTile>{this};
		List<HexTile> prevRing = new List<HexTile>();
		List<HexTile> currentRing = new List<HexTile>{this};
		for(int i = 0; i < distance; i++)
		{
			prevRing = currentRing;
			currentRing = new List<HexTile>();
			foreach(HexTile hexTile in prevRing)
			{
				foreach(Direction direction in dirs)
				{
					HexTile neighbor = hexTile.GetNeighbor(direction);
					if(neighbor != null && !visited.Contains(neighbor))
					{
						currentRing.Add(neighbor);
						visited.Add(neighbor);
					}
				}
			}
		}
		return currentRing;
	}

	/// <summary>
	/// Joins rings 1 through distance; this tile is left out and no tile repeats. Each ring repeats
	/// the search from the start.
	/// </summary>
	public List<HexTile> GetNeighborsUpToDistance(int distance, List<Direction> dirs = null)
	{
		List<HexTile> result = new List<HexTile>();
		for(int i = 1; i <= distance; i++)
		{
			result.AddRange(GetNeighbors(i, dirs));
		}
		return result;
	}

	public bool IsNeighbor(HexTile tile)
	{
		foreach(HexTile t in GetNeighbors())
		{
			if (t == tile) return true;
		}

		return false;
	}

	public HexTile GetTileInDirection(HexTile.Direction direction, int distance)
	{
		// A distance of 0 returns this tile; once a step returns null, the result stays null.
		HexTile tileInDirection = this;
		for(int i = 0; i < distance; i++)
		{
			if (tileInDirection != null) tileInDirection = tileInDirection.GetNeighbor(direction);
		}
		return tileInDirection;
	}

	public HexTile GetTileInDirections(List<Direction> directions)
	{
		HexTile tileInDirection = this;

		foreach(var direction in directions)
		{
			if (tileInDirection != null) tileInDirection = tileInDirection.GetNeighbor(direction);
		}
		return tileInDirection;
	}

	public List<HexTile> GetTilesInVirtualDirection(VirtualDirection direction, int count = int.MaxValue)
	{
		Direction[] directionArray = virtualDirectionArrays[(int)direction];
		var list = new List<HexTile>();
		HexTile hexTile = this;

		// If the first diagonal is missing, the walk starts with the other one. Example with Top
		// gravity, going Left from (2, 5): BotLeft gives (1, 5), then TopLeft from odd column 1
		// gives (0, 5), so the walk stays on row 5.
		int offset = GetNeighbor(directionArray[0]) == null ? 1 : 0;

		for (int i = 0; i < count; i++)
		{			
			// offset++ % 2 alternates the two diagonals; this tile is not included.
			hexTile = hexTile.GetNeighbor(directionArray[offset++ % 2]);
			if(hexTile == null) break;
			list.Add(hexTile);
		}

		return list;	
	}

	public List<HexTile> GetTilesInVirtualDirectionInclThis(VirtualDirection direction, int count = int.MaxValue)
	{
		var list = GetTilesInVirtualDirection(direction, count);	

		list.Insert(0, this);

		return list;
	}

	public HexTile GetTileInVirtualDirection(VirtualDirection direction, int distance)
	{
		Direction[] directionArray = virtualDirectionArrays[(int)direction];
		HexTile tileInDirection = this;

		// Uses the same starting choice and alternation as GetTilesInVirtualDirection but returns
		// only the final tile, or null.
		int offset = GetNeighbor(directionArray[0]) == null ? 1 : 0;

		for (int i = 0; i < distance; i++)
		{
			if (tileInDirection != null) tileInDirection = tileInDirection.GetNeighbor(directionArray[offset++ % 2]);
		}
		return tileInDirection;
	}

	public List<HexTile> GetTilesInDirection(Direction direction, int count = int.MaxValue, bool checkVisibility = true)
	{
		var list = new List<HexTile>();
		HexTile hexTile = this;
		// The default count makes the walk run to the board edge; this tile is excluded.
		for (int i = 0; i < count; i++)
		{			
			hexTile = hexTile.GetNeighbor(direction, checkVisibility);
			if(hexTile == null) break;
			list.Add(hexTile);
		}

		return list;
	}

	public List<HexTile> GetTilesInDirectionInclThis(Direction direction, int count = int.MaxValue)
	{
		var list = GetTilesInDirection(direction, count);

		list.Insert(0, this);

		return list;
	}

	public List<HexTile> GetLineTiles(Direction direction)
	{
		// Walks back to the last existing tile, then forward to the far end, so the list covers
		// the whole line through this tile, including it.
		Direction oppositeDirection = GetOppositeDirection(direction);
		
		var list = new List<HexTile>();
		HexTile hexTile = this;
		HexTile previousHexTile = this;
		while (hexTile != null)
		{
			
			hexTile = hexTile.GetNeighbor(oppositeDirection);
			if(hexTile == null) break;
			previousHexTile = hexTile;
		}

		list.Add(previousHexTile);
		hexTile = previousHexTile;

		while (hexTile != null)
		{			
			hexTile = hexTile.GetNeighbor(direction);
			if(hexTile == null) break;
			list.Add(hexTile);
		}

		return list;
	}

	public Direction GetOppositeDirection(Direction direction)
	{
		return oppositeDirections[(int)direction];
	}

	public Vector2 GetDirectionVector(Direction direction)
	{
		// With Bottom gravity, Top yields (0, -1).
		return directionVectors[(int)directionsByGravity[(int)Board.Gravity][(int)direction]];
	}

	public Vector2 GetVirtualDirectionVector(VirtualDirection direction)
	{
		switch(direction)
		{
			// TopLeft plus BotLeft is about (-1.732, 0), which normalizes to (-1, 0) under either
			// gravity.
			case VirtualDirection.Left:	return (GetDirectionVector(Direction.TopLeft) + GetDirectionVector(Direction.BotLeft)).normalized;
			case VirtualDirection.Right:	return (GetDirectionVector(Direction.TopRight) + GetDirectionVector(Direction.BotRight)).normalized;
		}
		return Vector2.zero;
	}

	/// <summary>
	/// Each getter recomputes the neighbour using the current gravity; the private setters do
	/// nothing.
	/// </summary>
	public HexTile Top { get { return GetNeighbor(Direction.Top); } private set { } }
	public HexTile TopLeft { get { return GetNeighbor(Direction.TopLeft); } private set { } }
	public HexTile TopRight { get { return GetNeighbor(Direction.TopRight); } private set { } }

	public HexTile Bot { get { return GetNeighbor(Direction.Bot); } private set { } }
	public HexTile BotLeft { get { return GetNeighbor(Direction.BotLeft); } private set { } }
	public HexTile BotRight { get { return GetNeighbor(Direction.BotRight); } private set { } }
}
