/*
 * One grid cell of a HexBoard. It holds its coordinates, a type with two parameters, and the
 * MainObject that occupies it. Hex looks the cell up on the board by its coordinates on each
 * access.
 */
using UnityEngine;

public class MainTile
{
    public enum TileType
    {
        Empty,
        Matchable,
        MatchableSpecial,
        Other,
        PreventMatch,
        PreventRemove
    }

    protected TileType type = TileType.Matchable;
    protected int param;
    protected int param2;
    
    protected MainObject obj;
    protected HexBoard board;
    protected int x;
    protected int y;

    public MainTile(HexBoard board)
    {
        this.board = board;
    }

    public TileType Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
        }
    }

    public int Param
    {
        get
        {
            return param;
        }
        set
        {
            param = value;
        }
    }

    public int Param2
    {
        get
        {
            return param2;
        }
        set
        {
            param2 = value;
        }
    }

    public MainObject Object
    {
        get
        {
            return obj;
        }
        set
        {
            this.obj = value;
        }
    }

	public int X
	{
		get 
		{
			return x;
		}
		set
		{
			x = value;
		}
	}

	public int Y
	{
		get 
		{
			return y;
		}
		set
		{
			y = value;
		}
	}

    public HexTile Hex 
    {
        get
        {
            return board.GetTile(x, y);
        } 
        // The setter does nothing, so the board tile can only be read.
        private set
        { }
    }

    public void SetPosition(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// A direct cast in declaration order: 0 is Empty and 5 is PreventRemove. Ids outside 0 to 5
    /// give an unnamed enum value instead of an error.
    /// </summary>
    public static TileType GetTileTypeFromTileTypeId(int id)
    {
            return (TileType)id;
    }
}
