/*
 * Builds a bent arrow mesh between two points on one new GameObject. A Spline's nodes lie on the
 * straight start-to-end line plus a tent-shaped offset along one axis, and a SplineMesh lays a
 * body mesh along it with a head mesh at the end. The constructor creates everything; each setter
 * stores its value, moves the nodes if the shape changed and rebuilds the mesh. DestroySpline
 * removes the object and its material.
 */
using UnityEngine;
using System.Collections.Generic;

internal class SplineArrow
{
    public enum Axis
    {
        e_XAxis,
        e_YAxis,
        e_ZAxis,
    }

    private Spline m_kSpline;
    private SplineMesh m_kSplineMesh;
    /// <summary>
    /// Spline segments: 3 for Bezier, 2 otherwise; the spline gets one more node than this.
    /// </summary>
    private int m_nSegmentCount;
    private Vector3 m_vStart;
    private Vector3 m_vEnd;
    private Axis m_eBendingAxis;
    private float m_fMaxBendingOffset;
    private Spline.InterpolationMode m_eInterpMode;
    private int m_nMeshSegmentCount;
    private float m_fWidth;
    private float m_fThickness;
    /// <summary>
    /// The start and end ratios are passed on as the mesh's segmentStart and segmentEnd.
    /// </summary>
    private float m_fStartRatio;
    private float m_fEndRatio = 1.0f;
    private float m_fConnectivity = 1.0f;

    private GameObject m_kRoot;

    public SplineArrow(Vector3 start, Vector3 end, float maxBendingOffset, Axis bendingAxis = Axis.e_YAxis,
            float width = 1f, float thickness = 1f,
            Spline.InterpolationMode interpMode = Spline.InterpolationMode.BSpline, int meshSegmentCount = 30,
            float connectivity = 1.0f)
    {
        m_fMaxBendingOffset = maxBendingOffset;
        m_vStart = start;
        m_vEnd = end;
        m_eBendingAxis = bendingAxis;
        m_eInterpMode = interpMode;
        m_nMeshSegmentCount = meshSegmentCount;
        m_fWidth = width;
        m_fThickness = thickness;
        m_fConnectivity = connectivity;
        if (m_eInterpMode == Spline.InterpolationMode.Bezier)
        {
            m_nSegmentCount = 3;
        }
        else
        { 
            // Hermite 2, CRSpline and Linear mode dont need 3 segment count
            m_nSegmentCount = 2;
        }
        _CreateSpline();
    }

    /// <summary>
    /// Setters that move nodes read m_kSpline, so they need a spline that has not been destroyed.
    /// </summary>
    public void DestroySpline()
    {
        if (m_kRoot != null)
        {
            // The arrow's own material instance goes with it.
            GameObject.Destroy(m_kRoot.GetComponent<MeshRenderer>().sharedMaterial);
            GameObject.Destroy(m_kRoot);
            m_kRoot = null;
            m_kSpline = null;
            m_kSplineMesh = null;
        }
    }

    public void SetStartRatio(float fStart)
    {
        m_fStartRatio = fStart;
        if(m_kSplineMesh != null)
        {
            m_kSplineMesh.segmentStart = fStart;
        }
        _UpdateMesh();
    }

    public void SetEndRatio(float fEnd)
    {
        m_fEndRatio = fEnd;
        if(m_kSplineMesh != null)
        {
            m_kSplineMesh.segmentEnd = fEnd;
        }
        _UpdateMesh();
    }

    public void SetConnectivity(float fConnectivity)
    {
        m_fConnectivity = fConnectivity;
        if(m_kSplineMesh != null)
        {
            m_kSplineMesh.connectivity = m_fConnectivity;
        }
        _UpdateMesh();
    }

    public void SetStart(Vector3 start)
    {
        m_vStart = start;
        _ResetNode();
        _UpdateMesh();
    }

    public void SetEnd(Vector3 end)
    {
        m_vEnd = end;
        _ResetNode();
        _UpdateMesh();
    }

    public void SetBendingOffset(float fBending)
    {
        m_fMaxBendingOffset = fBending;
        _ResetNode();
        _UpdateMesh();
    }

    public void SetSplineParams(Vector3 start, Vector3 end, float fBending, float startRatio, float endRatio)
    {
        m_vStart = start;
        m_vEnd = end;
        m_fMaxBendingOffset = fBending;
        m_fStartRatio = startRatio;
        m_fEndRatio = endRatio;
        if (m_kSplineMesh != null)
        {
            m_kSplineMesh.segmentStart = startRatio;
            m_kSplineMesh.segmentEnd = endRatio;
        }
        _ResetNode();
        _UpdateMesh();
    }

    /// <summary>
    /// Reuses the existing nodes when their count matches and only moves them; otherwise clears the
    /// node list and adds new nodes as children of the root, so m_kRoot must exist before the first
    /// call.
    /// </summary>
    private void _ResetNode()
    {
        List<SplineNode> splineNodes = m_kSpline.splineNodesArray;
        if(splineNodes.Count == m_nSegmentCount + 1)
        {
            for(int i=0; i<m_nSegmentCount + 1; ++i)
            {
                // Example with 2 segments, start (0,0,0), end (4,0,0) and offset 1 on Y: nodes at
                // (0,0,0), (2,1,0) and (4,0,0).
                float t = (float)(i) / m_nSegmentCount;

                Vector3 LineStartEnd = Vector3.Lerp(m_vStart, m_vEnd, t);

                // Tent profile example with 2 segments: i = 0, 1, 2 gives ratios 0, 1, then 2 > 1
                // so (2 - 2) * 2 / 2 = 0. With 3 segments: 0, 0.667, then 1.333 becomes 0.667, then
                // 0. The peak can be below the full offset.
                float BendingRatio = i * 2.0f / m_nSegmentCount;
                if(BendingRatio > 1.0f)
                {
                    BendingRatio = (m_nSegmentCount - i ) * 2.0f / m_nSegmentCount;
                }

                if (m_eBendingAxis == Axis.e_XAxis)
                {
                    splineNodes[i].Position = LineStartEnd + new Vector3(Mathf.Lerp(0, m_fMaxBendingOffset, BendingRatio), 0, 0);
                }
                else if (m_eBendingAxis == Axis.e_YAxis)
                {
                    // The two-argument Vector3 constructor leaves z at 0.
                    splineNodes[i].Position = LineStartEnd + new Vector3(0, Mathf.Lerp(0, m_fMaxBendingOffset, BendingRatio));
                }
                else if (m_eBendingAxis == Axis.e_ZAxis)
                {
                    splineNodes[i].Position = LineStartEnd + new Vector3(0, 0, Mathf.Lerp(0, m_fMaxBendingOffset, BendingRatio));
                }
            }
        }
        else
        {
            m_kSpline.splineNodesArray.Clear();
            for (int i = 0; i < m_nSegmentCount + 1; ++i)
            {
                float t = (float)(i) / m_nSegmentCount;

                GameObject node = m_kSpline.AddSplineNode();
                node.transform.parent = m_kRoot.transform;
                node.transform.position = Vector3.Lerp(m_vStart, m_vEnd, t);

                float BendingRatio = i * 2.0f / m_nSegmentCount;
                if (BendingRatio > 1.0f)
                {
                    BendingRatio = (m_nSegmentCount - i) * 2.0f / m_nSegmentCount;
                }

                if (m_eBendingAxis == Axis.e_XAxis)
                {
                    node.transform.position += new Vector3(Mathf.Lerp(0, m_fMaxBendingOffset, BendingRatio), 0, 0);
                }
                else if (m_eBendingAxis == Axis.e_YAxis)
                {
                    node.transform.position += new Vector3(0, Mathf.Lerp(0, m_fMaxBendingOffset, BendingRatio));
                }
                else if (m_eBendingAxis == Axis.e_ZAxis)
                {
                    node.transform.position += new Vector3(0, 0, Mathf.Lerp(0, m_fMaxBendingOffset, BendingRatio));
                }
            }
        }
    }

    /// <summary>
    /// The mesh is set to DontUpdate in _CreateSpline, so every setter rebuilds it here.
    /// </summary>
    private void _UpdateMesh()
    {
        if (m_kSplineMesh != null)
        {
            m_kSplineMesh.UpdateMesh();
        }
    }

    /// <summary>
    /// Nodes are placed before SplineMesh is added and linked. Body and head meshes come from
    /// prefabs, and if either prefab or its MeshFilter is missing, that mesh is left unset.
    /// </summary>
    private void _CreateSpline()
    {
        m_kRoot = new GameObject("SplineArrow");

        m_kSpline = m_kRoot.AddComponent<Spline>();

        m_kSpline.interpolationMode = m_eInterpMode;

        _ResetNode();

        m_kSplineMesh = m_kRoot.AddComponent<SplineMesh>();

        m_kSplineMesh.spline = m_kSpline;
        m_kSplineMesh.segmentCount = m_nMeshSegmentCount;
        m_kSplineMesh.uvMode = SplineMesh.UVMode.DontInterpolate;
        m_kSplineMesh.updateMode = SplineMesh.UpdateMode.DontUpdate;
        m_kSplineMesh.splitMode = SplineMesh.SplitMode.BySplineParameter;
        // Width and thickness become the mesh's x and y scale.
        m_kSplineMesh.xyScale = new Vector2(m_fWidth, m_fThickness);
        m_kSplineMesh.segmentStart = m_fStartRatio;
        m_kSplineMesh.segmentEnd = m_fEndRatio;

        GameObject bodyObj = ResourceMgr.SyncLoadResource("Geometries/spline_arrow_body_prefab", false, false);
        if (bodyObj != null)
        {
            MeshFilter bodyFilter = bodyObj.GetComponentInChildren<MeshFilter>();
            if (bodyFilter != null)
            {
                m_kSplineMesh.baseMesh = bodyFilter.sharedMesh;
            }
        }

        GameObject headObj = ResourceMgr.SyncLoadResource("Geometries/spline_arrow_head_prefab", false, false);
        if (headObj != null)
        {
            MeshFilter headFilter = headObj.GetComponentInChildren<MeshFilter>();
            if (headFilter != null)
            {
                m_kSplineMesh.endBaseMesh = headFilter.sharedMesh;
            }
        }

        MeshRenderer kMr = m_kRoot.AddComponent<MeshRenderer>();
        // A new material instance is created for every arrow; DestroySpline destroys it.
        kMr.material = new Material(Shader.Find("Unlit/Texture"));
        kMr.material.mainTexture = ResourceMgr.SyncLoadTexture("Geometries/spline_arrow_diff", false);
    }

    public void SetVisible(bool isVisible)
    {
        if (m_kRoot != null)
        {
            m_kRoot.SetActive(isVisible);
        }
        
    }

    public bool IsVisible()
    {
        // False once the arrow has been destroyed.
        bool bIsVisible = false;
        if (m_kRoot != null)
        {
            bIsVisible = m_kRoot.activeSelf;
        }
        return bIsVisible;
    }
}
