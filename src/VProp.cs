/*
 * Pairs a property name with a value already formatted as text.
 */
using UnityEngine;

public class VProp {
    public string Name;
	
    public string Value;
}
