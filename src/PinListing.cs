/*
 * Keeps a scrolling list of pinned live values and a record of scanned assets, both held in static
 * lists that other code reaches through static methods. AddPin clones the ToDuplicate template for
 * each new name, gives its Value child a SharedVariable registered with DynamicServerSource, and
 * stacks rows 55 units apart by lowering ybase. RemovePin destroys a row, shifts the rows added
 * after it upward and raises ybase again. Start must run first, because it records the template's
 * size and position and sets the static Instance that the static methods use. RegisterScan keeps
 * scanned assets ordered so that the most recent one is last.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PinList : UITransition
{
    private class PinData
    {
        public GameObject Base;
        public string Name;
        /// <summary>
        /// The property code the pin's value is fetched with; RemovePin and ToggleTag find pins by
        /// this code.
        /// </summary>
        public string Code;
        public string Format;
    }

    public class ScanDetail
    {
        public string Name;
        public int AssetID;
    }

    /// <summary>
    /// Set in Start; AddPin, RemovePin and ToggleTag reach the panel's template and layout only
    /// through it.
    /// </summary>
    private static PinList Instance;

    public GameObject ToDuplicate;
    /// <summary>
    /// Rows are kept in the order they were added, top to bottom, which RemovePin relies on when it
    /// shifts the later rows up.
    /// </summary>
    private static List<PinData> Pins = new List<PinData>();
    public static List<ScanDetail> Scans = new List<ScanDetail>();

    public ToggleSet Toggles;


    
    private Vector2 OriginalSize;


    /// <summary>
    /// The y position where the next pin row goes; it starts at the template's y and drops 55 for
    /// each pin.
    /// </summary>
    private float ybase = 0;
    private float xbase = 0;
    private float OffsetX;



    private bool Showing = true;
    private float ShowTimer = -1;


    /// <summary>
    /// Checks direct children before any grandchild, then searches each child's subtree
    /// depth-first; returns null when nothing matches.
    /// </summary>
    public static GameObject GetTemplateObject(GameObject Base, string Name)
    {
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject obj = Base.transform.GetChild(i).gameObject;
            if (obj.name == Name)
                return obj;
        }

        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject obj = Base.transform.GetChild(i).gameObject;
            GameObject obj2 = GetTemplateObject(obj, Name);
            if (obj2 != null)
                return obj2;
        }

        return null;
    }

    void Start()
    {
        RectTransform rect = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = rect.sizeDelta;
        Instance = this;
        ToDuplicate.SetActive(false);
        ybase = ToDuplicate.transform.localPosition.y;
        xbase = ToDuplicate.transform.localPosition.x;
    }

    public static void AddPin(string Name, string Prop, string Format, string AssetID)
    {
        // A name that is already pinned is ignored, even if its code differs.
        for (int i = 0; i < Pins.Count; i++)
        {
            if (Pins[i].Name == Name)
                return;
        }

        PinData data = new PinData();
        data.Name = Name;
        data.Code = Prop;
        data.Format = Format;
        data.Base = (GameObject)Instantiate(Instance.ToDuplicate);
        GameObject obj = data.Base;
        obj.transform.SetParent(Instance.ToDuplicate.transform.parent);
        obj.transform.localPosition = new Vector3(Instance.xbase, Instance.ybase, 0.0f);
        obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        RectTransform rectTransform = obj.GetComponent<RectTransform>();
        rectTransform.sizeDelta = Instance.OriginalSize;
        // The template must contain FieldName, Value and InfoButton descendants; otherwise the
        // lookup returns null and these calls throw.
        GetTemplateObject(obj, "FieldName").GetComponent<Text>().text = data.Name;
        GameObject val = GetTemplateObject(obj, "Value");
        SharedVariable ns = val.AddComponent<SharedVariable>();
        ns.Name = "Value";
        ns.Value = "Waiting...";
        ns.Format = Format;
        val.AddComponent<DynamicDataUser>();
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        // The value field starts as Waiting... and is handed to DynamicServerSource together with
        // the pin's code.
        DSS.AddData(ns, Prop, true);

        obj.SetActive(true);
        // Each pin places the next row 55 units lower: three pins from a base of 0 leave ybase at
        // -165.
        Instance.ybase -= 55.0f;
        Pins.Add(data);


        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        IS.UpdateListUnder(obj);

        GameObject g = GetTemplateObject(obj, "InfoButton");
        PinThis p = g.GetComponent<PinThis>();
        p.Code = Prop;


        // Adding a pin while the panel is closed switches the toggles to Pins.
        if (!Instance.IsOpen)
            Instance.Toggles.ToggleTo("Pins");

        val = GetTemplateObject(obj, "RescanButton");


        RectTransform tr;
        GameObject T = GetTemplateObject(Instance.gameObject, "ScrollList");

        tr = T.GetComponent<RectTransform>();
        tr.offsetMin = new Vector2(10, 0);
        T = GetTemplateObject(Instance.gameObject, "Interior");
        tr = T.GetComponent<RectTransform>();
        // The inner list height is -ybase, for example 165 for three pins that started at y = 0.
        tr.sizeDelta = new Vector2(0, -Instance.ybase);
    }

    // Pins the live value behind a variable, or unpins it when it is pinned.
    public static void ToggleTag(SharedVariable Var)
    {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        // Finds the DynamicData whose Prop array holds this exact variable; a variable with no
        // source is ignored.
        DynamicServerSource.DynamicData Data = DSS.DataList.Find(D => System.Array.IndexOf(D.Prop, Var) >= 0);
        if (Data == null)
            return;
        // Pins are matched by source code, not by name.
        if (Pins.Exists(P => P.Code == Data.Source))
            RemovePin(Data.Source);
        else
            AddPin(Var.Name, Data.Source, Var.Format, string.Empty);
    }

    // The pins as a pin list share carries them: "name|code|format", joined by ';'.
    public static string PinSet()
    {
        return string.Join(";", Pins.ConvertAll(P => P.Name + "|" + P.Code + "|" + P.Format));
    }

    /// <summary>
    /// Walks back from the newest pin: each later row moves up 55 until the match is reached, and
    /// then the match is destroyed. With pins A, B and C, removing B raises C by 55 and leaves A in
    /// place.
    /// </summary>
    public static void RemovePin(string Prop)
    {
        for (int i = Pins.Count - 1; i >= 0; i--)
        {
            PinData d = Pins[i];
            if (d.Code == Prop)
            {
                Destroy(d.Base);
                Pins.RemoveAt(i);
                Instance.ybase += 55.0f;
                break;
            }
            d.Base.transform.localPosition += new Vector3(0, 55.0f, 0);
        }

        RectTransform tr;
        GameObject T = GetTemplateObject(Instance.gameObject, "ScrollList");
        tr = T.GetComponent<RectTransform>();
        tr.offsetMin = new Vector2(10, 0);
        T = GetTemplateObject(Instance.gameObject, "Interior");
        tr = T.GetComponent<RectTransform>();
        tr.sizeDelta = new Vector2(0, -Instance.ybase);
    }

    /// <summary>
    /// Replaces every row except the template with one row per scan, placed from ybase downward 30
    /// units apart, and lowers ybase by 30 for each row.
    /// </summary>
    private void RefreshList()
    {
        ToDuplicate.SetActive(false);
        float xp = ToDuplicate.transform.localPosition.x;
        Vector2 sizeDelta = Vector2.zero;
        RectTransform rect = ToDuplicate.GetComponent<RectTransform>();
        sizeDelta = rect.sizeDelta;

        Transform TTM = ToDuplicate.transform.parent;
        for (int i = 0; i < TTM.childCount; i++)
        {
            if (TTM.GetChild(i).gameObject == ToDuplicate)
                continue;
            Destroy(TTM.GetChild(i).gameObject);
        }

        foreach (ScanDetail sd in Scans)
        {
            GameObject obj = (GameObject)Instantiate(ToDuplicate);
            obj.transform.SetParent(ToDuplicate.transform.parent);
            obj.transform.localPosition = new Vector3(xp, ybase, 0.0f);
            obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            RectTransform rectTransform = obj.GetComponent<RectTransform>();
            rectTransform.sizeDelta = sizeDelta;
            obj.transform.GetChild(0).gameObject.GetComponent<Text>().text = sd.Name;


            obj.SetActive(true);
            ybase -= 30.0f;
        }
    }

    protected override void UIIn()
    {
        base.UIIn();  //and we'll do the regular in.
    }

    protected override void UIRestore()
    {
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }

    /// <summary>
    /// A repeated asset ID moves the existing entry to the end, keeping its first name, so the last
    /// entry is the most recently registered scan.
    /// </summary>
    public static void RegisterScan(string Name, int AssetID)
    {
        for (int i = 0; i < Scans.Count; i++)
        {
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail d = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(d);
                return;
            }
        }

        ScanDetail d2 = new ScanDetail();
        d2.AssetID = AssetID;
        d2.Name = Name;
        Scans.Add(d2);
    }

    public int GetLastScan()
    {
        // -1 means no scan has been registered.
        if (Scans.Count == 0)
            return -1;
        return Scans[Scans.Count - 1].AssetID;
    }

    public string GetLastName()
    {
        // An empty string means no scan has been registered.
        if (Scans.Count == 0)
            return string.Empty;

        return Scans[Scans.Count - 1].Name;
    }

    /// <summary>
    /// Uses the same ordering as RegisterScan, but can only be called from within the class.
    /// </summary>
    private void Register(string Name, int AssetID)
    {
        for (int i = 0; i < Scans.Count; i++)
        {
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail d = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(d);
                return;
            }
        }

        ScanDetail d2 = new ScanDetail();
        d2.AssetID = AssetID;
        d2.Name = Name;
        Scans.Add(d2);
    }



}
