/*
 * Cycles through a list of control hints on a UI, fading the hint text and one highlight Image in
 * and out for each. Highlighters are this object's children other than the Text, and each hint's
 * Highlight string is matched against their names. Update runs three states: moving (fade in over
 * half a second), stationary (hold for LingerTime) and back-moving (fade out, then advance to the
 * next item, wrapping at the end). Start fills a default queue when it is empty, and Restart
 * resets to the first item.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class Instructionator : MonoBehaviour {
    public class QueueItem {
        public string Name;
        public string Highlight;
    }
    public Color InactiveColor;
    public Color ActiveColor;
    public List<QueueItem> Queue = new List<QueueItem>();

    Image MovingFrom, MovingTo;
    int ItemIndex = 0;
    GameObject[] Highlighters;

    /// <summary>
    /// Time when the current fade or hold began. Each state measures from it.
    /// </summary>
    private float TimeOnPoint = -1;
    public Text Texter;
    public float LingerTime = 2;
    int State = 1;//0==stationary 1==moving;-1 backmoving;

    // Use this for initialization
    void Start() {
        List<GameObject> Hs = new List<GameObject>();
        for (int i = 0; i < transform.childCount; i++) {
            if (transform.GetChild(i).gameObject != Texter.gameObject) {
                Hs.Add(transform.GetChild(i).gameObject);
            }
        }
        Highlighters = Hs.ToArray();

        TimeOnPoint = Time.time;
        // A queue already filled (by EditorMode) is kept; the translate hints are the default.
        if (Queue.Count > 0) { Restart(); return; }
        QueueItem Q = new QueueItem();
        Q.Name = "Forward / Back";
        Q.Highlight = "82";
        Queue.Add(Q);
        Q = new QueueItem();
        Q.Name = "Move Left / Right";
        Q.Highlight = "46";
        Queue.Add(Q);
        Q = new QueueItem();
        Q.Name = "Move Up / Down";
        Q.Highlight = "50";
        Queue.Add(Q);
        Q = new QueueItem();
        Q.Name = "Bigger / Smaller";
        Q.Highlight = "PM";
        Queue.Add(Q);
        Q = new QueueItem();
        Q.Name = "Rotate";
        Q.Highlight = "93";
        Queue.Add(Q);
        Q = new QueueItem();
        Q.Name = "Rotate";
        Q.Highlight = "71";
        Queue.Add(Q);


        Restart();
    }

    void OnEnable() {
        Restart();
    }

    public void Restart() {
        State = 1;
        TimeOnPoint = Time.time;
        ItemIndex = 0;
        MovingTo = null;
        MovingFrom = null;
        // Highlighters is set only in Start. OnEnable runs before Start, so the first Restart
        // returns here and Start calls Restart again.
        if (Highlighters == null) {
            return;
        }
        for (int i = 0; i < Highlighters.Length; i++) {
            if (Highlighters[i].name == Queue[0].Highlight) {
                MovingTo = Highlighters[i].GetComponent<Image>();
            }
            Highlighters[i].GetComponent<Image>().color = InactiveColor;
        }
        Texter.text = Queue[0].Name;
    }

    // Update is called once per frame
    void Update() {
        if (State == 1) {//Moving

            // Fade progress: the factor 2 makes a fade last 0.5 s, and the value is clamped to 1.
            // Example: 0.3 s in gives 0.6.
            float Pos = (Time.time - TimeOnPoint)*2f;
            if (Pos > 1) {
                Pos = 1;
            }
            MovingTo.color = Color.Lerp(InactiveColor, ActiveColor, Pos);
            Texter.color = new Color(1, 1, 1, Pos);

            // Pos reaches exactly 1 only through the clamp, which ends the fade and starts the
            // hold.
            if (Pos == 1) {
                State = 0;
                TimeOnPoint = Time.time;
                MovingFrom = MovingTo;
            }

        }

        if (State == -1) {
            float Pos = (Time.time - TimeOnPoint)*2f;
            if (Pos > 1) {
                Pos = 1;
            }
            MovingFrom.color = Color.Lerp(ActiveColor, InactiveColor, Pos);
            Texter.color = new Color(1, 1, 1, 1-Pos);

            if (Pos == 1) {
                State = 1;
                TimeOnPoint = Time.time;
                ItemIndex++;
                // Wraps back to the first item after the last.
                if(ItemIndex >= Queue.Count) {
                    ItemIndex = 0;
                }
                Texter.text = Queue[ItemIndex].Name;
                for (int i = 0; i < Highlighters.Length;i++) {
                    if(Highlighters[i].name == Queue[ItemIndex].Highlight) {
                        MovingTo = Highlighters[i].GetComponent<Image>();
                    }
                }
            }
        }

        // After holding for LingerTime seconds, starts fading out.
        if (State == 0 && Time.time - TimeOnPoint > LingerTime) {
            State = -1;
            TimeOnPoint = Time.time;
        }
    }
}
