using UnityEngine;

public class evacuate : ScriptStep
{

    public override void Begin()
    {
        // Not blocking, so the script goes on while the drill runs.
        Blocking = false; // some steps will always be blocking, but as we do things the scripting engine will wait until this step ends before going to the next one.

        EvacuationPoints EP = DataCore.GetCore().GetComponent<EvacuationPoints>();
        if (EP != null)
            EP.Trigger();
        // Finished even without EvacuationPoints, so a script never stalls here.
        Finished();
    }
}
