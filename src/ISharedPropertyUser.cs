/// <summary>
/// Anything that follows shared properties; PropertyUpdated runs after one of them is set, and the
/// user reads the values it holds again.
/// </summary>
public interface ISharedPropertyUser
{
	void PropertyUpdated();
}
