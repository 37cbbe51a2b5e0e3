/*
 * Creates a GameObject holding a two-point LineRenderer between two positions, both lifted to the
 * same height. The material is chosen by line type unless one is passed in, and DestroyLine
 * removes the object.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class LineGeometry
{
	private enum LineType{
		LT_NORMAL,
		LT_NEUTRAL,
		LT_DANGER,
		LT_FRIEND
	}
	// 对象缓存
	private LineRenderer m_kRenderer = null;
	
	// 起始节点座标
	private Vector3 m_vStart = Vector3.zero;
	private Vector3 m_vEnd = Vector3.zero;
	
	// 线条宽度
	private float m_lineWidth = 0.1f;
	private float m_fHeight = 4.0f;
	
	private Vector3[] m_lstPoints = new Vector3[2];
	private GameObject m_lineObj = null;
	public void DestroyLine()
	{
		// Unity destroys the object at the end of the current frame.
		GameObject.Destroy(m_lineObj);
	}
	
	/// <summary>
	/// nType 1, 2 and 3 select the neutral, danger and friend materials, and any other value the
	/// default. height replaces y on both points, so the line always lies flat.
	/// </summary>
	public LineGeometry(Vector3 start, Vector3 end, int nType, float lineWidth, float height=0.1f, Material overrideMtl = null, GameObject parent = null)
	{
		m_lineObj = new GameObject("Geometries_Line");
		LineRenderer kRenderer = m_lineObj.AddComponent<LineRenderer>();

		if(overrideMtl != null)
		{
			kRenderer.sharedMaterial = overrideMtl;
		}
		else
		{
			if (nType == (int)LineType.LT_NEUTRAL)
			{
				kRenderer.sharedMaterial = ResourceMgr.SyncLoadResource<Material>("Scene/Material/default_line_mtl_neutral");
			}
			else if (nType == (int)LineType.LT_DANGER)
			{
				kRenderer.sharedMaterial = ResourceMgr.SyncLoadResource<Material>("Scene/Material/default_line_mtl_danger");
			}
			else if (nType == (int)LineType.LT_FRIEND)
			{
				kRenderer.sharedMaterial = ResourceMgr.SyncLoadResource<Material>("Scene/Material/default_line_mtl_friend");
			}
			else
			{
				kRenderer.sharedMaterial = ResourceMgr.SyncLoadResource<Material>("Scene/Material/default_line_mtl");
			}
			// This scale is set on the shared loaded material, so it changes every line using that
			// asset; an override material is left untouched.
			kRenderer.sharedMaterial.SetTextureScale("_MainTex", new Vector2(1.5f, 1.0f));
		}
		m_kRenderer = kRenderer;
		m_fHeight = height;
		m_vStart = start;
		m_vStart.y = m_fHeight;
		m_vEnd = end;
		m_vEnd.y = m_fHeight;
		
		m_lineWidth = lineWidth;
		
		m_lstPoints[0] = m_vStart;
		m_lstPoints[1] = m_vEnd;
		// With world-space points, parenting under parent does not move the line.
		kRenderer.useWorldSpace = true;
		kRenderer.lightProbeUsage = LightProbeUsage.Off;
		kRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
		kRenderer.startWidth = m_lineWidth;
		kRenderer.endWidth = m_lineWidth;
		kRenderer.textureMode = LineTextureMode.Tile;
		kRenderer.positionCount = m_lstPoints.Length;
		kRenderer.SetPositions(m_lstPoints);
		if(m_lineObj!=null && parent!=null)
		{
			m_lineObj.transform.parent = parent.transform;
		}
	}
};
