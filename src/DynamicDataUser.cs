using System.Net.Sockets;

using UnityEngine;

public class DynamicDataUser : MonoBehaviour
{
    /// <summary>
    /// OnDestroy has no body, so destroying this component releases nothing.
    /// </summary>
    void OnDestroy()
    {
        // Just in case...
    }
}
