/*
 * Holds two integer fields and two public methods with empty bodies.
 */
using UnityEngine;

public class MeasureOptions:MonoBehaviour
{

	public int Property;
	public int Asset;
	public void PinProperty(){
			
	}

	public void DisplayProperty(){
	}
}
