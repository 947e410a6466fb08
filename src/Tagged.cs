using UnityEngine;

/// <summary>
/// The server's tags on an asset. Immune objects are left alone by the tag steps.
/// </summary>
public class Tagged : MonoBehaviour
{
    public string[] Tags;
    public bool Immune;

    public bool IsTagged(string Tag)
    {
        if (Tags == null)
            return false;
        foreach (string S in Tags)
        {
            if (S == Tag)
                return true;
        }
        return false;
    }
}
