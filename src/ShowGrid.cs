/*
 * Configures and shows the scene's existing grid from text settings, and points the data core's
 * GridLocation at it. CreateGrid searches the children of the main camera's grandparent for one
 * named Grid; if none is found it returns null and nothing changes. The coordinate, spacing and
 * scale settings are parsed as numbers, so each must be numeric.
 */
using System;
using UnityEngine;

public class ShowGrid : DynamicBehaviour {
		
		public GameObject GridPanel;
		
		public string cx = "0";
		public string cy = "0";
		public string cz = "0";
		public string yax = "0";
		public string yay = "10";
		public string xax = "10";
		public string xay = "0";
		public string scale = "1";
		public string units = "m";
		public string AnchorAsset = "0";
		public string lineevery = "1";
		public string conversion = string.Empty;
		public string xaxisname = "Grid X";
		public string yaxisname = "Grid Y";
		
		private MonoBehaviour [] CreateGrid() {
			
			float originX = float.Parse( cx);
			float originY = float.Parse( cy);
						
			EnvironmentConstraints Env = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
			Transform GridParent = Camera.main.transform.parent.parent;
			for ( int i=0; i < GridParent.childCount; i++) {
				if ( GridParent.GetChild(i).gameObject.name == "Grid") {
					GridCreator GC = GridParent.GetChild(i).gameObject.GetComponent<GridCreator>();
					// Each world coordinate has the environment offset for its axis subtracted, so
					// cx 1005 with OffsetX 1000 gives 5.
					GC.Corner = new Vector3( (float)(double.Parse(cx)-Env.OffsetX), (float)(double.Parse(cy)-Env.OffsetY), (float)(float.Parse(cz)-Env.OffsetZ));
					GC.XAxisPoint = new Vector2( (float)(double.Parse(xax)-Env.OffsetX), (float)(double.Parse(xay)-Env.OffsetY));
					GC.YAxisPoint = new Vector2( (float)(double.Parse(yax)-Env.OffsetX), (float)(double.Parse(yay)-Env.OffsetY));
					GC.LineEvery = float.Parse( lineevery);
					GC.Scale = float.Parse( scale);
					// Without YUp, the grid y values are mirrored against the environment height:
					// with Height 100, a y of 30 becomes 70.
					if ( !Env.YUp) {
						GC.Corner.y = Env.Height - GC.Corner.y;
						GC.XAxisPoint.y = Env.Height - GC.XAxisPoint.y;
						GC.YAxisPoint.y = Env.Height - GC.YAxisPoint.y;
					}
					GC.gameObject.SetActive( true);
					GC.gameObject.layer = 14;
					PropertyDisplay.RegisterAs( GC.gameObject, PropertyDisplay.VisionOption.decorations);

					// The GridLocation is kept on the data core, not on the grid; one serves every call.
					GridLocation GL = DataCore.GetCore().GetComponent<GridLocation>();
					if ( GL == null) GL = DataCore.GetCore().AddComponent<GridLocation>();
					GL.Scale = GC.Scale;
					GL.Units = units;
					GL.GC = GC;
					GL.XAxisName = xaxisname;
					GL.YAxisName = yaxisname;
					GL.Conversion = conversion;
					
					// Both "0" and an empty string mean no anchor asset.
					if ( AnchorAsset != "0" && AnchorAsset != string.Empty) {
						GC.AnchorZ = GetObjectByARDIID( int.Parse( AnchorAsset));	
					}
					
					// The returned array lists the grid first and the locator second.
					return new MonoBehaviour[] {GC, GL};	
				}
			}
			return null;
		}
			
		public override Created Apply () {	
			
			return new Created( CreateGrid(), null);
		}
		
	}
