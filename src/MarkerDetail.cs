using UnityEngine;
using System.Xml;

/// <summary>
/// Kept on a scanned marker's card: the asset it shows and the getall reply it was filled from.
/// </summary>
public class MarkerDetail : MonoBehaviour
{
    public XmlDocument XmlProperties;
    public int AssetID;
    public bool SecondariesAvailable = false;
}
