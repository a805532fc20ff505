/*
 * Holds a mutable pair of integer coordinates, which default to the origin.
 */
using UnityEngine;

public class Point2 {
	public int x;
	public int y;

	public Point2() {
		this.x = 0;
		this.y = 0;
	}

	public Point2(int _x, int _y) {
		this.x = _x;
		this.y = _y;
	}
}
