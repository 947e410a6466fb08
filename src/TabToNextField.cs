using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabToNextField : MonoBehaviour {

	EventSystem system;
	
	void Start () 
	{
		system = EventSystem.current;
	}
	
	
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.Tab)) 
		{
			Debug.Log ("Got Tab!");
			// Nothing happens if nothing is selected or the selection has no Selectable component.
			GameObject current = system.currentSelectedGameObject;
			Selectable currentSelectable = current != null ? current.GetComponent<Selectable>() : null;
			Selectable next = currentSelectable != null ? currentSelectable.FindSelectableOnDown() : null;
			
			if (next != null) 
			{            
				InputField inputfield = next.GetComponent<InputField>();
				// A simulated click also places the caret, which selection alone does not do.
				if (inputfield != null) inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

				system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
			}
		}
	}
}
