/*
 * Mirrors connection state onto the button Animator of the ARDIServer on the DataCore object, on
 * enable and every frame. Connected follows AR.Connected. WantSubscription and Subscribed are set
 * from the source's Stat, with Subscribed false only for Error.
 */
using UnityEngine;

public class UpdateConnectionButtonProps : MonoBehaviour {
    ARDIServer AR;
    DynamicServerSource Src;

    void OnEnable() {
        Check();
    }

    void Check() {
        // Components are looked up once and cached.
        if (AR == null) {
            AR = DataCore.GetCore().GetComponent<ARDIServer>();
        }
        if (Src == null) {
            Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
        }

        if (AR.Connected) {
            AR.ButtonAnimator.SetBool("Connected", true);
        } else {
            AR.ButtonAnimator.SetBool("Connected", false);
        }

        // Any other Stat leaves both flags unchanged.
        if (Src.Stat == DynamicServerSource.Status.Waiting) {
            AR.ButtonAnimator.SetBool("WantSubscription", true);
            AR.ButtonAnimator.SetBool("Subscribed", true);
        }
        if (Src.Stat == DynamicServerSource.Status.Error) {
            AR.ButtonAnimator.SetBool("WantSubscription", true);
            AR.ButtonAnimator.SetBool("Subscribed", false);
        }
        if (Src.Stat == DynamicServerSource.Status.Processing) {
            AR.ButtonAnimator.SetBool("WantSubscription", true);
            AR.ButtonAnimator.SetBool("Subscribed", true);
        }
    }

    // Update is called once per frame
    void Update() {
        Check();
    }
}
