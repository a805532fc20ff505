using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Grid of hex cells, row 0 at the top. Tall boards show only MAX_BOARD_HEIGHT rows starting at
/// ScrollPosition; while CheckVisibility is set, cells outside that window count as missing.
/// </summary>
public class HexBoard {

	protected int width;
	protected int height;
	protected HexTile[] tiles;

	protected HexTile.Gravity gravity;
	public HexTile.Gravity Gravity { get { return gravity; } }

	public int ScrollPosition { get; set; }
	public bool CheckVisibility { get; set; }

	public HexBoard(int width, int height, HexTile.Gravity gravity)
	{
		this.width = width;
		this.height = height;
		this.gravity = gravity;
		CheckVisibility = true;
		// One stable object per cell: the board keys dictionaries and lists by these.
		tiles = new HexTile[width * height];
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				tiles[y * width + x] = new HexTile(x, y, this);
			}
		}
	}

	/// <summary>
	/// One past the lowest visible row.
	/// </summary>
	protected int windowEnd()
	{
		return Mathf.Min(height, ScrollPosition + Constants.MAX_BOARD_HEIGHT);
	}

	public HexTile GetTile(int x, int y, bool checkVisibility = true)
	{
		if (x < 0 || x >= width || y < 0 || y >= height) return null;
		if (checkVisibility && CheckVisibility && (y < ScrollPosition || y >= windowEnd())) return null;
		return tiles[y * width + x];
	}

	/// <summary>
	/// Visible cells, bottom row first, each row left to right. A new list each call.
	/// </summary>
	public List<HexTile> GetTilesFromBottom()
	{
		return getTilesFromBottom(true);
	}

	public List<HexTile> GetAllTilesFromBottom()
	{
		return getTilesFromBottom(false);
	}

	protected List<HexTile> getTilesFromBottom(bool checkVisibility)
	{
		var result = new List<HexTile>();
		for (int y = height - 1; y >= 0; y--)
		{
			for (int x = 0; x < width; x++)
			{
				HexTile tile = GetTile(x, y, checkVisibility);
				if (tile != null) result.Add(tile);
			}
		}
		return result;
	}

	/// <summary>
	/// Visible cells in drawn height, lowest first. Odd columns sit half a row lower, so in each
	/// row they come before the even ones and every cell follows all three cells below it.
	/// </summary>
	public List<HexTile> GetTilesFromBottomToTop()
	{
		var result = new List<HexTile>();
		for (int y = height - 1; y >= 0; y--)
		{
			for (int start = 1; start >= 0; start--)
			{
				for (int x = start; x < width; x += 2)
				{
					HexTile tile = GetTile(x, y);
					if (tile != null) result.Add(tile);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// One cell per column on the lowest visible row.
	/// </summary>
	public List<HexTile> GetFullBottomRow()
	{
		var result = new List<HexTile>();
		for (int x = 0; x < width; x++)
		{
			result.Add(GetTile(x, windowEnd() - 1, false));
		}
		return result;
	}

	/// <summary>
	/// Middle cell of the visible window.
	/// </summary>
	public HexTile GetCenterTile()
	{
		return GetTile(width / 2, (ScrollPosition + windowEnd()) / 2, false);
	}
}
