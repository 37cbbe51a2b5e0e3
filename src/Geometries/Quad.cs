/*
 * Builds a unit square on the X-Z plane from (0,0,0) to (1,0,1), with UVs equal to its x and z,
 * and can wrap it in a new GameObject with a MeshFilter and a MeshRenderer.
 */
using UnityEngine;

namespace Geometries
{
	/// <summary>
	/// on the X-Z face
	/// </summary>
	class Quad
	{
		public Quad()
		{

		}
        public static GameObject CreateQuadObject(Material mtl = null)
		{
			GameObject obj = new GameObject();

			Mesh mesh = CreateQuadMesh();

			MeshFilter mf = obj.AddComponent<MeshFilter>();
			mf.mesh = mesh;
			MeshRenderer mr = obj.AddComponent<MeshRenderer>();
			// mtl is assigned as a shared material, and a null argument leaves the renderer
			// without one.
			mr.sharedMaterial = mtl;

			return obj;
		}
        public static Mesh CreateQuadMesh()
		{
			// Create the new mesh
			Mesh mesh = new Mesh( );
			
			// Setup vertices for the specified parameters
			Vector3[] vertices = new Vector3[ 4 ];
			
			vertices[ 0 ] = Vector3.zero;
			vertices[ 1 ] = new Vector3( 1f, 0, 0 );
			vertices[ 2 ] = new Vector3( 1f, 0, 1f );
			vertices[ 3 ] = new Vector3( 0, 0, 1f );
			
			Vector2[ ] texCoords = new Vector2[ 4 ];
			
			texCoords[ 0 ] = Vector2.zero;
			texCoords[ 1 ] = new Vector2( 1f, 0 );
			texCoords[ 2 ] = Vector2.one;
			texCoords[ 3 ] = new Vector2( 0, 1f );
			
			int[] indices = new int[ 6 ];
			// Triangles 0,3,2 and 0,2,1 wind clockwise seen from +Y, so the face shows from above
			// under Unity's default back-face culling.
			indices[0] = 0;
            indices[1] = 3;
            indices[2] = 2;
            indices[3] = 0;
            indices[4] = 2;
            indices[5] = 1;
			
			mesh.vertices = vertices;
			mesh.uv = texCoords;
			mesh.triangles = indices;
			return mesh;
		}
	}
}
