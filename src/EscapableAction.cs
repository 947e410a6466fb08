/// <summary>
/// An entry on the Escapable stack. Escaped runs when Escape reaches it and is expected to take the
/// entry off the stack (Escapable.RemoveEscapable).
/// </summary>
public interface EscapableAction
{
	void Escaped();
}
