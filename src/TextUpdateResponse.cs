using UnityEngine;

public class TextUpdateResponse : MonoBehaviour {

    public string Text;
    public string Label;
    public TextMesh TM;

    // Use this for initialization
    void Start() {
        // TM must be assigned before Start.
        TM.text = Label + Text;
    }
    void OnEnable() {
        if(TM != null) {
            TM.gameObject.SetActive(true);
        }
    }
    void OnDisable() {
        TM.gameObject.SetActive(false);
    }
    // Update is called once per frame
    void Update() {
        // The check compares against Text alone but the shown text includes Label, so a non-empty
        // label causes an update every frame.
        if(Text != TM.text) {
            TM.text = Label + Text;
        }
    }
}
