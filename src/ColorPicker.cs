using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Serializable so the event can be set up in the Inspector.
/// </summary>
[Serializable]
public class ColorChangedEvent : UnityEvent<Color>
{}

/// <summary>
/// Custom UnityEvent for Hsv.
/// </summary>
public class HSVChangedEvent : UnityEvent<float, float, float>
{}

/// <summary>
/// Applies the picker's colour to the material at start, then again on each change.
/// </summary>
public class ColorPickerTester : MonoBehaviour
{
    public Renderer renderer;
    public ColorPicker picker;

    // Use this for initialization
    void Start()
    {
        picker.onValueChanged.AddListener(color =>
        {
            renderer.material.color = color;
        });

        renderer.material.color = picker.CurrentColor;
    }

    // Update is called once per frame
    void Update()
    {
    }
}

/// <summary>
/// A colour editor: red, green, blue and alpha sliders (0..1) and a hex field ("RRGGBB" or
/// "RRGGBBAA", with or without '#') edit CurrentColor, and show it when it is set from code.
/// Every change of the colour goes out through onValueChanged.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    public Slider Red, Green, Blue, Alpha;
    public InputField Hex;
    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    [SerializeField]
    Color Current = Color.white;
    bool Showing = false;

    public Color CurrentColor
    {
        get { return Current; }
        set
        {
            if (value == Current)
                return;
            Current = value;
            Show();
            onValueChanged.Invoke(Current);
        }
    }

    void Awake()
    {
        Slider[] Channels = { Red, Green, Blue, Alpha };
        for (int i = 0; i < Channels.Length; i++)
        {
            if (Channels[i] == null)
                continue;
            int Channel = i;
            Channels[i].minValue = 0;
            Channels[i].maxValue = 1;
            Channels[i].onValueChanged.AddListener(V =>
            {
                if (Showing)
                    return;
                Color C = Current;
                C[Channel] = V;
                CurrentColor = C;
            });
        }
        if (Hex != null)
            Hex.onEndEdit.AddListener(HexEdited);
        Show();
    }

    void HexEdited(string S)
    {
        S = S.Trim().TrimStart('#');
        uint N;
        if ((S.Length == 6 || S.Length == 8) && uint.TryParse(S, System.Globalization.NumberStyles.HexNumber, null, out N))
        {
            if (S.Length == 6)
                N = (N << 8) | 0xFF;
            CurrentColor = new Color32((byte)(N >> 24), (byte)(N >> 16), (byte)(N >> 8), (byte)N);
        }
        else
        {
            Show();
        }
    }

    // Puts the colour on the controls without taking it back from them.
    void Show()
    {
        Showing = true;
        Slider[] Channels = { Red, Green, Blue, Alpha };
        for (int i = 0; i < Channels.Length; i++)
        {
            if (Channels[i] != null)
                Channels[i].value = Current[i];
        }
        if (Hex != null)
        {
            Color32 C = Current;
            Hex.text = C.r.ToString("X2") + C.g.ToString("X2") + C.b.ToString("X2") + C.a.ToString("X2");
        }
        Showing = false;
    }
}
