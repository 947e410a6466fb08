/*
 * Raises an alarm when a shared property, parsed as a float, meets the chosen comparison against
 * PointA, and PointB for range tests. It clears the alarm once the comparison fails, with
 * AlarmActive making each change act once. While the alarm is active, the renderer's materials are
 * swapped to AlarmShader if one is set. That same check gates the optional "Alarm" clip, and
 * _Pulse is driven each frame. The original shaders are restored when the alarm clears.
 */
using UnityEngine;

public class LevelAlarmResponse : MonoBehaviour,ISharedPropertyUser
{
	SharedProperty Prop;
	
	public string Property;
	/// <summary>
	/// High, Low and Equal compare against PointA only; Within and Outside use PointA as the lower
	/// bound and PointB as the upper bound.
	/// </summary>
	public enum ComparisonFunction
	{
		High,
		Low,
		Equal,
		Within,
		Outside
		
	}
	public ComparisonFunction Comparison;
	public float PointA,PointB;
	public string AlarmName,Description,Relationship;
	public AlarmDetail.AlarmPriority Priority = AlarmDetail.AlarmPriority.Important;


	public Shader AlarmShader;
	public AnimationClip AlarmAnimation;
	Shader[] BackupShaders;
	bool AlarmActive;
	
	void Start()
	{
		Prop = InteractionSystem.Depend(this.gameObject,this,this.Property);
		if(Prop != null)
		{
			PropertyUpdated();
		}
	}
	void Update()
	{
		if(Prop == null)
		{
			Prop = InteractionSystem.Depend(this.gameObject,this, Property);
			if(Prop != null)
			{
				PropertyUpdated();
			}
		}
		if(AlarmActive)
		{
			if(this.GetComponent<Renderer>() != null)
			{
				for(int i=0;i<this.GetComponent<Renderer>().materials.Length;i++)
				{
					this.GetComponent<Renderer>().materials[i].SetFloat("_Pulse",Time.time%1.0f);
					
				}
			}
		}
	}
	public void PropertyUpdated()
	{
		bool At=false;
		float PV = float.Parse(Prop.Value);
		Debug.Log("Alarm Comparison for "+PV+" against "+PointA);
		
		if(Comparison == ComparisonFunction.High)
		{
			if(PV > PointA)
			{
				At = true;
			}
		}
		if(Comparison == ComparisonFunction.Low)
		{
			if(PV<PointA)
			{
				At = true;
			}
		}
		
		if(Comparison == ComparisonFunction.Equal)
		{
			
			if(PV == PointA)
			{
				At = true;
			}
		}
		
		if(Comparison == ComparisonFunction.Outside)
		{
			// Both range tests are strict. With PointA 10 and PointB 20, a value of 10 trips
			// neither Outside nor Within, 25 trips Outside and 15 trips Within.
			if(PV < PointA || PV > PointB)
			{
				At = true;
			}
		}
		if(Comparison == ComparisonFunction.Within)
		{
			if(PV > PointA && PV < PointB)
			{
				At = true;
			}
		}
		
		if(At)
		{
			if(!AlarmActive)
			{
				Debug.Log("Tripping Alarm! Awwwoooogah!");
				AlarmDetail AD = new AlarmDetail();
				// The bare AlarmName is stored, and the bare-name match in
				// AlarmManager.UnregisterAlarm removes it.
				AD.Name = AlarmName;
				AD.Comment = Description;
				AD.Type = Relationship;
				AD.Stamp = Time.time;
				AD.Priority = Priority;
				AD.State = AlarmDetail.AlarmState.Alarm;
				AD.Origin = this.gameObject;
				AlarmManager.Alarm(AD);
				AlarmActive = true;
				if(this.GetComponent<Renderer>() != null)
				{
					if(AlarmShader != null)
					{
						// Shaders are saved per material index only when AlarmShader is set, so
						// BackupShaders stays null otherwise and the restore below checks for
						// that.
						BackupShaders = new Shader[this.GetComponent<Renderer>().materials.Length];
						for(int i=0;i<this.GetComponent<Renderer>().materials.Length;i++)
						{
							BackupShaders[i] = this.GetComponent<Renderer>().materials[i].shader;
							this.GetComponent<Renderer>().materials[i].shader = AlarmShader;
						}
						if(AlarmAnimation != null)
						{
							
							if(this.GetComponent<Animation>() == null)
							{
								Animation Anim = this.gameObject.AddComponent<Animation>();
								Anim.AddClip(AlarmAnimation,"Alarm");
							}
							else
							{
								AnimationClip AC = this.GetComponent<Animation>().GetClip("Alarm");
								if(AC == null)
								{
									this.GetComponent<Animation>().AddClip(AlarmAnimation,"Alarm");
								}
							}
							this.GetComponent<Animation>().Play("Alarm");
						}
					}
				}
			}
		}
		else
		{
			if(AlarmActive)
			{
				AlarmManager.Remove(AlarmName,this.gameObject);
				AlarmActive = false;
				if(AlarmAnimation != null && this.GetComponent<Animation>() != null)
				{
					this.GetComponent<Animation>().Stop("Alarm");
				}
				if(this.GetComponent<Renderer>() != null && BackupShaders != null)
				{
					// Restoring assumes the renderer still has as many materials as when the
					// shaders were saved.
					for(int i=0;i<this.GetComponent<Renderer>().materials.Length;i++)
					{
						
						this.GetComponent<Renderer>().materials[i].shader = BackupShaders[i];
					}
				}
			}
		}
	}
}
