using UnityEngine;

/// <summary>
/// Board coordinates of one cell; a class so callers can pass null for "no cell".
/// </summary>
public class Point {
	public int x;
	public int y;

	public Point(int _x, int _y) {
		this.x = _x;
		this.y = _y;
	}

	public static Point From2(Point2 p) {
		return new Point(p.x, p.y);
	}
}
