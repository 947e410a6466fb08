/*
 * Raises an alarm when a shared property, parsed as a float, equals AlarmIf exactly, and clears it
 * when the value differs. AlarmActive makes each transition act once. The alarm is named
 * "AlarmName on" plus the Identity name or the object name, and it is anchored at the renderer's
 * bounds centre. While active, ShaderHistory applies AlarmShader and each object it returns gets
 * an Animator playing "In Alarm". Clearing reverses this through ShaderHistory.UnassignShader.
 */
using UnityEngine;

public class DigitalAlarmResponse : MonoBehaviour,ISharedPropertyUser
{
	SharedProperty Prop;
	
	public string Property;
	public float AlarmIf;
	public string AlarmName,Description,Relationship;
	public AlarmDetail.AlarmPriority Priority = AlarmDetail.AlarmPriority.Important;


	public Shader AlarmShader;
	public string AlarmAnimation;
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
		// float.Parse throws on text that is not a number, so the property must hold numeric text.
		float PV = float.Parse(Prop.Value);
		if(AlarmIf == PV)
		{
			At = true;
		}
		if(At)
		{
			if(!AlarmActive)
			{
				Identity Id = this.gameObject.GetComponent<Identity>();
				
				AlarmDetail AD = new AlarmDetail();
				if(Id == null)
				{
					// This name matches the SearchName that AlarmManager.UnregisterAlarm builds
					// for the same origin, so Remove(AlarmName, gameObject) finds it.
					AD.Name = AlarmName+" on "+this.gameObject.name;
				}
				else
				{
					AD.Name = AlarmName+" on "+Id.Name;
				}
				
				AD.Comment = Description;
				AD.Type = Relationship;
				AD.Stamp = Time.time;
				AD.Priority = Priority;
				AD.State = AlarmDetail.AlarmState.Alarm;
				AD.Origin = this.gameObject;
				AD.Offset = Vector3.zero;
				if(this.gameObject.GetComponent<Renderer>() != null)
				{
					// The offset runs from the pivot to the renderer's bounds centre, so
					// AlarmPointDisplay places the icon on the visible middle of the mesh.
					AD.Offset = this.gameObject.GetComponent<Renderer>().bounds.center - this.gameObject.transform.position;
				}
				AlarmManager.Alarm(AD);
				AlarmActive = true;
				
				if(this.GetComponent<Renderer>() != null)
				{
					if(AlarmShader != null)
					{
						GameObject[] AnimationItems = ShaderHistory.AssignShader(this.gameObject,AlarmShader,999);
						if(AlarmAnimation != null && AlarmAnimation != string.Empty)
						{
							foreach(GameObject Ob in AnimationItems)
							{
								Animator Anim = Ob.GetComponent<Animator>();
								if(Anim == null)
								{
									Anim = Ob.AddComponent<Animator>();
									// A new Animator gets its controller from Resources at the
									// AlarmAnimation path. An existing one is reset by toggling
									// enabled before "In Alarm" is played.
									Anim.runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load(AlarmAnimation);
								}
								else
								{
									Anim.speed = 1;
									Anim.enabled=false;
									Anim.enabled = true;
								}
								Anim.Play("In Alarm");
							}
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
				
				GameObject[] AnimationItems = ShaderHistory.UnassignShader(this.gameObject,999);
				try
				{
				// Any exception from stopping the animators, such as an item with no Animator, is
				// caught and ignored.
				if(AlarmAnimation != null)
				{
					foreach(GameObject Ob in AnimationItems)
					{
						Animator Anim = Ob.GetComponent<Animator>();
						Anim.Stop();
					}
				}
				}
				catch
				{
				}
			}
		}
	}
}
