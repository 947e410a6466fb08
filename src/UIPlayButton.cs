/*
 * Activation asks the play UI to play the item with this ID.
 */
using UnityEngine;

public class UIPlayButton : MonoBehaviour {

	public int ID;
	public PlayUI PUI;

	public void Activate()
	{
		PUI.PlayItem(ID);
	}
	public void DeActivate()
	{
	}
}
