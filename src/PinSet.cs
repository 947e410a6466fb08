/*
 * Keeps the list of pinned shared variables on the DataCore object. The static helpers look up
 * that PinSet and do nothing when it is absent, and PinUI reads and prunes the same list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PinSet : MonoBehaviour {
	[HideInInspector]
	public List<SharedVariable> Pins = new List<SharedVariable>();
	
	
	/** 
	 * Static Functions: Allows access to pins without direct interaction
	 **/
	 
	 public static void Pin(String PropertyName) {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if (PS != null) {
			PS.AddPin(PropertyName);
		}
	 }
	 
	 public static void Pin(SharedVariable Var) {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if (PS != null) {
			PS.AddPin(Var);
		}
	 }
	 
	 public static void Unpin(String PropertyName) {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if (PS != null) {
			PS.RemovePin(PropertyName);
		}
	 }
	
	public static void Clear() {
		PinSet PS = DataCore.GetCore().GetComponent<PinSet>();
		if (PS != null) {
			PS.Pins.Clear();
		}
	}
	 
	 
	/** More functions down here
	 */
	private void AddPin(String PName) {
		// The name is resolved through InteractionSystem; a name that does not resolve, or that
		// resolves to a property that is not a SharedVariable, is ignored. Adding never checks for
		// duplicates.
		SharedProperty t = InteractionSystem.GetProp(PName);
		if (t != null) {
			SharedVariable SV = t as SharedVariable;
			if (SV != null) {
				Pins.Add(SV);
			}
		}
	}
	
	private void AddPin(SharedVariable SV) {
		Pins.Add(SV);
	}
	private void RemovePin(string PName) {
		// Only the first pin with a matching name is removed.
		for (int i=0;i<Pins.Count;i++) {
			if (Pins[i].Name == PName) {
				Pins.RemoveAt(i);
				break;
			}
		}
	}
}
