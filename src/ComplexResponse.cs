using UnityEngine;

/// <summary>
/// Calls StatusChanged only when the met/unmet state of the inherited conditions changes, and once
/// at Start with the initial state.
/// </summary>
public abstract class ComplexResponse : Interaction, ISharedPropertyUser
{
	private bool WasActive = false;

	public override bool isReady ()
	{
		return false;
	}

	public override void Interact (Interactor I)
	{

	}


	void Start () 
	{
		// Connect all the dependencies
		foreach (var cond in Conditions) 
		{
			cond.Prop = InteractionSystem.Depend(this.gameObject, this, cond.Variable);
		}

		// Check each condition and if met initalise the lasting effect and mark as active
		if(base.isReady())
		{
			WasActive = true;
			StatusChanged(true);
		} else {
			WasActive = false;
			StatusChanged(false);
		}

		// Init runs after the first StatusChanged call.
		Init();
	}

	public void PropertyUpdated()
	{
		// Updates are ignored while disabled, so a change that happens then is only picked up by
		// the next update after enabling.
		if(this.enabled==false) return;

        Debug.Log("Subscribed Property Has Been Updated!");

		// Check each condition and if met then call the effect
		if(base.isReady())
		{
			if(WasActive==false) 
			{
                StatusChanged(true);
			}

			WasActive = true;
		} else {
			if(WasActive==true)
			{
                StatusChanged(false);
			}

			WasActive = false;
		}
	}

	public abstract void StatusChanged(bool f);

	public virtual void Init()
	{

	}
}
