using UnityEngine;

public class GUIEffects {
    
    
/* Important Note: A timer to perform an effect MUST be called frequently, even if the command itself WONT draw it yet. */

    public static bool FadeIn(Timer T) {
        if (T==null) {
            return false;
        }
        if (!T.HasStarted) {
            return false;
        }
        //Draw
        GUI.color=new Color(1,1,1,T.Percentage);
        return true;
    }
}
