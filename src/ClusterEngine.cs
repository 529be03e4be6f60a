using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MIConvexHull;
using UnityEngine;

/// <summary>
/// Builds clusters from every AreaOfEffect in the scene and displays them as spheres, hulls, shaded
/// scene objects or connection prisms. It rebuilds on enable and tears down on disable.
/// </summary>
public class AOEEngine : MonoBehaviour
{
    public Material AOEMaterial;
    public Material AOEPointMaterial;
    public Texture2D ResponseTexture;
    public bool ApplySizeOffsets = true;
    public SurfacingMode SurfaceMode;
    public Material SolidMaterial;
    public Material IncompleteSolidMaterial;

    private int ClusterMax = 0;
    private List<GameObject> Created = new List<GameObject>();

    private List<MaterialSwap> MSwap = new List<MaterialSwap>();

    private float LastUpdate = -1;

    // Optimization Structure
    private List<Vector3> InputVectors = new List<Vector3>();
    private List<AreaOfEffect> InputContributors = new List<AreaOfEffect>();

    private List<AOEConnection> Connections = new List<AOEConnection>();

    // Optimization Structure
    class MaterialSwap
    {
        public MeshRenderer Ren;
        public Material[] Materials;
    }
    Dictionary<int, ClusterDetail> Clusters = new Dictionary<int, ClusterDetail>();
    /// <summary>
    /// Style sets how a cluster is shown. circle is one AOE drawn as a sphere, solid is two or more
    /// linked AOEs drawn as a hull, surface is a scene object shaded per vertex, mesh is a scene
    /// object shaded by a single effector, and link holds all connection prisms.
    /// </summary>
    class ClusterDetail
    {
        public enum ClusterStyle
        {
            circle,
            solid,
            surface,
            mesh,
            link
        };

        public int id;
        public MeshFilter MF;
        public MeshRenderer MR;
        public List<AreaOfEffect> Points = new List<AreaOfEffect>();
        public ClusterStyle Style = ClusterStyle.circle;
        /// <summary>
        /// Keys are vertex indices into MF.sharedMesh, so they must stay below that mesh's
        /// vertexCount.
        /// </summary>
        public Dictionary<int, AreaOfEffect> Map = new Dictionary<int, AreaOfEffect>();
        public bool CastOntoAssets = false;
        public SurfaceDistribution Surf;
    }

    class ClusterStackItem
    {
        public int id;
        public int cluster;

        public ClusterStackItem(int i, int cl)
        {
            id = i;
            cluster = cl;
        }
    }

    class SurfaceProjectionDetail
    {
        public GameObject Obj;
        public int Cluster;
        public List<AreaOfEffect> Effectors = new List<AreaOfEffect>();
    }

    // Internal Distribution & Calculation Class
    class SurfaceDistribution
    {
        public class Distribution
        {
            public float Weight;
            public AreaOfEffect Origin;
        }
        public GameObject Obj;
        /// <summary>
        /// Maps a vertex index to one weight per effector, in the order of the effectors list.
        /// </summary>
        public Dictionary<int, List<Distribution>> Points = new Dictionary<int, List<Distribution>>();

        /// <summary>
        /// Every vertex missing from Points stays transparent black. A listed vertex gets red = sum
        /// of Value * Weight and alpha 1. For example, weights 0.6 and 0.4 on values 10 and 20 give
        /// red 14.
        /// </summary>
        public void Apply(MeshFilter MF)
        {
            int Count = MF.sharedMesh.vertexCount;

            // Apply Colours
            List<Color> Colours = new List<Color>();
            for (int i = 0; i < Count; i++)
            {
                Colours.Add(new Color(0, 0, 0, 0));
            }

            foreach (KeyValuePair<int, List<Distribution>> KVP in Points)
            {
                float sum = 0.0f;
                foreach (Distribution Point in KVP.Value)
                {
                    sum += Point.Origin.Value * Point.Weight;
                }
                Colours[KVP.Key] = new Color(sum, 0, 0, 1);
            }

            MF.sharedMesh.colors = Colours.ToArray();
        }
    }

    // Internal Structure (For BF Algorithm Implementation)
    class Spreader
    {
        /// <summary>
        /// One pending flood step: vertex VertexID within effector Layer, carrying Amount.
        /// </summary>
        public int VertexID;
        public int Layer = 0;
        public float Amount = 1;
        public Spreader(int vid, int layer, float am = 1)
        {
            VertexID = vid;
            Layer = layer;
            Amount = am;
        }
    }

    /// <summary>
    /// Does nothing while disabled. Clusters without a renderer, such as two-point solid clusters
    /// that never get a hull, are skipped.
    /// </summary>
    public void UpdateResponseTexture(Texture2D Tex)
    {
        if (enabled)
        {
            foreach (KeyValuePair<int, ClusterDetail> KVP in Clusters)
            {
                if (KVP.Value.MR == null) continue;
                KVP.Value.MR.material.SetTexture("_Response", Tex);
            }
        }
    }

    private void Update()
    {
        if (Clusters.Count == 0) return;
        // LastUpdate is stamped only when a hull is built, so this returns early only within 0.1 s
        // of that build.
        if ((Time.time - LastUpdate) < 0.1f) return;
        foreach (ClusterDetail v in Clusters.Values)
        {
            if (v.Style == ClusterDetail.ClusterStyle.solid || (v.Style == ClusterDetail.ClusterStyle.surface) || (v.Style == ClusterDetail.ClusterStyle.link))
            {
                if (v.Surf != null)
                {
                    // Distributed surfaces recompute their colours from the stored weights, so
                    // changes in effector values show up without another flood fill.
                    v.Surf.Apply(v.MF);
                    continue;
                }
                // Two-point solid clusters never get a hull, so MF stays null here.
                if (v.MF == null) continue;
                Color defaultColor = new Color(1, 1, 1, 0);
                // First Create An Array of Colours & Init to Null
                Color[] ColorArr = new Color[v.MF.sharedMesh.vertexCount];
                for (int i = 0; i < v.MF.sharedMesh.vertexCount; i++)
                {
                    ColorArr[i] = defaultColor;
                }

                // Loop Through the Map, Applying areas of effect colours accordingly
                foreach(KeyValuePair<int,AreaOfEffect> kvp in v.Map)
                {
                    // Color(r, g, b) has alpha 1, so mapped vertices are opaque and unmapped ones
                    // keep alpha 0.
                    ColorArr[kvp.Key] = new Color(kvp.Value.Value, 0, 0);
                }

                v.MF.sharedMesh.colors = ColorArr;
            }
            else if (v.Style == ClusterDetail.ClusterStyle.circle || v.Style==ClusterDetail.ClusterStyle.mesh)
            {
                if (v.MR == null) continue;
                // circle and mesh clusters always hold their effector at Points[0].
                v.MR.material.SetFloat("_Measurement", v.Points[0].Value);
            }
        }
    }

    private void Instantiate(AreaOfEffect AOE)
    {
        // Only sphere-shaped effectors are recorded. Both lists grow together, so index i refers
        // to the same AOE in each.
        if (AOE.Shape == AreaOfEffect.ShapeType.AOESphere)
        {
            InputVectors.Add(AOE.gameObject.transform.position);
            InputContributors.Add(AOE);
        }
    }

    /// <summary>
    /// Only clusters flagged CastOntoAssets are considered, and only circle clusters, which use
    /// their single point's Size as the overlap radius.
    /// </summary>
    private void SurfaceProjection()
    {
        List<SurfaceProjectionDetail> Detail = new List<SurfaceProjectionDetail>();

        // Collect All Point Lists
        foreach (ClusterDetail Cluster in Clusters.Values)
        {
            if (!Cluster.CastOntoAssets) continue;

            // If This Point List Is A Circle
            if (Cluster.Style == ClusterDetail.ClusterStyle.circle)
            {
                // The overlap also returns the effector's own collider, which is filtered out just
                // below.
                Collider[] Col = Physics.OverlapSphere(Cluster.Points[0].transform.position, Cluster.Points[0].Size);
                if (Col.Length > 0)
                {
                    foreach (Collider c in Col)
                    {
                        // If This Is Us Ignore
                        if (c.gameObject == Cluster.Points[0].gameObject)
                        {
                            continue;
                        }

                        Debug.Log("Hit An Object!");

                        bool PushD = false;
                        if (c.gameObject.GetComponent<AreaOfEffect>() != null) continue; // Skip Adding Existing Effectors As Surfaces, They May Have Procedural Meshes (aka, if we add again we will lose the display)

                        // Else, Loop Through And Try To Find A Close Relationship. Else Create New Object
                        foreach (SurfaceProjectionDetail Obj in Detail)
                        {
                            // One object with several colliders gets the same effector added once
                            // per collider.
                            if (Obj.Obj == c.gameObject)
                            {
                                Obj.Effectors.Add(Cluster.Points[0]);
                                PushD = true;
                            }
                        }
                        if (!PushD)
                        {
                            SurfaceProjectionDetail NewPush = new SurfaceProjectionDetail();
                            NewPush.Obj = c.gameObject;
                            NewPush.Effectors.Add(Cluster.Points[0]);
                            // Cluster records only the first cluster that hit the object.
                            NewPush.Cluster = Cluster.id;

                            Detail.Add(NewPush);
                        }
                    }
                }
            }
        }

        Debug.Log("There are " + Detail.Count + " items that are being struck by nearby areas-of-effect");

        // Loop Through Them
        foreach (SurfaceProjectionDetail SD in Detail)
        {
            // A failure on one object is logged and the rest still run. Any cluster registered
            // before the exception stays in Clusters.
            try {
                ProjectOntoSurface(SD);
            } catch
            {
                Debug.Log("Surface Projection Failed");
            }
        }
    }

    /// <summary>
    /// Distribute mode with one effector shades the whole object uniformly as a mesh cluster.
    /// Distribute with several effectors uses the flood fill. OnlyInArea colours only the vertices
    /// inside each radius.
    /// </summary>
    private void ProjectOntoSurface(SurfaceProjectionDetail SD)
    {
        // Important Case - If There is only 1 effector, just add it fully to this object
        if (SD.Effectors.Count == 1 && SurfaceMode == SurfacingMode.Distribute)
        {
            // Attach My Mesh, And Get The MeshFilter Off The Object
            MeshRenderer MR = SD.Obj.GetComponent<MeshRenderer>();
            MeshFilter PMF = SD.Obj.GetComponent<MeshFilter>();

            // SETUP CLUSTER FIRST
            ClusterDetail NewPS = new ClusterDetail();
            NewPS.id = ClusterMax;
            NewPS.MF = PMF;
            NewPS.MR = MR;
            NewPS.Points = SD.Effectors;
            NewPS.Style = ClusterDetail.ClusterStyle.mesh;
            // The cluster is registered before the renderer is touched, so a missing MeshRenderer
            // throws with the cluster already added.
            Clusters.Add(NewPS.id, NewPS);
            ClusterMax++;

            MaterialSwap PMS = new MaterialSwap();
            PMS.Ren = MR;
            // The original materials are saved before they are replaced, so OnDisable can put them
            // back.
            PMS.Materials = MR.materials;
            MSwap.Add(PMS);
            // Set Object Material
            // Let Update Handle Application
            MR.material = AOEPointMaterial;
            MR.material.SetTexture("_MainTex", ResponseTexture);
            MR.material.SetFloat("_Measurement", SD.Effectors[0].Value);

            return;
        }

        // Otherwise Floodfill
        if (SurfaceMode == SurfacingMode.Distribute)
        {
            DistributeAcrossSurface(SD);
            return;
        }

        // Step One - Get Mesh Data For The Object
        MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();
        if (MF == null) return;

        Vector3[] Verticies = MF.sharedMesh.vertices;

        // Get Mesh To World Matrix
        Matrix4x4 MtW = SD.Obj.transform.localToWorldMatrix;

        // Loop Through And Convert Verticies
        for (int i = 0; i < Verticies.Length; i++)
        {
            // Distances are compared with AOE positions in world units, so vertices are moved into
            // world space. Mesh.vertices returns a copy, so the mesh itself is unchanged.
            Verticies[i] = MtW.MultiplyPoint(Verticies[i]);
        }
        

        // Create New Vertex Colour Array For The Object
        List<Color> Colours = new List<Color>();
        for (int y = 0; y < Verticies.Length; y++)
        {
            Colours.Add(new Color(0, 0, 0, 0));
        }

        MeshRenderer SDMR = SD.Obj.GetComponent<MeshRenderer>();
        // SETUP CLUSTER FIRST
        ClusterDetail newPS = new ClusterDetail();
        newPS.id = ClusterMax;
        newPS.MF = MF;
        newPS.MR = SDMR;
        newPS.Points = SD.Effectors;
        newPS.Style = ClusterDetail.ClusterStyle.surface;
        newPS.Map = new Dictionary<int, AreaOfEffect>();

        foreach (AreaOfEffect AOE in SD.Effectors)
        {
            int Index = -1;
            foreach (Vector3 v in Verticies)
            {
                Index++;
                // If This Vertex is too close to this AOE
                float Distance = (AOE.transform.position - v).magnitude;
                if (Distance < AOE.Size)
                {
                    // A vertex inside two effectors is added and then removed again, but its
                    // colour keeps the last effector's value.
                    if (!newPS.Map.ContainsKey(Index)) newPS.Map.Add(Index, AOE);
                    else newPS.Map.Remove(Index);

                    Colours[Index] = new Color(AOE.Value, 0, 0, 1);
                }
            }
        }
        
      

        Clusters.Add(newPS.id, newPS);
        ClusterMax++;

        // Apply Vertex Colours
        MF.sharedMesh.colors = Colours.ToArray();
        MaterialSwap MS = new MaterialSwap();
        MS.Ren = SDMR;
        MS.Materials = SDMR.materials;
        MSwap.Add(MS);
        SDMR.material = IncompleteSolidMaterial;
        SDMR.material.SetTexture("_MainTex", ResponseTexture);
    }

    /// <summary>
    /// Floods outward from the vertices inside each effector's radius, one layer per effector, then
    /// turns the per-layer amounts into normalised weights per vertex.
    /// </summary>
    private void DistributeAcrossSurface(SurfaceProjectionDetail SD)
    {
        // Step One - Get Mesh Data For The Object
        MeshFilter MF = SD.Obj.GetComponent<MeshFilter>();
        if (MF == null) return;

        Vector3[] Verticies = MF.sharedMesh.vertices;

        // Get Mesh To World Matrix
        Matrix4x4 MtW = SD.Obj.transform.localToWorldMatrix;

        // Loop Through And Convert Verticies
        for (int i = 0; i < Verticies.Length; i++)
        {
            Verticies[i] = MtW.MultiplyPoint(Verticies[i]);
        }

        MeshRenderer SDMR = SD.Obj.GetComponent<MeshRenderer>();
        // SETUP CLUSTER FIRST
        ClusterDetail newPS = new ClusterDetail();
        newPS.id = ClusterMax;
        newPS.MF = MF;
        newPS.MR = SDMR;
        newPS.Points = SD.Effectors;
        newPS.Style = ClusterDetail.ClusterStyle.surface;
        newPS.Map = new Dictionary<int, AreaOfEffect>();

        SurfaceDistribution D = new SurfaceDistribution();
        List<Spreader> SpreadPoints = new List<Spreader>();

        // Create Open-Set And Closed-Set
        float[,] Grid = new float[Verticies.Length, SD.Effectors.Count];
        // Grid[v, k] holds effector k's amount at vertex v. float.MinValue marks a vertex not yet
        // reached by that layer.
        for (int i = 0; i < Verticies.Length; i++)
        {
            for (int b = 0; b < SD.Effectors.Count; b++)
            {
                Grid[i, b] = float.MinValue;
            }
        }


        // Pass One - Identify Exact Vertex Matches (Treat As Fact)
        int EffectiveCount = 0;
        int Layer = 0;
        foreach (AreaOfEffect AOE in SD.Effectors)
        {
            int Index = -1;
            foreach (Vector3 v in Verticies)
            {
                Index++;
                // If This Vertex is too close to this AOE
                float Distance = (AOE.transform.position - v).magnitude;
                if (Distance < AOE.Size)
                {
                    // 99999 marks a seed. The check below lets a seed through once even though its
                    // Grid value is already set.
                    SpreadPoints.Add(new Spreader(Index, Layer, 99999)); // Add To Spread Points To Apply Initial Diffusion From This Point
                    Grid[Index, Layer] = 99999;

                    EffectiveCount++;
                }
            }
            Layer++;
        }

        Debug.Log("Finished Assigning - There Are " + EffectiveCount + " / " + MF.sharedMesh.vertexCount + " points within AOE radiuses!");

     

        // Get Mesh Triangles, Loop Through Tri-List
        int[] Tris = MF.sharedMesh.GetTriangles(0);

        // CONSIDERATIONS: Diffusion Should Spread In All Directions, But Based On Distance (Linear) And Angle
        while (SpreadPoints.Count > 0)
        {
            Spreader s = SpreadPoints[0];
            // Taken from the front, so the search is breadth-first and the first copy of a vertex
            // to be dequeued sets its amount. Later copies are dropped.
            SpreadPoints.RemoveAt(0);

            // CASE Point Has Already Been Processed/Locked - Drop It
            if (Grid[s.VertexID, s.Layer] >=0 && Grid[s.VertexID, s.Layer] < 99999)
            {
                continue;
            }

            Grid[s.VertexID, s.Layer] = s.Amount;
            
            // FORK 1 - Connected Faces
            float PropDecay = s.Amount*0.5f;
            // Seeds pass 100 to their neighbours rather than half of 99999. Amounts then halve per
            // hop: 100, 50, 25.
            if (PropDecay > 1000) PropDecay = 100;
            float Override = 0;
            // Each step scans the whole index list of submesh 0 and every vertex, so cost grows
            // with vertex count times index count.
            for (int i = 0; i < Tris.Length; i++)
            {
                // A Triangle Is Being Searched
                if (Tris[i] == s.VertexID)
                {
                    // Generally We Iterate Every 3
                    int oddIndex = i - (i % 3);
                    // oddIndex is the first index of the triangle holding position i. For example,
                    // i = 7 gives 6, covering indices 6, 7 and 8.
                    int n = Tris[oddIndex];
                    // ASSUMPTION - The Verticies Don't Have Duplicates Because They Are Stacked In The Same Space
                    // CASE We Are Not Searching The Same Point
                    if (n != s.VertexID)
                    {
                        // CASE Point Has Not Yet Been Assessed
                        if (Grid[n, s.Layer] < 0)
                        {
                            // Add To Spread Set
                            SpreadPoints.Add(new Spreader(n, s.Layer, PropDecay-Override));
                        }
                    }

                    n = Tris[oddIndex + 1];
                    if (n != s.VertexID)
                    {
                        if (Grid[n, s.Layer] < 0)
                        {
                            SpreadPoints.Add(new Spreader(n, s.Layer, PropDecay-Override));
                        }
                    }
                    n = Tris[oddIndex + 2];
                    if (n != s.VertexID)
                    {
                        if (Grid[n, s.Layer] < 0)
                        {
                            SpreadPoints.Add(new Spreader(n, s.Layer, PropDecay-Override));
                        }
                    }

                }
            }

            // FORK 2 - LOCAZIONE FISICA - i.e. Points Right Next To Each Other
            // Aka Same Location, Just Redundant Verticies
            float PropD = s.Amount;
            // Vertices within 0.1 units (squared distance under 0.01) get the same amount, which
            // carries the flood across seams of split vertices. A seed's coincident vertices get
            // 100.
            if (PropD > 1000) PropD = 100;
            for (int i =0;i < Verticies.Length; i++)
            {
                Vector3 diff = (Verticies[i] - Verticies[s.VertexID]);
                float SqrMag = diff.sqrMagnitude;
                if (Mathf.Abs(SqrMag) < 0.01f)
                {
                    if (Grid[i, s.Layer] < 0)
                    {
                        SpreadPoints.Add(new Spreader(i, s.Layer, PropD));
                    }
                }
            }
        }

        // Loop Through Every Vertex & Determine Diffusion Weights
        int EC = SD.Effectors.Count;
        // Reused per vertex. Each loop overwrites all EC entries before reading them.
        float[] EfArray = new float[EC];
        for (int i = 0; i < Verticies.Length; i++)
        {
            // Create List of Distributions
            List<SurfaceDistribution.Distribution> Dist = new List<SurfaceDistribution.Distribution>();

            // Start By Summing All Layers For A Given Vertex
            float Sum = 0;
            for (int b = 0; b < EC; b++)
            {
                // Layers that never reached the vertex hold float.MinValue and count as 0.
                EfArray[b] = Mathf.Max(Grid[i, b], 0);
                Sum += EfArray[b];
            }

            // Then Divide Out By The Sum
            for (int c = 0; c < EC; c++)
            {
                // Amounts of 100 and 25 give 0.8 and 0.2. A seed at 99999 against 50 gives about
                // 0.9995 and 0.0005, and the smaller share is then zeroed. A vertex reached by no
                // layer gets all zeros.
                EfArray[c] = Sum > 0 ? EfArray[c] / Sum : 0;
                if (EfArray[c] < 0.05f)
                {
                    Sum -= EfArray[c];
                    EfArray[c] = 0;
                }
            }

            // Loop Through Each Effector, Get The Relevant Info
            for (int k = 0; k < SD.Effectors.Count; k++)
            {
                SurfaceDistribution.Distribution d = new SurfaceDistribution.Distribution();
                d.Origin = SD.Effectors[k];
                // Every vertex gets an entry, so Apply makes every vertex opaque.
                d.Weight = EfArray[k];
                Dist.Add(d); // Push Onto The List
            }

            // Push List Into Dictionary
            D.Points.Add((int)i, Dist);
        }

        // Apply
        D.Apply(MF);
        Debug.Log("Initial Application Complete!");

        newPS.Surf = D;

        Clusters.Add(newPS.id, newPS);
        ClusterMax++;

        // Swap Material
        MaterialSwap MS = new MaterialSwap();
        MS.Ren = SDMR;
        MS.Materials = SDMR.materials;
        MSwap.Add(MS);
        SDMR.material = SolidMaterial;
        SDMR.material.SetTexture("_MainTex", ResponseTexture);
    }

    private void Cluster()
    {
        // Ids restart from 0 on each rebuild.
        Clusters.Clear();
        ClusterMax = 0;
        Connections.Clear();

        // Connections  Are Dictionaries
        AreaOfEffect[] AOEs = FindObjectsOfType<AreaOfEffect>();
        System.Collections.Generic.Dictionary<AreaOfEffect, List<AreaOfEffect>> Neighbours = new System.Collections.Generic.Dictionary<AreaOfEffect, List<AreaOfEffect>>();
        Dictionary<AreaOfEffect, int> Dict = new Dictionary<AreaOfEffect, int>();

        // Set All Points To 0| Length
        int[] PointList = new int[AOEs.Length];
        for (int i = 0; i < PointList.Length; i++)
        {
            PointList[i] = 0;
            Dict.Add(AOEs[i], i);
        }

        // We Know The Length For 1..n Is n-1 Etc (Each Will Add The Larger N Length, And The Lesser 1 Each Time
        // So Instead Maybe Use This Total Loop To Also Update A Count, And Use That To Identify Lonely Points
        for (int i = 0; i < PointList.Length; i++)
        {
            // FIRST - Check If AOE has Connections
            AOEConnection[] origins = AOEs[i].GetComponents<AOEConnection>();
            // An AOE with connections is collected for Laneways and starts no links of its own. A
            // node earlier in the array can still link to it.
            if (origins != null && origins.Length > 0)
            {
                foreach(AOEConnection c in origins)
                {
                    Connections.Add(c);
                }
                continue;
            }


            // Else, Standard Cluster Test
            for (int z = i + 1; z < PointList.Length; z++)
            {
                // A pair links when its centres are closer than the larger of the two sizes. Sizes
                // 2 and 5 at distance 4 link. PreventClustering is checked only on the later node
                // of the pair.
                if (Mathf.Abs((AOEs[i].transform.position - AOEs[z].transform.position).magnitude) < Mathf.Max(AOEs[i].Size, AOEs[z].Size))
                {
                    // Check If The Node Is Prevented From Clustering Locally
                    if (AOEs[z].PreventClustering) continue;


                    AOEConnection ac = AOEs[i].GetComponent<AOEConnection>();
                    if (ac != null) continue;

                    PointList[i]++;
                    PointList[z]++;

                    // Add To Dictionaries
                    if (!Neighbours.ContainsKey(AOEs[i])) Neighbours.Add(AOEs[i], new List<AreaOfEffect>());
                    if (!Neighbours.ContainsKey(AOEs[z])) Neighbours.Add(AOEs[z], new List<AreaOfEffect>());

                    Neighbours[AOEs[i]].Add(AOEs[z]);
                    Neighbours[AOEs[z]].Add(AOEs[i]);
                }
            }
        }

        // Reset Current Cluster & Cluster As Empty String (This will be used to interrupt and restart (so we don't recurse the entire cluster
        int CurrentCluster = -1;
        ClusterDetail CD = null;

        // Create Stack & Init With All Points Marked -1 Cluster
        List<ClusterStackItem> Stack = new List<ClusterStackItem>();
        for (int i = 0; i < AOEs.Length; i ++)
        {
            // Every AOE, linked or not, gets an entry, so an unlinked AOE becomes a single-point
            // cluster.
            Stack.Add(new ClusterStackItem(i, -1));
        }

        // Loop Through Stack Until Stack is Empty (A bit like recursion, but lets me break on the lonely nodes)
        while (Stack.Count > 0)
        {
            // Pop Off The Top Of The Stack To Find An Item
            ClusterStackItem CC = Stack[0];
            Stack.RemoveAt(0);

            // If This Node Has No Connections (Lonely) -> Discard This Loop
            if (PointList[CC.id] == -1)
            {
                // -1 means the node was already placed in a cluster. A node can be queued several
                // times, once per neighbour that reached it.
                continue;
            }

            // Else Set The CurrentCluster To Working Cluster
            CurrentCluster = CC.cluster;

            // If Current Cluster Is -1 (No Cluster), Create A New One
            if (CurrentCluster == -1)
            {
                // Neighbours are always inserted at the front, so every item of the current
                // cluster is consumed before the next -1 item. This keeps CD matching
                // CurrentCluster.
                CD = new ClusterDetail();
                CD.id = ClusterMax;
                Clusters.Add(CD.id, CD);
                CurrentCluster = CD.id;
                ClusterMax++;
            }

            // Add This Point To The Cluster
            CD.Points.Add(AOEs[CC.id]);

            if (Neighbours.ContainsKey(AOEs[CC.id]))
            {
                foreach (AreaOfEffect AOE in Neighbours[AOEs[CC.id]])
                {
                    int Index = Dict[AOE];
                    // Push To The Front Of Stack
                    Stack.Insert(0, new ClusterStackItem(Index, CurrentCluster));
                }
            }

            // Mark Node As Located In String
            PointList[CC.id] = -1;
        }

        // Apply Cluster Equivalency
        foreach(KeyValuePair<int,ClusterDetail> KVP in Clusters)
        {
            // Only clusters built here exist at this point. Surface, mesh and link clusters are
            // added afterwards.
            if (KVP.Value.Points.Count == 1)
            {
                KVP.Value.Style = ClusterDetail.ClusterStyle.circle;
            } else
            {
                KVP.Value.Style = ClusterDetail.ClusterStyle.solid;
            }
        }
        Debug.Log("Created " + Clusters.Keys.Count + " Clusters From The Provided Points");

        // Must run after styles are assigned, because it looks for circle clusters. Laneways runs
        // last and takes the next free id.
        SurfaceProjection();

        Laneways();
    }

    private void Visualise()
    {
        Cluster(); // Connect

        foreach (KeyValuePair<int, ClusterDetail> KVP in Clusters)
        {
            if (KVP.Value.Style == ClusterDetail.ClusterStyle.circle)
            {
                DrawClusterSphere(KVP.Key);
                continue;
            }
            else if (KVP.Value.Style == ClusterDetail.ClusterStyle.surface)
            {
                // Surface clusters shade an existing scene object, and the link cluster built its
                // mesh in Laneways.
                continue;
            }
            else if (KVP.Value.Style == ClusterDetail.ClusterStyle.link)
            {
                continue;
            }
            // solid and mesh clusters reach this point. With fewer than three points the hull
            // build only logs.
            try {
                DrawClusterHull(KVP.Key);
            } catch
            {
                Debug.LogError("Failed To Draw Cluster Hull");
            }
        }
    }

    /// <summary>
    /// Rebuilds everything from the current scene each time the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        Visualise();
    }

    private void OnDisable()
    {
        foreach(GameObject go in Created)
        {
            Destroy(go); // Delete Old Gen Meshes
        }

        foreach(MaterialSwap MS in MSwap)
        {
            try {
                // A renderer destroyed in the meantime throws. It is skipped so the remaining
                // materials are still restored.
                MS.Ren.materials = MS.Materials;
            } catch
            {
                continue;
            }
        }

        Clusters.Clear();
    }

    private void DrawClusterSphere(int id)
    {
        ClusterDetail CD = Clusters[id];

        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        g.transform.position = CD.Points[0].transform.position;
        g.transform.rotation = Quaternion.identity;
        float sz = CD.Points[0].Size;
        g.transform.localScale = new Vector3(sz, sz, sz);
        g.name = "AOE Radius Sphere #" + id;

        // Set Material To Display 
        Clusters[id].MR = g.GetComponent<MeshRenderer>();
        Clusters[id].MR.material = AOEPointMaterial;
        Clusters[id].MR.material.SetTexture("_MainTex", ResponseTexture);
        Clusters[id].MR.material.SetFloat("_Measurement", CD.Points[0].Value);
        Created.Add(g);
    }

    /// <summary>
    /// Builds a convex hull through the cluster's AOE positions, colours each hull vertex by its
    /// AOE, and can push vertices outward by AOE Size.
    /// </summary>
    private void DrawClusterHull(int id)
    {
        ClusterDetail CD = Clusters[id];
        // MIConvexHull needs a volume. Three points are always coplanar and get the z-offset
        // copies below.
        if (CD.Points.Count < 3)
        {
            Debug.Log("Unable to create cluster hull from a cluster of less than three points!");
            return;
        }

        GameObject g = new GameObject();
        g.transform.position = Vector3.zero;
        g.transform.rotation = Quaternion.identity;
        g.transform.localScale = Vector3.one;
        g.name = "AOE Cluster Hull #" + id;

        MeshRenderer MR = g.GetComponent<MeshRenderer>();
        MeshFilter MF = g.GetComponent<MeshFilter>();
        if (MF == null) MF = g.AddComponent<MeshFilter>();
        if (MR == null) MR = g.AddComponent<MeshRenderer>();
        Clusters[id].MF = MF;
        Clusters[id].MR = MR;
        MR.material = AOEMaterial;
        MR.material.SetTexture("_MainTex", ResponseTexture);
        Mesh M = new Mesh();
        M.name = "Generated Mesh";

        // ALGORITHM
        // Step One - Get List Of Transforms
        AreaOfEffect[] Contrs = CD.Points.ToArray();
        // The two lists must stay parallel. RIGHT_ONE below indexes both.
        InputVectors.Clear();
        InputContributors.Clear();
        foreach (AreaOfEffect AOE in Contrs)
        {
            InputVectors.Add(AOE.gameObject.transform.position);
            InputContributors.Add(AOE);
        }

        // Step Two - Check For Flatness - i.e. Are We Working With A 3D or 2D Object (If 2D Need To Add Layers)
        bool LowDimension = true;
        Vector3 LowDimMask = Vector3.zero;
        if (InputVectors.Count > 2)
        {
            // The plane comes from the first three points. Any later point more than 0.01 off it
            // makes the set three-dimensional.
            Plane p = new Plane(InputVectors[0], InputVectors[1], InputVectors[2]);
            for (int i = 3; i < InputVectors.Count; i++)
            {
                float dist = p.GetDistanceToPoint(InputVectors[i]);
                if (Mathf.Abs(dist) > 0.01f)
                {
                    LowDimension = false;
                    break;
                }
            }
            if (LowDimension)
            {
                Debug.LogError("WARNING: This is FLAT!");
                // Coplanar input is doubled with copies shifted 1 unit along world z, so the hull
                // has thickness.
                LowDimMask = new Vector3(0, 0, 1);
            }
        }


        // Step Three - Setup Conversion To Array of Arrays
        List<HullVertex> Input = new List<HullVertex>();
        foreach (Vector3 V in InputVectors)
        {
            HullVertex Pos = new HullVertex();

            double[] set = new double[3];
            set[0] = V.x;
            set[1] = V.y;
            set[2] = V.z;

            Pos.Position = set;

            Input.Add(Pos);
        }

        // If Not Dimensional Add In Additional Layer Points
        if (LowDimension)
        {
            foreach (Vector3 V in InputVectors)
            {
                HullVertex Pos = new HullVertex();

                double[] set = new double[3];
                set[0] = V.x + LowDimMask.x;
                set[1] = V.y + LowDimMask.y;
                set[2] = V.z + LowDimMask.z;

                Pos.Position = set;

                Input.Add(Pos);
            }
        }


        // Step Four - Pass To Algorithm
        var result = MIConvexHull.ConvexHull.Create<HullVertex, Face>(Input, null);

        // Step Five - Collect Verticies & Faces
        List<Vector3> posList = new List<Vector3>();
        List<int> Tris = new List<int>();

        // Get Offsets Before Expansion For Colours
        double CenX = 0;
        double CenY = 0;
        double CenZ = 0;
        // Add Up Positions
        foreach (HullVertex h in result.Points)
        {
            double[] DPos = h.Position;

            CenX += DPos[0];
            CenY += DPos[1];
            CenZ += DPos[2];
        }
        // Get Total Points
        double Count = 0;
        foreach (var h in result.Points)
        {
            Count++;
        }
        // Get Average Positions
        CenX /= Count;
        CenY /= Count;
        CenZ /= Count;

        // NEW: Work With Actual Appliciaptors
        Dictionary<int, AreaOfEffect> Mapping = new Dictionary<int, AreaOfEffect>();
        int Int = 0;
        foreach (HullVertex h in result.Points)
        {
            // Close Loop Back Onto InputVectors, Get Matching Vertex
            double[] DoStep = h.Position;
            int RIGHT_ONE = 0;
            bool FlagIsValid = false;
            foreach (Vector3 V in InputVectors)
            {
                double val = (V - new Vector3((float)DoStep[0], (float)DoStep[1], (float)DoStep[2])).magnitude;
                // The z-shifted copies are 1 unit from every input, so none falls within 0.1. They
                // leave RIGHT_ONE equal to InputVectors.Count.
                if (System.Math.Abs(val) < 0.1)
                {
                    FlagIsValid = true;
                    break;
                }
                RIGHT_ONE++;
            }
            if (!FlagIsValid)
            {
                Debug.Log("I couldn't find a hull vertex close enough to the object verticies!");
            }
           

            // Add Mapping If The Object Exists In The Initial List (If Its an Added Point, ID Will Fail)
            if (RIGHT_ONE < InputVectors.Count)
            {
                Mapping.Add(Int, InputContributors[RIGHT_ONE]);
            }

            posList.Add(new Vector3((float)DoStep[0], (float)DoStep[1], (float)DoStep[2]));
            Int++;
        }
        // Get Faces
        foreach (Face f in result.Faces)
        {
            double[] tr = f.Vertices[0].Position;
            // Find 
            for (int i = 0; i < posList.Count; i++)
            {
                // Exact equality holds because posList was filled from the same float casts of the
                // same hull vertices.
                if (posList[i].x == (float)tr[0])
                {
                    if (posList[i].y == (float)tr[1])
                    {
                        if (posList[i].z == (float)tr[2])
                        {
                            Tris.Add(i);
                            break;
                        }
                    }
                }
            }

            tr = f.Vertices[1].Position;
            for (int i = 0; i < posList.Count; i++)
            {
                if (posList[i].x == (float)tr[0])
                {
                    if (posList[i].y == (float)tr[1])
                    {
                        if (posList[i].z == (float)tr[2])
                        {
                            Tris.Add(i);
                            break;
                        }
                    }
                }
            }

            tr = f.Vertices[2].Position;
            for (int i = 0; i < posList.Count; i++)
            {
                if (posList[i].x == (float)tr[0])
                {
                    if (posList[i].y == (float)tr[1])
                    {
                        if (posList[i].z == (float)tr[2])
                        {
                            Tris.Add(i);
                            break;
                        }
                    }
                }
            }
        }

        // Step Six - Apply Colours By Finding Nearest Vect
        List<Color> Colors = new List<Color>(Enumerable.Repeat(new Color(1, 1, 1, 0), posList.Count));

        foreach (KeyValuePair<int, AreaOfEffect> kvp in Mapping)
        {
            // Step 1 - Apply Size Offsets When Needed
            Vector3 Pos = posList[kvp.Key];
            // This must come after the face lookup, which matches unmoved positions exactly. A
            // vertex at (3,0,0) with the centroid at the origin and Size 2 moves to (5,0,0).
            if (ApplySizeOffsets)
            {
                Vector3 V = new Vector3(Pos.x - (float)CenX, Pos.y - (float)CenY, Pos.z - (float)CenZ).normalized * kvp.Value.Size;
                posList[kvp.Key] += V;
            }

            Colors[kvp.Key] = new Color(kvp.Value.Value, 0, 0);
        }

        // Apply To Mesh!
        M.SetVertices(posList);
        M.SetTriangles(Tris.ToArray(), 0);
        M.SetColors(Colors);
        M.RecalculateBounds();
        M.RecalculateNormals();

        MF.sharedMesh = M;
        Clusters[id].Map = Mapping;
        Clusters[id].Surf = null;
        // Update skips 0.1 s from here, then repaints from Map.
        LastUpdate = Time.time; // Force Update The Slice

        AOESlicer Slice = g.AddComponent<AOESlicer>();
        Slice.AOEs = CD.Points.ToArray();
        // Added disabled and holding this cluster's points.
        Slice.enabled = false;
        Created.Add(g);
    }

    private void Laneways()
    {
        int Track = 0;

        // Draw Connections
        if (Connections.Count == 0) return;

        // All connections share one link cluster and one mesh.
        ClusterDetail CD = new ClusterDetail();
        CD.id = ClusterMax;
        CD.Style = ClusterDetail.ClusterStyle.link;

        Clusters.Add(CD.id, CD);
        int id = CD.id;
        ClusterMax++;

        Dictionary<int, AreaOfEffect> Mapping = new Dictionary<int, AreaOfEffect>();
        List<Vector3> posList = new List<Vector3>();
        List<int> Tris = new List<int>();

        GameObject g = new GameObject();
        g.transform.position = Vector3.zero;
        g.transform.rotation = Quaternion.identity;
        g.transform.localScale = Vector3.one;
        g.name = "AOE Laneway #" + id;
        Track++;
        Created.Add(g);

        // Setup Mesh Requirements
        MeshRenderer MR = g.GetComponent<MeshRenderer>();
        MeshFilter MF = g.GetComponent<MeshFilter>();
        if (MF == null) MF = g.AddComponent<MeshFilter>();
        if (MR == null) MR = g.AddComponent<MeshRenderer>();
        MR.material = AOEMaterial;
        MR.material.SetTexture("_MainTex", ResponseTexture);
        Mesh m = new Mesh();
        m.name = "Generated Laneway Mesh";


        // Loop Through Response Hooks
        foreach (AOEConnection AC in Connections)
        {
            // The rotation's forward axis points from the target toward the origin, so each end
            // triangle lies across the line between them.
            if (AC.Target == null) continue;
            
            Debug.Log("Establishing Connection From " + AC.name);

            // Step One - Create A Lookat Quaternion
            Quaternion q = Quaternion.LookRotation(AC.gameObject.transform.position - AC.Target.transform.position, Vector3.up);



            // Get Origin Game Object, Will Be Used To Dictionary Correlation + Appropriate Vertex Colouring In The Mesh Renderer
            AreaOfEffect Origin = AC.gameObject.GetComponent<AreaOfEffect>();

            // Step Two - Generate Matrix
            Matrix4x4 mat = Matrix4x4.TRS(Origin.transform.position, q, new Vector3(Origin.Size, Origin.Size, Origin.Size));
            // Square For Now, Future Iterations Will Build Funnel Like Spire
            float Length = 0.25f;
            int OriginPoint = posList.Count; // Get Tri Zero
            // Start & Finish
            posList.Add(mat.MultiplyPoint(new Vector3(Length, Length, 0)));
            // Local corners are scaled by Size. Size 4 gives (1,1,0), (0,-1,0) and (-1,1,0) around
            // the AOE's position.
            posList.Add(mat.MultiplyPoint(new Vector3(0, -Length, 0)));
            posList.Add(mat.MultiplyPoint(new Vector3(-Length, Length, 0)));
            // We Know That The Origin Point Array Is The Same As Always Because 1. Its First, And 2. This Began The List
            // So We Can Simply Get The Last 3 (Length - 3) Tris For This Tri
            OriginPoint = posList.Count - 3;
            // Each end's vertices map to that end's AOE, so Update colours each end by its own
            // value.
            Mapping.Add(OriginPoint, Origin);
            Mapping.Add(OriginPoint+1, Origin);
            Mapping.Add(OriginPoint+2, Origin);


            // Step Three - Generate Matrix
            mat = Matrix4x4.TRS(AC.Target.transform.position, q, new Vector3(AC.Target.Size, AC.Target.Size, AC.Target.Size));

            // Square For Now, Future Iterations Will Build Funnel Like Spire
            posList.Add(mat.MultiplyPoint(new Vector3(Length, Length, 0)));
            posList.Add(mat.MultiplyPoint(new Vector3(0, -Length, 0)));
            posList.Add(mat.MultiplyPoint(new Vector3( -Length, Length, 0)));

            OriginPoint = posList.Count - 3;
            Mapping.Add(OriginPoint, AC.Target);
            Mapping.Add(OriginPoint+1, AC.Target);
            Mapping.Add(OriginPoint+2, AC.Target);

            // CheatPoint is this connection's first vertex. Offsets 0 to 2 are the origin end and
            // 3 to 5 are the target end. The six triangles form the three sides between them, and
            // the two ends are left open.
            int CheatPoint = posList.Count - 6;

            // Organize Tris
            Tris.Add(CheatPoint);
            Tris.Add(CheatPoint + 1);
            Tris.Add(CheatPoint + 3);

            Tris.Add(CheatPoint + 1);
            Tris.Add(CheatPoint + 4);
            Tris.Add(CheatPoint + 3);

            Tris.Add(CheatPoint + 1);
            Tris.Add(CheatPoint + 2);
            Tris.Add(CheatPoint + 4);

            Tris.Add(CheatPoint + 2);
            Tris.Add(CheatPoint + 5);
            Tris.Add(CheatPoint + 4);

            Tris.Add(CheatPoint + 2);
            Tris.Add(CheatPoint);
            Tris.Add(CheatPoint + 5);

            Tris.Add(CheatPoint);
            Tris.Add(CheatPoint + 3);
            Tris.Add(CheatPoint + 5);
        }

        m.SetVertices(posList);
        m.SetTriangles(Tris.ToArray(), 0);
        m.RecalculateBounds();
        m.RecalculateNormals();

        MF.sharedMesh = m;
        CD.Map = Mapping;
        CD.MF = MF;
        CD.MR = MR;
    }

    public enum SurfacingMode
    {
        OnlyInArea,
        Distribute
    }

    /// <summary>
    /// Wraps a Vector3 as the double array MIConvexHull reads. Vec3 narrows it back to float.
    /// </summary>
    public class TriVertex : IVertex
    {
        double[] pos;

        public TriVertex(Vector3 V)
        {
            pos = new double[] { V.x, V.y, V.z };
        }
        public double[] Position { get { return pos; } set { pos = value; } }

        public Vector3 Vec3()
        {
            return new Vector3((float)pos[0], (float)pos[1], (float)pos[2]);
        }
    }

    public class TriCell : TriangulationCell<TriVertex, TriCell>
    {

    }
}
