/*
 * Keeps at most one row expanded: each toggle first collapses the current row, then expands the
 * requested one unless it was that same row.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpansionHost : MonoBehaviour
{
    Expandable Active = null;
    public ModelTweakClicker Clicker;

    public void ToggleElement(Expandable A)
    {
        if (Active != null)
        {
            RectTransform rt = Active.gameObject.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, Active.CollapsedSize);
            Active.ExpandToFit.gameObject.SetActive(false);
            LayoutElement le = rt.gameObject.GetComponent<LayoutElement>();
            le.minHeight = Active.CollapsedSize;
            Active.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            // Toggling the open row only collapses it; toggling a different row falls through and
            // expands it.
            if (A == Active)
            {
                Active = null;
                return;
            }
        }
        Active = A;
        RectTransform rtA = A.gameObject.GetComponent<RectTransform>();
        // Expanded height is the collapsed height plus the content height, e.g. 40 + 200 = 240;
        // minHeight at 48 matches it so the layout keeps that height.
        rtA.sizeDelta = new Vector2(rtA.sizeDelta.x, A.CollapsedSize + A.ExpandToFit.sizeDelta.y);
        Active.ExpandToFit.gameObject.SetActive(true);
        LayoutElement le2 = rtA.gameObject.GetComponent<LayoutElement>();
        le2.minHeight = A.CollapsedSize + A.ExpandToFit.sizeDelta.y;
        A.ToggleButton.GetComponent<Image>().transform.rotation = Quaternion.Euler(new Vector3(0, 0, -90));
    }
}
