/*
 * Shows a live reading on this object's TextMesh by fetching an XML document from a localhost URL
 * and displaying its measurement followed by its units. Start makes the first request and Update
 * starts another once RefreshTime seconds have passed since the last one was sent.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public class WebPollUpdate : MonoBehaviour {

    TextMesh TM;

    float LastUpdate = -1;
    float LastRequest = -1;
    public string URL = string.Empty;
    public int RefreshTime = 20;

	// Use this for initialization
	void Start () {
        TM = GetComponent<TextMesh>();

        URL = "http://" + "localhost" + URL.Replace("&amp;", "&");

        StartCoroutine(Reload(null));
	}

    IEnumerator Reload(object[] para)
    {
        // Timed from when the request is sent, so the next poll does not wait for the reply.
        LastRequest = Time.time;

        Debug.Log("Sending Request: " + URL);

        WWW www = new WWW(URL);
        yield return www;

        Debug.Log(www.text);

        XmlDocument Doc = new XmlDocument();
        // Stops the parser from fetching any external resources the document refers to.
        Doc.XmlResolver = null;
        Doc.LoadXml(www.text);
        // Reads the first element of each tag; a missing tag throws and ends this coroutine with
        // the text unchanged.
        string Measurement = Doc.GetElementsByTagName("measurement")[0].InnerText;
        string Units = Doc.GetElementsByTagName("units")[0].InnerText;
        string Min = Doc.GetElementsByTagName("min")[0].InnerText;
        string Max = Doc.GetElementsByTagName("max")[0].InnerText;

        TM.text = Measurement + Units;

        LastUpdate = Time.time;
    }

	// Update is called once per frame
	void Update () {

        if (Time.time - LastRequest > RefreshTime)
            StartCoroutine(Reload(null));
	}
}
