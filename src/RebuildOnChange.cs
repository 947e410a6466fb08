/*
 * Watches this object's world position, rotation and lossy scale; when any of them differs from
 * the last seen values, it asks Master to rebuild and records the new values.
 */
using UnityEngine;


public class RebuildOnChange : MonoBehaviour
{
	private Quaternion Rot;
	private Vector3 Scale;
	private Vector3 Pos;
	
	public LinkEditorAdjustable Master;
	
	public RebuildOnChange ()
	{
	}
	
	void Start()
	{
		Rot = transform.rotation;
		Scale = transform.lossyScale;
		Pos = transform.position;
	}
	
	void Update()
	{
		if( Rot != transform.rotation || Scale != transform.lossyScale || Pos != transform.position )
		{
			Master.Rebuild();
			Rot = transform.rotation;
			Scale = transform.lossyScale;
			Pos = transform.position;
		}
	}
		
}
