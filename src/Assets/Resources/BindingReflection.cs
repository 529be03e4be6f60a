/*
 * Resolves a dotted member path against an object by reflection and wraps the final public field
 * or property together with the object that owns it, so its value can be read as a string or
 * written from one. Each segment is looked up on the value of the previous one, recursing until no
 * dot is left.
 */
using UnityEngine;
using System;
using System.Reflection;

public class BindingReflectionOptions
{
	public FieldInfo Field;
	public PropertyInfo Property;
	public object Parent;
	
	public BindingReflectionOptions()
	{
	}
	
	public static BindingReflectionOptions Get(object Obj, String Value)
	{
		BindingReflectionOptions Result = new BindingReflectionOptions();
		Result.Parent = Obj;
		Type t = Obj.GetType();
		string child = string.Empty;
		// Only the first dot splits here; the rest of the path stays in child for the recursive
		// call.
		int Stop = Value.IndexOf(".");
		if(Stop >-1)
		{
			child = Value.Substring(Stop+1);
			Value = Value.Substring(0,Stop);
			Debug.LogWarning("Attempting To Locate Member " + Value + " With Children " + child);
		}
		FieldInfo[] Fields = t.GetFields();
		foreach(FieldInfo InCurrent in Fields)
		{
			if(InCurrent.Name == Value)
			{
				Result.Field = InCurrent;
				break;
			}
		}
		// A field wins over a property with the same name.
		if(Result.Field==null)
		{
			PropertyInfo[] Properties = t.GetProperties();
			foreach(PropertyInfo InCurrent in Properties)
			{
				if(InCurrent.Name==Value)
				{
					Result.Property = InCurrent;
					break;
				}
			}
		}
		// Null means this segment matched no public field or property, so callers must check for
		// it.
		if(Result.Field == null && Result.Property == null)
		{
			return null;
		}
		// Recursion passes the member's current value as the new owner. For "A.B", A is found on
		// Obj, its value V is read, and the result is Get(V, "B"), whose Parent is V rather than
		// Obj.
		if(child!=string.Empty)
		{
			if(Result.Field != null)
			{
				return BindingReflectionOptions.Get(Result.Field.GetValue(Obj),child);
			}
			else
			{
				return BindingReflectionOptions.Get(Result.Property.GetValue(Obj,null),child);
			}
		}
		return Result;
	}
	
	public static object GetCompatibleObject(Type T, String S)
	{
		return BindingDetail.GetCompatibleObject(T,S);	
	}
	
	/// <summary>
	/// Get returns options only when Field or Property is set, so one of these branches has a
	/// member to read.
	/// </summary>
	public string GetValue()
	{
		if(Field!=null)
		{
			return Field.GetValue(Parent).ToString();
		}
		else
		{
			return Property.GetValue(Parent,null).ToString();
		}
	}
	
	public void SetValue(string S)
	{
		if(Field!=null)
		{
			Field.SetValue(Parent,GetCompatibleObject(Field.FieldType,S));
		}
		else
		{
			Property.SetValue(Parent,GetCompatibleObject(Property.PropertyType,S),null);
		}
	}
}
