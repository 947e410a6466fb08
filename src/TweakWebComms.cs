/*
 * Receives a server|id|auth string, copies its three parts onto the clicker and asks it to load
 * that asset.
 */
using UnityEngine;

public class TweakWebComms : MonoBehaviour {
	
	private bool FirstTime = true;

	public ModelTweakClicker Clicker;

	public void LoadAsset(string S)
	{
		string[] Parts = S.Split('|');
		Clicker.ServerName = string.Empty + Parts[0];
		// int.Parse throws if the middle part is not a whole number, so LoadNewAsset is never
		// reached.
		Clicker.BaseID = int.Parse (Parts [1]);
		Clicker.AuthCode = string.Empty + Parts [2];
		Debug.LogError("Loading Asset " + Clicker.BaseID + " from " + Clicker.ServerName);
		Clicker.LoadNewAsset ();
	}

	void Start()
	{
	}
}
