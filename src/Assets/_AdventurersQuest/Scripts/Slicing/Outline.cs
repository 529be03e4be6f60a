/*
 * A plain data holder: an offset length plus arrays of 2D edges, 3D vectors and normals.
 */
using UnityEngine;

namespace Slicing
{
	public class Outline
	{
		public float OffsetLength;
		public Vector2[] Edges;
		public Vector3[] Vectors;
		public Vector3[] Normals;
	}
}
