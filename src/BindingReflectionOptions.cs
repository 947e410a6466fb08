/*
 * Resolves a dotted member path such as "A.B" against an object by reflection, then reads or
 * writes that member as a string. Get takes the first segment and matches it against public fields
 * first, then public properties, and recurses into that member's current value with the rest of
 * the path. GetValue and SetValue then act on the last member found and its holder, and SetValue
 * converts the string through BindingDetail.
 */
using System;
using System.Reflection;

public class BindingReflectionOptions
{
	public FieldInfo Field;
	public PropertyInfo Property;
	
	public object Parent;
	
	public static BindingReflectionOptions Get(object Obj,string Value)
	{
		BindingReflectionOptions BR = new BindingReflectionOptions();
		
		// Store All Parents
		BR.Parent = Obj;
		
		
		// Get Type
		Type Typer = Obj.GetType ();
		
		
		// First Check For Complex Objects, Seperated By Periods (.)
		string ContinueHere = string.Empty;
		
		// For "Pos.x", i is 3, so Value becomes "Pos" and ContinueHere becomes "x". Only the first
		// period is split here; the recursive call handles the rest.
		int i = Value.IndexOf("."); 
		
		if(i > -1)
		{
			ContinueHere = Value.Substring(i+1,Value.Length-(i+1));
			Value = Value.Substring(0,i);
			UnityEngine.Debug.LogWarning("Attempting To Locate Member " + Value + " With Children " + ContinueHere);
		}
		
		// Find Values Within Object
		FieldInfo[] FIs = Typer.GetFields();
		
		foreach(FieldInfo FI in FIs)
		{
			if(FI.Name == Value)
			{
				BR.Field = FI;
				break;
			}
		}
		
		if(BR.Field == null)
		{
			// Not Found, Check Properties
			PropertyInfo[] PIs = Typer.GetProperties();
			
			foreach(PropertyInfo PI in PIs)
			{
				if(PI.Name == Value)
				{
					BR.Property = PI;
					break;
				}
			}
		}
		
		// Validity Check
		if(BR.Field == null && BR.Property == null)
		{
			// Don't Waste Time On This Failure, Try Next Option
			return null;
		}
		else
		{
			// Recurse
			if(ContinueHere != string.Empty)
			{
				// We Can Continue
				if(BR.Field != null)
				{
					// The result's Parent is this intermediate value, so later reads and writes go
					// to that object.
					return Get(BR.Field.GetValue(Obj),ContinueHere);
				}
				else
				{
					return Get(BR.Property.GetValue(Obj,null),ContinueHere);
				}
			}
			else
			{
				return BR;
			}
		}
	}
	
	public static object GetCompatibleObject(Type T,string S)
	{
		return BindingDetail.GetCompatibleObject(T,S);
	}
	
	public string GetValue()
	{
		if(Field != null)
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
		if(Field != null)
		{
			Field.SetValue(Parent,GetCompatibleObject(Field.FieldType,S));
		}
		else
		{
			Property.SetValue(Parent,GetCompatibleObject(Property.PropertyType,S),null);
		}
	}
}
