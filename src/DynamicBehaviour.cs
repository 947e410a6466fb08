using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;

/// <summary>
/// Base for config-driven behaviours; subclasses read string settings through the Parse helpers,
/// which attach binding components instead of returning a value when the setting is bracketed.
/// </summary>
public class DynamicBehaviour
{
	public GameObject gameObject;
	
 	public Dictionary<string, string> other = new Dictionary<string, string> ();
	public string EnabledValue = "1";
	
	/// <summary>
	/// Binding components added by the Parse helpers and OnlyActiveWhenEnabled collect here so
	/// Apply can hand them back with the created behaviour.
	/// </summary>
	protected List<MonoBehaviour> Internals = new List<MonoBehaviour> ();
	
	public DynamicBehaviour ()
	{
	}

	public class Created
	{
		public MonoBehaviour[] Behaviours;
		public GameObject[] Objects;

		public Created (MonoBehaviour[] B, GameObject[] G = null)
		{
			Objects = G;
			Behaviours = B;
		}
	}

	
	public virtual Created Apply ()
	{
		return null;
	}
	
	/// <summary>
	/// Returns the first non-secondary Identity with this ID, or null; secondary copies sharing the
	/// ID are skipped.
	/// </summary>
	public static GameObject GetObjectByARDIID(int id)
	{
		Identity[] ids = GameObject.FindObjectsOfType<Identity>();
		foreach(Identity ident in ids)
		{
			if(ident.ARDIID == id)
			{
				if(!ident.Secondary)
					return ident.gameObject;
			}
		}
		return null;
	}
	
	
	/// <summary>
	/// A bracketed value like "[Prop:lo:hi:a:b]" binds MB's BindPoint to the property and returns
	/// 0; the live value arrives later through the BindingResponse.
	/// </summary>
	public float ParseFloat(string S, string BindPoint = "", MonoBehaviour MB = null, string Path = "")
	{
		if(S == string.Empty)
			return 0;
		
		if(S[0] == '[' && MB != null) //Work out if value is dynamic by checking for square brackets
		{
			//Bind
			BindingResponse BR = MB.gameObject.AddComponent<BindingResponse>();
			BR.ComponentProperty = BindPoint;
			BR.Comp = MB;
			// Strips the outer brackets, so "[Tank1]" with Path "Plant." binds to "Plant.Tank1".
			BR.IncomingProperty = Path + S.Substring (1, S.Length - 2);
			
			//Default to copy mode, 1:1
			BR.Mode = BindingResponse.BindingMode.copy;
			BR.Alpha = 0;
			BR.Beta = 1;
			
			string[] Parts = BR.IncomingProperty.Split(':');
			// With a second field, a "*" means direct mode and any other text means range mode;
			// either way fields 3 and 4 become Alpha and Beta.
			if(Parts.Length > 3)//if input values are given check the Mode (* = direct or Range)
			{
				if (Parts[1] == "*")
				{
					BR.Mode = BindingResponse.BindingMode.direct;
					float.TryParse(Parts[2], out BR.Alpha);
					float.TryParse(Parts[3], out BR.Beta);
				}
				else
				{
					BR.Mode = BindingResponse.BindingMode.range;
					float.TryParse(Parts[2], out BR.Alpha);
					float.TryParse(Parts[3], out BR.Beta);
				}
			}
			
			// Only the property name is kept once the mode fields have been read.
			BR.IncomingProperty = Parts[0];//Set to raw value in case input values defined.
			
			Internals.Add(BR);
			return 0;
		}
		try
		{
			// Unparsable plain text falls through to 0 rather than throwing.
			return float.Parse(S);
		}
		catch(System.Exception)
		{
		}
		return 0;
	}
	
	/// <summary>
	/// Bracketed values bind, as formatted text, and return an empty string; others are returned as they are.
	/// </summary>
	public string ParseString(string S, string BindPoint = "", MonoBehaviour MB = null, string Path = "")
	{
		if(S != string.Empty)
			if(S[0] == '[') //Work out if value is dynamic by checking for square brackets
			{
				//Bind
				BindingResponse BR = MB.gameObject.AddComponent<BindingResponse>();
				BR.ComponentProperty = BindPoint;
				BR.Comp = MB;
				BR.IncomingProperty = Path + S.Substring (1, S.Length - 2);
				//Default to copy mode, 1:1
				BR.Mode = BindingResponse.BindingMode.copy;
				BR.Formatted = true;
				
				Internals.Add(BR);
				return string.Empty;
			}
			
		//Nope, just return a string value
		return S;
	}
	
	public Color ParseColour(string S, string BindPoint = "", MonoBehaviour MB = null)
	{
		// Empty input is treated as opaque black.
		if(S == string.Empty)
			S = "0,0,0,1";
		
		if(S[0] == '#') //Check if a HEX colour
		{
				int hex = System.Convert.ToInt32(S.Substring(1, 6), 16);
				return new Color((hex >> 16) / 255.0f, ((hex >> 8) & 255) / 255.0f, (hex & 255) / 255.0f, 1.0f);
		}
		
		
		//Nope, parse the X,Y,Z string
		string[] Parts = S.Split(',');
		try
		{
			// Three parts give an opaque colour; a missing or bad number gives white.
			if(Parts.Length > 3 )
				return new Color(float.Parse(Parts[0]),float.Parse(Parts[1]),float.Parse(Parts[2]),float.Parse(Parts[3]));
			else
				return new Color(float.Parse(Parts[0]),float.Parse(Parts[1]),float.Parse(Parts[2]),1.0f);
		}catch{}
		return Color.white;
	}
	
	/// <summary>
	/// Adds a BehaviourEnabledResponse only when EnabledValue is bracketed. "[P]" enables on 1,
	/// "[!P]" on anything but 1, "[P|2|3]" enables on 2 or 3, and "[!P|2|3]" on anything else.
	/// </summary>
	public void OnlyActiveWhenEnabled(MonoBehaviour GO)
	{
		// EnabledValue must be non-empty here, since its first character is read.
		if(EnabledValue[0] == '[') //Work out if value is dynamic by checking for square brackets
		{
			BehaviourEnabledResponse BR = GO.gameObject.AddComponent<BehaviourEnabledResponse>();
			BR.ToEnable = GO;
			
			string[] Params =  EnabledValue.Substring(1, EnabledValue.Length - 2).Split('|');
			
			if(Params.Length == 1)
			{
				if(Params[0][0] != '!')
				{
					BR.EnableValues.Add("1");
					BR.Property = Params[0];
				}
				else
				{
					BR.EnableValues.Add("1");
					BR.Invert = true;
					
					BR.Property = Params[0].Substring(1);
				}
			}

			for(int i = 0; i < Params.Length; i ++)
			{
				if(i == 0)
				{
					if(Params.Length > 1)
					{
						BR.Property = Params[i].TrimStart('!');
						BR.Invert = Params[i][0] == '!';
					}
				}
				else
				{
					
					BR.EnableValues.Add(Params[i]);
			 	}
			}


			Internals.Add(BR);
		}
	}
	
	public Vector3 ParseVector3(string S)
	{
		//Parse the X,Y,Z string
		try
		{
			string[] Parts = S.Split(',');
			// Fewer than three parts or a bad number yields Vector3.zero.
			Vector3 ToReturn = new Vector3(float.Parse(Parts[0]),float.Parse(Parts[1]),float.Parse(Parts[2]));
			return ToReturn;
		}catch{}
		return Vector3.zero;
	}
	
	public bool ParseBool(string S, string BindPoint = "", MonoBehaviour MB = null)
	{
		//Parse string input
		if(S == string.Empty)
			return false;
		
		if(S[0] == '[') //Work out if value is dynamic by checking for square brackets
		{
			//Bind
			BooleanBindingResponse BR = gameObject.AddComponent<BooleanBindingResponse>();
			BR.ComponentProperty = BindPoint;
			BR.IncomingProperty = S.Substring (1, S.Length - 2);
			BR.Comp = MB;
			
			// "[P|2|5]" accepts 2 or 5; entries that are not integers are dropped, and with no "|"
			// only 1 is accepted.
			string[] Parts = BR.IncomingProperty.Split('|');//Check for '|' to allow double conditions e. gif(ARDI:IOR1|4){}
			
			List<int> AcVals = new List<int>();
			if(Parts.Length > 1)
			{
				BR.IncomingProperty = Parts[0];
				
				for(int i = 1; i < Parts.Length; i ++)
				{
					try
					{
						AcVals.Add(int.Parse(Parts[i]));
					}catch{}
				}
			}
			else
				AcVals.Add(1);
			
			BR.AcceptedValues = AcVals.ToArray();
			
			
			Internals.Add(BR);
			return false;
		}
		
		//Nope, just return a value
		if(S == "1")
			return true;
		if(S == "yes")
			return true;
		if(S == "true")
			return true;
		

		return false;
	}
}
