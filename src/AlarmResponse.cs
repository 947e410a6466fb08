/*
 * Raises an alarm when a shared property's string value equals AlarmValue and clears it when the
 * value changes away. AlarmActive guards both paths, so each crossing raises or clears once. While
 * active, the object's materials get AlarmShader and a pulsing _Pulse value, and an optional clip
 * plays as "Alarm". The original shaders are saved so they can be restored when the alarm clears.
 */
using UnityEngine;

public class AlarmResponse : MonoBehaviour,ISharedPropertyUser
{
	SharedProperty Prop;
	
	public string Property,AlarmValue,AlarmName,Description,Relationship;
	public AlarmDetail.AlarmPriority Priority = AlarmDetail.AlarmPriority.Important;


	public Shader AlarmShader;
	public AnimationClip AlarmAnimation;
	Shader[] BackupShaders;
	bool AlarmActive;
	
	/// <summary>
	/// Depend may return null before the property exists, so Update keeps retrying and evaluates
	/// the first value once it is found.
	/// </summary>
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
			Prop = InteractionSystem.Depend(this.gameObject,this,this.Property);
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
					// _Pulse ramps from 0 to 1 every second, for example 0.25 at time 3.25.
					this.GetComponent<Renderer>().materials[i].SetFloat("_Pulse",Time.time%1.0f);
					
				}
			}
		}
	}
	public void PropertyUpdated()
	{
		if(Prop.Value == AlarmValue)
		{
			if(!AlarmActive)
			{
				AlarmDetail AD = new AlarmDetail();
				// The bare AlarmName is stored, and on removal the bare-name branch of
				// AlarmManager.UnregisterAlarm matches it.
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
					// Shaders are saved by material index; the restore below assumes the renderer
					// still has the same material count.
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
				if(this.GetComponent<Renderer>() != null)
				{
					for(int i=0;i<this.GetComponent<Renderer>().materials.Length;i++)
					{
						
						this.GetComponent<Renderer>().materials[i].shader = BackupShaders[i];
					}
				}
			}
		}
	}
}
