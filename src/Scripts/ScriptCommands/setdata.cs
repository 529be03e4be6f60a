/*
 * Writes one value into the live data for a named asset. Begin resolves the asset's ARDIID from
 * the Identity under "Dynamic Object Base" with a case-insensitive name match and maps Property to
 * its ID and type through the ARDI server. It then builds the "id:propertyId:type" key, injects
 * Value and finishes at once.
 */
using UnityEngine;

public class setdata : ScriptStep 
{
	public string Asset;
	public string Property;
	public string Value;	
	private DynamicServerSource DSS;
	
	public override void Begin ()
	{
		GameObject Env = GameObject.Find("Environment");
		int ID = -1;
		if(ID == -1)
		{
			GameObject DOB = GameObject.Find ("Dynamic Object Base");
			Identity[] IDs = DOB.GetComponentsInChildren<Identity>();
			string LowerAsset = Asset.ToLower();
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
		// Keys use "state" for STATUS properties, "value" for ENUM and "measurement" otherwise;
		// asset 12 with ENUM property 7 gives "12:7:value".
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
		string Translation = ID.ToString() + ":" +PropertyID.ToString() +  ":" + PropertyType;
		// Value is passed as the raw string, whereas animatedata parses it to a float.
		DSS.Inject(Translation,Value);
		Finished();
	}
}
