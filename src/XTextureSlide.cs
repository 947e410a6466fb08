/*
 * Scrolls the main texture leftward; the offset wraps within 0 to 1 at one cycle per second.
 */
using UnityEngine;


public class XTextureSlide : MonoBehaviour 
{
  float f;
  float Speed = 1.0f;
  
  void Update ()
  {
  	f += Time.deltaTime * Speed;
  	f = f % 1.0f;
  	GetComponent<Renderer> ().material.SetTextureOffset ("_MainTex", new Vector2 (-f, 0));
  }
}
