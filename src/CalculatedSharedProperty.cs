/*
 * Sets the property named by VariableName to ValueIfTrue when every condition's property equals
 * its expected value. Otherwise it sets ValueIfFalse, unless SetIfFalse is off. It re-evaluates
 * whenever a dependency reports an update.
 */
using UnityEngine;

public class CalculatedSharedProperty : MonoBehaviour, ISharedPropertyUser
{
	public BasicCondition[] Conditions;
	public string VariableName = string.Empty;
	public string ValueIfTrue = string.Empty;
	public string ValueIfFalse = string.Empty;
	public bool SetIfFalse = true;
	
	private SharedProperty Prop;
	
	void Start () 
	{
		this.Prop = InteractionSystem.Connect(this.gameObject, this.VariableName);
		
		for (int i=0; i<Conditions.Length; i++)
		{
			Conditions[i].Property = InteractionSystem.Depend(this.gameObject, this, Conditions[i].Variable);
		}
	}
	
	public void PropertyUpdated()
	{
		if(this.Conditions!=null)
		{
			bool all = true;
			foreach (var item in this.Conditions)
			{
				if(item.Property.Value!=item.Value) 
				{
					all = false;
					// One mismatch decides the result, so the scan stops here; an empty array
					// counts as all conditions met.
					break;
				}
			}
			
			if(all==true)
			{
				this.Prop.Set(this.ValueIfTrue, true);
			} else if(SetIfFalse) this.Prop.Set(this.ValueIfFalse, true);
		}
	}
}
