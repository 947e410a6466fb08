/*
 * Manages panels, each paired with a button image tinted light while its panel is open and grey
 * while it is closed. ToggleTo opens or closes the named panel and closes every other open one;
 * Escape and CloseAll close panels. With Overlapped set, the other buttons are hidden while a
 * panel is open and are shown again once it closes.
 */
using UnityEngine;

using System;
using UnityEngine.UI;

public class ToggleSet : MonoBehaviour {

	[Serializable]
	public class ToggleButton
	{
		public UITransition UIElement;
		public string Name;
		public Image Img;
	}

	public ToggleButton[] Toggles;

	ToggleButton Active;

	/// <summary>
	/// Closes only the first open panel found and reports whether it closed one, so repeated calls
	/// close panels one at a time.
	/// </summary>
	public bool Escape()
	{
		foreach(ToggleButton T in Toggles)
		{
			if(T.UIElement.IsOpen)
			{
				T.UIElement.ToggleUI();
				T.Img.color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
				EnableButtons();
				return true;
			}
		}
		return false;
	}

	public bool Overlapped = false;

	public void ToggleTo(string S)
	{
		bool AnyOpen = false;
		foreach(ToggleButton T in Toggles)
		{
			if (S == T.Name)
			{
				if (!T.UIElement.IsOpen)
				{
					T.UIElement.OpenUI();
					T.Img.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
					Active = T;
					DisableButtons();
				}
				else
				{
					T.UIElement.ToggleUI();
					T.Img.color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
					EnableButtons();
				}
			}
			else
			{
				if(T.UIElement.IsOpen)
				{
					T.UIElement.ToggleUI();
					T.Img.color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
					Active = T;
				}
			}
			if (T.UIElement.IsOpen)
				AnyOpen = true;
		}
		// Buttons reappear only if the loop left every panel closed.
		if (!AnyOpen) EnableButtons();
	}

	public void CloseAll()
	{
		foreach(ToggleButton T in Toggles)
		{
			if(T.UIElement.IsOpen)
			{
				T.UIElement.ToggleUI();
				T.Img.color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
				Active = null;
			}
		}
		EnableButtons();
	}

	void EnableButtons()
	{
		if (!Overlapped)
			return;

		foreach(ToggleButton T in Toggles)
		{
			T.Img.gameObject.SetActive(true);
		}
	}
	void DisableButtons()
	{
		if (!Overlapped)
			return;

		foreach(ToggleButton T in Toggles)
		{
			if (Active == T)
				continue;

			T.Img.gameObject.SetActive(false);
		}
	}
}
