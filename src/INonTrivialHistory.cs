/// <summary>
/// An object whose recorded history is drawn as a whole (such as a path trail) rather than played
/// back value by value; it is registered through NonTrivialHistory.Enable.
/// </summary>
public interface INonTrivialHistory
{
	SharedProperty[] GetNonTrivialProperties();
	void NonTrivialRender(NTHistoryPackage Package, bool Comparison);
	void NonTrivialCancel();
	void NonTrivialComparison(NTHistoryPackage Package);
}
