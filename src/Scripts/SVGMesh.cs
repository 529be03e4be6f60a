/*
 * Builds a flat Unity mesh from a subset of SVG. SVGToMesh reads a file at start and hands its
 * text to SVGMesh.FromText, which walks the direct children of the top-level svg element. Lines,
 * ellipses, polylines and filled paths become coloured vertices and triangles in the XZ plane,
 * with SVG y mapped to z; text elements become child TextMesh objects. Filled outlines are split
 * into triangles by Triangulator, an ear-clipping routine over one simple polygon. Verts and Cols
 * grow in lockstep so each vertex has one colour, and each shape records Verts.Count before adding
 * points so its triangle indices point at its own vertices.
 */
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
public class SVGToMesh : MonoBehaviour
{
    public Material Mat;
	public Material TextMat;
	public string FileName = string.Empty;

	// Use this for initialization
	void Start ()
    {
		// FileName is opened as a path on disk; a relative path resolves against the process
		// working directory.
		string text = new StreamReader(FileName).ReadToEnd();

		SVGMesh svg = new SVGMesh();
		svg.TextMaterial = TextMat;
		svg.FromText(gameObject,text);
		// This runs after FromText, which adds a MeshRenderer when the object lacks one, so the
		// lookup then finds it.
		gameObject.GetComponent<MeshRenderer>().material = Mat;
	}

    // Update is called once per frame
    void Update()
    {

    }
}

public class SVGMesh
{
	public Material TextMaterial;

	public Color ParseColour(string S)
	{
		if (S == "none") return new Color(1,1,1,0);
		if (S == "transparent") return new Color(1, 1, 1, 0);

		try
		{
			// Only the rgba(r,g,b,a) form is understood, with r, g and b as integers 0 to 255 and
			// a as a float; for example rgba(255,128,0,0.5) gives (1, 0.502, 0, 0.5). Hex, named
			// and rgb() colours fall through to black.
			if (S.Length > 6 && S.Substring(0, 5) == "rgba(")
			{
				string Val = S.Substring(5).Trim();
				if (Val[Val.Length - 1] == ')') Val = Val.Substring(0, Val.Length - 1);

				string[] RGB = Val.Split(',');

				Color C = new Color(int.Parse(RGB[0]) / 255.0f, int.Parse(RGB[1]) / 255.0f, int.Parse(RGB[2]) / 255.0f, float.Parse(RGB[3]));

				// Equal-channel greys of roughly 51 to 68 become white with the same alpha;
				// rgba(60,60,60,1) has channels of about 0.235 and so becomes opaque white.
				if (C.r == C.g && C.r == C.b && C.r >= 0.2f && C.r < 0.27f) return new Color(1, 1, 1, C.a);
				return C;
			}
		}
		catch
		{
			// Any parse error or missing component, such as rgba(1,2,3), gives opaque white rather
			// than black.
			return Color.white;
		}

		return Color.black;
	}

	/// <summary>
	/// Parses Svg, appends geometry for each supported element, adds text objects as children of G,
	/// then gives G a new shared mesh. The result is always false.
	/// </summary>
	public bool FromText(GameObject G, string Svg)
    {
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Svg);

		List<Vector3> Verts = new List<Vector3>();
		List<int> Tris = new List<int>();
		List<Color> Cols = new List<Color>();
		// Only top-level nodes named svg are read, and only their direct children, so shapes
		// nested inside groups are not reached.
		foreach (XmlNode node in doc.ChildNodes)
		{
			// Lines and polylines are offset by Thickness on each side, so the drawn width is
			// twice this; it is never read from the document.
			float Thickness = 1.0f;
			Color Outline = new Color(1, 1, 1, 1);
			Color Fill = new Color(1, 1, 1, 0);

			if (node.Name == "svg")
			{
				foreach (XmlNode N in node.ChildNodes)
				{
					// Colours are reset per element so one shape's fill or stroke never carries
					// into the next; the default is an opaque white stroke and no fill.
					Outline = new Color(1, 1, 1, 1);
					Fill = new Color(1, 1, 1, 0);

					Dictionary<string, string> NodeAttribs = new Dictionary<string, string>();
					if (N.Attributes != null)
					{
						foreach (XmlNode Node in N.Attributes)
						{
							NodeAttribs.Add(Node.Name, Node.Value);
						}
					}

					if (NodeAttribs.ContainsKey("style"))
					{
						// Declarations inside style override attributes of the same name. Each
						// declaration keeps only the text between its first and second colon.
						string[] Split_A = NodeAttribs["style"].Split(new char[] { ';' });

						foreach (string s in Split_A)
						{
							string[] Split_B = s.Trim().Split(new char[] { ':' });

							if (Split_B.Length > 1)
							{
								NodeAttribs[Split_B[0].Trim()] = Split_B[1].Trim();
							}
						}
					}

					if (NodeAttribs.ContainsKey("fill"))
					{
						Fill = ParseColour(NodeAttribs["fill"]);
					}

					if (NodeAttribs.ContainsKey("stroke"))
					{
						Outline = ParseColour(NodeAttribs["stroke"]);
					}

					if (N.Name == "line")
					{
						Color Col = Outline;

						Vector2 val1 = new Vector2();
						val1.x = float.Parse(NodeAttribs["x1"]);
						val1.y = float.Parse(NodeAttribs["y1"]);

						Vector2 val2 = new Vector2();
						val2.x = float.Parse(NodeAttribs["x2"]);
						val2.y = float.Parse(NodeAttribs["y2"]);

						Vector2 norm = new Vector2();
						norm.x = val1.x - val2.x;
						norm.y = val1.y - val2.y;

						Vector2 WD = new Vector2();
						// WD is the segment direction turned 90 degrees; for (0,0) to (10,0), norm
						// is (-10,0) and WD becomes (0,-1), so the quad's corners sit at y = 1 and
						// y = -1 around the segment.
						WD.x = -norm.y;
						WD.y = norm.x;
						WD.Normalize();

						WD *= Thickness;

						float H = 0.0f;

						int Ind = Verts.Count;

						Verts.Add(new Vector3(val1.x + WD.x, H, val1.y + WD.y));
						Cols.Add(Col);

						Verts.Add(new Vector3(val1.x - WD.x, H, val1.y - WD.y));
						Cols.Add(Col);

						Verts.Add(new Vector3(val2.x + WD.x, H, val2.y + WD.y));
						Cols.Add(Col);

						Verts.Add(new Vector3(val2.x - WD.x, H, val2.y - WD.y));
						Cols.Add(Col);

						// The quad is split along the diagonal from the second vertex at val1 to
						// the first vertex at val2.
						Tris.Add(Ind);
						Tris.Add(Ind + 1);
						Tris.Add(Ind + 2);

						Tris.Add(Ind + 1);
						Tris.Add(Ind + 3);
						Tris.Add(Ind + 2);
					}

					if (N.Name == "ellipse")
					{
						Color Col = Outline;
						bool Filled = false;
						// With a visible stroke the ellipse is drawn as a ring in the stroke
						// colour; with an invisible stroke it is drawn solid in the fill colour.
						if (Col.a == 0) { Filled = true; Col = Fill; }

						Vector2 center = new Vector2();
						center.x = float.Parse(NodeAttribs["cx"]);
						center.y = float.Parse(NodeAttribs["cy"]);

						Vector2 radius = new Vector2();
						radius.x = float.Parse(NodeAttribs["rx"]);
						radius.y = float.Parse(NodeAttribs["ry"]);

						string TXT = string.Empty;
						XmlNode Item = N.Attributes.GetNamedItem("transform");
						if (Item != null) TXT = Item.Value;

						float rotate = 0.0f;

						// Only the first argument of the first rotate( in transform is used, in
						// degrees, and it is negated; other transforms such as translate are
						// ignored, and an unparsable angle leaves 0.
						int Rin = TXT.IndexOf("rotate(");
						if (Rin != -1)
						{
							int start = TXT.IndexOf("(", Rin);
							int end = TXT.IndexOfAny(new char[] { ',', ' ', ')' }, start + 1);

							start++;

							string Vstr = TXT.Substring(start, end - start);

							try
							{
								rotate = -float.Parse(Vstr);
							}
							catch
							{

							}
						}

						int ind = Verts.Count;

						var Point = new Vector3(center.x, 0, center.y);

						List<Vector2> FillList = new List<Vector2>();

						// step is 18 degrees, so the loop samples 0, 18, ..., 342: twenty points,
						// since 360 fails the < 359 test.
						float step = 5.0f * 360.0f / 100.0f;
						for (float i = 0; i < 359; i += step)
						{
							// The unit point is turned by the sample angle about Y, scaled by rx
							// along X and ry along Z, then turned by the ellipse rotation; the
							// centre is added afterwards.
							var world = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, rotate, 0), Vector3.one) *
								Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(radius.x, 1, radius.y)) *
													Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, i, 0), Vector3.one);

							var W = world.MultiplyPoint(new Vector3(1, 0, 0)) + Point;

							Verts.Add(W);
							Cols.Add(Col);

							if (!Filled)
							{
								// For a ring, an inner point at 0.75 of the radius follows each
								// rim point, so vertices alternate outer, inner from ind onward.
								W = world.MultiplyPoint(new Vector3(0.75f, 0, 0)) + Point;

								Verts.Add(W);
								Cols.Add(Col);
							}

							FillList.Add(new Vector2(W.x, W.z));
						}

						if (Outline.a != 0)
						{
							// Each pass joins two consecutive outer/inner pairs into a quad; the
							// last pass starts at Verts.Count - 4, and the quad after the loop
							// joins the final pair back to the pair at ind to close the ring.
							for (int i = ind; i < Verts.Count - 2; i += 2)
							{
								Tris.Add(i);
								Tris.Add(i + 1);
								Tris.Add(i + 2);

								Tris.Add(i + 1);
								Tris.Add(i + 3);
								Tris.Add(i + 2);
							}

							int ind2 = Verts.Count - 2;

							Tris.Add(ind2);
							Tris.Add(ind2 + 1);
							Tris.Add(ind);

							Tris.Add(ind2 + 1);
							Tris.Add(ind + 1);
							Tris.Add(ind);
						}
						else
						{
							// The twenty rim points are triangulated as one polygon; its indices
							// are local to FillList, hence the ind offset.
							Triangulator T = new Triangulator(FillList.ToArray());
							int[] OF = T.Triangulate();

							foreach (int i in OF)
							{
								Tris.Add(ind + i);
							}
						}
					}

					if (N.Name == "polyline")
					{
						Color Col = Outline;
						bool Closed = true;

						// points must be space-separated x,y pairs with no space after each comma;
						// the shape counts as closed when the first and last tokens are identical
						// strings.
						string[] Parts = NodeAttribs["points"].Split(new char[] { ' ' });

						List<Vector2> Outer = new List<Vector2>();

						int P_Count = Parts.Length;
						bool IsClosed = false;
						if (Parts[0] == Parts[P_Count - 1]) IsClosed = true;

						// Each pass handles the segment from point i-1 to point i and adds the
						// vertex pair at point i; the pair for point 0 is added on the first pass.
						for (int i = 1; i < P_Count; i++)
						{
							string[] CurrentP = Parts[i - 1].Split(new char[] { ',' });
							string[] ForwardP = Parts[i].Split(new char[] { ',' });

							string[] BackP = ForwardP;
							// BackP is the point after the current end. At the last point of a
							// closed polyline it wraps to the second point, because the last point
							// repeats the first.
							if (i != P_Count - 1) BackP = Parts[i + 1].Split(new char[] { ',' });
							else if (IsClosed) BackP = Parts[1].Split(new char[] { ',' });

							Vector2 vect1 = new Vector2();
							vect1.x = float.Parse(CurrentP[0]);
							vect1.y = float.Parse(CurrentP[1]);

							Vector2 vect2 = new Vector2();
							vect2.x = float.Parse(ForwardP[0]);
							vect2.y = float.Parse(ForwardP[1]);

							Vector2 norm = new Vector2();
							norm.x = vect1.x - vect2.x;
							norm.y = vect1.y - vect2.y;

							Vector2 WD = new Vector2();
							WD.x = -norm.y;
							WD.y = norm.x;
							WD.Normalize();

							WD *= Thickness;

							if (i == 1)
							{
								Vector3 v = new Vector3();

								v.x = vect1.x - WD.x;
								v.y = vect1.y - WD.y;
								Outer.Add(v);

								v.x = vect1.x + WD.x;
								v.y = vect1.y + WD.y;
								Outer.Add(v);
							}

							// At a joint, vn becomes the perpendicular of the bisector D, scaled
							// so the offset stays Thickness away from both segments. For (0,0) to
							// (10,0) turning to (10,10), WD is (0,-1), dot is about -0.707, and vn
							// becomes (1,-1), giving the pair (9,1) and (11,-1).
							if (i < P_Count - 1 || IsClosed)
							{
								Vector2 vn = new Vector2();
								vn.x = float.Parse(BackP[0]) - vect2.x;
								vn.y = float.Parse(BackP[1]) - vect2.y;

								Vector2 v2 = new Vector2();
								v2.x = vect2.x - vect1.x;
								v2.y = vect2.y - vect1.y;

								vn.Normalize();
								v2.Normalize();

								Vector2 D = new Vector2();
								D.x = vn.x + v2.x;
								D.y = vn.y + v2.y;
								D.Normalize();

								vn.x = -D.y;
								vn.y = D.x;

								float dot = Vector2.Dot(vn, WD);

								// A zero dot would divide by zero, so it is treated as 1.
								if (dot == 0) dot = 1.0f;

								float l = Thickness / dot;
								vn *= l * Thickness;

								Vector2 v = new Vector2();

								v.x = vect2.x - vn.x;
								v.y = vect2.y - vn.y;
								Outer.Add(v);

								v.x = vect2.x + vn.x;
								v.y = vect2.y + vn.y;
								Outer.Add(v);
							}
							else	// Line cap
							{
								// At an open end the pair is offset squarely by WD, giving a flat
								// end.
								Vector2 v = new Vector2();
								v[0] = vect2.x - WD.x;
								v[1] = vect2.y - WD.y;
								Outer.Add(v);

								v = new Vector2();
								v[0] = vect2.x + WD.x;
								v[1] = vect2.y + WD.y;
								Outer.Add(v);
							}
						}

						// Outer now holds one pair per point, one on each side of the line;
						// consecutive pairs are joined into quads.
						P_Count = Outer.Count;
						for (int i = 0; i < P_Count; i += 2)
						{
							var pI = Outer[i];
							var pI1 = Outer[i + 1];

							float H = 0.0f;

							// Ind is the first vertex of the previous pair, so each quad uses Ind
							// to Ind+3; the first pair only adds vertices.
							int Ind = Verts.Count - 2;

							Verts.Add(new Vector3(pI.x, H, pI.y));
							Cols.Add(Col);

							Verts.Add(new Vector3(pI1.x, H, pI1.y));
							Cols.Add(Col);

							if (i == 0) continue;

							Vector3 Vect1 = Verts[Ind + 1] - Verts[Ind];
							Vector3 Vect2 = Verts[Ind + 2] - Verts[Ind];

							Vector3 cross = Vector3.Cross(Vect1, Vect2);
							// All points lie in y=0, so this sum is the y component of the cross
							// product; the order is swapped when it is negative so every triangle
							// winds the same way whichever side each pair started on.
							if (cross.x + cross.y + cross.z < 0)
							{
								Tris.Add(Ind);
								Tris.Add(Ind + 2);
								Tris.Add(Ind + 1);
							}
							else
							{
								Tris.Add(Ind);
								Tris.Add(Ind + 1);
								Tris.Add(Ind + 2);
							}

							Vect1 = Verts[Ind + 2] - Verts[Ind+1];
							Vect2 = Verts[Ind + 3] - Verts[Ind+1];

							cross = Vector3.Cross(Vect1, Vect2);
							if (cross.x + cross.y + cross.z < 0)
							{
								Tris.Add(Ind+1);
								Tris.Add(Ind + 3);
								Tris.Add(Ind + 2);
							}
							else
							{
								Tris.Add(Ind + 1);
								Tris.Add(Ind + 2);
								Tris.Add(Ind + 3);
							}
						}
					}

					if (N.Name == "path")
					{
						Color Col = Outline;

						if (Fill.a == 0)
						{
							Debug.Log("Unfilled Path");
							continue;
						}

						Col = Fill;

						// d is split on single spaces and only M and L are read, with the letter
						// fused to x and y as the next token, as in "M10 20 L30 40"; every other
						// token, including Z and curve commands, is skipped on its own.
						string[] szVals = NodeAttribs["d"].Split(new char[] { ' ' });
						List<Vector2> FillList = new List<Vector2>();

						int Count = szVals.Length;

						int ind = Verts.Count;
						Vector2 LastV = new Vector2(float.NaN, float.NaN);

						for (int j = 0; j < Count; j++)
						{
							string S = szVals[j];
							if (S == string.Empty) continue;

							Vector2 V = new Vector2();

							try
							{
								if (S[0] == 'L' || S[0] == 'M')
								{
									V.x = float.Parse(S.Substring(1));
									V.y = float.Parse(szVals[j + 1]);
									j++;
								}
								else continue;
							}
							catch
							{
								// On a parse error the following token is consumed too, since it
								// would have been the y value.
								j++;

								Debug.Log("Error Parsing " + S.Substring(1) + " and " + (j < Count ? szVals[j] : string.Empty));

								continue;
							}

							// A point equal to the previous one is dropped, since repeated
							// vertices would give the triangulator a zero-area corner.
							if (V.x == LastV.x && V.y == LastV.y) continue;
							LastV = V;

							// When the final token closes the path back onto the first point, that
							// point is dropped and the polygon stays implicitly closed.
							if (j == Count-1)
							{
								if (V.x == FillList[0].x)
								{
									if (V.y == FillList[0].y)
									{
										continue;
									}
								}
							}

							// FillList and the vertices added here stay in step, so triangulator
							// index i maps to vertex ind + i.
							FillList.Add(V);

							Verts.Add(new Vector3(V.x, 0, V.y));
							Cols.Add(Col);
						}

						Triangulator T = new Triangulator(FillList.ToArray());
						int[] OF = T.Triangulate();

						foreach (int i in OF)
						{
							Tris.Add(ind + i);
						}
					}

					if (N.Name == "text")
					{
						// font-size is read only as a plain attribute, not from style, and must be
						// a bare number; a value such as 12px fails to parse and leaves 2.
						float Scale = 2.0f;

						XmlNode Item = N.Attributes.GetNamedItem("font-size");

						try
						{
							if (Item != null) Scale = float.Parse(Item.Value);
						}
						catch
						{

						}

						string TXT = string.Empty;
						Item = N.Attributes.GetNamedItem("transform");
						if (Item != null) TXT = Item.Value;

						float rotate = 0.0f;

						int Rin = TXT.IndexOf("rotate(");
						if (Rin != -1)
						{
							int start = TXT.IndexOf("(", Rin);
							int end = TXT.IndexOfAny(new char[] { ',', ' ', ')' }, start + 1);

							start++;

							string Vstr = TXT.Substring(start, end - start);

							try
							{
								// Unlike the ellipse angle, this one is not negated.
								rotate = float.Parse(Vstr);
							}
							catch
							{

							}
						}

						GameObject TextObj = new GameObject();

						TextObj.name = "SVG Text";

						TextObj.transform.parent = G.transform;

						// Text sits at (x, 0, -y) relative to G, matching the z negation applied
						// to mesh vertices at the end.
						TextObj.transform.localPosition = new Vector3(
							  float.Parse(N.Attributes["x"].Value)
							,0
							, -float.Parse(N.Attributes["y"].Value)
							);

						// The 90 degrees about X lays the TextMesh flat in the XZ plane, and the
						// SVG angle then turns it about Y.
						TextObj.transform.rotation = Quaternion.Euler(90, rotate, 0);
						TextObj.transform.localScale = new Vector3(Scale, Scale, Scale);

						string Anchor = "left";
						string Baseline = "baseline";

						if(NodeAttribs.ContainsKey("text-anchor"))
						{
							Anchor = NodeAttribs["text-anchor"];
						}

						if (NodeAttribs.ContainsKey("dominant-baseline"))
						{
							Baseline = NodeAttribs["dominant-baseline"];
						}

						// The code is a baseline letter followed by an alignment letter;
						// dominant-baseline middle with text-anchor end gives "mr". A value
						// outside these lists, such as a baseline of central, matches no case and
						// leaves the TextMesh default anchor.
						string totAnchor = string.Empty;
						if (Baseline == "baseline") totAnchor = "b";
						if (Baseline == "hanging") totAnchor = "t";
						if (Baseline == "middle") totAnchor = "m";

						if (Anchor == "start" || Anchor == "left") totAnchor += "l";
						if (Anchor == "middle" || Anchor == "center") totAnchor += "c";
						if (Anchor == "end" || Anchor == "right") totAnchor += "r";

						TextMesh Txt = TextObj.AddComponent<TextMesh>();

						switch (totAnchor)
						{
							case "tl": Txt.anchor = TextAnchor.LowerLeft; break;
							case "tc": Txt.anchor = TextAnchor.LowerCenter; break;
							case "tr": Txt.anchor = TextAnchor.LowerRight; break;
							case "ml": Txt.anchor = TextAnchor.MiddleLeft; break;
							case "mc": Txt.anchor = TextAnchor.MiddleCenter; break;
							case "mr": Txt.anchor = TextAnchor.MiddleRight; break;
							case "bl": Txt.anchor = TextAnchor.UpperLeft; break;
							case "bc": Txt.anchor = TextAnchor.UpperCenter; break;
							case "br": Txt.anchor = TextAnchor.UpperRight; break;
						}

						string InnerTXT = N.InnerText;

						// With several child nodes only tspan children are kept, one per line
						// joined by CRLF; bare text between them is dropped.
						if (N.ChildNodes.Count > 1)
						{
							InnerTXT = string.Empty;

							foreach (XmlNode L in N.ChildNodes)
							{
								if (L.Name == "tspan")
								{
									if (InnerTXT == string.Empty) InnerTXT = L.InnerText;
									else InnerTXT = InnerTXT + "\r\n" + L.InnerText;
								}
							}
						}

						Txt.text = InnerTXT;

						// Text takes the fill colour, so without a fill it is transparent white.
						Txt.color = Fill;
					}
				}
			}
		}

		MeshFilter F = G.GetComponent<MeshFilter>();
		if (F == null) F = G.AddComponent<MeshFilter>();

		MeshRenderer Ren = G.GetComponent<MeshRenderer>();
		if (Ren == null) Ren = G.AddComponent<MeshRenderer>();

		// SVG y grows downward; negating z makes it run toward -z, so the drawing is not mirrored
		// when seen from above with +z pointing up.
		for (int i = 0; i < Verts.Count; i++)
		{
			Vector3 vi = Verts[i];
			Verts[i] = new Vector3(vi.x, vi.y, -vi.z);
		}

		Mesh mesh = new Mesh();
		mesh.name = "SVG-Based Mesh";
		mesh.SetVertices(Verts);
		mesh.SetTriangles(Tris.ToArray(), 0);
		mesh.SetColors(Cols);

		// Every vertex gets an upward normal because all geometry lies in the y=0 plane.
		List<Vector3> Normals = new List<Vector3>();
		for(int i = 0; i < Verts.Count; i++)
		{
			Normals.Add(Vector3.up);
		}

		mesh.SetNormals(Normals);

		mesh.RecalculateBounds();
		mesh.RecalculateTangents();

		F.sharedMesh = mesh;

		return false;
	}
}

public class Triangulator
{
	private List<Vector2> m_points = new List<Vector2>();

	public Triangulator(Vector2[] points)
	{
		m_points = new List<Vector2>(points);
	}

	/// <summary>
	/// Ear clipping repeatedly finds a convex corner with no other remaining point inside it, emits
	/// it as a triangle and removes the corner until two remain. For the square
	/// (0,0),(1,0),(1,1),(0,1) it clips 3,0,1 and then 1,2,3, returning 3,2,1,1,0,3 after the
	/// reverse. Fewer than three points give an empty array.
	/// </summary>
	public int[] Triangulate()
	{
		List<int> indices = new List<int>();

		int n = m_points.Count;
		if (n < 3)
			return indices.ToArray();

		int[] V = new int[n];
		// Area is positive for counter-clockwise points in x-right, y-up axes; clockwise input is
		// walked in reverse so corners are always tested in that orientation.
		if (Area() > 0)
		{
			for (int v = 0; v < n; v++)
				V[v] = v;
		}
		else
		{
			for (int v = 0; v < n; v++)
				V[v] = (n - 1) - v;
		}

		int nv = n;
		// count bounds how many candidate corners may fail in a row and resets after each ear; if
		// a self-crossing or degenerate outline has no ear within 2*nv tries, the triangles found
		// so far are returned.
		int count = 2 * nv;
		int out_Renamed = 0;
		for (int m = 0, v = nv - 1; nv > 2; )
		{
			if ((count--) <= 0)
				return indices.ToArray();

			// u, v and w are three consecutive positions in V, wrapping past the end; v advances
			// by one each pass.
			int u = v;
			if (nv <= u)
				u = 0;
			v = u + 1;
			if (nv <= v)
				v = 0;
			int w = v + 1;
			if (nv <= w)
				w = 0;

			if (Snip(u, v, w, nv, V))
			{
				int a, b, c, s, t;

				a = V[u];
				b = V[v];
				c = V[w];

				indices.Add(a);
				indices.Add(b);
				indices.Add(c);

				out_Renamed++;

				// The clipped corner v is removed by shifting the rest of V down, leaving nv-1
				// vertices.
				for (s = v, t = v + 1; t < nv; s++, t++)
					V[s] = V[t];
				nv--;

				count = 2 * nv;
			}
		}

		// Reversing the list also reverses each triangle's vertex order, flipping the winding of
		// every emitted triangle.
		indices.Reverse();
		return indices.ToArray();
	}

	float Area()
	{
		int n = m_points.Count;
		float A = 0.0f;
		// Shoelace sum over every edge from p to q, with p starting at the last point so the
		// closing edge is included.
		for (int p = n - 1, q = 0; q < n; p = q++)
		{
			Vector2 pval = m_points[p];
			Vector2 qval = m_points[q];

			A += pval.x * qval.y - qval.x * pval.y;
		}
		return (A * 0.5f);
	}

	bool Snip(int u, int v, int w, int n, int[] V)
	{
		int p;
		Vector2 A = m_points[V[u]];
		Vector2 B = m_points[V[v]];
		Vector2 C = m_points[V[w]];

		// A non-positive or tiny cross product means the corner is reflex or collinear in
		// counter-clockwise order, so it is not an ear.
		if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
			return false;

		// A point lying on an edge of the triangle also blocks the ear, since InsideTriangle
		// counts a zero cross product as inside.
		for (p = 0; p < n; p++)
		{
			if ((p == u) || (p == v) || (p == w))
				continue;

			Vector2 P = m_points[V[p]];
			if (InsideTriangle(A, B, C, P))
				return false;
		}

		return true;
	}

	/// <summary>
	/// P counts as inside counter-clockwise triangle ABC, edges included, when it is on the left of
	/// or on all three edges, each tested by one cross product.
	/// </summary>
	bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
	{
		float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
		float cCROSSap, bCROSScp, aCROSSbp;

		ax = C.x - B.x; ay = C.y - B.y;
		bx = A.x - C.x; by = A.y - C.y;
		cx = B.x - A.x; cy = B.y - A.y;
		apx = P.x - A.x; apy = P.y - A.y;
		bpx = P.x - B.x; bpy = P.y - B.y;
		cpx = P.x - C.x; cpy = P.y - C.y;

		cCROSSap = ax * bpy - ay * bpx;
		aCROSSbp = cx * apy - cy * apx;
		bCROSScp = bx * cpy - by * cpx;

		return ((cCROSSap >= 0.0f) && (bCROSScp >= 0.0f) && (aCROSSbp >= 0.0f));
	}
}
