/*
 * Reports an object's position on a user grid as two virtual properties, and converts UTM
 * coordinates to latitude and longitude. GetVProperty reads the corner and axis points from the
 * linked GridCreator, projects everything onto the horizontal plane and measures perpendicular
 * distances to the two axis lines.
 */
using System;
using UnityEngine;

public class GridLocation : MonoBehaviour, IVirtualProperty {
    public GridCreator GC;
    
	public string Units = "m";
    
	public float Scale = 1f;
    
	public string Conversion = string.Empty;
    
	public string XAxisName = "Grid X";
    
	public string YAxisName = "Grid Y";
    

	private static float DistanceToLine(Ray ray, Vector3 point) {
		// With a unit direction, the length of the cross product is the perpendicular distance
		// from the point to the line, and it carries no sign.
		return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
	}

	public static void ToLatLon(double utmX, double utmY, string utmZone, bool NHemisphere, out double latitude, out double longitude) {
	    bool isNorthHemisphere = NHemisphere;
	    
	    double diflat = -0.00066286966871111111111111111111111111;
	    double diflon = -0.0003868060578;
	    
	    // The zone's last character is dropped before parsing, so "33N" gives zone 33.
	    int zone = int.Parse( utmZone.Remove( utmZone.Length-1));
	    double c_sa = 6378137.000000;
	    double c_sb = 6356752.314245;
	    double e2 = Math.Pow((Math.Pow(c_sa, 2) - Math.Pow(c_sb, 2)), 0.5)/c_sb;
	    double e2cuadrada = Math.Pow(e2, 2);
	    double c = Math.Pow(c_sa, 2) / c_sb;
	    // These lines remove the UTM 500000 m false easting and, in the south, the 10000000 m
	    // false northing; 0.9996 below is the UTM scale factor.
	    double x = utmX - 500000;
	    double y = isNorthHemisphere ? utmY : utmY - 10000000;
	
	    // This is the zone's central meridian in degrees: zone 33 gives 33*6-183 = 15.
	    double S = ((zone * 6.0) - 183.0);
	    double lat =  y / (c_sa * 0.9996);
	    double v = (c / Math.Pow(1 + (e2cuadrada * Math.Pow(Math.Cos(lat), 2)), 0.5)) * 0.9996;
	    double a = x / v;
	    double a1 = Math.Sin(2 * lat);
	    double a2 = a1 * Math.Pow((Math.Cos(lat)), 2);
	    double j2 = lat + (a1 / 2.0);
	    double j4 = ((3 * j2) + a2) / 4.0;
	    double j6 = ((5 * j4) + Math.Pow(a2 * Math.Cos(lat), 2)) / 3.0;
	    double alfa = (3.0 / 4.0) * e2cuadrada;
	    double beta = (5.0 / 3.0) * Math.Pow(alfa, 2);
	    double gama = (35.0 / 27.0) * Math.Pow(alfa, 3);
	    double Bm = 0.9996 * c * (lat - alfa * j2 + beta * j4 - gama * j6);
	    double b = (y - Bm) / v;
	    double Epsi = ((e2cuadrada * Math.Pow(a, 2)) / 2.0) * Math.Pow((Math.Cos(lat)), 2);
	    double Eps = a * (1 - (Epsi / 3.0));
	    double nab = (b * (1 - Epsi)) + lat;
	    double senoheps = (Math.Exp(Eps) - Math.Exp(-Eps)) / 2.0;
	    double Delt = Math.Atan(senoheps / (Math.Cos(nab)));
	    double TaO = Math.Atan(Math.Cos(Delt) * Math.Tan(nab));
	
	    longitude = ((Delt *(180.0 / Math.PI)) + S) + diflon;
	    latitude = ((lat + (1 + e2cuadrada* Math.Pow(Math.Cos(lat), 2) - (3.0 / 2.0) * e2cuadrada * Math.Sin(lat) * Math.Cos(lat) * (TaO - lat)) * (TaO - lat)) * (180.0 / Math.PI)) + diflat;
	}


    /// <summary>
    /// Distances are taken in the horizontal plane.
    /// </summary>
    public VProp[] GetVProperty(GameObject G, int ID) {
		VProp [] VP = new VProp[2];
		VP[0] = new VProp();
		VP[0].Name = XAxisName;
		VP[1] = new VProp();
		VP[1].Name = YAxisName;
	
		// Grid points store world x in x and world z in y, so each one is rebuilt as a vector with
		// y at zero.
		Ray R = new Ray( new Vector3( GC.Corner.x, 0, GC.Corner.y), ( new Vector3( GC.XAxisPoint.x, 0, GC.XAxisPoint.y) - new Vector3( GC.Corner.x, 0, GC.Corner.y)).normalized);
		Vector3 P = Vector3.Scale(G.transform.position, new Vector3(1, 0, 1));
		float XAXisDistance = DistanceToLine( R, P);
		R = new Ray( new Vector3( GC.Corner.x, 0, GC.Corner.y), ( new Vector3( GC.YAxisPoint.x, 0, GC.YAxisPoint.y) - new Vector3( GC.Corner.x, 0, GC.Corner.y)).normalized);
		float YAXisDistance = DistanceToLine( R, P);
		
		Debug.Log("Distance Between X-Axis Line & " + G.transform.name + " = " + XAXisDistance);
		
		// The X property is the distance from the Y-axis line, and the Y property the distance
		// from the X-axis line. N1 keeps one decimal, so 12.345 with scale 1 and units m reads
		// 12.3m.
		VP[0].Value = (YAXisDistance*Scale).ToString("N1")+Units;
		VP[1].Value = (XAXisDistance*Scale).ToString("N1")+Units;
		
		return VP;
	}
}
