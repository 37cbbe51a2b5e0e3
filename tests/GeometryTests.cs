/*
 * Covers the battle geometry helpers against the test engine. LineGeometry lays a flat, typed line
 * renderer under a parent. Quad builds an upward-facing mesh. SplineArrow moves spline nodes and
 * rebuilds the mesh between two ratios. SimpleQueue moves nodes between queues. ArrowManager packs
 * every flying arrow into one shared mesh of 8-vertex slots. The arrow tests read mesh bounds and
 * vertex averages after each call or frame, so they depend on the mesh being rebuilt right away.
 */
using System.Collections.Generic;
using System.Linq;
using Geometries;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class GeometryTests
{
    [Fact]
    public void LineLiesLevelWithTheMaterialOfItsType()
    {
        GameObject battle = new GameObject("Battle");
        // The start y is 5 and the end y is -3, but the line is checked at the height argument 1.5
        // on both ends. Type 2 is checked to pick the danger material, and type 9 (below) the
        // plain one.
        LineGeometry line = new LineGeometry(new Vector3(0f, 5f, 0f), new Vector3(10f, -3f, 4f), 2, 0.3f, 1.5f, null, battle);
        LineRenderer renderer = battle.GetComponentInChildren<LineRenderer>();
        Assert.Equal((0f, 1.5f, 0f), (renderer.GetPosition(0).x, renderer.GetPosition(0).y, renderer.GetPosition(0).z));
        Assert.Equal((10f, 1.5f, 4f), (renderer.GetPosition(1).x, renderer.GetPosition(1).y, renderer.GetPosition(1).z));
        Assert.Equal((0.3f, 0.3f, LineTextureMode.Tile, LightProbeUsage.Off), (renderer.startWidth, renderer.endWidth, renderer.textureMode, renderer.lightProbeUsage));
        Assert.Equal("default_line_mtl_danger", renderer.sharedMaterial.name);
        // DestroyLine must remove the renderer child, not just hide it, because the lookup below
        // expects null.
        line.DestroyLine();
        Assert.Null(battle.GetComponentInChildren<LineRenderer>());

        new LineGeometry(Vector3.zero, Vector3.one, 9, 0.1f, 0.1f, null, battle);
        Assert.Equal("default_line_mtl", battle.GetComponentInChildren<LineRenderer>().sharedMaterial.name);
        Object.Destroy(battle);
    }

    [Fact]
    public void QuadFacesUpWithItsUVs()
    {
        Mesh mesh = Quad.CreateQuadMesh();
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        // Each group of three indices is one triangle. A positive y on the cross product of its
        // two edges means it winds to face +Y.
        for (int i = 0; i < t.Length; i += 3)
        {
            Assert.True(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).y > 0f);
        }
        // Each UV equals its vertex's (x, z), so the quad lies in the XZ plane with texture
        // coordinates matching position.
        Assert.Equal(v.Select(p => (p.x, p.z)), mesh.uv.Select(p => (p.x, p.y)));

        Material material = new Material(Shader.Find("Unlit/Texture"));
        GameObject quad = Quad.CreateQuadObject(material);
        Assert.Same(material, quad.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Equal(t, quad.GetComponent<MeshFilter>().mesh.triangles);
        Object.Destroy(quad);
    }

    /// <summary>
    /// Reads node positions in node order, so that index 1 is the middle (bend) node of a
    /// three-node arrow.
    /// </summary>
    private static Vector3[] Nodes(Spline spline)
    {
        return spline.splineNodesArray.Select(n => n.Position).ToArray();
    }

    [Fact]
    public void SplineArrowBendsAlongTheCurve()
    {
        // The bend of 2 raises the midpoint between (0,0,0) and (0,0,8), so the middle node sits
        // at (0,2,4).
        SplineArrow arrow = new SplineArrow(Vector3.zero, new Vector3(0f, 0f, 8f), 2f);
        Spline spline = Object.FindObjectsOfType<Spline>().Single();
        Assert.Equal(new[] { Vector3.zero, new Vector3(0f, 2f, 4f), new Vector3(0f, 0f, 8f) }, Nodes(spline));
        Assert.Equal("spline_arrow_diff", spline.GetComponent<MeshRenderer>().material.mainTexture.name);

        // The mesh lies on the curve (a parabola peaking at y 1 for a bend of 2), thickness 1,
        // between the ratios.
        arrow.SetStartRatio(0.25f);
        Bounds bounds = spline.GetComponent<MeshFilter>().mesh.bounds;
        // A start ratio of 0.25 begins the mesh near a quarter of the 8-unit length, z 2, give or
        // take the thickness.
        Assert.InRange(bounds.min.z, 1.7f, 2.1f);
        Assert.InRange(bounds.max.z, 8f, 8.3f);
        // The curve peaks at y 1, and half the thickness (0.5) on top gives about 1.5.
        Assert.InRange(bounds.max.y, 1.45f, 1.55f);
        arrow.SetEndRatio(0.5f);
        // An end ratio of 0.5 cuts the mesh near z 4, halfway along.
        Assert.InRange(spline.GetComponent<MeshFilter>().mesh.bounds.max.z, 4f, 4.2f);
        arrow.SetBendingOffset(4f);
        // Doubling the bend to 4 doubles the curve's peak to 2, plus 0.5 for the thickness.
        Assert.InRange(spline.GetComponent<MeshFilter>().mesh.bounds.max.y, 2.45f, 2.55f);
        // The arguments reset start, end, bend and both ratios together. The middle node follows
        // to (10, 2, 4), and the mesh spans the whole curve again.
        arrow.SetSplineParams(new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 8f), 2f, 0f, 1f);
        Assert.Equal(new Vector3(10f, 2f, 4f), Nodes(spline)[1]);
        // Half the thickness of 1 reaches x 9.5, to the side of a curve that lies at x 10.
        Assert.InRange(spline.GetComponent<MeshFilter>().mesh.bounds.min.x, 9.4f, 9.6f);
        // SetEnd moves only the last node. The mesh must then reach just past the new end at z 4.
        arrow.SetEnd(new Vector3(10f, 0f, 4f));
        Assert.Equal(new Vector3(10f, 0f, 4f), Nodes(spline)[2]);
        Assert.InRange(spline.GetComponent<MeshFilter>().mesh.bounds.max.z, 4f, 4.5f);

        arrow.SetVisible(false);
        Assert.False(arrow.IsVisible());
        arrow.SetVisible(true);
        Assert.True(arrow.IsVisible());
        // DestroySpline must remove the nodes as well as the spline, because both searches below
        // expect nothing left.
        arrow.DestroySpline();
        Assert.Empty(Object.FindObjectsOfType<Spline>());
        Assert.Empty(Object.FindObjectsOfType<SplineNode>());
    }

    [Fact]
    public void SplineArrowBendsOnEachAxis()
    {
        (SplineArrow.Axis axis, Spline.InterpolationMode mode, Vector3 offset)[] cases =
        {
            (SplineArrow.Axis.e_XAxis, Spline.InterpolationMode.BSpline, new Vector3(3f, 0f, 0f)),
            (SplineArrow.Axis.e_ZAxis, Spline.InterpolationMode.Linear, new Vector3(0f, 0f, 3f)),
        };
        // In each case the bend of 3 moves the midpoint (0,3,0) along the chosen axis instead of
        // y, whatever the interpolation mode.
        foreach ((SplineArrow.Axis axis, Spline.InterpolationMode mode, Vector3 offset) in cases)
        {
            SplineArrow arrow = new SplineArrow(Vector3.zero, new Vector3(0f, 6f, 0f), 3f, axis, 1f, 1f, mode);
            Spline spline = Object.FindObjectsOfType<Spline>().Single();
            Assert.Equal(new[] { Vector3.zero, new Vector3(0f, 3f, 0f) + offset, new Vector3(0f, 6f, 0f) }, Nodes(spline));
            arrow.DestroySpline();
        }

        // Bezier takes four nodes; the tent peaks at two thirds of the bend, on both inner nodes.
        SplineArrow bezier = new SplineArrow(Vector3.zero, new Vector3(6f, 0f, 0f), 3f, SplineArrow.Axis.e_YAxis, 1f, 1f, Spline.InterpolationMode.Bezier);
        Spline bezierSpline = Object.FindObjectsOfType<Spline>().Single();
        // Rounding to 4 places absorbs float error in the two-thirds split. With a bend of 3 the
        // inner nodes land at y 2.
        Assert.Equal(new[] { 0f, 2f, 2f, 0f }, Nodes(bezierSpline).Select(p => (float)System.Math.Round(p.y, 4)));
        bezier.DestroySpline();
    }

    [Fact]
    public void QueueNodesMoveBetweenQueues()
    {
        SimpleQueue<int> flying = new SimpleQueue<int>();
        SimpleQueue<int> landed = new SimpleQueue<int>();
        SimpleQueueNode<int> first = new SimpleQueueNode<int> { data = 1 };
        // A queue node carries its own next link, so enqueue chains nodes directly, and the first
        // node's next is the second.
        flying.enqueue(first);
        flying.enqueue(new SimpleQueueNode<int> { data = 2 });
        Assert.Equal(2, flying.get_first_node().next.data);

        // The dequeued node itself moves to the other queue, and both counts change by one.
        landed.enqueue(flying.dequeue());
        Assert.Equal((1, 1), (flying.Count, landed.Count));
        // Enqueue must clear the moved node's old next link, or landed would still reach node 2 of
        // the flying queue.
        Assert.Null(landed.get_first_node().next);
        Assert.Same(first, landed.dequeue());
        // Dequeue on an empty queue returns null instead of throwing.
        Assert.Null(landed.dequeue());
        Assert.Equal(2, flying.get_first_node().data);
    }

    /// <summary>
    /// Every arrow slot owns 8 consecutive vertices in the shared mesh. Averaging a slot's 8
    /// vertices gives that arrow's centre.
    /// </summary>
    private static Vector3 ArrowCenter(GameObject arrows, int slot)
    {
        Vector3[] vertices = arrows.GetComponent<MeshFilter>().mesh.vertices;
        Vector3 sum = Vector3.zero;
        for (int i = 0; i < 8; i++)
        {
            sum += vertices[slot * 8 + i];
        }
        return sum / 8f;
    }

    [Fact]
    public void ArrowsFlyLandStayAndAreRecycled()
    {
        const float DT = 0.05f;
        // Kind 1 is registered before the manager starts. The third vertex of a slot later gets
        // the first UV point passed here, (0.5, 0).
        ArrowManager.AddUV(1, new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f), new Vector2(1f, 0.1f), 0f, 0.5f);
        ArrowManager.SetArrowTex("Geometries/spline_arrow_diff", "Unlit/Transparent", 3010);
        GameObject arrows = new GameObject("Arrows");
        ArrowManager manager = arrows.AddComponent<ArrowManager>();
        // The pool starts with one slot, which is why the mesh holds 8 vertices until a second
        // arrow needs room.
        manager.InitPool(1);
        Assert.Equal(3010, arrows.GetComponent<MeshRenderer>().material.renderQueue);
        manager.AddArrowAvatar(1, new Vector3(0f, 10f, 0f), new Vector3(20f, 10f, 0f), 10f, 10f);
        Assert.Equal(new Vector2(0.5f, 0f), arrows.GetComponent<MeshFilter>().mesh.uv[2]);

        List<float> heights = new List<float>();
        // The loop records one height per 0.05 s frame. It stops when the arrow reaches the ground
        // (height 0) or after 200 frames, whichever comes first.
        while (heights.Count < 200 && (heights.Count == 0 || heights[heights.Count - 1] > 0f))
        {
            // At frame 20 the arrow is paused for one frame, and its height must stay where it was
            // before resuming.
            if (heights.Count == 20)
            {
                manager.Pause();
                Engine.RunFrame(DT);
                Assert.Equal(heights[19], ArrowCenter(arrows, 0).y);
                manager.Resume();
            }
            Engine.RunFrame(DT);
            heights.Add(ArrowCenter(arrows, 0).y);
        }
        // Rising under g, then, after the arrive time, falling at three times g to the ground.
        int landed = heights.Count - 1;
        Assert.True(heights[10] > heights[0]);
        // The second difference of heights equals -g·dt² under gravity 10: -10 × 0.05² = -0.025,
        // checked to 3 places. Frames 4–6 are still before the arrive time.
        Assert.Equal(-10f * DT * DT, heights[6] - 2 * heights[5] + heights[4], 3);
        // Near landing, the second difference is -30 × 0.0025 = -0.075, three times the rising
        // gravity.
        Assert.Equal(-30f * DT * DT, heights[landed - 1] - 2 * heights[landed - 2] + heights[landed - 3], 3);
        // The last height is exactly 0, so the fall is clamped to the ground and not overshot.
        Assert.Equal(0f, heights[landed]);

        // It stays on the ground for its stay time, then it is hidden.
        for (int frame = 0; frame < 9; frame++)
        {
            Engine.RunFrame(DT);
        }
        Assert.Equal(0f, ArrowCenter(arrows, 0).y, 4);
        for (int frame = 0; frame < 4; frame++)
        {
            Engine.RunFrame(DT);
        }
        // Four frames later the slot's centre sits at y -10, which is how a hidden arrow appears
        // in the mesh.
        Assert.Equal(-10f, ArrowCenter(arrows, 0).y, 4);

        // The same kind takes the freed slot; a second arrow in flight grows the mesh.
        manager.AddArrowAvatar(1, new Vector3(0f, 10f, 0f), new Vector3(20f, 10f, 0f), 10f, 10f);
        Engine.RunFrame(DT);
        // The same kind reuses the freed slot, so the mesh still has one 8-vertex slot.
        Assert.Equal(8, arrows.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.True(ArrowCenter(arrows, 0).y > 9f);
        manager.AddArrowAvatar(1, new Vector3(0f, 10f, 0f), new Vector3(20f, 10f, 0f), 10f, 10f);
        Engine.RunFrame(DT);
        // With the only slot busy, the second arrow grows the mesh from 1 to 101 slots.
        Assert.Equal(8 * 101, arrows.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.True(ArrowCenter(arrows, 1).y > 9f);

        // A kind registered after the first launch gets a slot with its own UVs.
        ArrowManager.AddUV(2, new Vector2(0f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(1f, 0.1f), 0f, 0.5f);
        manager.AddArrowAvatar(2, new Vector3(0f, 10f, 0f), new Vector3(20f, 10f, 0f), 10f, 10f);
        Engine.RunFrame(DT);
        // The kind-2 arrow takes slot 2. Its third vertex has kind 2's first UV point, not kind
        // 1's.
        Assert.Equal(new Vector2(0f, 0.5f), arrows.GetComponent<MeshFilter>().mesh.uv[2 * 8 + 2]);
        Object.Destroy(arrows);
    }
}
