/*
 * Apply pins one shared variable to PinnedUI. The property field holds an asset ID and a property
 * name joined by a colon, such as 42:Temperature. On the first search hit, the first
 * SharedVariable whose Name matches the resolved property name is tagged, and the returned Created
 * holds nothing.
 */
using UnityEngine;

public class PinProperty : DynamicBehaviour {
	public string property;
	
	public PinProperty() {
		property = string.Empty;
	}

	public override Created Apply() {
		SharedVariable Found = null;
		string [] Ids = property.Split( new char[1]{':'});
		SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
		SearchIndex.SearchResult [] SR = SI.SearchForID( int.Parse( Ids[0]));
		if ( SR.Length > 0) {
			GameObject Use = SR[0].GO;	
			ARDIServer ARIS = DataCore.GetCore().GetComponent<ARDIServer>();
			ARDIServer.Prop Prop = ARIS.GetPropertyFromName( Ids[1]);
			SharedVariable [] SVs = Use.GetComponents<SharedVariable>();
			foreach ( SharedVariable SV in SVs) {
				if ( SV.Name == Prop.Name) {
					Found = SV;
					break;	
				}
			}
			
			if ( Found != null) {
				//Tag It
				PinnedUI.Instance.AddTag( Found);
			}
		}
	
		return new Created ( null, null);
	}
}
