/*
 * Scrolls the main texture along y; the offset wraps within 0 to 1, and Speed sets cycles per
 * second.
 */
using UnityEngine;


public class YTextureSlide : MonoBehaviour 
{
  float f;
  public float Speed = 1.0f;
  
  void Update ()
  {
  	f += Time.deltaTime * Speed;
  	f = f % 1.0f;
  	GetComponent<Renderer> ().material.SetTextureOffset ("_MainTex", new Vector2 (0, -f));
  }
}
