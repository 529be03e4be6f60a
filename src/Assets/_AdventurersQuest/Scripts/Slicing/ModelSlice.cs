/*
 * Cuts a mesh with a plane placed along Axis at a fraction of the mesh's bounds, in two ways.
 * GetPart rebuilds one side as a new GameObject: it marks the vertices on the discarded side,
 * copies whole triangles on the kept side, and clips straddling triangles by casting rays along
 * their edges to the plane, appending the crossing points as new vertices. GetOutline walks the
 * same triangles but only records where edges cross the plane, returning those points, their
 * normals and index pairs linking the two crossings of each triangle. Both methods derive the
 * plane from mesh, Axis and Percentage in the same way.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Slicing
{
	/// <summary>
	/// mesh must be assigned before either method is called, and only submesh 0 of it is read.
	/// </summary>
	public class ModelSlice
	{
		public Mesh mesh;

		/// <summary>
		/// A value of 0.5 cuts through the centre of the bounds; for a unit Axis, 0 and 1 reach the
		/// opposite faces of the bounds.
		/// </summary>
		public float Percentage = 0.5f;
		public Vector3 Axis = new Vector3(0, 1, 0);
		/// <summary>
		/// Only GetOutline reads this; it merges crossing points that lie closer than 0.01.
		/// </summary>
		public bool Smoothing = true;
		
		/// <summary>
		/// Returns a new GameObject at the origin holding the part of mesh on the positive side of
		/// the plane, or on the negative side when otherhalf is true. Vertices stay in the mesh's
		/// local space.
		/// </summary>
		public GameObject GetPart(bool otherhalf = false)
		{
			int[] triangles = mesh.GetTriangles(0);
            Vector3[] verts = mesh.vertices;

            Outline O = new Outline();

            Bounds bounds = mesh.bounds;

            Vector3 p = bounds.center;
            float dist = Percentage-0.5f;

            Debug.Log("Object Is " + bounds.size + " centered @ " + bounds.center);

			// Axis scales the bounds size per component. Example: centre (0,1,0), size (2,4,2),
			// Axis (0,1,0), Percentage 0.75 give offset (0,4,0), p = (0,1,0) + (0,4,0)*0.25 =
			// (0,2,0), and OffsetLength = |(0,1,0)| = 1.
			Vector3 offset = new Vector3(Axis.x * bounds.size.x, Axis.y * bounds.size.y, Axis.z * bounds.size.z);
            p += offset * (Percentage -0.5f);
            O.OffsetLength = (offset * (1 - Percentage)).magnitude;

            Debug.Log("Cutting Normal: " + Axis + " at " + p);
			Plane cutplane = new Plane(Axis, p);
			Debug.Log("Cutting Model Along Knife Edge @ " + cutplane.normal + ", " + cutplane.distance);

			// Marked vertices are the ones removed, since a triangle with all three corners marked
			// is dropped below. GetSide is true on the side the normal points to, so with
			// otherhalf false the negative side is marked.
			bool[] KeepNodes = new bool[verts.Length];
			int len = verts.Length;
			for(int x = 0 ; x < len ; ++x)
			{
				if (cutplane.GetSide(verts[x]) == otherhalf)
				{
					KeepNodes[x] = true;
                }
            }
            int count = 0;
            foreach (Vector3 v in verts)
                count++;

            // VColors must grow in step with NewVertices, because SetColors needs one colour per
            // vertex, and every branch below adds one of each. IndexMap maps a source vertex index
            // to its index in NewVertices, so an unclipped vertex shared by several triangles is
            // written once.
            List<Color> VColors = new List<Color>();
            List<int> ExtraVerts = new List<int>();
            Dictionary<int, int> IndexMap = new Dictionary<int, int>();
			
			List<Vector3> NewVertices = new List<Vector3>();
			List<int> NewTriangles = new List<int>();

			for(int x = 0, len2 = triangles.Length ; x < len2 ; x+=3)
			{
				int a = triangles[x];
				int b = triangles[x+1];
				int c = triangles[x+2];

                int corners = 0;

				if (KeepNodes[a]) corners++;
				if (KeepNodes[b]) corners++;
				if (KeepNodes[c]) corners++;

				if (corners == 3)
					continue;// Skip this entire triangle.
				// corners counts the removed corners of the triangle. The red channel of each
				// added vertex records which case produced it: 0 for whole triangles, 1 when two
				// corners are removed, and 0.5 when one is removed.
				switch(corners)
				{
					case 0:
					{
						// All verts are intact;

						float color = (float)corners/3f;

						if (!IndexMap.ContainsKey(a))
						{
							NewVertices.Add(verts[a]);
							VColors.Add(new Color(color, 0, 0, 1));
							IndexMap.Add(a, NewVertices.Count-1);
						}

						if (!IndexMap.ContainsKey(b))
						{
							NewVertices.Add(verts[b]);
							VColors.Add(new Color(color, 0, 0, 1));
							IndexMap.Add(b, NewVertices.Count-1);
						}

						if (!IndexMap.ContainsKey(c))
						{
							NewVertices.Add(verts[c]);
							VColors.Add(new Color(color, 0, 0, 1));
							IndexMap.Add(c, NewVertices.Count-1);
						}

						NewTriangles.Add(IndexMap[a]);
						NewTriangles.Add(IndexMap[b]);
						NewTriangles.Add(IndexMap[c]);
					}break;
					case 2:
					{
						// Two verts are outside;

						int baseVert = a;
						int oneVert = b;
						int twoVert = c;

						// Rotates the corners so that baseVert is the one surviving corner while
						// keeping the cyclic order a, b, c, which preserves the triangle's
						// winding.
						if (!KeepNodes[b])
						{ baseVert = b; oneVert = c; twoVert = a;}
						if (!KeepNodes[c])
						{ baseVert = c; oneVert = a; twoVert = b;}

						float mag=0;
						// The ray starts at the survivor and points away from the removed corner,
						// so Raycast finds the plane behind it and reports a negative distance.
						// Subtracting normal*|mag| then walks back toward oneVert onto the edge.
						// If the distance is 0, as for an edge parallel to the plane, the new
						// vertex stays at Vector3.zero.
						Vector3 normal = (verts[baseVert] - verts[oneVert]).normalized;
						bool Visible = cutplane.Raycast(new Ray(verts[baseVert], normal), out mag);
						Vector3 NewVertexOne = Vector3.zero;
						if (mag != 0) 
							NewVertexOne = verts[baseVert] - (normal * Mathf.Abs(mag));

						normal = (verts[baseVert] - verts[twoVert]).normalized;
						Visible = cutplane.Raycast(new Ray(verts[baseVert], normal), out mag);
						Vector3 NewVertexTwo = Vector3.zero;
						if (mag != 0) 
							NewVertexTwo = verts[baseVert] - (normal * Mathf.Abs(mag));

						if (!IndexMap.ContainsKey(baseVert))
						{
							NewVertices.Add(verts[baseVert]);
							VColors.Add(new Color(1, 0, 0, 1));
							IndexMap.Add(baseVert, NewVertices.Count-1);
						}

						// oneVert and twoVert are removed corners, and removed corners never enter
						// IndexMap in this method. So both checks always pass, and each clipped
						// triangle appends its own two crossing points, which is why Count-2 and
						// Count-1 below are the right indices.
						if (!IndexMap.ContainsKey(oneVert))
						{
							VColors.Add(new Color(1, 0, 0, 1));
							NewVertices.Add(NewVertexOne);
							ExtraVerts.Add(NewVertices.Count-1);
						}

						if (!IndexMap.ContainsKey(twoVert))
						{
							VColors.Add(new Color(1, 0, 0, 1));
							NewVertices.Add(NewVertexTwo);
							ExtraVerts.Add(NewVertices.Count-1);
						}
							
						// The resulting triangle is the survivor, then the crossing toward
						// oneVert, then the crossing toward twoVert, in the rotated order.
						NewTriangles.Add(IndexMap[baseVert]);
						NewTriangles.Add(NewVertices.Count-2);
						NewTriangles.Add(NewVertices.Count-1);
					}break;
					case 1:
					{
						// One vert is outside;

						int baseVert = a;
						int oneVert = b;
						int twoVert = c;

						// Here the rotation makes baseVert the single removed corner, leaving
						// oneVert and twoVert as the two survivors.
						if (KeepNodes[b])
						{ baseVert = b; oneVert = c; twoVert = a;}
						if (KeepNodes[c])
						{ baseVert = c; oneVert = a; twoVert = b;}

						float mag=0;
						// Each ray starts at a survivor and points away from baseVert, so the same
						// negative-distance step back lands on that survivor's edge toward the
						// removed corner.
						Vector3 normal = (verts[oneVert] - verts[baseVert]).normalized;
						bool Visible = cutplane.Raycast(new Ray(verts[oneVert], normal), out mag);
						Vector3 NewVertexOne = Vector3.zero;
						if (mag != 0) 
							NewVertexOne = verts[oneVert] - (normal * Mathf.Abs(mag));

						normal = (verts[twoVert] - verts[baseVert]).normalized;
						Visible = cutplane.Raycast(new Ray(verts[twoVert], normal), out mag);
						Vector3 NewVertexTwo = Vector3.zero;
						if (mag != 0) 
							NewVertexTwo = verts[twoVert] - (normal * Mathf.Abs(mag));

						// A survivor reuses its existing index when an earlier triangle already
						// copied it, while the two crossing points are always appended fresh.
						int ID_1 = 0;
						if (!IndexMap.ContainsKey(oneVert))
						{
							VColors.Add(new Color(0.5f, 0, 0, 1));
							NewVertices.Add(verts[oneVert]);
							ID_1 = NewVertices.Count-1;
							IndexMap.Add(oneVert, NewVertices.Count-1);
						}
						else
						{
							ID_1 = IndexMap[oneVert];
						}

						int ID_2; 
						if (!IndexMap.ContainsKey(twoVert))
						{
							VColors.Add(new Color(0.5f, 0, 0, 1));
							NewVertices.Add(verts[twoVert]);
							IndexMap.Add(twoVert, NewVertices.Count-1);
							ID_2 = NewVertices.Count-1;
						}
						else
						{
							ID_2 = IndexMap[twoVert];
						}

						VColors.Add(new Color(0.5f, 0, 0, 1));
						NewVertices.Add(NewVertexOne);
						int ID3 = NewVertices.Count-1;
						ExtraVerts.Add(ID3);

						VColors.Add(new Color(0.5f, 0, 0, 1));
						NewVertices.Add(NewVertexTwo);
						int ID4 = NewVertices.Count-1;
						ExtraVerts.Add(ID4);

						
                        // The four points form a quad (crossing one, oneVert, twoVert, crossing
                        // two). It is split here into two triangles that share the diagonal from
                        // ID3 to ID_2.
                        NewTriangles.Add(ID3);
						NewTriangles.Add(ID_1);
						NewTriangles.Add(ID_2);

						NewTriangles.Add(ID4);
						NewTriangles.Add(ID3);
						NewTriangles.Add(ID_2);
					}break;
					default:
					break;
				}
			}

            List<Vector3> HolePoints = new List<Vector3>();

            foreach (Vector3 e in HolePoints)
            {
                NewVertices.Add(e);
                VColors.Add(Color.black);
            }

            GameObject obj = new GameObject();
			Mesh m = new Mesh();
			m.SetVertices(NewVertices);
			m.SetTriangles(NewTriangles, 0);
            m.SetColors(VColors);

            m.RecalculateBounds();
            // Crossing vertices belong to a single triangle each, so their normals come from that
            // triangle alone, while shared survivors get averaged normals.
            m.RecalculateNormals();
            m.name = "Sliced Mesh";

            MeshFilter mf = obj.AddComponent<MeshFilter>();
            mf.sharedMesh = m;
            MeshRenderer ms = obj.AddComponent<MeshRenderer>();

            return obj;
		}

        /// <summary>
        /// Records where the mesh's triangle edges cross the cut plane, regardless of which half
        /// GetPart keeps. Vectors and Normals run in parallel, and each entry of Edges pairs
        /// indices into Vectors for one crossed triangle.
        /// </summary>
        public Outline GetOutline()
        {
            List<Vector3> NewVertices = new List<Vector3>();
            List<Vector2> edges = new List<Vector2>();
            List<Vector3> NewNormals = new List<Vector3>();


            Outline O = new Outline();

            Bounds bounds = mesh.bounds;

            Vector3 p = bounds.center;
            float dist = Percentage - 0.5f;

            // This repeats the plane construction in GetPart; the two must stay in step for the
            // outline to sit on the cut.
            Vector3 offset = new Vector3(Axis.x * bounds.size.x, Axis.y * bounds.size.y, Axis.z * bounds.size.z);
            p += offset * (Percentage - 0.5f);
            O.OffsetLength = (offset * (1 - Percentage)).magnitude;

            Plane cutplane = new Plane(Axis, p);


            int[] triangles = mesh.GetTriangles(0);
            Vector3[] verts = mesh.vertices;
            Vector3[] normals = mesh.normals;


           int Total = 0;
           int CutTris = 0;
           int UntouchedTris = 0;
           int KeptTris = 0;

            for (int x = 0; x < triangles.Length; x += 3)
            {
                

                int a = triangles[x];
                int b = triangles[x + 1];
                int c = triangles[x + 2];
                
                bool p1 = cutplane.GetSide(verts[a]);
                bool p2 = cutplane.GetSide(verts[b]);
                bool p3 = cutplane.GetSide(verts[c]);

                Total++;

                int cuts = 0;

                // With three booleans, the number of differing pairs is 0 when all corners lie on
                // one side and 2 when the plane separates one corner from the other two, so
                // crossed triangles reach the default branch.
                if (p1 != p2)
                    cuts++;
                if (p2 != p3)
                    cuts++;
                if (p3 != p1)
                    cuts++;

                
               switch (cuts)
                {
                    case 0:
                        KeptTris++;
                        break;

                    case 3:
                        UntouchedTris++;
                        break;

                    default:
                        int edgeone = -1;
                        int edgetwo = -1;

                        CutTris++;

                        // The crossing lies between a and b, so the ray from a toward b normally
                        // hits it ahead at a positive distance. If Raycast reports the hit behind
                        // instead (false with a negative distance), the sign is flipped so the
                        // step still runs toward b. A zero distance adds no point and leaves this
                        // end at -1.
                        if (p1 != p2)
                        {
                            int vert = -1;
                            float mag = 0;
                            Vector3 normal = (verts[b] - verts[a]).normalized;
                            bool Visible = cutplane.Raycast(new Ray(verts[a], normal), out mag);
                            if (mag != 0)
                            {
                                if (!Visible) mag = -mag;

                                Vector3 NewVertexOne = verts[a] + normal * mag;
                                // Reusing any earlier point within 0.01 lets neighbouring
                                // triangles that share a cut edge share one outline point, so
                                // their edge pairs link into a chain. Each search scans every
                                // stored point.
                                if (Smoothing)
                                {
                                    for (int z = 0; z < NewVertices.Count; z++)
                                    {
                                        if ((NewVertices[z] - NewVertexOne).magnitude < 0.01f)
                                        {
                                            vert = z;
                                            break;
                                        }
                                    }
                                }
                                
                                // The stored normal is that of the ray's start vertex, which keeps
                                // NewNormals index-aligned with NewVertices.
                                if (vert == -1) // no close vert was found, new one created
                                { NewVertices.Add(NewVertexOne); NewNormals.Add(normals[a]); vert = NewVertices.Count - 1; }
                            }

                            if (vert != -1) { edgeone = vert; }
                        }

                        if (p1 != p3)
                        {
                            int vert = -1;
                            float mag = 0;
                            Vector3 normal = (verts[c] - verts[a]).normalized;
                            bool Visible = cutplane.Raycast(new Ray(verts[a], normal), out mag);
                            if (mag != 0)
                            {
                                if (!Visible) mag = -mag;

                                Vector3 NewVertexTwo = verts[a] + normal * mag;

                                if (Smoothing)
                                {
                                    for (int z = 0; z < NewVertices.Count; z++)
                                    {
                                        if ((NewVertices[z] - NewVertexTwo).magnitude < 0.01f)
                                        {
                                            vert = z;
                                            break;
                                        }
                                    }
                                }
                                
                                if (vert == -1) // no close vert was found, new one created
                                { NewVertices.Add(NewVertexTwo); NewNormals.Add(normals[a]); vert = NewVertices.Count - 1; }
                            }

                            // Crossings are taken in edge order a-b, a-c, b-c: the first one found
                            // fills edgeone and the next fills edgetwo.
                            if (vert != -1) { if (edgeone == -1) { edgeone = vert; }else { edgetwo = vert; } }

                            
                        }

                        if (p2 != p3)
                        {
                            int vert = -1;
                            float mag = 0;
                            Vector3 normal = (verts[c] - verts[b]).normalized;
                            bool Visible = cutplane.Raycast(new Ray(verts[b], normal), out mag);
                            if (mag != 0)
                            {
                                if (!Visible) mag = -mag;

                                Vector3 NewVertexThree = verts[b] + normal * mag;
                                if (Smoothing)

                                {
                                    for (int z = 0; z < NewVertices.Count; z++)
                                    {
                                        if ((NewVertices[z] - NewVertexThree).magnitude < 0.01f)
                                        {
                                            vert = z;
                                            break;
                                        }
                                    }
                                }
                                
                                if (vert == -1)  // no close vert was found, new one created
                                { NewVertices.Add(NewVertexThree); NewNormals.Add(normals[b]);  vert = NewVertices.Count - 1; }
                            }

                            if (vert != -1) { if (edgeone == -1) { edgeone = vert; } else { edgetwo = vert; } }
                        }
                        // The pair is stored as (second, first), with the indices held as floats.
                        // For a triangle with a alone on one side, the a-b crossing is edgeone and
                        // the a-c crossing is edgetwo, giving (ac, ab). An end stays -1 when its
                        // crossing was skipped.
                        edges.Add(new Vector2(edgetwo, edgeone));

                        break;
                }
            }
            Debug.Log("Tris: " + Total + ", Cut " + CutTris + ", Skipped " + UntouchedTris + ", Kept " + KeptTris);
            // Vectors and Normals have equal length, because every appended point adds exactly one
            // normal.
            O.Edges = edges.ToArray();
            O.Vectors = NewVertices.ToArray();
            O.Normals = NewNormals.ToArray();
            return O;
        }
	}
}
