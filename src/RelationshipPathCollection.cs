using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the drawn link chains between assets, point by point as the builders and the connection
/// editor read them, and gives back the path a link of a relationship type takes between two
/// assets. A chain starts at an output on one asset, runs through points that name the next link,
/// and ends at an input on the other asset.
/// </summary>
public class RelationshipPathCollection : MonoBehaviour
{
    class Link
    {
        public int Rel;
        public Vector3 Position;
        public int Next;
        // The asset a chain end is anchored to; its position is then kept relative to it.
        public GameObject Anchor;
        public bool IsOutput;
        public bool IsInput;

        public Vector3 World
        {
            get { return Anchor != null ? Anchor.transform.TransformPoint(Position) : Position; }
        }
    }

    Dictionary<int, Link> Links = new Dictionary<int, Link>();

    void Add(int ID, int Rel, Vector3 Position, int Next, GameObject Anchor, bool Output, bool Input)
    {
        Link L = new Link();
        L.Rel = Rel;
        L.Next = Next;
        L.Anchor = Anchor;
        L.Position = Anchor != null ? Anchor.transform.InverseTransformPoint(Position) : Position;
        L.IsOutput = Output;
        L.IsInput = Input;
        Links[ID] = L;
    }

    public void AddOutput(int ID, int Rel, Vector3 Position, int Next, GameObject From, object Extra = null)
    {
        Add(ID, Rel, Position, Next, From, true, false);
    }

    public void AddPoint(int ID, int Rel, Vector3 Position, int Next, GameObject Anchor)
    {
        Add(ID, Rel, Position, Next, Anchor, false, false);
    }

    public void AddInput(int ID, int Rel, Vector3 Position, int ConnectedID, GameObject To, object Extra = null)
    {
        Add(ID, Rel, Position, 0, To, false, true);
    }

    /// <summary>
    /// The points from Source to Target of a chain of relationship type Rel, read in either
    /// direction; a straight line between the two assets when no chain joins them. A chain that
    /// breaks off before an input is finished with the far asset's position.
    /// </summary>
    public Vector3[] GetPath(GameObject Source, GameObject Target, int Rel)
    {
        List<Vector3> Path = Follow(Source, Target, Rel);
        if (Path == null)
        {
            Path = Follow(Target, Source, Rel);
            if (Path != null)
                Path.Reverse();
        }
        if (Path == null)
            return new Vector3[] { Source.transform.position, Target.transform.position };
        return Path.ToArray();
    }

    List<Vector3> Follow(GameObject From, GameObject To, int Rel)
    {
        List<Vector3> Found = null;
        foreach (Link Start in Links.Values)
        {
            if (!Start.IsOutput || Start.Rel != Rel || Start.Anchor != From)
                continue;
            List<Vector3> Path = new List<Vector3>();
            HashSet<Link> Seen = new HashSet<Link>();
            Link L = Start;
            while (L != null && Seen.Add(L))
            {
                Path.Add(L.World);
                if (L.IsInput)
                    break;
                Link N;
                L = Links.TryGetValue(L.Next, out N) ? N : null;
            }
            if (L != null && L.IsInput)
            {
                if (L.Anchor == To)
                    return Path;
                continue;
            }
            // An unterminated chain is kept only if no complete one turns up.
            if (Found == null)
            {
                Path.Add(To.transform.position);
                Found = Path;
            }
        }
        return Found;
    }
}
