/*
 * Stores a collapsible row's settings and hands toggle clicks to its host, which does the
 * resizing.
 */
using UnityEngine;
using UnityEngine.UI;

public class Expandable : MonoBehaviour
{
    public RectTransform ExpandToFit;
    public ExpansionHost Host;
    public float CollapsedSize = 40f;
    public GameObject ToggleButton;

	public void Toggle()
    {
        Host.ToggleElement(this);
    }

}
