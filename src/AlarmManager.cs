/*
 * Keeps the sorted list of live alarms that other components raise and clear through the static
 * Alarm and Remove helpers. Those helpers find the AlarmManager on the DataCore object and do
 * nothing when none is attached. Registering an alarm re-sorts the list with AlarmDetail's
 * ordering. For alarms in the Alarm state it also plays a tone from an AudioSource kept on the
 * main camera. Update drops alarms whose TimeLimited has passed, and AlarmListChanged is raised on
 * registration and cleared in LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AlarmManager : UnityEngine.MonoBehaviour 
{
	/// <summary>
	/// Kept in AlarmDetail order: state (Acknowledged, Supressed, Alarm), then higher priority
	/// value first, then oldest stamp first. RegisterAlarm re-sorts after each add.
	/// </summary>
	public List<AlarmDetail> CurrentAlarms = new List<AlarmDetail>();

	/// <summary>
	/// GetIcon matches these tags against "Connection", "Critical", "Important", "Minor" or an
	/// alarm's Type.
	/// </summary>
	public AlarmImage[] Images;
	AudioSource AlarmTone;
	public AudioClip AlarmClip,WarnClip,NoticeClip;
	public bool AlarmListChanged;
	
	[Serializable]
	public class AlarmImage
	{
		public string Tag;
		public Texture Tex;
	}
	
	
	/// <summary>
	/// Raises an origin-less Message alarm that Update removes once 8 seconds have passed; for
	/// example, one raised at time 100 expires once time passes 108.
	/// </summary>
	public static void AddAlert(string Message)
	{
		AlarmDetail Det = new AlarmDetail();
		Det.Priority = AlarmDetail.AlarmPriority.Message;
		Det.State = AlarmDetail.AlarmState.Alarm;
		Det.Name = Message;
		Det.Origin = null;
		Det.Stamp = UnityEngine.Time.time;
		Det.TimeLimited = UnityEngine.Time.time+8.0f;
		AlarmManager.Alarm(Det);
	}
    /// <summary>
    /// Priority icons are inserted at the front and Type icons appended, so a Critical alarm of
    /// Type "Pump" yields [Critical texture, Pump texture] when both tags exist. An image whose tag
    /// matches both appears twice, and no matches give an empty array.
    /// </summary>
    public Texture[] GetIcon(AlarmDetail AD)
    {
        List<Texture> Textures = new List<Texture>();
        foreach (AlarmImage AI in Images)
        {
            if (AD.Priority == AlarmDetail.AlarmPriority.Connection && AI.Tag == "Connection")
            {
                Textures.Insert(0, AI.Tex);
            }
            if (AD.Priority == AlarmDetail.AlarmPriority.Critical && AI.Tag == "Critical")
            {
                Textures.Insert(0, AI.Tex);
            }
            if (AD.Priority == AlarmDetail.AlarmPriority.Important && AI.Tag == "Important")
            {
                Textures.Insert(0, AI.Tex);
            }
            if (AD.Priority == AlarmDetail.AlarmPriority.Minor && AI.Tag == "Minor")
            {
                Textures.Insert(0, AI.Tex);
            }
            if (AI.Tag == AD.Type)
            {
                Textures.Add(AI.Tex);
            }
        }
        return Textures.ToArray();
    }
	void Start()
	{
	}
	
	public static void Alarm(AlarmDetail Det)
	{
		AlarmManager AM = DataCore.GetCore().GetComponent<AlarmManager>();
		if(AM == null)	{ return; }
		AM.RegisterAlarm(Det);
		
	}
	
	public static void Remove(AlarmDetail Det)
	{
		AlarmManager AM = DataCore.GetCore().GetComponent<AlarmManager>();
		if(AM == null)	{ return; }
		AM.UnregisterAlarm(Det);
	}
	public static void Remove(string Name,UnityEngine.GameObject Ob)
	{
		AlarmManager AM = DataCore.GetCore().GetComponent<AlarmManager>();
		if(AM == null)	{ return; }
		AM.UnregisterAlarm(Name,Ob);
	}
	
	
	public void RegisterAlarm(AlarmDetail Det)
	{	
		CurrentAlarms.Add(Det);
		CurrentAlarms.Sort();
		
		if(Det.State == AlarmDetail.AlarmState.Alarm)
		{
			AlarmListChanged = true;
			// The tone source lives on the main camera, so Camera.main must exist here. If the
			// cached source is no longer among the camera's sources, one already holding AlarmClip
			// is reused before a new one is added.
			if(AlarmTone == null)
			{
				AlarmTone = UnityEngine.Camera.main.gameObject.AddComponent<AudioSource>();
				AlarmTone.clip = AlarmClip;
				AlarmTone.playOnAwake = false;
			}
			else
			{
				UnityEngine.AudioSource[] Sources = UnityEngine.Camera.main.GetComponents<AudioSource>();
				bool Found = false;
				for(int i = 0; i < Sources.Length;i++)
				{
					if(Sources[i] == AlarmTone)
					{
						Found = true;
						break;
					}
				}
				if(Found == false)
				{
					for(int i=0;i<Sources.Length;i++)
					{
						if(Sources[i].clip == AlarmClip)
						{
							Found = true;
							AlarmTone = Sources[i];
							break;
						}
					}
				  
					if(Found == false)
					{
						AlarmTone = UnityEngine.Camera.main.gameObject.AddComponent<AudioSource>();
						AlarmTone.clip = AlarmClip;
					}
				}
			}
			// Later checks overwrite earlier ones: Minor is given WarnClip and then NoticeClip, so
			// it ends on NoticeClip, as Message does.
			if(Det.Priority == AlarmDetail.AlarmPriority.Critical || Det.Priority == AlarmDetail.AlarmPriority.Connection)
			{
				AlarmTone.clip = AlarmClip;
			}
			if(Det.Priority == AlarmDetail.AlarmPriority.Important || Det.Priority == AlarmDetail.AlarmPriority.Minor)
			{
				AlarmTone.clip = WarnClip;
			}
			if(Det.Priority == AlarmDetail.AlarmPriority.Minor || Det.Priority == AlarmDetail.AlarmPriority.Message)
			{
				AlarmTone.clip = NoticeClip;
			}
			AlarmTone.Play();
			
		}
	}
	
	public void UnregisterAlarm(AlarmDetail Det)
	{
		if(CurrentAlarms.Contains(Det))
		{
			CurrentAlarms.Remove(Det);
		}
	}
	
	/// <summary>
	/// Matches the name as the raiser built it ("Name on Identity.Name" or "Name on object name")
	/// or the bare Name, for the same origin; only the newest match is removed.
	/// </summary>
	public void UnregisterAlarm(string Name, UnityEngine.GameObject Origin)
	{
		// Origin is dereferenced before the search, so it must not be null.
		Identity Id = Origin.GetComponent<Identity>();
		string SearchName = string.Empty;
		if(Id != null)
		{
			SearchName = Name+" on "+Id.Name;
		}
		else
		{
			SearchName = Name+" on "+Origin.name;
		}
		for(int i=CurrentAlarms.Count-1;i>=0;i--)
		{
			if((CurrentAlarms[i].Name == SearchName || CurrentAlarms[i].Name == Name) && CurrentAlarms[i].Origin == Origin)
			{
				CurrentAlarms.RemoveAt(i);
				return;
			}
		}
	}
	
	void Update()
	{
        // Iterates backwards so RemoveAt does not shift entries not yet visited; a TimeLimited of
        // -1 marks an alarm with no expiry.
        for (int i = CurrentAlarms.Count - 1; i >= 0; i--)
        {
            if(CurrentAlarms[i].TimeLimited != -1.0f)	
			{
				if(CurrentAlarms[i].TimeLimited < UnityEngine.Time.time)
				{
					CurrentAlarms.RemoveAt(i);
				}
			}
		}
	}
	void LateUpdate()
	{
		// Clearing here leaves AlarmListChanged true only from RegisterAlarm until this frame's
		// LateUpdate.
		AlarmListChanged = false;
	}

}
