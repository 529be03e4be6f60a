/*
 * Writes a text value into a named public field or property of a Unity component through
 * reflection, converting the text to that member's type first. The first SetValue call searches
 * public fields, then public properties, caches the match and stores the member's value from
 * before that write in ErrorValue. Later calls go straight to the cached member. If nothing
 * matches, Parent is disabled and the candidate names are logged.
 */
using UnityEngine;
using System;
using System.Reflection;

[Serializable]
public class BindingDetail
{
	public MonoBehaviour Parent;
	public Component Target;
	public string Property;
	public string ErrorValue = string.Empty;
	public FieldInfo TargetField;
	public PropertyInfo TargetProperty;

	/// <summary>
	/// Converts S to T: strings pass through, float and int become zero when parsing fails, bool is
	/// true only for "yes", "on", "1" or "true" in any case, and unlisted types get S unchanged.
	/// Any exception not caught by an inner handler, such as a null S in the bool branch, yields
	/// string.Empty.
	/// </summary>
	static public object GetCompatibleObject(Type T, String S)
	{
		try
		{
			if(T==typeof(String))
			{
				return S;
			}
			if(T==typeof(float))
			{
				try
				{
					return float.Parse(S);
				}
				catch(Exception)
				{
					return 0.0f;
				}
			}
			if(T==typeof(int))
			{
				try
				{ return int.Parse (S); }
				catch(Exception)
				{ return 0;}
			}
			if(T==typeof(short))
			{
				return short.Parse (S);
			}
			if(T==typeof(bool))
			{
				bool Result = false;
				S=S.ToLower();
				if(S=="yes" || S == "on" || S =="1" || S == "true")
				{
					Result = true;
				}
				return Result;
			}
			return S;
		}
		catch
		{
			return string.Empty;
		}
	}
	public void SetValue(string S)
	{
		// The cached members serve as the "already resolved" marker, so the reflection search runs
		// only until one of them is set.
		if(TargetField == null && TargetProperty == null)
		{
			Type t = Target.GetType();
			FieldInfo[] Fields = t.GetFields();
			bool Found = false;
			
			foreach(FieldInfo InCurrent in Fields)
			{
				if(InCurrent.Name == Property)
				{
					Found = true;
					TargetField = InCurrent;
					// ErrorValue is filled only while still empty, so it keeps the member's value
					// from before this binding first wrote to it.
					if(ErrorValue == string.Empty)
					{
						ErrorValue = InCurrent.GetValue(Target).ToString();
					}
					
					InCurrent.SetValue(Target,GetCompatibleObject(InCurrent.FieldType,S));
					break;
				}
			}
			PropertyInfo[] Properties = t.GetProperties();
			foreach(PropertyInfo InCurrent in Properties)
			{
				if(InCurrent.Name == Property)
				{
					Found = true;
					TargetProperty = InCurrent;
					if(ErrorValue == string.Empty)
					{
						ErrorValue = InCurrent.GetValue(Target,null).ToString();
					}				
					InCurrent.SetValue(Target,GetCompatibleObject(InCurrent.PropertyType,S),null);
					break;
				}
			}
	
			if(Found == false)
			{
				Parent.enabled = false;
				// Candidates lists every public field name and then every property name, one per
				// line, so the log shows what Property could have been.
				string Candidates = string.Empty;
				foreach(FieldInfo InCurrent in Fields)
				{
					if(Candidates != string.Empty)
					{
						Candidates+="\n";
					}
					Candidates+=InCurrent.Name;
				}
				foreach(PropertyInfo InCurrent in Properties)
				{
					if(Candidates != string.Empty)
					{
						Candidates+="\n";
					}
					Candidates+=InCurrent.Name;
				}
				Debug.Log("Unable To Find Matching Property - Binding Disabled On " + Parent.gameObject.name);
				Debug.Log("Candidates Are: " + Candidates);

			}
		}
		else
		{
			//Assume TargetField and TargetProperty are valid
			if(TargetProperty!=null)
			{TargetProperty.SetValue(Target,GetCompatibleObject(TargetProperty.PropertyType,S),null);}
			else
			{TargetField.SetValue(Target,GetCompatibleObject(TargetField.FieldType,S));}
		}
	}
}
