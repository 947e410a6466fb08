using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the areas of effect while enabled: for each AreaOfEffect a shape Size in radius around
/// its object (a sphere, a cube for square, an upright cylinder through the object's height for
/// tunnel) in the object's own material, so the area takes the object's display colour.
/// </summary>
public class AOEEngine : MonoBehaviour
{
	Dictionary<AreaOfEffect, GameObject> Shapes = new Dictionary<AreaOfEffect, GameObject>();

	void LateUpdate()
	{
		List<AreaOfEffect> Gone = new List<AreaOfEffect>();
		foreach (KeyValuePair<AreaOfEffect, GameObject> P in Shapes)
		{
			if (P.Key == null || !P.Key.gameObject.activeInHierarchy)
				Gone.Add(P.Key);
		}
		foreach (AreaOfEffect A in Gone)
		{
			Destroy(Shapes[A]);
			Shapes.Remove(A);
		}
		foreach (AreaOfEffect A in FindObjectsOfType<AreaOfEffect>())
		{
			GameObject S;
			if (!Shapes.TryGetValue(A, out S))
			{
				S = GameObject.CreatePrimitive(A.Shape == AreaOfEffect.EffectShape.square ? PrimitiveType.Cube : A.Shape == AreaOfEffect.EffectShape.tunnel ? PrimitiveType.Cylinder : PrimitiveType.Sphere);
				Destroy(S.GetComponent<Collider>());
				S.name = "AreaOfEffect " + A.gameObject.name;
				Shapes[A] = S;
			}
			Renderer R = A.GetComponent<Renderer>();
			Bounds B = R != null ? R.bounds : new Bounds(A.transform.position, Vector3.zero);
			float D = A.Size * 2;
			S.transform.position = B.center;
			S.transform.rotation = A.Shape == AreaOfEffect.EffectShape.tunnel ? Quaternion.identity : A.transform.rotation;
			// The cylinder is two units high at unit scale.
			S.transform.localScale = A.Shape == AreaOfEffect.EffectShape.tunnel ? new Vector3(D, B.size.y / 2, D) : new Vector3(D, D, D);
			if (R != null)
				S.GetComponent<Renderer>().sharedMaterial = R.sharedMaterial;
		}
	}

	void OnDisable()
	{
		foreach (GameObject S in Shapes.Values)
			Destroy(S);
		Shapes.Clear();
	}
}
