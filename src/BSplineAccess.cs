/*
 * Treats a point list as a polyline and maps a 0 to 1 parameter to the point at that fraction of
 * its total length.
 */
using System.Collections.Generic;
using UnityEngine;

public class BSplineAccess {
	
	private class SplineLine {
		public Vector3 lineFrom;
		public Vector3 lineTo;
		public Vector3 diff;
		public float distance;
	};
	
	private float sumDistance;
	private List<SplineLine> lines = new List<SplineLine>();
	
	public BSplineAccess(List<Vector3> points) {
		sumDistance = 0f;
		for (int i = 1; i < points.Count; ++i) {
			SplineLine line = new SplineLine();
			line.lineFrom = points[i - 1];
			line.lineTo = points[i];
			line.diff = line.lineTo - line.lineFrom;
			line.distance = line.diff.magnitude;
			sumDistance += line.distance;
			lines.Add(line);
		}
	}
	
	/// <summary>
	/// With fewer than two points the lines list is empty, so access throws when it indexes the
	/// last line.
	/// </summary>
	public Vector3 access(float param) {
		// constrain param
		if (param < 0f) {
			param = 0f;
		} else if (param > 1f) {
			param = 1f;
		}
		// find the line + param to access
		float toTravel = sumDistance * param;
		foreach(SplineLine line in lines) {
			// Zero-length segments are skipped so the division below never divides by zero. For
			// example, lengths 2 and 3 with param 0.5 give toTravel 2.5, which passes the first
			// segment and lands 0.5/3 of the way along the second.
			if (toTravel > line.distance || line.distance <= 0f) {
				toTravel -= line.distance;
			} else {
				return line.lineFrom + line.diff * (toTravel / line.distance);
			}
		}
		// should only get here if param was >= 1f
		return lines[lines.Count - 1].lineTo;
	}
			
}
