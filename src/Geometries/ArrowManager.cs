// 战场上的箭支管理器
// 
// 安全：1、队列；2、id合法性检测

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Geometries
{
/// <summary>
/// Draws every arrow as part of one shared mesh. Each arrow owns a fixed slot of 8 vertices, 8 UVs
/// and 24 triangle indices. Arrows move from a per-id free queue into the using queue, then to the
/// expired queue once landed, and back to the free queue. InitPool must run before the first
/// AddArrowAvatar, because it creates the mesh and the seed arrays that pop_free_arrow grows.
/// </summary>
public class ArrowManager : MonoBehaviour
{
    /// <summary>
    /// An arrow is two crossed quads: vertices 0-3 form one and 4-7 the other. Each quad is listed
    /// with both windings so it shows from either side, which gives 4 triangles per quad and 8 in
    /// all.
    /// </summary>
    private const int VERTICES_COUNT_PER_ARROW = 8;
    private const int UV_COUNT_PER_ARROW = 8;
    private const int TRIANGLES_COUNT_PER_ARROW = 8;
    private const int VERTICE_PER_TRIANGLE = 3;

    //箭支颜色
    public enum eArrowColor
    {
        AC_RED = 0,
        AC_BLUE,
        AC_Super,
        AC_All
    };

    //箭的信息
    private class ArrowInfo
    {
        public int id;
        public Vector2[] uvs;
        public Vector2 shape;   //箭的形状
        public float ground;    //箭的底部(支持3D地形)
        public float stay_time; //箭尾部的拖尾时间
    };
    /// <summary>
    /// Static registry shared by every manager instance and keyed by arrow id; AddUV fills it and
    /// AddArrowAvatar and _setUV read it.
    /// </summary>
    private static Dictionary<int, ArrowInfo> ms_arrow_infos = new Dictionary<int, ArrowInfo>();
    private static string ms_arrow_path = string.Empty;
    private static string ms_shader = string.Empty;
    /// <summary>
    /// These three values are read by InitPool, so SetArrowTex has to be called before InitPool to
    /// have any effect.
    /// </summary>
    private static int ms_render_queue = 3010;
    /// <summary>
    /// Highest id registered by AddUV; pop_free_arrow sizes its per-id free queues from it, grows
    /// them when a larger id has been registered since, and maps larger ids to 0.
    /// </summary>
    private static int ms_max_id = 0;  //箭颜色表中最后一个元素id
    /// <summary>
    /// The first registration of an id wins, and later calls with that id are ignored. The stored
    /// corners are 0 = pos, 1 = pos + (0, size.y), 2 = pos + size and 3 = pos + (size.x, 0).
    /// </summary>
    public static void AddUV(int id, Vector2 pos, Vector2 size, Vector2 shape, float ground, float stay_time)
    {
        if (!ms_arrow_infos.ContainsKey(id))
        {
            ArrowInfo aInfo = new ArrowInfo();
			aInfo.id = id;
            aInfo.uvs = new Vector2[4] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };
            aInfo.uvs[0] = pos;
            aInfo.uvs[1] = pos + new Vector2(0.0f, size.y);
            aInfo.uvs[2] = pos + size;
            aInfo.uvs[3] = pos + new Vector2(size.x, 0.0f);
            aInfo.shape = shape;
            aInfo.ground = ground;
            aInfo.stay_time = stay_time;
            ms_arrow_infos.Add(id, aInfo);
            if (id > ms_max_id) ms_max_id = id;
        }
    }
    //设置箭线贴图和shader
    public static void SetArrowTex(string path, string shader, int render_queue)
    {
        ms_arrow_path = path;
        ms_shader = shader;
        ms_render_queue = render_queue;
    }

    /// <summary>
    /// Per-arrow state. index is the arrow's fixed slot in the mesh arrays and is kept as the arrow
    /// is pooled and reused.
    /// </summary>
    private class Arrow
    {
        public int id;  //箭头id
        public int index;   //箭矢索引
        public Vector3 vel; //箭矢速度矢量
        public Vector3 position; //箭矢刷新坐标
        /// <summary>
        /// Offsets from the head and tail points, computed once at launch by AddArrowAvatar and
        /// added each frame by UpdateArrowAvatar.
        /// </summary>
        public Vector3[] vertices = new Vector3[VERTICES_COUNT_PER_ARROW]; //箭矢顶点偏移
        public float length;    //箭矢长度
        public float width; //箭矢宽度
        public float expired_time;  //箭矢对象过时时间
        public float g; //箭矢下降g值
        public float speed; //箭矢的速度值
        public float ground;    //箭落地时的高度坐标
        public float stay_time; //箭在尾部的拖尾时间
        public float arrive_time; //箭到达目标的时间
        public float alive_time; //箭体的存活时间：[0,arrive_time)为升阶段、[arrive_time,无穷)为降阶段

        public Arrow(int id, int index)
        {
            this.id = id;
            this.index = index;
            for (int i = 0; i < VERTICES_COUNT_PER_ARROW; i++)
            {
                vertices[i] = Vector3.zero;
            }
        }

        public override string ToString()
        {
            return index.ToString() + " " + vel.ToString() + " " + position.ToString();
        }
    };

    //创建箭与更新箭Mesh需要的
    private MeshFilter m_kMeshFilter;
    private Mesh m_mesh;
    private Vector3[] m_ArrowVertices;
    private Vector2[] m_ArrowUV;
    private int[] m_ArrowTriangles;
    /// <summary>
    /// Capacity starts at m_init_capacity and then grows by this step, so InitPool(50) yields 50,
    /// then 150, then 250 slots.
    /// </summary>
    private const int m_step_capacity = 100;
    private int m_init_capacity = 200;
    private int m_cur_capacity = 0;     // 当前箭池中箭容量

    /// <summary>
    /// Next slot never handed out. It only grows, because arrows return to the free queues with
    /// their slots rather than releasing them.
    /// </summary>
    private int m_free_index = 0;
    /// <summary>
    /// Indexed by arrow id. A recycled arrow goes back only to the queue of the id it was created
    /// with, because its slot's UVs were written for that id.
    /// </summary>
    private SimpleQueue<Arrow>[] m_free_queue = null;   // 可用队列 - 通过ID区分
    /// <summary>
    /// Kept in launch order; LateUpdate moves landed arrows off the front only.
    /// </summary>
    private SimpleQueue<Arrow> m_using_queue = new SimpleQueue<Arrow>();
    private SimpleQueue<Arrow> m_expired_queue = new SimpleQueue<Arrow>();

    /// <summary>
    /// 箭的初始速度
    /// </summary>
    private Vector3 INIT_VELOCITY = Vector3.zero;
    private Vector3 GROUND_NORMAL_VECTOR = new Vector3(0, 1, 0);
    /// <summary>
    /// Scratch vectors shared by AddArrowAvatar and UpdateArrowAvatar; they carry nothing between
    /// calls.
    /// </summary>
    private Vector3 m_offset_h;
    private Vector3 m_offset_v;
    private Vector3 m_arrow_dir;
    private Vector3 m_arrow_forward;
    private Vector3 m_arrow_backward;

    private Vector3 m_rand_position = Vector3.zero;


    private void init_triangle(int index)
    {
        // Slot index uses triangle entries from index*24 and vertices from index*8; slot 2, for
        // example, fills entries 48-71 with vertex numbers 16-23.
        int shift = TRIANGLES_COUNT_PER_ARROW * VERTICE_PER_TRIANGLE; //三角形数X3
        m_ArrowTriangles[index * shift + 0] = index * VERTICES_COUNT_PER_ARROW + 0;
        m_ArrowTriangles[index * shift + 1] = index * VERTICES_COUNT_PER_ARROW + 1;
        m_ArrowTriangles[index * shift + 2] = index * VERTICES_COUNT_PER_ARROW + 2;

        m_ArrowTriangles[index * shift + 3 + 0] = index * VERTICES_COUNT_PER_ARROW + 0;
        m_ArrowTriangles[index * shift + 3 + 1] = index * VERTICES_COUNT_PER_ARROW + 2;
        m_ArrowTriangles[index * shift + 3 + 2] = index * VERTICES_COUNT_PER_ARROW + 1;

        m_ArrowTriangles[index * shift + 6 + 0] = index * VERTICES_COUNT_PER_ARROW + 1;
        m_ArrowTriangles[index * shift + 6 + 1] = index * VERTICES_COUNT_PER_ARROW + 3;
        m_ArrowTriangles[index * shift + 6 + 2] = index * VERTICES_COUNT_PER_ARROW + 2;

        m_ArrowTriangles[index * shift + 9 + 0] = index * VERTICES_COUNT_PER_ARROW + 1;
        m_ArrowTriangles[index * shift + 9 + 1] = index * VERTICES_COUNT_PER_ARROW + 2;
        m_ArrowTriangles[index * shift + 9 + 2] = index * VERTICES_COUNT_PER_ARROW + 3;

        m_ArrowTriangles[index * shift + 12 + 0] = index * VERTICES_COUNT_PER_ARROW + 5;
        m_ArrowTriangles[index * shift + 12 + 1] = index * VERTICES_COUNT_PER_ARROW + 4;
        m_ArrowTriangles[index * shift + 12 + 2] = index * VERTICES_COUNT_PER_ARROW + 7;

        m_ArrowTriangles[index * shift + 15 + 0] = index * VERTICES_COUNT_PER_ARROW + 5;
        m_ArrowTriangles[index * shift + 15 + 1] = index * VERTICES_COUNT_PER_ARROW + 7;
        m_ArrowTriangles[index * shift + 15 + 2] = index * VERTICES_COUNT_PER_ARROW + 4;

        m_ArrowTriangles[index * shift + 18 + 0] = index * VERTICES_COUNT_PER_ARROW + 4;
        m_ArrowTriangles[index * shift + 18 + 1] = index * VERTICES_COUNT_PER_ARROW + 6;
        m_ArrowTriangles[index * shift + 18 + 2] = index * VERTICES_COUNT_PER_ARROW + 7;

        m_ArrowTriangles[index * shift + 21 + 0] = index * VERTICES_COUNT_PER_ARROW + 4;
        m_ArrowTriangles[index * shift + 21 + 1] = index * VERTICES_COUNT_PER_ARROW + 7;
        m_ArrowTriangles[index * shift + 21 + 2] = index * VERTICES_COUNT_PER_ARROW + 6;
    }
    /// <summary>
    /// Ids above ms_max_id fall back to 0. A pooled arrow of that id is reused when one is
    /// available. Otherwise the next unused slot is taken: the arrays grow by copying when full,
    /// and the new slot's UVs are written. Both paths append the node to the using queue.
    /// </summary>
    private SimpleQueueNode<Arrow> pop_free_arrow(int id)
    {
        // 默认
        if (id > ms_max_id)
        {
            id = 0;
        }
        if (m_free_queue == null || m_free_queue.Length <= ms_max_id)
        {
            // Sized from ms_max_id, and grown, keeping the queues, when AddUV has registered a
            // larger id since.
            Array.Resize(ref m_free_queue, ms_max_id + 1);
        }
        SimpleQueueNode<Arrow> ret = null;
        SimpleQueue<Arrow> free_queue = m_free_queue[id];
        if (free_queue == null)
        {
            free_queue = new SimpleQueue<Arrow>();
            m_free_queue[id] = free_queue;
        }

        if (free_queue.Count > 0)
        {
            ret = free_queue.dequeue();
        }
        else
        {
            // 不够的时候需要动态扩充数组
            if (m_free_index >= m_cur_capacity)
            {
                // The first growth uses m_init_capacity, and each later one adds m_step_capacity.
                int nNewCapacity = (m_cur_capacity == 0) ? m_init_capacity : m_cur_capacity + m_step_capacity;

                Vector3[] tmp_vertices = new Vector3[VERTICES_COUNT_PER_ARROW * nNewCapacity];
                // CopyTo needs the existing arrays, which SingleCalcBound creates with one slot;
                // this is why InitPool must come first.
                m_ArrowVertices.CopyTo(tmp_vertices, 0);
                m_ArrowVertices = tmp_vertices;
                Vector2[] tmp_uvs = new Vector2[UV_COUNT_PER_ARROW * nNewCapacity];
                m_ArrowUV.CopyTo(tmp_uvs, 0);
                m_ArrowUV = tmp_uvs;
                int[] tmp_triangles = new int[TRIANGLES_COUNT_PER_ARROW * VERTICE_PER_TRIANGLE * nNewCapacity];
                m_ArrowTriangles.CopyTo(tmp_triangles, 0);
                m_ArrowTriangles = tmp_triangles;

                // Only the added slots need triangle indices, since the older ones were copied;
                // their vertices start at zero, so their triangles have no area.
                for (int i = m_cur_capacity; i < nNewCapacity; i++)
                {
                    init_triangle(i);
                }
                m_cur_capacity = nNewCapacity;
            }

            // Post-increment: the arrow gets the current free index and the counter moves to the
            // next slot.
            Arrow newArrow = new Arrow(id, m_free_index++);
            _setUV(newArrow.index, id);
            ret = new SimpleQueueNode<Arrow>();
            ret.data = newArrow;
        }
        m_using_queue.enqueue(ret);
        return ret;
    }
    void LateUpdate()
    {
        // Returns early with nothing in flight or trailing, so the mesh is not uploaded again.
        if (m_using_queue.Count == 0 && m_expired_queue.Count == 0)
        {
            return;
        }

        float dt = Time.deltaTime;

        // 先统一更新并隔离使用中的队列[STEP1]
        SimpleQueueNode<Arrow> cur_node = null;
        // Only a run of landed arrows at the front moves to the expired queue. A landed arrow
        // behind one still in flight stays until the arrows ahead have left. Setting expired_time
        // to stay_time starts its trail countdown.
        while ((cur_node = m_using_queue.get_first_node()) != null)
        {
            Arrow cur_arrow = cur_node.data;
            if (cur_arrow.position.y <= cur_arrow.ground) //到达地面
            {
                cur_arrow.expired_time = cur_arrow.stay_time;
                m_using_queue.dequeue();
                m_expired_queue.enqueue(cur_node);
            }
            else
            {
                break;
            }
        }

        // 再统一更新使用中队列的飞箭运动[STEP2]
        while (cur_node != null)
        {
            Arrow cur_arrow = cur_node.data;

            cur_arrow.alive_time += dt;
            if (cur_arrow.position.y > cur_arrow.ground)
            {
                // Gravity triples after arrive_time. With g = 10 and dt = 0.02, vel.y drops 0.2
                // per frame before that point and 0.6 after it.
                if (cur_arrow.alive_time < cur_arrow.arrive_time)
                {
                    cur_arrow.vel.y += -cur_arrow.g * dt;
                }
                else
                {
                    cur_arrow.vel.y += -3.0f * cur_arrow.g * dt; //加速运动
                }

                cur_arrow.position += cur_arrow.vel * dt;
                // Clamping leaves y exactly at ground, so the y <= ground test moves the arrow out
                // of the using queue in the next frame.
                if (cur_arrow.position.y < cur_arrow.ground)
                {
                    cur_arrow.position.y = cur_arrow.ground;
                }

                UpdateArrowAvatar(cur_arrow, cur_arrow.position, cur_arrow.vel, cur_arrow.length, cur_arrow.width);
            }
            cur_node = cur_node.next;
        }

        // 最后统一更新失效队列和拖尾使用中队列[STEP3]
        while ((cur_node = m_expired_queue.get_first_node()) != null)
        {
            Arrow cur_arrow = cur_node.data;
            // An arrow is recycled once its countdown goes below zero. Its geometry is rebuilt at
            // y = -10 before the slot returns to the free queue. The id stored is the one
            // pop_free_arrow used after any fallback to 0, so that queue already exists.
            if (cur_arrow.expired_time < 0.0f)
            {
                //每次清空坐标底部偏移
                cur_arrow.position.y = -10.0f;
                cur_arrow.alive_time = 0.0f;
                UpdateArrowAvatar(cur_arrow, cur_arrow.position, cur_arrow.vel, cur_arrow.length, cur_arrow.width);

                m_expired_queue.dequeue();
                m_free_queue[cur_arrow.id].enqueue(cur_node);
            }
            else
            {
                break;
            }
        }
        // The remaining expired arrows, including those moved this frame, count down their trail
        // time.
        while (cur_node != null)
        {
            Arrow cur_arrow = cur_node.data;
            cur_arrow.expired_time = cur_arrow.expired_time - dt;
            cur_node = cur_node.next;
        }

        // 仅更新一次Mesh
        UpdateMeshData();
    }

    // 箭头的池子
    public void InitPool(int count)
    {
        // count sets the size of the first growth only. A MeshFilter and a MeshRenderer are added
        // to this GameObject, so this runs once per manager. The material is built from the static
        // shader, texture path and render queue.
        m_init_capacity = count;

        GROUND_NORMAL_VECTOR.Normalize();
        m_kMeshFilter = this.gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
		
        m_mesh = m_kMeshFilter.mesh;
		
		meshRenderer.material = new Material(Shader.Find(ms_shader));
        meshRenderer.material.mainTexture = ResourceMgr.SyncLoadTexture(ms_arrow_path);
		meshRenderer.material.renderQueue = ms_render_queue;
		
        // Vertices are computed as world positions, and placing the object at the origin keeps
        // them from being offset.
        this.gameObject.transform.position = new Vector3(0.0f, 0.0f, 0.0f);

        SingleCalcBound();
    }

    private void _setUV(int nArrowIndex, int id)
    {
        // An unregistered id leaves the slot's UVs as they were. Head vertices 0 and 1 take
        // corners 3 and 2, tail vertices take 0 and 1, and the second quad mirrors this. In both
        // quads u runs from pos.x at the tail to pos.x + size.x at the head.
        if (!ms_arrow_infos.ContainsKey(id)) return;
        Vector2[] uvs = ms_arrow_infos[id].uvs;
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 0] = new Vector2(uvs[3].x, uvs[3].y);
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 1] = new Vector2(uvs[2].x, uvs[2].y);
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 2] = new Vector2(uvs[0].x, uvs[0].y);
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 3] = new Vector2(uvs[1].x, uvs[1].y);
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 4] = new Vector2(uvs[2].x, uvs[2].y);
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 5] = new Vector2(uvs[3].x, uvs[3].y);
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 6] = new Vector2(uvs[1].x, uvs[1].y);
        m_ArrowUV[nArrowIndex * UV_COUNT_PER_ARROW + 7] = new Vector2(uvs[0].x, uvs[0].y);
    }
    private void SingleCalcBound()
    {

        // Builds one-slot seed arrays and uploads a box 400 wide and 200 tall. It then zeroes the
        // vertices and uploads again, leaving a single collapsed slot while m_cur_capacity is
        // still 0.
        m_ArrowVertices = new Vector3[VERTICES_COUNT_PER_ARROW];
        m_ArrowVertices[0].Set(200.0f, 0.0f, 200.0f);
        m_ArrowVertices[1].Set(200.0f, 0.0f, -200.0f);
        m_ArrowVertices[2].Set(-200.0f, 0.0f, 200.0f);
        m_ArrowVertices[3].Set(-200.0f, 0.0f, -200.0f);
        m_ArrowVertices[4].Set(200.0f, 200.0f, 200.0f);
        m_ArrowVertices[5].Set(200.0f, 200.0f, -200.0f);
        m_ArrowVertices[6].Set(-200.0f, 200.0f, 200.0f);
        m_ArrowVertices[7].Set(-200.0f, 200.0f, -200.0f);

        m_ArrowUV = new Vector2[UV_COUNT_PER_ARROW];
        // Uses the UVs of the highest registered id; if that id was never registered, the UVs stay
        // zero.
        _setUV(0, ms_max_id);  // 默认UV
        m_ArrowTriangles = new int[TRIANGLES_COUNT_PER_ARROW * VERTICE_PER_TRIANGLE];
        init_triangle(0);

        UpdateMeshData();

        for (int i = 0; i < VERTICES_COUNT_PER_ARROW; i++)
        {
            m_ArrowVertices[i] = Vector3.zero;
        }

        UpdateMeshData();
    }
    private void UpdateMeshData()
    {
        // Vertices are assigned before triangles so that, after the arrays grow, every triangle
        // index points at an existing vertex when Unity checks it.
        m_mesh.vertices = m_ArrowVertices;
        m_mesh.uv = m_ArrowUV;
        m_mesh.triangles = m_ArrowTriangles;
        m_mesh.RecalculateBounds();
    }
    // 增加单个箭的时候
    public void AddArrowAvatar(int id,
        Vector3 start_position,
        Vector3 end_position,
        float arrow_speed,
        float arrow_g)
    {
        // 1、随机出发点偏移
        m_rand_position.x = UnityEngine.Random.Range(-1.0f, 1.0f);
        m_rand_position.z = UnityEngine.Random.Range(-1.0f, 1.0f);
        start_position += m_rand_position;

        // 2、随机箭落点偏移
        m_rand_position.x = UnityEngine.Random.Range(-2.0f, 2.0f);
        m_rand_position.z = UnityEngine.Random.Range(-4.0f, 4.0f);
        end_position += m_rand_position;

        var node = pop_free_arrow(id);
        if (node == null) return;
        Arrow new_arrow = node.data;

        var vel = end_position - start_position;
        var distance = vel.magnitude;
        vel.Normalize();

        new_arrow.g = arrow_g;
        new_arrow.speed = arrow_speed;
        float arriveTime = distance / new_arrow.speed;
        new_arrow.arrive_time = arriveTime;
        INIT_VELOCITY.y = new_arrow.g * arriveTime / 2;
        new_arrow.vel = vel * new_arrow.speed + INIT_VELOCITY;
        new_arrow.position = start_position;

        ArrowInfo info;
        if (!ms_arrow_infos.TryGetValue(id, out info) || info == null) return;
        float len = info.shape.x;
        float wid = info.shape.y;
        new_arrow.length = len;
        new_arrow.width = wid;
        new_arrow.ground = info.ground;
        new_arrow.stay_time = info.stay_time;
        new_arrow.alive_time = 0.0f;

        // Side offset h = cross(dir, up) * wid and vertical offset v = cross(h, dir) * wid, both
        // perpendicular to the flight line. A level arrow with len 2 and wid 0.1 gets |h| = 0.2
        // and |v| = 0.04. Both are fixed at launch, so the quads keep this orientation while the
        // head and tail follow the velocity.
        m_arrow_dir = new_arrow.vel.normalized * len;
        m_offset_h = Vector3.Cross(m_arrow_dir, GROUND_NORMAL_VECTOR);
        m_offset_h *= wid;
        m_offset_v = Vector3.Cross(m_offset_h, m_arrow_dir);
        m_offset_v *= wid;
        new_arrow.vertices[0] = m_offset_h;
        new_arrow.vertices[1] = -m_offset_h;
        new_arrow.vertices[2] = m_offset_h;
        new_arrow.vertices[3] = -m_offset_h;
        new_arrow.vertices[4] = m_offset_v;
        new_arrow.vertices[5] = -m_offset_v;
        new_arrow.vertices[6] = m_offset_v;
        new_arrow.vertices[7] = -m_offset_v;
    }
    private void UpdateArrowAvatar(Arrow a, Vector3 kPosition, Vector3 kVel, float arrowLength, float arrowWidth)
    {
        int nArrowIndex = a.index;

        // Head and tail sit length ahead of and behind the position along the current velocity, so
        // a drawn arrow spans 2*length. The slot is written here but reaches the GPU only through
        // UpdateMeshData.
        m_arrow_dir = kVel.normalized * arrowLength;
        m_arrow_forward = kPosition + m_arrow_dir;
        m_arrow_backward = kPosition - m_arrow_dir;

        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 0] = m_arrow_forward + a.vertices[0];
        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 1] = m_arrow_forward + a.vertices[1];
        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 2] = m_arrow_backward + a.vertices[2];
        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 3] = m_arrow_backward + a.vertices[3];
        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 4] = m_arrow_forward + a.vertices[4];
        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 5] = m_arrow_forward + a.vertices[5];
        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 6] = m_arrow_backward + a.vertices[6];
        m_ArrowVertices[nArrowIndex * VERTICES_COUNT_PER_ARROW + 7] = m_arrow_backward + a.vertices[7];
    }
    public void Pause()
    {
        // Deactivating the GameObject stops LateUpdate, so arrows freeze in place until Resume.
        this.gameObject.SetActive(false);
    }
    public void Resume()
    {
        this.gameObject.SetActive(true);
    }
};
}
