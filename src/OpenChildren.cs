using UnityEngine;

/// <summary>
/// "Look Inside": fades this object's own shell so the parts inside it show, brings hidden parts
/// in, and frames the object. Escape closes it again.
/// </summary>
public class OpenChildren : Interaction, EscapableAction
{
	public float Amount = 0.2f;

	public OpenChildren()
	{
		Name = "Look Inside";
	}

	public override void Interact(Interactor I)
	{
		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
		FS.FadeItem(gameObject, Amount, false);
		for (int i = 0; i < transform.childCount; i++)
		{
			GameObject C = transform.GetChild(i).gameObject;
			C.SetActive(true);
			FS.UnFadeItem(C);
		}
		scriptperspective.Standalone(gameObject, "auto");
		Escapable.AddEscapable(this, true);
		Running = false;
	}

	public void Escaped()
	{
		Escapable.RemoveEscapable(this);
		DataCore.GetCore().GetComponent<FaderSystem>().UnFadeItem(gameObject, false);
	}
}
