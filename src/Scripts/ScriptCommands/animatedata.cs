/*
 * Animates a live data value for a named asset over Duration seconds. Begin finds the ARDIID of
 * the Identity under "Dynamic Object Base" whose Name matches Asset case-insensitively, looks up
 * Property in the ARDI server's property list and builds an "id:propertyId:type" key. OnUpdate
 * then injects eased values from the current reading to Value each frame and finishes when it gets
 * there.
 */
using UnityEngine;

public class animatedata : ScriptStep 
{
	public string Asset;
	public string Property;
	public string Value;	
	public string Duration = "2";
	private DynamicServerSource DSS;
	private string Translation;
	private float Timing = 2.0f;
	private float StartTime = -1.0f;
	private float FromValue;
	private float ToValue = 100.0f;
	
	public override void Begin ()
	{
		GameObject Env = GameObject.Find("Environment");
		int ID = -1;
		if(ID == -1)
		{
			GameObject DOB = GameObject.Find ("Dynamic Object Base");
			Identity[] IDs = DOB.GetComponentsInChildren<Identity>();
			string LowerAsset = Asset.ToLower();
			// There is no break, so when several identities share the name the last one wins.
			foreach(Identity I in IDs)
			{
				if(I.Name.ToLower() == LowerAsset)
				{
					ID = I.ARDIID;
				}
			}
		}
		if(ID == -1)
		{
			Debug.LogWarning("Unable to locate an asset for " + Asset);
			Finished();
			return;
		}
		// Type defaults to "measurement"; STATUS maps to "state" and ENUM to "value". For example,
		// asset 12 with STATUS property 5 gives "12:5:state", and an unmatched Property leaves
		// PropertyID at 0.
		string PropertyType = "measurement";
		int PropertyID = 0;
		
		ARDIServer MyARDI = (ARDIServer)DataCore.GetCore().GetComponent<ARDIServer>();
		foreach(ARDIServer.Prop InEach in MyARDI.ARDIProperties)
		{
			if(InEach.Name == Property)
			{
				PropertyID = InEach.ID;
				if(InEach.Type=="STATUS")
				{
					PropertyType = "state";
				}
				if(InEach.Type == "ENUM")
				{
					PropertyType = "value";
				}
				break;
			}
		}
		
		DSS = (DynamicServerSource)DataCore.GetCore().GetComponent<DynamicServerSource>();
		Translation = ID.ToString() + ":" +PropertyID.ToString() +  ":" + PropertyType;
		// A parse failure keeps the defaults (2 seconds, target 100). A NaN reading starts the
		// animation from 0.
		try
		{
			Timing = float.Parse (Duration);
			ToValue = float.Parse(Value);
			FromValue = DSS.GetAsFloat(Translation);
			if(float.IsNaN(FromValue))
			{
				FromValue = 0;
			}
		}
		catch
		{}	
		StartTime = Time.time;
	}

	public override void OnUpdate()
	{
		//not really a persistent operation, just use this method to animate the values
		float PercentDone = Mathf.SmoothStep(0.0f,1.0f,(Time.time - StartTime)/Timing);
		// SmoothStep clamps and eases the time fraction. With Timing 2, half a second gives a
		// fraction of 0.25, eased to 0.15625, and at 2 seconds the fraction reaches 1, so the
		// final inject writes ToValue exactly.
		if(PercentDone >= 1.0f)
		{
			DSS.Inject(Translation,ToValue);
			Finished();
			return;
		}
		DSS.Inject(Translation,Mathf.Lerp(FromValue,ToValue,PercentDone));
	}
}
