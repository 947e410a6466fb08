using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Binds a part of a model to another server asset: the part takes NewIdentity, and each
/// PropertyBinding maps one of its own properties (FromName) onto a server property.
/// </summary>
public class AssetBindingDetail : MonoBehaviour
{
    public class PropertyBinding
    {
        public string FromName;
        public string ToName;
        public int ARDIPropID;
    }

    public string NewIdentity = string.Empty;
    public List<PropertyBinding> PropBindings = new List<PropertyBinding>();
}
