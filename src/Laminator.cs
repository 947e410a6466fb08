using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a Lamination on this object's children. Perc is the position through the animation
/// (0..1) and moves by Speed per second, wrapping when Loop is set and stopping at either end
/// otherwise.
/// </summary>
public class Laminator : MonoBehaviour
{
    public Lamination anim;
    public bool Loop;
    public float Speed;
    public float Perc;

    // The unanimated Translate, Rotate and Scale of each driven transform, which channels override
    // per axis.
    Dictionary<Transform, Vector3[]> Rest = new Dictionary<Transform, Vector3[]>();
    float Shown = -1;

    void Update()
    {
        if (anim == null)
            return;
        Perc += Speed * Time.deltaTime;
        if (Loop)
            Perc -= Mathf.Floor(Perc);
        else
            Perc = Mathf.Clamp01(Perc);
        if (Perc != Shown)
            Show();
    }

    Transform Find(string Path)
    {
        Transform T = transform;
        foreach (string Part in Path.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            Transform Next = null;
            for (int c = 0; c < T.childCount && Next == null; c++)
            {
                if (T.GetChild(c).name == Part)
                    Next = T.GetChild(c);
            }
            if (Next == null)
                return null;
            T = Next;
        }
        return T;
    }

    void Show()
    {
        Shown = Perc;
        float At = Perc * anim.TotalTime;
        Dictionary<Transform, Vector3[]> Posed = new Dictionary<Transform, Vector3[]>();
        foreach (Lamination.Channel C in anim.Channels)
        {
            Transform T = Find(C.Path);
            if (T == null)
                continue;
            Vector3[] P;
            if (!Posed.TryGetValue(T, out P))
            {
                Vector3[] R;
                if (!Rest.TryGetValue(T, out R))
                {
                    R = new Vector3[] { T.localPosition, T.localEulerAngles, T.localScale };
                    Rest.Add(T, R);
                }
                P = (Vector3[])R.Clone();
                Posed.Add(T, P);
            }
            P[C.Property][C.Axis] = C.Evaluate(At);
        }
        foreach (KeyValuePair<Transform, Vector3[]> KV in Posed)
        {
            KV.Key.localPosition = KV.Value[0];
            KV.Key.localEulerAngles = KV.Value[1];
            KV.Key.localScale = KV.Value[2];
        }
    }
}
