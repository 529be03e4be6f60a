/*
 * Rebuilds a UI legend from a colour lookup table by cloning a template row. Refresh notifies the
 * listed objects and destroys every sibling of the template. It then resizes the container two
 * levels up to fit the table's name count. Last, it places clones at growing vertical offsets: one
 * per colour-name pair, or just two fixed rows when Differential is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayModeLegend : MonoBehaviour 
{
	public ColourLookupTable Table;
	public GameObject LegendBase;
	public bool Differential;
	public GameObject[] NotifyWhenUpdated;

	public void Refresh()
	{
		if (Table==null)
			return;
		if (NotifyWhenUpdated!=null)
			foreach (GameObject G in NotifyWhenUpdated)
				if (Table.m_Names.Count>0)
					G.SendMessage("LegendUpdated");
		Transform Parent=LegendBase.transform.parent;
		// Destroy is deferred to the end of the frame, so childCount and the child indices stay
		// stable while this loop runs.
		for (int i=0;i<Parent.childCount;i++)
			if (Parent.GetChild(i).gameObject!=LegendBase)
				Destroy(Parent.GetChild(i).gameObject);
		RectTransform BaseBox=LegendBase.GetComponent<RectTransform>();
		int item=Table.m_Names.Keys.Count;
		RectTransform ParentBox=Parent.parent.gameObject.GetComponent<RectTransform>();
		// Height is rows times (row height plus 2) plus 6, using the name count even in
		// differential mode; e.g. 4 names with 20-unit rows gives 4*22+6=94.
		ParentBox.sizeDelta=new Vector3(ParentBox.sizeDelta.x,(float)item*(BaseBox.sizeDelta.y+2f)+6f);
		float VerticalOffset=3;
		if (Differential)
		{
			GameObject Instance;
			
			Instance=Instantiate(LegendBase) as GameObject;
			Instance.transform.SetParent(BaseBox.parent,false);
			ParentBox=Instance.GetComponent<RectTransform>();
			ParentBox.anchoredPosition=new Vector3(BaseBox.anchoredPosition.x,VerticalOffset);
			VerticalOffset+=BaseBox.sizeDelta.y+2f;
			Image InstanceImage=Instance.GetComponent<Image>();
			InstanceImage.color=Color.green;
			Text InstanceText=Instance.GetComponentInChildren<Text>();
			InstanceText.text="No Change";
			Instance.SetActive(true);
			
			Instance=Instantiate(LegendBase) as GameObject;
			Instance.transform.SetParent(BaseBox.parent,false);
			ParentBox=Instance.GetComponent<RectTransform>();
			ParentBox.anchoredPosition=new Vector3(BaseBox.anchoredPosition.x,VerticalOffset);
			VerticalOffset+=BaseBox.sizeDelta.y+2f;
			InstanceImage=Instance.GetComponent<Image>();
			InstanceImage.color=Color.red;
			InstanceText=Instance.GetComponentInChildren<Text>();
			InstanceText.text="Changed";
			Instance.SetActive(true);	
			return;	
		}
		foreach (var Pair in Table.m_Names)
		{
			GameObject Instance;

			Instance=Instantiate(LegendBase) as GameObject;
			Instance.transform.SetParent(BaseBox.parent,false);
			ParentBox=Instance.GetComponent<RectTransform>();
			ParentBox.anchoredPosition=new Vector3(BaseBox.anchoredPosition.x,VerticalOffset);
			VerticalOffset+=BaseBox.sizeDelta.y+2f;
			Image InstanceImage=Instance.GetComponent<Image>();
			InstanceImage.color=new Color(Pair.Key.r,Pair.Key.g,Pair.Key.b,0.65f);
			Text InstanceText=Instance.GetComponentInChildren<Text>();
			InstanceText.text=Pair.Value;
			// Dark swatches get white text: (0.2,0.3,0.2) sums to 0.7 and gets white, while mid
			// grey (0.5,0.5,0.5) sums to 1.5 and gets black.
			if ((Pair.Key.r+Pair.Key.g+Pair.Key.b)<0.8f)
				InstanceText.color=Color.white;
			else
				InstanceText.color=Color.black;
			Instance.SetActive(true);
		}
	}
}
