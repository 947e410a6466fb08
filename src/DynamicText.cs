/*
 * Instantiates the TextDecoration prefab as a child of this object, and places, scales and rotates
 * it from the parsed offset, size and rotation. A TextUpdateResponse is added holding the parsed
 * text, the label and the prefab's TextMesh, and the mesh colour comes from Color. The child
 * object is returned alongside the component.
 */
using UnityEngine;


public class DynamicText : DynamicBehaviour {
	
	public string text = "";
	public string label = "";
	public string offset = "0,1,0";
	public string size = "1,1,1";
	public string rotation = "0,180,0";
	public string Color = "0,0,0,1";
	
	public override Created Apply()
	{
		var textObject = Object.Instantiate((GameObject)Resources.Load("Prefabs/TextDecoration")) as GameObject;
		textObject.name = "Decorative Text";
		textObject.transform.parent = gameObject.transform;
		textObject.transform.localPosition = ParseVector3(this.offset);
		textObject.transform.localScale = ParseVector3(this.size);
		textObject.transform.localRotation = Quaternion.Euler(ParseVector3(this.rotation));

		var textMesh = textObject.GetComponent<TextMesh>();

		var updateBehaviour = textObject.AddComponent<TextUpdateResponse>();
		updateBehaviour.Text = ParseString(this.text, "Text", updateBehaviour, "../");
		updateBehaviour.TM = textMesh;
		updateBehaviour.Label = label;
		
		Internals.Add(updateBehaviour);
		// Inside this class the simple name Color binds to the string field, not
		// UnityEngine.Color.
		textMesh.color = ParseColour(Color);
		return new Created(Internals.ToArray(), new GameObject[] { textObject });
	}
}
