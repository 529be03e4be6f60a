/*
 * Shows the active filters of the FilterSystem as a list of rows cloned from the ToDuplicate
 * template. UpdateList closes the panel and its toggles when no filters remain, and otherwise
 * rebuilds the rows. Opening the panel through UIIn also rebuilds them. Each top-level filter gets
 * a row labelled by its style: a tag, a relationship direction or a nearby asset. Rows are spaced
 * 38 units apart, and the scroll content is sized to their total height.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilterUI : UITransition
{
    public GameObject ToDuplicate;
    private bool SearchComplete;
    public ToggleSet Toggler;
    private float STimer = -1;


    void Start()
    {
        ToDuplicate.SetActive(false);
    }

    public void UpdateList()
    {
        FilterSystem System = DataCore.GetCore().GetComponent<FilterSystem>();

        // With no filters, the animator's In flag is set false along with closing the toggles and
        // the panel.
        if (System.Filters.Count == 0)
        {
            Animator animt = gameObject.GetComponent<Animator>();
            animt.SetBool("In", false);
            Toggler.CloseAll();
            CloseUI();
        }
        else
            RefreshList();
    }

    private void RefreshList()
    {
        ToDuplicate.SetActive(false);
        // Rows start at the template's own position and copy its size, so where the template sits
        // sets the list's origin.
        float yp = ToDuplicate.transform.localPosition.y;
        float xp = ToDuplicate.transform.localPosition.x;
        Vector2 sizeDelta = Vector2.zero;
        RectTransform rect = ToDuplicate.GetComponent<RectTransform>();
        sizeDelta = rect.sizeDelta;

        Transform TTM = ToDuplicate.transform.parent;
        // Every sibling except the template is destroyed; Destroy takes effect at the end of the
        // frame, so the forward loop still visits each child.
        for (int i = 0; i < TTM.childCount; i++)
        {
            if (TTM.GetChild(i).gameObject == ToDuplicate)
                continue;
            Destroy(TTM.GetChild(i).gameObject);
        }

        FilterSystem System = DataCore.GetCore().GetComponent<FilterSystem>();

        foreach (FilterSystem.FilterDef def in System.Filters)
        {
            // Filters with a Parent are skipped, so only top-level filters get a row.
            if (def.Parent != null)
                continue;

            GameObject obj = (GameObject)Instantiate(ToDuplicate);
            // SetParent keeps the world transform here, so position and scale are set explicitly
            // afterwards.
            obj.transform.SetParent(ToDuplicate.transform.parent);
            obj.transform.localPosition = new Vector3(xp, yp, 0.0f);
            obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            RectTransform rectTransform = obj.GetComponent<RectTransform>();
            rectTransform.sizeDelta = sizeDelta;

            for (int j = 0; j < obj.transform.childCount; j++)
            {
                // The FullName child carries the filter summary; other children get text only for
                // relationship filters.
                if (obj.transform.GetChild(j).gameObject.name == "FullName")
                {
                    string Outp = string.Empty;
                    if (def.Style == FilterSystem.FilterDef.FilterStyle.tag)
                        Outp = "Tag: " + def.Key;
                    // Relationship rows read Upstream or Downstream followed by the relationship
                    // name, and Part Of for any other direction; these rows and nearby-asset rows
                    // are set to a height of 25.
                    if (def.Style == FilterSystem.FilterDef.FilterStyle.relationship)
                    {
                        Outp = "Part Of ";
                        if (def._dir == FilterSystem.FilterDef.FilterRelDir.up)
                            Outp = "Upstream ";
                        if (def._dir == FilterSystem.FilterDef.FilterRelDir.down)
                            Outp = "Downstream ";

                        Outp += def._relationship;
                        RectTransform rect2 = obj.GetComponent<RectTransform>();
                        rect2.sizeDelta = new Vector2(rect2.sizeDelta.x, 25.0f);
                    }

                    if (def.Style == FilterSystem.FilterDef.FilterStyle.localrelationship)
                    {
                        Outp = "Items Near ";
                        Outp += def._asset.name;
                        RectTransform rect2 = obj.GetComponent<RectTransform>();
                        rect2.sizeDelta = new Vector2(rect2.sizeDelta.x, 25.0f);
                    }


                    obj.transform.GetChild(j).gameObject.GetComponent<Text>().text = Outp;
                }
                else
                {
                    if (def.Style == FilterSystem.FilterDef.FilterStyle.relationship)
                    {
                        string Outp = string.Empty;

                        // Any direction other than up reads To, followed by the asset name.
                        if (def._dir == FilterSystem.FilterDef.FilterRelDir.up)
                            Outp += "From ";
                        else
                            Outp += "To ";

                        Outp += def._asset.name;

                        obj.transform.GetChild(j).gameObject.GetComponent<Text>().text = Outp;
                    }
                }
            }
            obj.SetActive(true);

            // Each row puts the next one 38 units lower: after three rows, yp is the start minus
            // 114.
            yp -= 38.0f;
        }
        RectTransform tr;
        GameObject T = GetTemplateObject(gameObject, "ScrollRect");
        tr = T.GetComponent<RectTransform>();
        tr.offsetMin = new Vector2(10, 0);

        // Content height is -yp, so a template at y = 0 with three rows gives 114.
        T = GetTemplateObject(gameObject, "Content");
        tr = T.GetComponent<RectTransform>();
        tr.sizeDelta = new Vector2(0, -yp);


        ScrollRect myRect = ToDuplicate.transform.parent.parent.GetComponent<ScrollRect>();
        myRect.verticalNormalizedPosition = 1.0f;
    }

    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();  //and we'll do the regular in.
    }


    /// <summary>
    /// Checks direct children by name first, then searches each child's subtree depth-first;
    /// returns null when nothing in the tree has that name.
    /// </summary>
    private GameObject GetTemplateObject(GameObject Base, string Name)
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

    protected override void UIRestore()
    {
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
