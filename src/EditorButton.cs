/*
 * Turns pointer hover and UI selection on a button into tooltip calls on its panel. Entering or
 * selecting shows ToolTipText, while leaving or deselecting sends an empty string, which the panel
 * treats as hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EditorButton : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler{

	public EditPanel EditorPanel;
	public string ToolTipText = string.Empty;
	public void OnPointerEnter( PointerEventData eventData) {
		StartHover();
	}

	public void OnSelect( BaseEventData eventData) {
		StartHover();
	}
	
	public void OnPointerExit( PointerEventData eventData) {
		StopHover();
	}

	public void OnDeselect( BaseEventData eventData) {
		StopHover();
	}
	
	private void StartHover() {
		EditorPanel.Tooltip( ToolTipText);
		
	}
	
	private void StopHover() {
		EditorPanel.Tooltip( string.Empty);
	}
}
