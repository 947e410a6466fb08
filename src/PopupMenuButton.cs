/*
 * Passes this row's ID and Code to its menu when pressed.
 */
using UnityEngine;

public class PopupMenuButton : MonoBehaviour {

	public int ID;
	public string Code;
	public PopupListMenu Menu;

	public void ButtonPressed(){
		Menu.ButtonPressed(ID, Code);

	}
}
