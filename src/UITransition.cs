/*
 * Drives a panel's open, close, override and restore states through an Animator's "In" and "Out"
 * booleans, with virtual hooks for subclasses. Opening activates the game object and fetches the
 * Animator on first use; closing also clears any override. An overridden panel reports that it is
 * not in the foreground. Each Update, it restores itself once the panel overriding it is no longer
 * open. OpenByDefault opens the panel on its first Update.
 */
using UnityEngine;

public class UITransition : MonoBehaviour {

	Animator An;

	bool Started = false;

	public bool OpenByDefault = false;

	void Update()
	{
		UIUpdate();
	}

	bool m_Open = false;
	public bool IsOpen
	{
		get { return m_Open; }
	}

	UITransition OverriddenBy = null;

	public bool IsForeground
	{
		get
		{
			if (OverriddenBy != null) return false;
			return m_Open;
		}
	}

	protected virtual bool Restore()
	{
		return true;
	}
	protected virtual void UIIn()
	{
		An.SetBool("In", true);
		An.SetBool("Out", false);
	}
	protected virtual void UIClose()
	{
		An.SetBool("In", false);
		An.SetBool("Out", false);
	}
	protected virtual void UIOverride()
	{
		An.SetBool("In", true);
		An.SetBool("Out", true);
	}
	protected virtual void UIRestore()
	{
		An.SetBool("In", true);
		An.SetBool("Out", false);
	}
	protected void UIUpdate()
	{
		if(!Started)
		{
			if(OpenByDefault)
			{
				OpenUI();
			}
			Started = true;
		}
		if(OverriddenBy != null)
		{
			if(!OverriddenBy.IsOpen)
			{
				Debug.Log("Overriding UI Closed!");
				RestoreUI();
			}
		}
	}

	// UI INTERFACE
	public void OpenUI()
	{
		gameObject.SetActive(true);
		if(An == null)
		{
			An = GetComponent<Animator>();
		}
		UIIn();
		m_Open = true;
	}
	public void ToggleUI()
	{
		if (m_Open)
			CloseUI();
		else
			OpenUI();
	}
	protected void CloseUI()
	{
		if (An == null)
		{
			An = GetComponent<Animator>();
		}
		UIClose();
		m_Open = false;
		OverriddenBy = null;
	}

	protected void OverrideUI(UITransition T)
	{
		Debug.Log("Overriding..."+gameObject.name+" With "+T.gameObject.name);
		UIOverride();
		OverriddenBy = T;
	}

	public void RestoreUI()
	{
		// Restore() lets a subclass skip the restore animation; the override is cleared either
		// way.
		if(OverriddenBy != null)
		{
			if(Restore())
				UIRestore();
		}
		OverriddenBy = null;
	}

	protected virtual void TransitionComplete()
	{ }
}
