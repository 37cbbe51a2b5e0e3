// Replacement for the outside spline package that SplineArrow uses (Spline, SplineNode and
// SplineMesh), written from SplineArrow's calls: a curve through or along the nodes' positions and
// a mesh swept along it.
using System.Collections.Generic;
using UnityEngine;

public class SplineNode : MonoBehaviour
{
    public Vector3 Position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }
}

public class Spline : MonoBehaviour
{
    public enum InterpolationMode
    {
        Hermite,
        Bezier,
        BSpline,
        Linear,
    }

    public InterpolationMode interpolationMode = InterpolationMode.Hermite;
    public List<SplineNode> splineNodesArray = new List<SplineNode>();

    public GameObject AddSplineNode()
    {
        GameObject node = new GameObject("SplineNode");
        splineNodesArray.Add(node.AddComponent<SplineNode>());
        return node;
    }

    /// <summary>
    /// The point for a parameter from 0 to 1: a Bézier curve over all the nodes, a clamped uniform
    /// B-spline (degree up to 3) that starts and ends at the end nodes, a Hermite curve through the
    /// nodes with Catmull-Rom tangents, or straight pieces between them.
    /// </summary>
    public Vector3 GetPositionOnSpline(float param)
    {
        param = Mathf.Lerp(0f, 1f, param);
        List<Vector3> points = splineNodesArray.ConvertAll(n => n.Position);
        if (points.Count < 2)
        {
            return points.Count == 1 ? points[0] : Vector3.zero;
        }
        if (interpolationMode == InterpolationMode.Bezier)
        {
            for (int k = points.Count - 1; k > 0; k--)
            {
                for (int j = 0; j < k; j++)
                {
                    points[j] = Vector3.Lerp(points[j], points[j + 1], param);
                }
            }
            return points[0];
        }
        if (interpolationMode == InterpolationMode.BSpline)
        {
            return _DeBoor(points, param);
        }
        int segments = points.Count - 1;
        int i = System.Math.Min((int)(param * segments), segments - 1);
        float t = param * segments - i;
        Vector3 p0 = points[i];
        Vector3 p1 = points[i + 1];
        if (interpolationMode == InterpolationMode.Linear)
        {
            return Vector3.Lerp(p0, p1, t);
        }
        Vector3 m0 = (p1 - points[System.Math.Max(i - 1, 0)]) * 0.5f;
        Vector3 m1 = (points[System.Math.Min(i + 2, segments)] - p0) * 0.5f;
        float t2 = t * t;
        float t3 = t2 * t;
        return p0 * (2 * t3 - 3 * t2 + 1) + m0 * (t3 - 2 * t2 + t) + p1 * (-2 * t3 + 3 * t2) + m1 * (t3 - t2);
    }

    private static Vector3 _DeBoor(List<Vector3> points, float t)
    {
        int n = points.Count;
        int degree = System.Math.Min(3, n - 1);
        System.Func<int, float> knot = i => i <= degree ? 0f : (i >= n ? 1f : (float)(i - degree) / (n - degree));
        int span = degree;
        while (span < n - 1 && knot(span + 1) <= t)
        {
            span++;
        }
        Vector3[] d = new Vector3[degree + 1];
        for (int j = 0; j <= degree; j++)
        {
            d[j] = points[j + span - degree];
        }
        for (int r = 1; r <= degree; r++)
        {
            for (int j = degree; j >= r; j--)
            {
                float from = knot(j + span - degree);
                float alpha = (t - from) / (knot(j + 1 + span - r) - from);
                d[j] = d[j - 1] * (1f - alpha) + d[j] * alpha;
            }
        }
        return d[degree];
    }
}

public class SplineMesh : MonoBehaviour
{
    public enum UVMode
    {
        DontInterpolate,
    }

    public enum UpdateMode
    {
        DontUpdate,
    }

    public enum SplitMode
    {
        BySplineParameter,
    }

    public Spline spline;
    public int segmentCount = 50;
    public UVMode uvMode;
    public UpdateMode updateMode;
    public SplitMode splitMode;
    public Vector2 xyScale = Vector2.one;
    public float segmentStart;
    public float segmentEnd = 1f;
    public float connectivity = 1f;
    public Mesh baseMesh;
    public Mesh endBaseMesh;

    /// <summary>
    /// Builds the mesh in the object's MeshFilter: segmentCount pieces from segmentStart to
    /// segmentEnd, split evenly by the spline's parameter, each a copy of baseMesh, the last one
    /// endBaseMesh where it is set. A piece's z axis runs along the curve over its part; its x and
    /// y lie across the curve, scaled by xyScale; its UVs are the base mesh's.
    /// </summary>
    public void UpdateMesh()
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> triangles = new List<int>();
        for (int i = 0; i < segmentCount; i++)
        {
            Mesh piece = i == segmentCount - 1 && endBaseMesh != null ? endBaseMesh : baseMesh;
            if (piece != null)
            {
                float from = segmentStart + (segmentEnd - segmentStart) * i / segmentCount;
                float to = segmentStart + (segmentEnd - segmentStart) * (i + 1) / segmentCount;
                _AddPiece(piece, from, to, vertices, uv, triangles);
            }
        }
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = gameObject.AddComponent<MeshFilter>();
        }
        Mesh mesh = filter.mesh;
        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }

    private void _AddPiece(Mesh piece, float from, float to, List<Vector3> vertices, List<Vector2> uv, List<int> triangles)
    {
        Vector3[] baseVertices = piece.vertices;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;
        foreach (Vector3 v in baseVertices)
        {
            minZ = System.Math.Min(minZ, v.z);
            maxZ = System.Math.Max(maxZ, v.z);
        }
        int first = vertices.Count;
        foreach (Vector3 v in baseVertices)
        {
            float param = from + (to - from) * (maxZ > minZ ? (v.z - minZ) / (maxZ - minZ) : 0f);
            Vector3 point = spline.GetPositionOnSpline(param);
            Vector3 forward = (spline.GetPositionOnSpline(param + 0.001f) - spline.GetPositionOnSpline(param - 0.001f)).normalized;
            Vector3 up = System.Math.Abs(forward.y) > 0.99f ? new Vector3(1f, 0f, 0f) : new Vector3(0f, 1f, 0f);
            Vector3 right = Vector3.Cross(up, forward).normalized;
            up = Vector3.Cross(forward, right);
            vertices.Add(point + right * (v.x * xyScale.x) + up * (v.y * xyScale.y));
        }
        uv.AddRange(piece.uv);
        foreach (int index in piece.triangles)
        {
            triangles.Add(first + index);
        }
    }
}
