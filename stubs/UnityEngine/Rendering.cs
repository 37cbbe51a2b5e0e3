// Stand-in for the Unity engine's rendering data (UnityEngine, UnityEngine.Rendering): meshes,
// renderers, materials, shaders and textures are kept as plain data; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage
    {
        Off,
        BlendProbes,
    }

    public enum ReflectionProbeUsage
    {
        Off,
        BlendProbes,
    }
}

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 min;
        public Vector3 max;
    }

    /// <summary>
    /// As in Unity, the arrays are copied in and out.
    /// </summary>
    public class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0];
        private int[] m_triangles = new int[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = (Vector2[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            set { m_triangles = (int[])value.Clone(); }
        }

        public Bounds bounds { get; private set; }

        public void RecalculateBounds()
        {
            Bounds b = new Bounds();
            for (int i = 0; i < m_vertices.Length; i++)
            {
                Vector3 v = m_vertices[i];
                b.min = i == 0 ? v : new Vector3(System.Math.Min(b.min.x, v.x), System.Math.Min(b.min.y, v.y), System.Math.Min(b.min.z, v.z));
                b.max = i == 0 ? v : new Vector3(System.Math.Max(b.max.x, v.x), System.Math.Max(b.max.y, v.y), System.Math.Max(b.max.z, v.z));
            }
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_mesh;

        public Mesh mesh
        {
            get
            {
                // Unity's mesh getter hands back a duplicate of a shared mesh for this filter
                // alone, but here it returns the very mesh that sharedMesh gives, so edits reach
                // every filter sharing it.
                if (m_mesh == null)
                {
                    m_mesh = new Mesh();
                }
                return m_mesh;
            }
            set { m_mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Reading material gives the shared material itself, unlike Unity, whose getter makes a
        /// copy for this renderer on first access, so changes here also affect other renderers
        /// using it.
        /// </summary>
        public Material material { get; set; }

        public Material sharedMaterial
        {
            get { return material; }
            set { material = value; }
        }

        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;

        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum LineTextureMode
    {
        Stretch,
        Tile,
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public LineTextureMode textureMode { get; set; }

        public int positionCount
        {
            get { return m_positions.Length; }
            set { System.Array.Resize(ref m_positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, m_positions, System.Math.Min(positions.Length, m_positions.Length));
        }

        public Vector3 GetPosition(int index)
        {
            return m_positions[index];
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Any name gives a new shader, unlike Unity, which returns null for a shader it cannot
            // find.
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector2> m_textureScales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        public int renderQueue { get; set; } = 2000;

        public void SetTextureScale(string name, Vector2 scale)
        {
            m_textureScales[name] = scale;
        }
    }
}
