using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a tour script fetched from a URL, as the playlist does, leaving the camera where the
/// script ends. The builders use it for the start-up script.
/// </summary>
public class DisplayUI : MonoBehaviour
{
    public void RunWebScript(string URL)
    {
        StartCoroutine(FetchAndRunScript(URL.Replace(" ", "%20")));
    }

    IEnumerator FetchAndRunScript(string URL)
    {
        Debug.Log("Fetching Script @ " + URL);
        WWW www = new WWW(URL);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            ScriptSystem S = ScriptSystem.RunScript(www.text);
            S.CameraReturn = ScriptSystem.CameraOnFinish.leave;
        }
        else
        {
            Debug.LogError("Script Download Error: " + www.error);
        }
    }
}
