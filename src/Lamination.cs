using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A keyframed animation of transform channels, read from an FBX take. Key times run from 0 to
/// TotalTime; each channel drives one axis of a child's Translate, Rotate or Scale.
/// </summary>
public class Lamination
{
    public float TotalTime;
    public Channel[] Channels = new Channel[0];

    public class Channel
    {
        // Child path from the animated root ("" is the root itself), e.g. "Arm/Hand".
        public string Path;
        // 0 Translate, 1 Rotate, 2 Scale.
        public int Property;
        public int Axis;
        public float Default;
        public float[] Times;
        public float[] Values;

        /// <summary>
        /// Linear between keys, held at the first and last key outside them.
        /// </summary>
        public float Evaluate(float T)
        {
            if (Times.Length == 0)
                return Default;
            if (T <= Times[0])
                return Values[0];
            for (int i = 1; i < Times.Length; i++)
            {
                if (T <= Times[i])
                    return Mathf.Lerp(Values[i - 1], Values[i], (T - Times[i - 1]) / (Times[i] - Times[i - 1]));
            }
            return Values[Values.Length - 1];
        }
    }

    public class ChannelBuilder
    {
        public string Target;
        public float Default;
        public SortedList<float, float> Keyframes = new SortedList<float, float>();
    }

    public class LanimBuilder
    {
        List<ChannelBuilder> Building = new List<ChannelBuilder>();

        /// <summary>
        /// Target is "path/Translate:X" style, with Rotate or Scale in place of Translate.
        /// </summary>
        public ChannelBuilder AddChannel(string Target)
        {
            ChannelBuilder C = new ChannelBuilder();
            C.Target = Target;
            Building.Add(C);
            return C;
        }

        public Lamination Create()
        {
            Lamination L = new Lamination();
            List<Channel> Made = new List<Channel>();
            foreach (ChannelBuilder B in Building)
            {
                int Split = B.Target.LastIndexOf('/');
                string[] What = B.Target.Substring(Split + 1).Split(':');
                Channel C = new Channel();
                C.Path = Split < 0 ? string.Empty : B.Target.Substring(0, Split);
                C.Property = What[0] == "Rotate" ? 1 : (What[0] == "Scale" ? 2 : 0);
                C.Axis = What[1] == "Y" ? 1 : (What[1] == "Z" ? 2 : 0);
                C.Default = B.Default;
                C.Times = new float[B.Keyframes.Count];
                C.Values = new float[B.Keyframes.Count];
                B.Keyframes.Keys.CopyTo(C.Times, 0);
                B.Keyframes.Values.CopyTo(C.Values, 0);
                if (C.Times.Length > 0)
                    L.TotalTime = Mathf.Max(L.TotalTime, C.Times[C.Times.Length - 1]);
                Made.Add(C);
            }
            L.Channels = Made.ToArray();
            return L;
        }
    }
}
