/*
 * Interacting points the shared RelationshipDetails at this object, loads its details, and marks
 * the interaction as no longer running.
 */
using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShowRelated : Interaction
{
	public override void Interact (Interactor I)
	{
		RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
		RD.Target = this.gameObject;
		
		RD.LoadDetail();
		Running = false;
	}
}
