using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ear clipping of the loop a snake closes: returns triangle indices into the given points, for
/// either winding, convex or not. Loops from play can hold duplicate points, straight runs and
/// touching strands, so zero-area corners are dropped without a triangle, and when no ear is left
/// it stops with the triangles found so far instead of looping.
/// </summary>
public class Triangulator
{
    private List<int> polygon = new List<int>();
    private List<int> triangles = new List<int>();
    private Vector2[] points;
    private float orientation;
    private float epsilon;

    public int[] Triangulate(Vector2[] points)
    {
        this.points = points;
        triangles.Clear();
        polygon.Clear();

        if (points == null || points.Length < 3)
        {
            return triangles.ToArray();
        }

        float area = 0;
        Vector2 min = points[0], max = points[0];

        for (int i = 0; i < points.Length; i++)
        {
            polygon.Add(i);
            Vector2 a = points[i];
            Vector2 b = points[(i + 1) % points.Length];
            area += a.x * b.y - b.x * a.y;
            min = new Vector2(Mathf.Min(min.x, a.x), Mathf.Min(min.y, a.y));
            max = new Vector2(Mathf.Max(max.x, a.x), Mathf.Max(max.y, a.y));
        }

        // Cross products below this count as zero; it follows the loop's size, so float noise of
        // points far from the origin is not taken for a turn.
        epsilon = (max - min).sqrMagnitude * 1e-6f;

        if (Mathf.Abs(area) <= epsilon)
        {
            return triangles.ToArray();
        }

        // Every cross product is multiplied by this, so "left turn" means convex in both windings.
        orientation = area > 0 ? 1 : -1;

        // A pass with no ear first retries with only strictly inner points blocking; after a
        // second such pass it gives up.
        bool strict = true;
        int failed = 0;
        int index = 0;
        RemoveFlatCorners();

        while (polygon.Count >= 3)
        {
            if (failed >= polygon.Count)
            {
                if (!strict)
                {
                    break;
                }

                strict = false;
                failed = 0;
            }

            index %= polygon.Count;
            int previous = polygon[(index + polygon.Count - 1) % polygon.Count];
            int current = polygon[index];
            int next = polygon[(index + 1) % polygon.Count];
            float cross = Cross(points[previous], points[current], points[next]);

            if (cross > epsilon && IsEmpty(previous, current, next, strict))
            {
                triangles.Add(previous);
                triangles.Add(current);
                triangles.Add(next);
                polygon.RemoveAt(index);
                RemoveFlatCorners();
                failed = 0;
                strict = true;
            }
            else
            {
                index++;
                failed++;
            }
        }

        return triangles.ToArray();
    }

    /// <summary>
    /// Drops corners without area (duplicates, straight runs, spikes that go out and back) before
    /// any ear is cut, so that no ear spans them.
    /// </summary>
    private void RemoveFlatCorners()
    {
        bool removed = true;

        while (removed && polygon.Count >= 3)
        {
            removed = false;

            for (int i = 0; i < polygon.Count && polygon.Count >= 3; i++)
            {
                int previous = polygon[(i + polygon.Count - 1) % polygon.Count];
                int next = polygon[(i + 1) % polygon.Count];

                if (Mathf.Abs(Cross(points[previous], points[polygon[i]], points[next])) <= epsilon)
                {
                    polygon.RemoveAt(i);
                    i--;
                    removed = true;
                }
            }
        }
    }

    private float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) * orientation;
    }

    /// <summary>
    /// True when no other corner of the polygon lies in the triangle. Strictly, corners on its
    /// edges block it too, except those lying on one of its own corners.
    /// </summary>
    private bool IsEmpty(int a, int b, int c, bool strict)
    {
        float limit = strict ? -epsilon : epsilon;

        for (int i = 0; i < polygon.Count; i++)
        {
            int p = polygon[i];

            if (p == a || p == b || p == c)
            {
                continue;
            }

            Vector2 point = points[p];

            if (Cross(points[a], points[b], point) > limit && Cross(points[b], points[c], point) > limit
                && Cross(points[c], points[a], point) > limit
                && point != points[a] && point != points[b] && point != points[c])
            {
                return false;
            }
        }

        return true;
    }
}
