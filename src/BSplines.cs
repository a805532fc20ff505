/*
 * Samples B-spline curves over 1D, 2D or 3D control points. Each public method builds a clamped
 * integer knot vector, steps a parameter evenly across its range, and sums control points weighted
 * by the recursive basis function blend, which all three share.
 */
using UnityEngine;
using System.Collections.Generic;

public class BSplines
{
    public BSplines()
    {
    }

    /// <summary>
    /// t acts as the basis order rather than the degree: t == 1 gives piecewise-constant weights, t
    /// == 2 linear ones.
    /// </summary>
    public static List<Vector2> bspline2d(int t, List<Vector2> control, int num_output)
    {
        float beginTime = Time.realtimeSinceStartup;
        // t: degree, control: control points, num_output: number of points to output
        int num_control = control.Count - 1;  // the real number of sample points
        float increment, v_temp;
        Vector2 pt;

        List<Vector2> output = new List<Vector2>();

        // Equivalent to control.Count < t, and in that case the input list itself is returned
        // rather than a sampled copy.
        if (num_control + 2 <= t)  // the higher degree, the more control points is needed
        {
            return control;
        }

        List<int> u = new List<int>();  // open knot vector
        for (int i = 0; i < num_control + t + 1; i++)
        {
            u.Add(0);
        }

        // The knot vector has n + t + 1 entries: t zeros, then 1, 2 and upward for the interior,
        // then copies of the end value n - t + 2. Four points with t = 3 give [0,0,0,1,2,2,2].
        for (int j = 0; j <= num_control + t; j++)
        {
            if (j < t)
            {
                u[j] = 0;
            }
            else if (t <= j && j <= num_control)
            {
                u[j] = j - t + 1;
            }
            else if (j > num_control)
            {
               u[j] = num_control - t + 2;
            }
        }

        // The parameter spans 0 to the last knot in num_output - 1 steps, so range 2 with
        // num_output 5 samples v = 0, 0.5, 1, 1.5. With num_output 1 the increment is infinite,
        // but the loop then never runs.
        increment = (float)(num_control - t + 2) / (float)(num_output - 1);
        v_temp = 0f;
        for (int k1 = 0; k1 < num_output - 1; k1++)
        {
            pt = computePoint2d(u, num_control, t, v_temp, control);
            output.Add(pt);
            v_temp = v_temp + increment;
        }
        // This point is added directly because at v equal to the last knot no interval passes
        // blend's half-open test, so every weight there would be zero.
        output.Add(control[num_control]);

        return output;
    }

    /// <summary>
    /// Computes the sum of every control point scaled by its basis value at v. Points whose knot
    /// span misses v get weight zero.
    /// </summary>
    static private Vector2 computePoint2d(List<int> u, int n, int t, float v, List<Vector2> control)
    {
        Vector2 pt = Vector2.zero;
        {
            float b;
            for (int k = 0; k <= n; k++)
            {

                b = blend(k, t, u, v);
                
                pt.x = pt.x + control[k].x * b;
                pt.y = pt.y + control[k].y * b;
            }
        }
        return pt;
    }

    /// <summary>
    /// Uses the Cox–de Boor recursion: the order-t basis k at v is built from the order t-1 bases k
    /// and k+1, bottoming out at t == 1 as a step over [u[k], u[k+1]). Each level can make two
    /// calls, so the cost grows about as 2^(t-1).
    /// </summary>
    static private float blend(int k, int t, List<int> u, float v)
    {
        // calculate basis function n[i]
        float value;

        if (t == 1)
        {
            if ((u[k] <= v) && (v < u[k + 1]))
            {
                value = 1f;
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            // With repeated knots a denominator is zero; this branch and the two below drop those
            // terms instead of producing NaN.
            if ((u[k + t - 1] == u[k]) && (u[k + t] == u[k + 1])) // subdefinition 0/0=0
            {
                value = 0f;
            }
            else if (u[k + t - 1] == u[k]) // similar to 0/0
            {
                // v is a float, so the division is done in float, not integer.
                value = ((u[k + t] - v) / (u[k + t] - u[k + 1])) * blend(k + 1, t - 1, u, v);
            }
            else if (u[k + t] == u[k + 1]) // similar to 0/0
            {
                value = ((v - u[k]) / (u[k + t - 1] - u[k])) * blend(k, t - 1, u, v);
            }
            else
            {
                value = ((v - u[k]) / (u[k + t - 1] - u[k])) * blend(k, t - 1, u, v)
                        + ((u[k + t] - v) / (u[k + t] - u[k + 1])) * blend(k + 1, t - 1, u, v);
            }
        }
        return value;
    }

    /// <summary>
    /// Follows the same steps as bspline2d, with z summed as well.
    /// </summary>
    public static List<Vector3> bspline3d(int t, List<Vector3> control, int num_output)
    {
        float beginTime = Time.realtimeSinceStartup;
        // t: degree, control: control points, num_output: number of points to output
        int num_control = control.Count - 1;  // the real number of sample points
        float increment, v_temp;
        Vector3 pt;

        List<Vector3> output = new List<Vector3>();

        if (num_control + 2 <= t)  // the higher degree, the more control points is needed
        {
            return control;
        }

        List<int> u = new List<int>();  // open knot vector
        for (int i = 0; i < num_control + t + 1; i++)
        {
            u.Add(0);
        }

        for (int j = 0; j <= num_control + t; j++)
        {
            if (j < t)
            {
                u[j] = 0;
            }
            else if (t <= j && j <= num_control)
            {
                u[j] = j - t + 1;
            }
            else if (j > num_control)
            {
                u[j] = num_control - t + 2;
            }
        }

        increment = (float)(num_control - t + 2) / (float)(num_output - 1);
        v_temp = 0f;
        for (int k1 = 0; k1 < num_output - 1; k1++)
        {
            pt = computePoint3d(u, num_control, t, v_temp, control);
            output.Add(pt);
            v_temp = v_temp + increment;
        }
        output.Add(control[num_control]);

        return output;
    }

    /// <summary>
    /// Computes the same weighted sum as computePoint2d, plus a z component.
    /// </summary>
    static private Vector3 computePoint3d(List<int> u, int n, int t, float v, List<Vector3> control)
    {
        Vector3 pt = Vector3.zero;
        {
            float b;
            for (int k = 0; k <= n; k++)
            {

                b = blend(k, t, u, v);

                pt.x = pt.x + control[k].x * b;
                pt.y = pt.y + control[k].y * b;
                pt.z = pt.z + control[k].z * b;
            }
        }
        return pt;
    }
	
	/// <summary>
	/// Follows the same steps as bspline2d, applied to scalar control values.
	/// </summary>
	public static List<float> bspline1d(int t, List<float> control, int num_output)
    {
        float beginTime = Time.realtimeSinceStartup;
        // t: degree, control: control points, num_output: number of points to output
        int num_control = control.Count - 1;  // the real number of sample points
        float increment, v_temp, pt;

        List<float> output = new List<float>();

        if (num_control + 2 <= t)  // the higher degree, the more control points is needed
        {
            return control;
        }

        List<int> u = new List<int>();  // open knot vector
        for (int i = 0; i < num_control + t + 1; i++)
        {
            u.Add(0);
        }

        for (int j = 0; j <= num_control + t; j++)
        {
            if (j < t)
            {
                u[j] = 0;
            }
            else if (t <= j && j <= num_control)
            {
                u[j] = j - t + 1;
            }
            else if (j > num_control)
            {
               u[j] = num_control - t + 2;
            }
        }

        increment = (float)(num_control - t + 2) / (float)(num_output - 1);
        v_temp = 0f;
        for (int k1 = 0; k1 < num_output - 1; k1++)
        {
            pt = computePoint1d(u, num_control, t, v_temp, control);
            output.Add(pt);
            v_temp = v_temp + increment;
        }
        output.Add(control[num_control]);

        return output;
    }

    /// <summary>
    /// Scalar counterpart of computePoint2d, sharing blend.
    /// </summary>
    static private float computePoint1d(List<int> u, int n, int t, float v, List<float> control)
    {
        float pt = 0f;
        {
            float b;
            for (int k = 0; k <= n; k++)
            {

                b = blend(k, t, u, v);
                
                pt = pt + control[k] * b;

            }
        }
        return pt;
    }
	
}
