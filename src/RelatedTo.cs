using UnityEngine;

/// <summary>
/// One end of a relationship between two assets; the builders add one to each end. Forwards is
/// true on the downstream end, whose Target is upstream.
/// </summary>
public class RelatedTo : MonoBehaviour
{
    public GameObject Target;
    public string Relationship = string.Empty;
    public bool Forwards;
    // Name of the part of the asset the link attaches to; empty means the asset itself.
    public string SubComponent = string.Empty;
    // Where the link attaches, relative to this object.
    public Vector3 LinkPoint = Vector3.zero;
    // Object the link passes through, kept visible by filters; null when there is none.
    public GameObject LinkVia;

    /// <summary>
    /// The matching RelatedTo on the target's side (same relationship, pointing back here), or
    /// null when the target has none.
    /// </summary>
    public RelatedTo OppositeSide
    {
        get
        {
            if (Target == null)
                return null;
            foreach (RelatedTo R in Target.GetComponents<RelatedTo>())
            {
                if (R.Relationship == Relationship && R.Target == gameObject && R.Forwards != Forwards)
                    return R;
            }
            return null;
        }
    }
}
