/*
 * Tests the geometry builders. SVGToMesh reads an SVG file into one vertex-coloured mesh plus
 * TextMesh labels. The Triangulator fills a concave outline. Slicing cuts a mesh at a fraction of
 * its height and returns the cut outline. MotionTracer builds a trail mesh from movement, and
 * OnlyOnMobile removes a panel off mobile. The SVG checks depend on each shape's vertices
 * following the previous shape's vertices in file order, with SVG (x, y) mapped to (x, 0, −y).
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GeometryTests
{
    // A unit cube centred on the origin: 8 corners, 12 triangles facing out.
    static Mesh Cube()
    {
        Mesh m = new Mesh();
        // Bits 0, 1 and 2 of the index choose x, y and z. For example, i = 5 (binary 101) gives
        // (0.5, −0.5, 0.5).
        m.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)).ToArray();
        m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        m.RecalculateBounds();
        m.RecalculateNormals();
        return m;
    }

    static float Area(Vector2 a, Vector2 b, Vector2 c)
    {
        // Half the absolute cross product of the two edges from a. For (0,0), (2,0), (0,1) that is
        // |2·1 − 0·0| / 2 = 1.
        return Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2f;
    }

    [Fact]
    public void AnSvgFileBecomesAColouredMeshWithItsText()
    {
        GameObject plan = Scene.New("Plan");
        string file = Path.Combine(Path.GetTempPath(), "plan-" + System.Guid.NewGuid().ToString("N") + ".svg");
        File.WriteAllText(file, "<svg>"
            + "<line x1=\"0\" y1=\"0\" x2=\"10\" y2=\"0\" stroke=\"rgba(255,0,0,1)\" />"
            + "<path d=\"M0 0 L10 0 L10 10 L0 10\" fill=\"rgba(0,0,255,1)\" />"
            + "<ellipse cx=\"20\" cy=\"0\" rx=\"4\" ry=\"1\" fill=\"rgba(0,255,0,1)\" transform=\"rotate(90)\" />"
            + "<text x=\"5\" y=\"5\" transform=\"translate(5,5) rotate(30,5,5)\" text-anchor=\"end\" dominant-baseline=\"middle\" fill=\"rgba(0,255,0,1)\">Pump 101</text>"
            + "</svg>");
        SVGToMesh svg = plan.AddComponent<SVGToMesh>();
        svg.FileName = file;
        svg.Mat = new Material(Shader.Find("Unlit/VertexColor"));
        Scene.Frames(1);
        File.Delete(file);

        Mesh m = plan.GetComponent<MeshFilter>().sharedMesh;
        // The red line takes vertices 0 to 3 and the first 6 triangle indices. The blue square
        // takes vertices 4 to 7, so its point (10, 10) is vertex 6 at (10, 0, −10), and its two
        // triangles use only indices 4 to 7.
        Assert.Equal(new Color(1, 0, 0, 1), m.colors[0]);
        Assert.Equal(new Vector3(10, 0, -10), m.vertices[6]);
        Assert.Equal(new Color(0, 0, 1, 1), m.colors[6]);
        Assert.All(m.triangles.Skip(6).Take(6), i => Assert.InRange(i, 4, 7));
        Assert.Equal(4, m.triangles.Skip(6).Take(6).Distinct().Count());
        // The ellipse (stroked: a ring of inner and outer points), turned a quarter: long across z, short across x.
        Vector3[] ellipse = m.vertices.Skip(8).ToArray();
        // Rotated a quarter turn, rx = 4 spans about 8 along z and ry = 1 spans about 2 along x.
        // The ring has as many triangles as vertices, after the 12 indices of the line and the
        // square.
        Assert.Equal(2f, ellipse.Max(v => v.x) - ellipse.Min(v => v.x), 1);
        Assert.Equal(8f, ellipse.Max(v => v.z) - ellipse.Min(v => v.z), 1);
        Assert.Equal(ellipse.Length, (m.triangles.Length - 12) / 3);

        TextMesh label = plan.GetComponentInChildren<TextMesh>();
        Assert.Equal("Pump 101", label.text);
        // text-anchor end with dominant-baseline middle gives MiddleRight. The rotate(30) becomes
        // 30 degrees about y.
        Assert.Equal(TextAnchor.MiddleRight, label.anchor);
        Assert.Equal(30f, label.transform.rotation.eulerAngles.y, 2);
        Assert.Same(svg.Mat, plan.GetComponent<MeshRenderer>().sharedMaterial);

        // A stroke given in the style, a mitred bend, and a path whose last coordinate is cut short.
        GameObject bend = new GameObject("Bend");
        File.WriteAllText(file, "<svg><polyline points=\"0,0 10,0 10,10\" style=\"fill: none; stroke: rgba(255,0,0,1)\" />"
            + "<path d=\"M0 0 L10 0 L10 10 L5\" fill=\"rgba(0,0,255,1)\" /></svg>");
        svg = bend.AddComponent<SVGToMesh>();
        svg.FileName = file;
        svg.Mat = plan.GetComponent<MeshRenderer>().sharedMaterial;
        Scene.Frames(1);
        File.Delete(file);
        m = bend.GetComponent<MeshFilter>().sharedMesh;
        // A stroke half-width of 1 either side. The bend at (10, 0) is mitred to the inner point
        // (9, 0, −1) and the outer point (11, 0, 1), and the end at (10, 10) gives z = −10.
        Vector3[] stroke = { new Vector3(0, 0, -1), new Vector3(0, 0, 1), new Vector3(9, 0, -1), new Vector3(11, 0, 1), new Vector3(9, 0, -10), new Vector3(11, 0, -10) };
        for (int i = 0; i < stroke.Length; i++)
        {
            Assert.True(m.vertices[i] == stroke[i], m.vertices[i] + " at " + i);
            Assert.Equal(new Color(1, 0, 0, 1), m.colors[i]);
        }
        // Six stroke vertices plus three path points: the dangling coordinate L5 adds no vertex,
        // so the last point is (10, 0, −10).
        Assert.Equal(9, m.vertexCount);
        Assert.Equal(new Vector3(10, 0, -10), m.vertices[8]);
    }

    [Fact]
    public void AConcavePolygonIsTriangulatedInsideItsOutline()
    {
        // An L-shaped outline of six points. It needs 6 − 2 = 4 triangles (12 indices), and a 2×1
        // strip plus a 1×1 square gives a total area of 3.
        Vector2[] l = { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
        int[] t = new Triangulator(l).Triangulate();
        Assert.Equal(12, t.Length);
        float area = 0f;
        // If a triangle fell outside the notch, the summed area would exceed 3.
        for (int i = 0; i < t.Length; i += 3) area += Area(l[t[i]], l[t[i + 1]], l[t[i + 2]]);
        Assert.Equal(3f, area, 4);
    }

    [Fact]
    public void ACubeIsCutAtAQuarterOfItsHeight()
    {
        Scene.New("Slice");
        Slicing.ModelSlice slice = new Slicing.ModelSlice { mesh = Cube(), Percentage = 0.25f };
        Mesh top = slice.GetPart().GetComponent<MeshFilter>().sharedMesh;
        Mesh bottom = slice.GetPart(true).GetComponent<MeshFilter>().sharedMesh;
        // A 0.25 cut on a cube spanning −0.5 to 0.5 lands at −0.5 + 0.25 × 1 = −0.25. GetPart()
        // keeps the top part and GetPart(true) the bottom part.
        Assert.Equal(-0.25f, top.bounds.min.y, 4);
        Assert.Equal(0.5f, top.bounds.max.y, 4);
        Assert.Equal(-0.5f, bottom.bounds.min.y, 4);
        Assert.Equal(-0.25f, bottom.bounds.max.y, 4);

        Slicing.Outline o = slice.GetOutline();
        // 0.75 equals the distance from the cut at −0.25 to the top at 0.5. Every outline point
        // lies on the cut plane and spans the cube's full width in x.
        Assert.Equal(0.75f, o.OffsetLength, 4);
        Assert.NotEmpty(o.Vectors);
        Assert.All(o.Vectors, v => Assert.Equal(-0.25f, v.y, 3));
        Assert.Equal(new[] { -0.5f, 0.5f }, new[] { o.Vectors.Min(v => v.x), o.Vectors.Max(v => v.x) });
        Assert.All(o.Edges, e => Assert.InRange(e.x, 0, o.Vectors.Length - 1));
    }

    [Fact]
    public void AMovingObjectLeavesATrail()
    {
        GameObject drone = Scene.New("Drone");
        MotionTracer tracer = drone.AddComponent<MotionTracer>();
        // A short update interval, with 20 ms sleeps between frames, so each frame passes it.
        tracer.UpdateRate = 0.01f;
        tracer.TraceMaterial = new Material(Shader.Find("Trace"));
        Scene.Frames(1);
        // No trail exists before the object has moved.
        Assert.Empty(drone.GetComponentsInChildren<MeshFilter>());
        drone.transform.position = new Vector3(1, 0, 0);
        System.Threading.Thread.Sleep(20);
        Scene.Frames(1);
        drone.transform.position = new Vector3(2, 0, 0);
        System.Threading.Thread.Sleep(20);
        Scene.Frames(1);
        // After two moves there is exactly one trail child, named after the object plus " Trail",
        // which uses the given material.
        GameObject trail = drone.GetComponentsInChildren<MeshFilter>().Single().gameObject;
        Assert.Equal("Drone Trail", trail.name);
        Assert.Same(tracer.TraceMaterial, trail.GetComponent<MeshRenderer>().sharedMaterial);
        // Standing still, it adds nothing.
        System.Threading.Thread.Sleep(20);
        Scene.Frames(1);
        Assert.Same(trail, drone.GetComponentsInChildren<MeshFilter>().Single().gameObject);
    }

    [Fact]
    public void AMobileOnlyPanelIsGoneOnTheDesktop()
    {
        GameObject panel = Scene.New("MobilePanel");
        GameObject child = new GameObject("Joystick");
        child.transform.SetParent(panel.transform);
        panel.AddComponent<OnlyOnMobile>();
        // Off mobile the panel and its child are destroyed within two frames, and a destroyed
        // object compares as false.
        Scene.Frames(2);
        Assert.False(panel);
        Assert.False(child);

        // With the platform flag set, the panel survives. The flag is reset afterwards because it
        // is shared by later tests.
        Application.isMobilePlatform = true;
        GameObject phone = new GameObject("MobilePanel");
        phone.AddComponent<OnlyOnMobile>();
        Scene.Frames(2);
        Application.isMobilePlatform = false;
        Assert.True(phone);
    }
}
