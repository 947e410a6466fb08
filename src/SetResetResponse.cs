/*
 * Latches VariableName between two values. While unset, each frame checks whether OnSetVariable
 * equals OnSetValue and, if so, writes SetValue. While set, it waits for OnResetVariable to equal
 * OnResetValue and then writes ResetValue. Each value is therefore written only on a change of
 * state.
 */
using UnityEngine;

public class SetResetResponse : MonoBehaviour
{
    public string VariableName;
    public string SetValue = string.Empty;
    public string ResetValue = string.Empty;

    public string OnSetVariable = string.Empty;
    public string OnSetValue = string.Empty;

    public string OnResetVariable = string.Empty;
    public string OnResetValue = string.Empty;

    private bool IsSet = false;

    void Update()
    {
        if(IsSet == true)
        {
            if(InteractionSystem.GetValue(OnResetVariable) == OnResetValue)
            {
                // Reset
                InteractionSystem.SetValue(VariableName, ResetValue);
                IsSet = false;
            }
        } else {
            if(InteractionSystem.GetValue(OnSetVariable) == OnSetValue)
            {
                // Set
                InteractionSystem.SetValue(VariableName, SetValue);
                IsSet = true;
            }
        }
    }
}
