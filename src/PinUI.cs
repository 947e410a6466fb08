/*
 * Draws each pin as a semi-transparent button stacked upward from the bottom-left corner, and
 * unpins it when clicked; a first pass sizes every button to the largest label.
 */
using UnityEngine;

public class PinUI : MonoBehaviour {
	private PinSet PS;
	private DisplayModeBase DMB;
	
	void Start() {
		PS = DataCore.GetCore().GetComponent<PinSet>();
	}
	
	void OnGUI() {
		if (PS == null) {
			PS = DataCore.GetCore().GetComponent<PinSet>();
		}
		if (PS == null) { return; }
		
		
		UIScaling.Scale(10,Screen.height-10);
		Vector2 MaxSize = new Vector2(100,10);
		
		if (DMB == null) {
			DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		}
		
		
		// MaxSize ends as the widest and tallest label, never smaller than 100 by 10.
		for (int i=0;i<PS.Pins.Count;i++) {
			string TName = PS.Pins[i].gameObject.name+" "+PS.Pins[i].Name+" - "+PS.Pins[i].AsString();
			Vector2 ThisSize = GUI.skin.box.CalcSize(new GUIContent(TName));
			
			if (ThisSize.y > MaxSize.y) { MaxSize = new Vector2(MaxSize.x,ThisSize.y); }
			if (ThisSize.x > MaxSize.x) { MaxSize = new Vector2(ThisSize.x,MaxSize.y); }
		}
		
		//----Decrement y position first,ect
		float Ypos = Screen.height-(30+MaxSize.y);
		// While the display mode is active the stack starts 25 higher and buttons sit at x 10
		// instead of 20.
		if (DMB != null && DMB.Active) {
			Ypos -= 25;
		}
		
		GUI.color = new Color(1.0f,1.0f,1.0f,0.75f);
		for (int i=0;i<PS.Pins.Count;i++) {
			string TName = PS.Pins[i].gameObject.name+" "+PS.Pins[i].Name+" - "+PS.Pins[i].AsString();
			
			if (DMB != null && DMB.Active) {
				if (GUI.Button(new Rect(10,Ypos,MaxSize.x+10,MaxSize.y+10),TName)) {
					// Stepping i back reaches the pin that slid into this index, and skipping the
					// Ypos step draws it in the freed slot.
					PS.Pins.RemoveAt(i);
					i--;
					continue;
				}
			} else {
				if (GUI.Button(new Rect(20,Ypos,MaxSize.x+10,MaxSize.y+10),TName)) {
					PS.Pins.RemoveAt(i);
					i--;
					continue;
				}
			}
			// Example: MaxSize.y 22 on a 600-high screen puts the first button at 548 and the next
			// at 511.
			Ypos -= (MaxSize.y + 15);
		}
		GUI.color = Color.white;
	}
}
