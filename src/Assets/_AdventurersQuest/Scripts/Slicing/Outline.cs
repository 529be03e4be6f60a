using UnityEngine;

namespace Slicing
{
	// The edge loop where a ModelSlice cuts a mesh.
	public class Outline
	{
		public float OffsetLength;
		public Vector2[] Edges;
		public Vector3[] Vectors;
		public Vector3[] Normals;
	}
}
