using UnityEngine;


/// <summary>
/// Draws each object's name with "OK" below it at its screen position.
/// </summary>
public class OverlayAlarmDetail : MonoBehaviour 
{
  public GameObject[] Objects;
  
  void OnGUI()
  {
  	for (int i = 0; i < Objects.Length; i++)
  	{
  	  Vector3 Loc = Camera.main.WorldToScreenPoint (Objects [i].transform.position);
  	  // Labels are drawn only when the object is in front of the camera and the projected point lies strictly inside the screen.
  	  if (Loc.z > 0 && Loc.x > 0 && Loc.x < Screen.width && Loc.y > 0 && Loc.y < Screen.height)
  	  {
  	  	GUI.color = Color.black;
  	  	// WorldToScreenPoint has y up while GUI has y down, hence Screen.height minus y; the name
  	  	// sits 15 pixels above the status.
  	  	GUI.Label (new Rect (Loc.x, (Screen.height - (Loc.y + 15)), Screen.width, 30), Objects[i].name);
  	  	GUI.Label (new Rect (Loc.x, (Screen.height - (Loc.y + 0)), Screen.width, 30), "OK");
  	  
  	  }
  	}
  
  }
  
}
