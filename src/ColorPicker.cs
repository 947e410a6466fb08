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
