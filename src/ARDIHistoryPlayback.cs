/*
 * Replaces live data with recorded history. It posts the point codes and a time window to the
 * server's gethistorybulk endpoint, parses the reply (lines of timestamp, point index and value)
 * into a HistoryStream of per-point HistoryPoint series, and each frame writes sampled or
 * interpolated values into every point's SharedProperty objects. Loads are split into segments:
 * RequestWholeRange starts one, RequestNextSegment extends the buffer as the view time nears its
 * end, and RequestAtTime reloads when the cursor leaves it; each runs RequestData, then
 * LoadHistory, then the frame-sliced ProcessHistory. Update watches the AwaitingLoad and Loading
 * flags to switch from buffering to playback and advances CurrentViewTime by the playback speed.
 * Comparison mode loads a second stream from ComparisonBase and shows each point's comparison
 * value minus its current value.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// All request, parse and playback state lives in fields at the end of the class, shared by Update
/// and the coroutines, which Unity runs on the main thread between frames.
/// </summary>
public class ARDIHistoryPlayback : MonoBehaviour, EscapableAction
{
    /// <summary>
    /// A time series for one DynamicData entry. Values must stay in ascending Stamp order, because
    /// GetValueAt and Animate keep a forward-only cursor (NextIndex) and never look back past it.
    /// </summary>
    public class HistoryPoint
	{
		public class DVec3
		{
			double x, y, z;
		}

		/// <summary>
		/// Base sample holding a boxed value; the base returns null from InterpolateBetween and
		/// Parse and false from CanInterpolate, so the subclasses supply the real behaviour.
		/// </summary>
		public class HistoryValue
		{
			public object Value;
			public DateTime Stamp;
			public HistoryValue(DateTime D, object V) { Stamp = D; Value = V; }
			public virtual object InterpolateBetween(object A, object B, float Perc) { return null; }
			public virtual object Parse(string S) { return null; }
			public virtual bool CanInterpolate() { return false; }
		}

		/// <summary>
		/// Value holds a boxed float. InterpolateBetween unboxes both arguments as float, so both
		/// must be boxed floats. Mathf.Lerp clamps Perc to 0..1: with 10 and 20, Perc 0.25 gives
		/// 12.5 and Perc 1.5 gives 20.
		/// </summary>
		public class HistoryValueFloat : HistoryValue
		{
			public HistoryValueFloat(DateTime D, float V) : base(D, V) { }
			public override object InterpolateBetween(object A, object B, float Perc)
			{
				float a = (float)A;
				float b = (float)B;
				return Mathf.Lerp(a, b, Perc);
			}
			public override object Parse(string S) { return float.Parse(S); }
			public override bool CanInterpolate() { return true; }
		}

		/// <summary>
		/// Text samples do not blend. InterpolateBetween returns the earlier value, so text holds
		/// as a step until the next sample, and CanInterpolate stays false from the base.
		/// </summary>
		public class HistoryValueString : HistoryValue
		{
			public HistoryValueString(DateTime D, string V) : base(D, V) { }
			public override object InterpolateBetween(object A, object B, float Perc)
			{
				return A;
			}
			public override object Parse(string S) { return S; }
		}
		/// <summary>
		/// Its Prop list holds the SharedProperty objects that receive this point's values.
		/// </summary>
		public DynamicServerSource.DynamicData Prop;
		public List<HistoryValue> Values;
		/// <summary>
		/// Index into Src.DataList. It is also the second field of each reply line, and it is the
		/// key for the parse Lookup and for ComparisonMap.
		/// </summary>
		public int SourceID;
		/// <summary>
		/// Index of the first sample not earlier than the last sampled time. 0 means at or before
		/// the first sample; -2 (set by GetValueAt) marks a cursor that has run past the end.
		/// </summary>
		private int NextIndex = 0;

		public HistoryPoint() { }

		/// <summary>
		/// Values are ascending, so popping from the tail stops at the first stamp not after T. A
		/// continued segment that starts at T then replaces the overlap without duplicates.
		/// </summary>
		public void TrimEnd(DateTime T)
		{
			while ((Values.Count > 0)&&(Values[Values.Count-1].Stamp>T))
			{
				Values.RemoveAt(Values.Count - 1);
			}
		}


		/// <summary>
		/// Needed whenever the view time moves backwards, since the cursor only ever moves forward.
		/// </summary>
		public void Restart()
		{
			NextIndex = 0;
		}

		/// <summary>
		/// Requires a non-empty list whose last entry is a HistoryValueFloat, because of the cast.
		/// An equal stamp overwrites the last value. An unchanged value less than 1.5 s after the
		/// last sample is dropped: 5.0 at t=0 then 5.0 at t=1 is skipped, while 5.0 at t=2 is
		/// appended.
		/// </summary>
		public void AddPoint(DateTime Stamp, float Value)
		{
			HistoryValueFloat HV = (HistoryValueFloat)Values[Values.Count - 1];

			if (Stamp == HV.Stamp)
			{
				Values[Values.Count - 1].Value = Value;
			} else {
				if ((float)HV.Value == Value)
				{
					if ((Stamp - HV.Stamp).TotalSeconds < 1.5)
					{
						return;
					}
				}


				Values.Add(new HistoryValueFloat(Stamp,Value));
			}
		}

		/// <summary>
		/// Unlike the float overload, an equal stamp keeps the existing sample and discards the new
		/// one. The list must not be empty.
		/// </summary>
		public void AddPoint(HistoryValue HV)
		{

			HistoryValue LV = Values[Values.Count - 1];

			if (HV.Stamp == LV.Stamp) { return; }

			// The float casts throw when either value is text; the empty catch then appends, so
			// repeated text values are never thinned out.
			try
			{
				if ((float)LV.Value == (float)HV.Value)
				{
					if ((HV.Stamp - LV.Stamp).TotalSeconds < 1.5)
					{
						return;
					}
				}
			}
			catch { }

			Values.Add(HV);
		}
		

		/// <summary>
		/// Keeps the two samples around the cursor and drops everything before them. With NextIndex
		/// 5 the loop removes four entries, old indices 4 and 5 become 0 and 1, and the cursor
		/// becomes 1. A cursor of 0 or 1 removes nothing, and -2 is left as it is.
		/// </summary>
		public void Cleanup()
		{
			for(int q=0;q<NextIndex-1;q++)
			{
				Values.RemoveAt(0);
			}

			if (NextIndex > 0) { NextIndex = 1; }

		}

		/// <summary>
		/// Clips the series to From..To and moves boundary samples onto the limits with
		/// interpolated values. A sample before From whose successor is also before From is
		/// removed; an index step back keeps the loop on the shifted entry.
		/// </summary>
		public void Trim(DateTime From,DateTime To)
		{
			for(int q=0;q<Values.Count;q++)
			{
				if (Values[q].Stamp < From)
				{
					// A lone sample has no neighbour to interpolate with, so it is only restamped.
					if (Values.Count == 1)
					{
						Values[q].Stamp = From;
						continue;
					}
					else
					{
						if (Values[q + 1].Stamp < From)
						{
							Values.RemoveAt(q);
							q--;
							continue;
						} else { 
							// Example: samples 10 at 0 s and 20 at 10 s with From at 4 s give D
							// 10, P 4, Perc 0.4, and the first sample becomes 14 at 4 s. A text
							// sample keeps its value.
							float D = (float)(Values[q + 1].Stamp - Values[q].Stamp).TotalSeconds;
							float P = (float)(From - Values[q].Stamp).TotalSeconds;
							float Perc = P / D;
							Values[q].Stamp = From;
							Values[q].Value = Values[q].InterpolateBetween(Values[q].Value, Values[q + 1].Value, Perc);
						}
					}
				}

				// A sample after To is removed if its predecessor already reaches To; otherwise it
				// is pulled back to To and blended from the predecessor.
				if (Values[q].Stamp > To)
				{
					if (Values.Count == 1)
					{
						return;
					}
					else
					{
						if (Values[q - 1].Stamp >= To)
						{
							Values.RemoveAt(q);
							q--;
						}
						else { 
							// Example: 10 at 0 s and 20 at 10 s with To at 6 s make the second
							// sample 16 at 6 s.
							float D = (float)(Values[q].Stamp - Values[q - 1].Stamp).TotalSeconds;
							float P = (float)(To - Values[q - 1].Stamp).TotalSeconds;
							float Perc = P / D;
							Values[q].Stamp = To;
							Values[q].Value = Values[q].InterpolateBetween(Values[q - 1].Value, Values[q].Value, Perc);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Samples the series at Stamp and advances the cursor past every sample whose stamp is
		/// strictly earlier. Example: samples 10 at 0 s and 20 at 10 s, Stamp 4 s: the cursor stops
		/// at 1, GP is 4/10, and the result is 14. A Stamp equal to a sample's stamp gives GP 1 on
		/// the interval ending there.
		/// </summary>
		public object GetValueAt(DateTime Stamp)
		{
			// An empty series returns a boxed int 0, not a float.
			if (Values.Count == 0) { return 0; }
			if (Values.Count == 1) { return Values[0].Value; }

			// Not Fetching Trend History
			if (NextIndex < 0) { return Values[Values.Count - 1].Value; } 

			while(Stamp > Values[NextIndex].Stamp)
			{
				NextIndex++;
				if (NextIndex >= Values.Count)
				{
					foreach (SharedProperty Prp in Prop.Prop)
					{
						Prp.Set(Values[Values.Count - 1].Value.ToString(), true);
					}
					// Running off the end pushes the final value into the properties once; after
					// that the NextIndex < 0 check returns the last value until Restart.
					NextIndex = -2;
					return Values[Values.Count-1].Value;
				}
			}

			// At or before the first sample the value goes through float.Parse, so numeric text
			// also comes back as a boxed float.
			if (NextIndex == 0) { return float.Parse(Values[0].Value.ToString()); }
			float Dist = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
			float Sin = (float)(Stamp - Values[NextIndex-1].Stamp).TotalSeconds;
			float GP = Sin / Dist;
			return Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value,Values[NextIndex].Value,GP);


		}

		/// <summary>
		/// Walks the same cursor as GetValueAt but writes the result into every SharedProperty of
		/// Prop. It is called with UTC times by HistoryStream.Playback.
		/// </summary>
		public void Animate(DateTime Stamp)
		{
			// Once past the end, each call rewrites the last value, so the display holds it.
			if (NextIndex >= Values.Count)
			{
				foreach(SharedProperty Prp in Prop.Prop)
				{
					Prp.Set(Values[Values.Count - 1].Value.ToString(), true);
				}
				return;
			}

			while (Stamp > Values[NextIndex].Stamp)
			{
				NextIndex++;
				if (NextIndex >= Values.Count)
				{
					foreach (SharedProperty Prp in Prop.Prop)
					{
						Prp.Set(Values[Values.Count - 1].Value.ToString(), true);
					}
					return;
				}
			}
			SharedVariable SV = null;

			// At or before the first sample nothing is blended; the first value is written
			// directly.
			if (NextIndex == 0)
			{
				foreach (SharedProperty Prp in Prop.Prop)
				{
					try
					{
						SV = (SharedVariable)Prp;
						// A SharedVariable whose Format starts with '|' gets an integer string,
						// and text that is not an integer (such as "3.7") writes "0". An empty
						// Format, or a property that is not a SharedVariable, throws, and the
						// outer catch falls back to SetValue with the raw value.
						if (SV.Format[0] == '|')
						{
							try
							{
								float U = int.Parse(Values[0].Value.ToString());
								Prp.Set(Mathf.Round(U).ToString(), true);
							}
							catch
							{
								Prp.Set("0", true);
							}
						}
						else
						{
							Prp.SetValue(Values[0].Value);
						}
					}
					catch
					{
						Prp.SetValue(Values[0].Value);
					}
				}
				return;
			}

			// P is the fraction of the interval between the bracketing samples. With the previous
			// sample at 0 s = 10, the next at 10 s = 20 and Stamp 2.5 s, P is 0.25 and "12.5" is
			// written. Types that cannot interpolate show the previous value.
			float D2 = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
			float S2 = (float)(Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
			float P = S2 / D2;
			string V2 = string.Empty;

			if (Values[NextIndex].CanInterpolate())
			{
				V2 = Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, P).ToString();
			} else { V2 = Values[NextIndex - 1].Value.ToString(); }

			foreach (SharedProperty Prp in Prop.Prop)
			{
				Prp.Set(V2, true);
			}

		}

	}

	/// <summary>
	/// instant samples a single moment, playback moves through time, and range asks the server for
	/// an aggregate over a span.
	/// </summary>
	public enum HistorianMode { instant,playback,range }
	/// <summary>
	/// Chooses the request function for range mode: avg, min or max.
	/// </summary>
	public enum RangeType { avg,min,max }
	/// <summary>
	/// uninitilaised is given the value of live, so the two names compare equal.
	/// </summary>
	public enum HistorianStatus { live,waiting,requesting,downloading,buffering,playback,livecomparison,nocomparisondata,nodata,uninitilaised = live }
	/// <summary>
	/// Tracks the comparison stream's load separately from Status.
	/// </summary>
	public HistorianStatus ComparisonStatus = HistorianStatus.waiting;
	/// <summary>
	/// Length in seconds of each playback segment request. A new range resets it to 60;
	/// SetPlaybackSpeed, RequestNextSegment and Update raise it with speed and load time.
	/// </summary>
	int SampleWidth = 60;
	[HideInInspector]
	public string CompareToName = string.Empty;
	[HideInInspector]
	public string CompareFromName = string.Empty;

	/// <summary>
	/// One request's data, either the primary or the comparison stream, as one HistoryPoint per
	/// point that returned data. Each stream-level call fans out to every point.
	/// </summary>
	public class HistoryStream
	{
		/// <summary>
		/// Set by Compare when a point has no counterpart in the other stream; cleared by Clear.
		/// </summary>
		public bool MapIssues=false;
		public List<HistoryPoint> Points = new List<HistoryPoint>();
		public DateTime EndsAt = DateTime.Now;

		public HistoryStream() { }

		/// <summary>
		/// Assigns a new list instead of emptying the old one, so anything still referencing the
		/// old points, such as renderer pairings, keeps them.
		/// </summary>
		public void Clear()
		{
			Points = new List<HistoryPoint>();
			MapIssues = false;
		}

		/// <summary>
		/// Drops samples the cursors have passed before a new segment is loaded, keeping the pair
		/// around each cursor.
		/// </summary>
		public void ClearOld()
		{
			foreach(HistoryPoint H in Points)
			{
				H.Cleanup();
			}
		}

		public void TrimEnd(DateTime T)
		{
			foreach (HistoryPoint H in Points)
			{
				H.TrimEnd(T);
			}
		}

		/// <summary>
		/// Each Dump writes to Fldr plus this number plus ".txt" and then increments it. Fldr is
		/// concatenated as is, so "dumps/" gives "dumps/1.txt".
		/// </summary>
		private int DumpNumber = 1;
		/// <summary>
		/// For each point it writes the property names between "-----" lines, then one line per
		/// sample as stamp = value, with text values quoted.
		/// </summary>
		public void Dump(string Fldr)
		{
			TextWriter F = File.CreateText(Fldr + DumpNumber.ToString() + ".txt");
			DumpNumber++;
			foreach(HistoryPoint HP in Points)
			{
				F.WriteLine("-----");
				foreach(SharedProperty Prp in HP.Prop.Prop)
				{
					F.WriteLine(Prp.gameObject.name + "." + Prp.Name);
				}
				F.WriteLine("-----");


				foreach(HistoryPoint.HistoryValue HV in HP.Values)
				{
					try
					{
						// The cast throws for text samples, and the catch writes them quoted
						// instead.
						HistoryPoint.HistoryValueFloat HVF = (HistoryPoint.HistoryValueFloat)HV;
						F.WriteLine("  " + HV.Stamp.ToString() + " = " + HVF.Value);
					} catch
					{
						HistoryPoint.HistoryValueString HVS = (HistoryPoint.HistoryValueString)HV;
						F.WriteLine("  " + HV.Stamp.ToString() + " = '" + HVS.Value + "'");
					}
				}
			}


			F.Flush();
			F.Close();
		}

		public void Playback(DateTime CurrentViewTime)
		{
			// Reply timestamps are parsed as UTC epoch seconds, so the local view time is
			// converted before sampling.
			DateTime Now = CurrentViewTime.ToUniversalTime();

			lock (this)
			{
				foreach (HistoryPoint P in Points)
				{
					// An exception from one point is swallowed, so the remaining points still
					// update.
					try
					{
						P.Animate(Now);
					}
					catch
					{

					}
				}
			}	
		}

		/// <summary>
		/// For each point it samples this stream at A and its counterpart in Other at B, where Map
		/// takes a SourceID to an index in Other.Points, then writes B minus A. Example: current 50
		/// and comparison 42 display "-8".
		/// </summary>
		public void Compare(DateTime CurrentViewTime,DateTime CompareTime,ref HistoryStream Other,ref Dictionary<int,int> Map)
		{
			DateTime A = CurrentViewTime.ToUniversalTime();
			DateTime B = CompareTime.ToUniversalTime();
			
			int eqs = -1;
			foreach (HistoryPoint HP in Points)
			{
				eqs++;
				float A2;

				try
				{	
					// Casting to float throws for string values. The catch then shows the current
					// value unchanged, with no difference applied; a first value that does not parse
					// is shown as it is.
					A2 = (float)HP.GetValueAt(A);

				} catch
				{
					object AV;
					try { AV = HP.GetValueAt(A); } catch { AV = HP.Values[0].Value; }
					string AVal = AV.ToString();
					foreach(SharedProperty Spp in HP.Prop.Prop)
					{
						Spp.Set(AVal, true);
					}
					A2 = 0;
					continue;
				}

				try
				{
					// A SourceID missing from Map, a null Map, or a comparison value that will not
					// cast to float throws here. The point's properties are then left unchanged.
					float B2 = (float)Other.Points[Map[HP.SourceID]].GetValueAt(B);
					float C2 = B2 - A2;
					foreach (SharedProperty Prp in HP.Prop.Prop)
					{
						Prp.Set(C2.ToString(), true);
					}
				}
				catch(Exception)
				{
					MapIssues = true;
				}
			}
		}

		/// <summary>
		/// Rewinds every cursor, so the next sampling scans from the first sample; this is required
		/// after any backward jump.
		/// </summary>
		public void Resync(DateTime CurrentViewTime)
		{
			foreach (HistoryPoint P in Points)
			{
				P.Restart();
			}
		}


		public void Trim(DateTime From,DateTime To)
		{
			foreach(HistoryPoint P in Points)
			{
				P.Trim(From, To);
			}
		}

		/// <summary>
		/// Returns the smallest gap in seconds between neighbouring samples across all points. Gaps
		/// of 5, 2 and 10 s return 2, and 999999 remains when no point has two samples.
		/// </summary>
		public float GetMinHistoryRate()
		{
			float R2 = 999999.0f;

			foreach(HistoryPoint P in Points)
			{
				for(int p=1;p<P.Values.Count;p++)
				{
					float Rate = (float)(P.Values[p].Stamp - P.Values[p - 1].Stamp).TotalSeconds;
					if (Rate < R2) {R2 = Rate;}
				}
			}

			return Mathf.Abs(R2);
		}


	}

	/// <summary>
	/// Supplies DataList, whose order defines the point indices in every request and reply, and
	/// pauses or resumes live data.
	/// </summary>
	DynamicServerSource Src;
	/// <summary>
	/// Provides WebURL for the primary and comparison requests.
	/// </summary>
	ARDIServer Srv;
	/// <summary>
	/// Normal path: live, then waiting (EnableHistorian), requesting, downloading, buffering and
	/// playback. nodata follows a failed or empty load, and livecomparison is used when history is
	/// compared against live data.
	/// </summary>
	public HistorianStatus Status = HistorianStatus.live;
	public HistorianMode Mode = HistorianMode.instant;
	/// <summary>
	/// Lets Update react once to a change of Mode.
	/// </summary>
	HistorianMode LastMode;
	Thread ProcessingThread;
	/// <summary>
	/// Sent as the form's context field; a value of 0 is replaced by 1 before a request.
	/// </summary>
	int PrimaryContext = 0;
	int ComparisonContext = 0;
	RangeType RType = RangeType.avg;
	/// <summary>
	/// Local-time window of the latest primary request. SetCursor treats it as the range that needs
	/// no reload.
	/// </summary>
	DateTime RequestStart, RequestEnd;
	/// <summary>
	/// Set once comparison data has been requested or processed, so switching comparison off later
	/// cancels the renderers.
	/// </summary>
	bool WasComparing;

	// Comparison Checking
	bool CompareAgainstLive = false;

	public void Escaped()
	{
		// Live data is resumed only if playback had paused it, which a failed request leaves as
		// nodata.
		if (Status != HistorianStatus.live)
		{
			Cooldown();
		}
		Escapable.RemoveEscapable(this);
	}

	#region Historian Context Control

	/// <summary>
	/// Setting BufferEnd to MinValue and BufferStart to MaxValue guarantees that the next
	/// RequestWholeRange cannot match the old window. It therefore refetches, and in historical
	/// mode an instant load at the current view time starts at once.
	/// </summary>
	public void SetPrimaryContext(int i)
	{
		if (i != PrimaryContext)
		{
			PrimaryContext = i;
			BufferEnd = DateTime.MinValue;
			BufferStart = DateTime.MaxValue;
			if ((Status != HistorianStatus.live)&&(Status!=HistorianStatus.livecomparison))
			{
				PlaybackSpeed = 0;
				FetchInstant();
			}
		}
	}

	/// <summary>
	/// Same reset for the comparison window. The refetch only happens while a comparison stream
	/// exists and the historian is not live.
	/// </summary>
	public void SetComparisonContext(int i)
	{
		if (i != ComparisonContext)
		{
			ComparisonContext = i;
			CompareBufferEnd = DateTime.MinValue;
			CompareBufferStart = DateTime.MaxValue;
			if ((Status != HistorianStatus.live) && (ComparisonStream!=null))
			{
				PlaybackSpeed = 0;
				FetchInstant();
			}
		}
	}

	#endregion

	/// <summary>
	/// Every request reads Src and Srv, so this must run before any fetch.
	/// </summary>
	void Start()
	{
		Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();
	}

	/// <summary>
	/// Only acts from live. Warmup pauses live data so history values are not overwritten.
	/// </summary>
	public void EnableHistorian()
	{
		if (Status == HistorianStatus.live)
		{
			Warmup();
			Status = HistorianStatus.waiting;
		}

	}
	public void DisableHistorian()
	{
		if (Status != HistorianStatus.live)
		{
			Status = HistorianStatus.live;
			// Replies still on their way would otherwise take the properties over again.
			StopAllCoroutines();
			// Clearing AwaitingLoad keeps Update's load-completion step from switching Status back
			// to playback.
			AwaitingLoad = Loading = Updating = BufferingComparison = false;
			LoadingRoutine = BufferRoutine = null;
			Cooldown();
		}
	}

	void OnDestroy()
	{
		if (ProcessingThread != null)
		{
			if (ProcessingThread.IsAlive)
			{
				Status = HistorianStatus.live;
				Cooldown();
				ProcessingThread.Abort();
				ProcessingThread = null;
			}
		}
	}

	/// <summary>
	/// Pauses the live source and sets the InteractionSystem's Preload to 0 before any history is
	/// shown.
	/// </summary>
	void Warmup()
	{
		Debug.Log("Warming Up Historian...");
		Src.Pause();
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		IS.Preload = 0;
		Debug.LogWarning("Live Data Is Suspended During Historian Playback");
		Status = HistorianStatus.waiting;
	}

	/// <summary>
	/// Counterpart of Warmup; resumes the live source.
	/// </summary>
	void Cooldown()
	{
		Debug.Log("Stopping History Playback");
		Src.Unpause();
	}

	/// <summary>
	/// Always switches to instant and stops. Only when leaving a speed above 1x are in-flight loads
	/// stopped and a zero-length window reloaded at the current view time. Resetting BufferStart
	/// makes sure that request cannot be mistaken for the current buffer.
	/// </summary>
	public void Pause()
	{
		Mode = HistorianMode.instant;
		if (PlaybackSpeed > 1.0f)
		{
			PlaybackSpeed = 0;
			Status = HistorianStatus.requesting;

			if ((Loading)||(Updating))
			{
				StopAllCoroutines();
				if (ProcessingThread != null)
				{
					ProcessingThread.Abort();
					ProcessingThread = null;
				}
			}


			BufferStart = DateTime.MinValue;
			RequestStart = CurrentViewTime;
			RequestEnd = CurrentViewTime;
			RequestWholeRange();
		}
		PlaybackSpeed = 0;
	}

	void RangeChanged()
	{
		Debug.Log("Range Has Changed");
	}

	/// <summary>
	/// Requests an aggregate from CurrentViewTime to Offset seconds later, using the RT function
	/// with grain -1. The BufferStart reset forces a fresh load.
	/// </summary>
	public void FetchSpan(int Offset, RangeType RT)
	{
		this.BufferStart = DateTime.MinValue;
		Mode = HistorianMode.range;
		RequestStart = CurrentViewTime;
		RequestEnd = CurrentViewTime.AddSeconds(Offset);
		RType = RT;
		FetchData();
	}

	/// <summary>
	/// A zero-length window at the view time. If it equals the loaded buffer, RequestWholeRange
	/// skips the primary fetch.
	/// </summary>
	public void FetchInstant()
	{
		Mode = HistorianMode.instant;
	
		RequestStart = CurrentViewTime;
		RequestEnd = CurrentViewTime;
		FetchData();
	}

	void FetchData()
	{
		RequestWholeRange();
	}



	#region New Per :ange Refresh





	#endregion




	/// <summary>
	/// Entry point for every fresh window request. It decides between reusing the buffer, a live
	/// comparison, or a full reload of both streams.
	/// </summary>
	private void RequestWholeRange()
	{
		// When the request matches the current buffer, the primary data is not fetched again. Only
		// the comparison request is restarted, or comparison renderers are cancelled once
		// comparison is switched off. A comparison against live data never reuses an earlier buffer.
		if (RequestStart == BufferStart && RequestEnd == BufferEnd && !(Comparison && CompareAgainstLive))
		{
			if (Comparison)
			{
				// Dropping the stream makes RequestComparisonData build a new one.
				if (ComparisonStream != null) { ComparisonStream = null; }

				

				CompareRequestStart = ComparisonBase;
				// The comparison window has the primary window's length but starts at
				// ComparisonBase. A primary window of 60 s gives a comparison window from
				// ComparisonBase to ComparisonBase plus 60 s.
				CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd-RequestStart).TotalSeconds);

					if (CompLoading != null)
					{
						StopCoroutine(CompLoading);
					}
					if (CompBuffering != null)
					{
						StopCoroutine(CompBuffering);
					}
					CompLoading = null;
					CompBuffering = null;
					Status = HistorianStatus.requesting;
		
					CompLoading = StartCoroutine(RequestComparisonData());

				WasComparing = true;
			} else
			{
				if (WasComparing)
				{
					foreach(ComparisonRenderer C in Comparitors)
					{
						C.Ren.RenderCancel();
					}
				}
			}
		} else
		{
			// Against live data, the primary values stay live: PrimaryStream is swapped for an
			// empty stream and only comparison data is requested before returning.
			if (Comparison && CompareAgainstLive)
			{
				PrimaryStream = new HistoryStream();

				if (Comparison)
				{

					CompareRequestStart = ComparisonBase;
					CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);

					if (CompLoading != null)
					{
						StopCoroutine(CompLoading);
					}
					if (CompBuffering != null)
					{
						StopCoroutine(CompBuffering);
					}
					CompLoading = null;
					CompBuffering = null;

					FirstCallCmp = true;
					CompLoading = StartCoroutine(RequestComparisonData());

				}
				return;
			}

			// A new window discards both streams. FirstCall makes ProcessHistory clear rather than
			// append and makes RequestData ask for "interp" instead of "continue".
			FirstCall = true;
			PrimaryStream.Clear();
			if (ComparisonStream != null) { ComparisonStream = null; }

			FirstCall = true;
			FirstCallCmp = true;
			SampleWidth = 60;

			Debug.Log("New Request for a Range: Going Into Buffering State");
			this.Status = HistorianStatus.requesting;
			Debug.Log("New Request for a Range: Going Into Buffering for " + RequestEnd.Subtract(RequestStart).TotalSeconds + "s");

			// Playback loads only the first SampleWidth seconds up front; a 600 s request is cut
			// to 60 s, and RequestNextSegment fetches the rest as playback advances.
			if (Mode == HistorianMode.playback)
			{
				if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth)
				{
					RequestEnd = RequestStart.AddSeconds(SampleWidth);
					Debug.Log("Resizing Initial Data Grab - " + RequestStart.ToString() + " - " + RequestEnd.ToString());
					Debug.Log("Flagging For Buffered Data Loading...");
					MoreFetch = true;
				}
			}


			Debug.Log("Sending Data Request...");
			if (LoadingRoutine != null)
			{
				StopCoroutine(LoadingRoutine);
			}
			if (BufferRoutine != null)
			{
				StopCoroutine(BufferRoutine);
			}
			LoadingRoutine = null;
			BufferRoutine = null;
			// LoadingRoutine holds the new request so a later request can stop it.
			LoadingRoutine = StartCoroutine(RequestData());

			// The comparison is restarted alongside, covering the same length from ComparisonBase.
			if (Comparison)
			{

				CompareRequestStart = ComparisonBase;
				CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);

				if (CompLoading != null)
				{
					StopCoroutine(CompLoading);
				}
				if (CompBuffering != null)
				{
					StopCoroutine(CompBuffering);
				}
				CompLoading = null;
				CompBuffering = null;

				CompLoading = StartCoroutine(RequestComparisonData());
			}
		} 
	}

	[HideInInspector]
	public DateTime ComparisonTime { get { return ComparisonBase; } }

	/// <summary>
	/// Continues from BufferEnd, using the "continue" function. Updating blocks a second prefetch
	/// until a load finishes.
	/// </summary>
	private void RequestNextSegment()
	{
		Updating = true;

		RequestStart = BufferEnd;
		FirstCall = false;
		
		// The segment is at least ten seconds per unit of speed: speed 8 gives at least 80 s. The
		// speed is truncated, so speeds below 1 add no minimum.
		if (SampleWidth < 10 * (int)PlaybackSpeed) { SampleWidth = 10 * (int)PlaybackSpeed; }

		RequestEnd = BufferEnd.AddSeconds(SampleWidth);
		Debug.Log("Requesting " + SampleWidth + " seconds of data!");
		Debug.Log("Sending Update Request...");
		if (LoadingRoutine != null)
		{
			StopCoroutine(LoadingRoutine);
		}
		if (BufferRoutine != null)
		{
			StopCoroutine(BufferRoutine);
		}
		LoadingRoutine = null;
		BufferRoutine = null;

		LoadingRoutine = StartCoroutine(RequestData());


		if (Comparison)
		{
			

			CompareRequestStart = ComparisonBase;
			CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);

			if (CompLoading != null)
			{
				StopCoroutine(CompLoading);
			}
			if (CompBuffering != null)
			{
				StopCoroutine(CompBuffering);
			}
			CompLoading = null;
			CompBuffering = null;

			CompLoading = StartCoroutine(RequestComparisonData());
		}
	}

	/// <summary>
	/// Reloads a SampleWidth window that starts at the cursor. Unlike RequestWholeRange, it does
	/// not restart the comparison stream.
	/// </summary>
	void RequestAtTime(DateTime CV)
	{
		Updating = true;
		RequestStart = CV;
		RequestEnd = CV.AddSeconds(SampleWidth);

		if (Status == HistorianStatus.waiting)
		{
			Debug.LogError("Moving from Waiting into Requesting State");
			Status = HistorianStatus.requesting;
		}
		MoreFetch = false;
		if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth)
		{
			RequestEnd = RequestStart.AddSeconds(SampleWidth);
			Debug.Log("Resizing Resync Data Grab - " + RequestStart.ToString() + " - " + RequestEnd.ToString());
			MoreFetch = true;
		}
		Debug.Log("Sending Update Request...");
		// A load still in progress is stopped, so only one writes the history content and stream.
		if (LoadingRoutine != null)
		{
			StopCoroutine(LoadingRoutine);
		}
		if (BufferRoutine != null)
		{
			StopCoroutine(BufferRoutine);
		}
		BufferRoutine = null;
		LoadingRoutine = StartCoroutine(RequestData());
	}

	/// <summary>
	/// Builds and sends the primary request, then hands the reply text to LoadHistory. An error
	/// reply sets nodata; any exception is logged.
	/// </summary>
	private IEnumerator RequestData()
	{
		Scanning = true;
		WWWForm Frm = null;
		LoadStartTime = Time.time;

		// Consumed samples are discarded before the reply arrives. The kept cursor pairs let a
		// continued segment append behind them.
		PrimaryStream.ClearOld();

		String url = Srv.WebURL + "/api/gethistorybulk";
		if (url.ToLower().IndexOf("http") == -1)
		{
			url = "http://" + url;
		}
		string Codes = string.Empty;

		StringBuilder SB = new StringBuilder();
		IsDiscrete = new List<bool>();

		foreach(DynamicServerSource.DynamicData DD in Src.DataList)
		{
			// Codes are joined with "_" in DataList order, so the index in each reply line maps
			// back to DataList. IsDiscrete is rebuilt in the same order.
			if (SB.Length > 0) { SB.Append("_"); }
			SB.Append(DD.Source);
			bool Disc = false;
			// Sources whose code lacks "measurement" are parsed as text.
			if (DD.Source.Contains("measurement") == false) { Disc = true; }
			IsDiscrete.Add(Disc);
		}
		Codes = SB.ToString();

		if (PrimaryContext == 0) { PrimaryContext = 1; }

		// The server window is sent in UTC as "yyyy-MM-dd HH:mm:ss"; the local RequestStart and
		// RequestEnd stay for buffer bookkeeping.
		DateTime RS = RequestStart.ToUniversalTime();
		DateTime RE = RequestEnd.ToUniversalTime();

		Frm = new WWWForm();

		Frm.AddField("points", Codes);
		Frm.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("format", "tdle");
		Frm.AddField("context", PrimaryContext);

		// Function is "interp" for a first load, "continue" for later segments, and avg, min or
		// max in range mode.
		string F = "interp";
		DataSplit = -1;

		if (Mode == HistorianMode.instant)
		{
			F = "interp";
			RequestEnd = RequestStart;
		}
		if (FirstCall == false)
		{
			F = "continue";
		}

		TimeSpan TS = RequestEnd - RequestStart;
		int grain = (int)TS.TotalSeconds;
		grain = -30;

		// Instant and range requests use grain -1; all other requests use -30.
		if (Mode == HistorianMode.instant) { grain = -1; }
		if (Mode == HistorianMode.range)
		{
			F = "avg";
			if (RType == RangeType.min) {F = "min";}
			if (RType == RangeType.max) {F = "max";}
			grain = -1;
		}

		Frm.AddField("function", F);
		Frm.AddField("grain", grain);

		Debug.Log("Requesting History: " + url + "?function=" + F + "&grain=" + grain + "&start=" + RS.ToString("yyyy-MM-dd HH:mm:ss") + "&end=" + RE.ToString("yyyy-MM-dd HH:mm:ss") + "&format=tdle");

		WWW Query;
		if (Frm != null)
		{
			Query = new WWW(url, Frm);
		}
		else
		{
			Query = new WWW(url);
		}
		// From here the handle is null, so a later StopCoroutine(LoadingRoutine) cannot stop this
		// download; StopAllCoroutines still can.
		LoadingRoutine = null;
		float Tm = Time.time;
		yield return Query;

		Debug.Log("Total Query Time: "+(Time.time-Tm));

		// Keeps the playback status while a background segment downloads, so playback continues
		// meanwhile.
		if (Status != HistorianStatus.playback) { Status = HistorianStatus.downloading; }
		try
		{
			if (!string.IsNullOrEmpty(Query.error))
			{
				Debug.Log("Error Response: " + Query.error);
				Status = HistorianStatus.nodata;
			}
			else
			{
				Debug.Log("Loading History...");
				HistoryContent = Query.text;

				// The buffer only widens: BufferStart moves earlier (or is first set from
				// MinValue), and BufferEnd moves later.
				if (RequestStart < BufferStart || BufferStart == DateTime.MinValue)
				{
					BufferStart = RequestStart;
				}
				if (RequestEnd > BufferEnd)
				{
					BufferEnd = RequestEnd;
				}


				LoadHistory(RS, RE);
			}
		}
		catch (Exception E)
		{
			Debug.LogError(E.Message);
		}
		Scanning = false;
	}

	/// <summary>
	/// AwaitingLoad and Loading tell Update that a load is under way. Update completes the switch
	/// to playback once Loading is cleared at the end of parsing.
	/// </summary>
	private void LoadHistory(DateTime St,DateTime En)
	{
		Loading = true;
		AwaitingLoad = true;

		if (ProcessingThread != null)
		{
			ProcessingThread.Abort();
			ProcessingThread = null;
		}
		LoadingRoutine = null;

		if (Status != HistorianStatus.playback) { Status = HistorianStatus.buffering; }
		// BufferRoutine is the handle that later requests stop before starting their own.
		BufferRoutine = StartCoroutine(ProcessHistory(St,En));			
	}

	/// <summary>
	/// Parses HistoryContent into PrimaryStream, yielding every few hundred lines to keep frames
	/// short, then records the buffer window. It clears the load flags unless a comparison is still
	/// buffering.
	/// </summary>
	private IEnumerator ProcessHistory(DateTime St,DateTime En)
	{
		StringReader Rdr = null;
		Dictionary<string, int> Lookup = null;
		Debug.Log("Processing Started Between " + St + " and " + En);
		float PTime = Time.time;
		// A first load starts empty; a continuation cuts each point at the new segment's UTC start
		// so the overlap is replaced.
		if (FirstCall)
		{
			PrimaryStream.Clear();
		} else {
			PrimaryStream.TrimEnd(St);
		}
		yield return null;
		DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
		// Releases any comparison stream that ProcessComparison installed into the
		// DynamicServerSource on this GameObject.
		DSS.ReleaseHistoryStream();

		try
        {
			
			Rdr = new StringReader(HistoryContent);

			if (PrimaryStream == null)
			{
				PrimaryStream = new HistoryStream();
				Debug.Log("Reset History Data.");
			}

            // Outside playback, and always in instant mode, the points are rebuilt from scratch;
            // only a load during playback appends to existing points.
            if (PrimaryStream.Points == null || Status!=HistorianStatus.playback)
			{
				PrimaryStream.Points = new List<HistoryPoint>();
				Debug.Log("Reset History Points");
			}

			if (Mode == HistorianMode.instant) { PrimaryStream.Points = new List<HistoryPoint>(); }

			// Maps a SourceID, as text, to its index in Points, so reply lines for existing points
			// append to them.
			Lookup = new Dictionary<string, int>();

			if (PrimaryStream != null)
			{

				int Index = 0;

				foreach (HistoryPoint H in PrimaryStream.Points)
				{
					Lookup.Add(H.SourceID.ToString(), Index);
					Index++;
				}
			}
			
			// With no points, the load is treated as a first call, so renderer pairing runs at the
			// end.
			if (PrimaryStream.Points.Count == 0) { FirstCall = true; }

		}
		catch (Exception E)
        {
			Debug.LogError("Failed To Process History - " + E.Message + " / " + E.StackTrace);
			ProcessingThread = null;
			Loading = false;
			HistoryContent = string.Empty;
			Updating = false;
			Settled = true;
			Rdr = null;
		}

		yield return null;


		// Lines parsed before each yield. The value adapts to frame time, aiming between 0.04 and
		// 0.1 s per frame.
		int AdaptiveThreshold = 251;
		float TargetTimeMax = 0.1f;
		float TargetTimeMin = 0.04f;

		if (Rdr != null)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			int lcount = 0;

			lock (this)
			{

				string Line = Rdr.ReadLine();
				while (Line != null)
				{
					// Each line is "epoch seconds,point index,value". "90,3,12.5" gives point 3
					// the float 12.5 stamped 90 s after the Unix epoch in UTC.
					string[] bits = Line.Split(',');

					if (bits.Length < 3)
					{
						Line = Rdr.ReadLine();
					}
					else
					{


						bool Good = false;
						string Val = bits[2];
						// Commas inside a value were split apart, so the remaining fields are
						// joined back together.
						for (int xv = 3; xv < bits.Length; xv++)
						{
							Val = Val + "," + bits[xv];
						}
						int ValueID = int.Parse(bits[1]);

						DateTime DT = DateTime.Now;
						try
						{
							DT = epoch.AddSeconds(long.Parse(bits[0]));
							Good = true;
						}
						catch
						{
							Debug.Log("Could not interpret datestamp - "+ bits[0]);
						}

						HistoryPoint.HistoryValue HV = null;
						try {
							// An index outside IsDiscrete leaves HV null and the line is skipped.
							// A numeric point whose value does not parse is kept as text.
							if (IsDiscrete[ValueID])
							{
								HV = new HistoryPoint.HistoryValueString(DT, Val);
							}
							else
							{
								try
								{
									float Vl = float.Parse(Val);
									HV = new HistoryPoint.HistoryValueFloat(DT, Vl);
								}
								catch
								{
									HV = new HistoryPoint.HistoryValueString(DT, Val);
								}
							}
						} catch
						{
							HV = null;
						}
						if (HV != null)
						{
							// A point is created only from a sample with a valid timestamp.
							if (Lookup.ContainsKey(bits[1]) == false)
							{
								HistoryPoint P = new HistoryPoint();
								P.Prop = Src.DataList[ValueID];
								P.Values = new List<HistoryPoint.HistoryValue>();
								try { if (Good) { P.Values.Add(HV); } } catch (Exception E)
								{
									Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + E.Message + " - " + E.StackTrace + ")");
									Good = false;
								}
								if (Good == true)
								{
									P.SourceID = ValueID;
									PrimaryStream.Points.Add(P);
									Lookup[bits[1]] = PrimaryStream.Points.Count - 1;
								}
							}
							else
							{
								HistoryPoint HP = PrimaryStream.Points[Lookup[bits[1]]];

								// Samples earlier than a point's last stamp are skipped, which
								// keeps each series ascending as the cursor requires.
								if ((HP.Values.Count > 0) && (Good) && (DT >= HP.Values[HP.Values.Count - 1].Stamp))
								{
									try
									{
										PrimaryStream.Points[Lookup[bits[1]]].AddPoint(HV);
									}
									catch { }
								}
							}
						}

						Line = Rdr.ReadLine();
						lcount++;
						if (lcount > AdaptiveThreshold)
						{
							yield return null;
							if (AdaptiveThreshold == 251)
							{
								// The first rescale sets the threshold from the frame time. At 60
								// fps (deltaTime about 0.0167 s), ThisRun is 0.03/0.0167 = 1.8,
								// and 251 becomes 451.
								float ThisRun = (TargetTimeMax - TargetTimeMin) / 2.0f / Time.deltaTime;
								AdaptiveThreshold = (int)((float)AdaptiveThreshold * ThisRun);
								Debug.Log("Initial Adaptive Threshold = " + AdaptiveThreshold);
							}

							// After that, each slice adds 25 for a frame under 0.04 s or subtracts
							// 25 for one over 0.1 s, never going below 100.
							if (Time.deltaTime < TargetTimeMin) { AdaptiveThreshold += 25; }
							if (Time.deltaTime > TargetTimeMax) 
							{ 
								AdaptiveThreshold -= 25;
								if (AdaptiveThreshold < 100) { AdaptiveThreshold = 100; }
							}
							lcount = 0;
						}

					}
				}
			}
		}
		Debug.Log("Processing Complete - Total Time " + (Time.time - PTime) + " / "+AdaptiveThreshold);

		// Also rewinds every point's cursor.
		CheckForMissingHistory();

		// The buffer takes the request's window; during playback its start is pulled back to the
		// view time if it lies later.
		BufferStart = RequestStart; 
		if (Status == HistorianStatus.playback)
		{
			if (BufferStart > CurrentViewTime)
			{
				BufferStart = CurrentViewTime;
			}
		}
		BufferEnd = RequestEnd;

		ProcessingThread = null;
		BufferRoutine = null;
		HistoryContent = string.Empty;
		ProcessingThread = null;

		// Renderer pairing needs fresh HistoryPoint objects, so it runs after a first load.
		if (FirstCall) { LoadNonTrivialData(); }

		FirstCall = false;


		float TTime = Time.time - LoadStartTime;
		Debug.Log("Total Request Time: " + TTime);


		// While a comparison is still buffering, the flags stay set and ProcessComparison clears
		// them. Update's completion step therefore waits for both streams.
		if ((Comparison == false) || (BufferingComparison == false))
		{
			Settled = false;
			Updating = false;
			Loading = false;
		}

	}

	/// <summary>
	/// Logs every DataList entry with no loaded samples, matching on the first SharedProperty of
	/// each entry. It also rewinds the cursors of matching points.
	/// </summary>
	private void CheckForMissingHistory()
	{
		StringBuilder SB = new StringBuilder();
		foreach(DynamicServerSource.DynamicData DD in Src.DataList)
		{
			bool B = false;
			foreach(HistoryPoint HP in PrimaryStream.Points)
			{
				if (HP.Prop.Prop[0] == DD.Prop[0])
				{
					HP.Restart();
					if (HP.Values.Count > 0)
					{
						B = true;
						break;
					} else
					{
						Debug.LogWarning("History Points for " + DD.Prop[0].gameObject.name + "." + DD.Prop[0].Name + " Present, But Empty");
					}
				}
			}
			
			if (B == false)
			{
				// Each name gets a leading comma, and Substring(1) removes the first one, giving
				// "A.x,B.y".
				SB.Append(",") ;
				SB.Append(DD.Prop[0].gameObject.name);
				SB.Append(".");
				SB.Append(DD.Prop[0].Name);
			}
		}
		string OS = SB.ToString();
		if (OS != string.Empty)
		{
			Debug.LogWarning("History Not Fetched For " + OS.Substring(1));
		}
	}

	/// <summary>
	/// SampleWidth becomes at least 30 s per unit of speed and is never reduced here: speed 4 gives
	/// at least 120 s.
	/// </summary>
	public void SetPlaybackSpeed(float spd)
	{
		PlaybackSpeed = spd;

		float SW = 30.0f * spd;
		if (SampleWidth < SW) { SampleWidth = (int)(SW); }
	}

	/// <summary>
	/// Multiplier on real elapsed seconds; 0 stops the view time. The bracket keys double or halve
	/// it in Update.
	/// </summary>
	[HideInInspector]
	public float PlaybackSpeed = 1.0f;

	#region Comparison Mode
	public bool Comparing { get { return Comparison; } }
	#endregion


	#region Comparison Modes


	/// <summary>
	/// Starts comparing the current view with the moment Spot, loading the comparison data through
	/// FetchInstant.
	/// </summary>
	public void EnableComparison(int Context, DateTime Spot)
	{
		Debug.LogWarning("Beginning Comparison");
		// From live, the primary values keep updating live, and the comparison stream is later
		// handed to the DynamicServerSource. From history, live data stays paused.
		if (Status == HistorianStatus.live)
		{
			CompareAgainstLive = true;
			CompareToName = "Earlier";
			Src.Unpause();
		} else
		{
			Src.Pause();
			CompareAgainstLive = false;
		}



		Comparison = true;
		ComparisonBase = Spot;
		CompareRequestStart = Spot;
		CompareRequestEnd = Spot;
		// Seconds from the comparison moment to the view time: a Spot 600 s earlier gives 600.
		ComparisonDistance = (float)(CurrentViewTime - Spot).TotalSeconds;
		FetchInstant();

		// Switches the display into differential mode, matching the B minus A values that Compare
		// writes.
		DisplayModeBase DBM2 = DataCore.GetCore().GetComponent<DisplayModeBase>();
		DBM2.Differential = true;
	}

	public void DisableComparison()
	{
		Debug.LogWarning("Disabling Comparison!");
		Comparison = false;
		ComparisonStream = null;
		// The loaded values are shown again, since FetchInstant does not reload an unchanged window.
		PrimaryStream.Resync(CurrentViewTime);
		Settled = false;
		ComparisonStatus = HistorianStatus.waiting;
		// A live comparison goes back to plain live values.
		if (Status == HistorianStatus.livecomparison) { Status = HistorianStatus.live; Src.ReleaseHistoryStream(); }
		if (Status != HistorianStatus.live) { FetchInstant(); }
		DisplayModeBase DBM2 = DataCore.GetCore().GetComponent<DisplayModeBase>();
		DBM2.Differential = false;
	}

	/// <summary>
	/// Moves the view time and shifts ComparisonBase by the same delta, keeping the gap: moving the
	/// cursor 30 s later moves ComparisonBase 30 s later.
	/// </summary>
	public void SetCursor(DateTime Tm)
	{
		float D = (float)(Tm - CurrentViewTime).TotalSeconds;

		CurrentViewTime = Tm;

		if (Comparison) { ComparisonBase = ComparisonBase.AddSeconds(D); }

		// Inside the requested window no reload is needed: the cursors are rewound, or with
		// comparison data the differences and previews are written at once.
		if (CurrentViewTime >= RequestStart && CurrentViewTime <= RequestEnd)
		{
			// Available Historically

			if (ComparisonStream == null)
			{
				PrimaryStream.Resync(CurrentViewTime);
			}
			else
			{
				PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
				if (Comparitors.Count > 0)
				{
					try
					{
						foreach (ComparisonRenderer CRenderer in Comparitors)
						{
							// Renderers without both paired points are skipped; an exception from
							// a renderer abandons the rest of the loop.
							if ((CRenderer.A == null)||(CRenderer.B==null))
							{
							
							} else
							{
								CRenderer.Ren.RenderPreview(CRenderer.A.GetValueAt(CurrentViewTime).ToString(), CRenderer.B.GetValueAt(ComparisonBase).ToString());
							}
						}
					} catch
					{
					}

				}
			}


		}
		else
		{
			// Outside the window a fresh load starts at the cursor, and both FirstCall flags make
			// the parsers replace their streams.
			Debug.Log("  Time is outside our frame....");
			FirstCall = true;
			FirstCallCmp = true;
			Status = HistorianStatus.requesting;
			RequestAtTime(CurrentViewTime);
		}


	}
	#endregion

	#region Physically Update From History

	/// <summary>
	/// Each frame it completes finished loads, advances the view time during playback, requests the
	/// next segment in time, and writes values once after a change when stopped.
	/// </summary>
	void Update()
	{
		// A mode change sets the speed: instant and range stop, and playback at speed 0 resumes at
		// 1x.
		if (Mode != LastMode)
		{
			if (Mode == HistorianMode.instant) { PlaybackSpeed = 0; }
			if ((Mode == HistorianMode.playback) && (PlaybackSpeed == 0.0f)) { PlaybackSpeed = 1; }
			if (Mode == HistorianMode.range) { PlaybackSpeed = 0.0f; }
			

		}
		LastMode = Mode;

		// Turning comparison off while it is buffering would otherwise block the completion step
		// below.
		if ((Comparison == false) && (BufferingComparison))
		{
			BufferingComparison = false;
		}

		// Completion step: the load has finished parsing and no comparison is buffering.
		if (AwaitingLoad == true)
		{
			if (Loading == false)
			{	
				if (BufferingComparison == false )
				{
					// Outside playback the view jumps to the start of the loaded window.
					if (Status != HistorianStatus.playback)
					{
						CurrentViewTime = RequestStart;
					}

					// The next segment covers 30 s per unit of speed (30 when stopped), or 1.5
					// times the seconds of playback the last load took, whichever is larger. At
					// speed 2 with a 25 s load, that is max(60, 75) = 75.
					float Rate = 30.0f * PlaybackSpeed;
					if (PlaybackSpeed == 0) { Rate = 30; }


					float Rate2 = Rate;
					if (Rate2 < Rate) { Rate2 = Rate; }

					SampleWidth = (int)(Rate2);


					float Diff = Time.time - LoadStartTime;

					float TheoryRate = Diff * PlaybackSpeed * 1.5f;

					if (TheoryRate > SampleWidth) { SampleWidth = (int)(TheoryRate); }

					if (PlaybackSpeed != 0f)
					{
						Debug.Log("Final Sample Rate - " + SampleWidth + " ( " + (SampleWidth/PlaybackSpeed) + "s Worth )");
					}

					// The prefetch margin becomes twice the last load time.
					MoreFetch = true;
					MoreFetchThreshold = Diff * 2.0f;

					// A load that produced no points ends in nodata; otherwise the status goes to
					// playback, or to livecomparison when comparing against live data.
					if (PrimaryStream.Points.Count == 0)
					{
						Debug.LogError("No Data Available For Query");
						Status = HistorianStatus.nodata;
					} else
					{
						if (Status == HistorianStatus.buffering)
						{
							// Ready to Go....
							SetCursor(CurrentViewTime);
						}

						if ((Comparison) && (CompareAgainstLive))
						{
							Status = HistorianStatus.livecomparison;
						} else
						{
							Status = HistorianStatus.playback;
						}
					}
					Settled = false;
					AwaitingLoad = false;
				} else
				{
					Debug.LogWarning("Still Loading Comparison Data?");
				}

				
				// While a comparison is still buffering, AwaitingLoad stays set, so this block
				// runs again each frame until both are done.
				if (PrimaryStream.Points.Count > 0 && (BufferingComparison == false))
				{
					if ((Comparison) && (CompareAgainstLive))
					{
						Status = HistorianStatus.livecomparison;
					} else
					{
						Status = HistorianStatus.playback;
					}
				}


			}
		}

		// Only playback advances time. With speed 4 and a 0.02 s frame, the view moves 0.08 s.
		if ((Mode == HistorianMode.playback) && (Status == HistorianStatus.playback))
		{
			float Dif = Time.deltaTime;
			// Frames longer than 0.1 s add nothing, so a hitch does not jump the view.
			if (Dif > 0.1f) { Dif = 0; }

			CurrentViewTime = CurrentViewTime.AddSeconds(Dif * PlaybackSpeed);
			// The comparison moment advances in step, keeping the gap constant.
			if (Comparison) { ComparisonBase = ComparisonBase.AddSeconds(Dif * PlaybackSpeed); }

			// Past the buffer, the buffering status halts advancing until the completion step
			// returns to playback.
			if (CurrentViewTime > BufferEnd)
			{
				if (Status != HistorianStatus.buffering)
				{
					Debug.LogError("Exceeded Buffer End: Going Into Buffering State");
					RequestStart = BufferEnd;
					Status = HistorianStatus.buffering;
				}
			}
			else
			{
				if (Comparison == false)
				{
					PrimaryStream.Playback(CurrentViewTime);
				}
				else
				{
					if (ComparisonStream != null)
					{
						PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
						if (Comparitors.Count > 0)
						{
							foreach (ComparisonRenderer CRenderer in Comparitors)
							{
								if ((CRenderer.A == null) || (CRenderer.B == null)) { continue; }
								CRenderer.Ren.RenderPreview(CRenderer.A.GetValueAt(CurrentViewTime).ToString(), CRenderer.B.GetValueAt(ComparisonBase).ToString());
							}
						}
					}
					else
					{
						Debug.Log("Comparison Stream Not Ready Yet");
					}
				}
			}

			// The next segment is requested once the view is within 2 x MoreFetchThreshold x speed
			// seconds of BufferEnd. A 3 s load at speed 2 triggers 24 s before the end.
			DateTime Thresh = BufferEnd.AddSeconds(-(MoreFetchThreshold * PlaybackSpeed) * 2.0f);
			if (CurrentViewTime > Thresh && Loading == false && Updating == false)
			{
				RequestNextSegment();
			}

			if (Comparison) {
				UpdateNonTrivialComparisons();
			}

			// Settled true stops the stopped-state branch below from rewriting values each frame.
			Settled = true;
		} else
		{
			// Outside playback, values are written once per change, whenever something has cleared
			// Settled.
			if (Settled == false)
			{
				if (Comparison == false)
				{
					PrimaryStream.Playback(CurrentViewTime);
				}
				else
				{
					if (ComparisonStream != null)
					{
						PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
						if (Comparitors.Count > 0)
						{
							foreach (ComparisonRenderer CRenderer in Comparitors)
							{
								if ((CRenderer.A == null) || (CRenderer.B == null))
								{

								}
								else
								{
									CRenderer.Ren.RenderPreview(CRenderer.A.GetValueAt(CurrentViewTime).ToString(), CRenderer.B.GetValueAt(ComparisonBase).ToString());
								}
							}
						}
					}
					else
					{
						Debug.Log("Comparison Stream Not Ready Yet");
					}
				}
				Settled = true;
			}
		}
		// The bracket keys double or halve the speed without changing SampleWidth.
		if (UnityEngine.Input.GetKeyDown(KeyCode.RightBracket))
		{
			PlaybackSpeed *= 2;
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.LeftBracket))
		{
			PlaybackSpeed /= 2;
		}
	}
	#endregion

	/// <summary>
	/// Moves the comparison moment without requesting new data.
	/// </summary>
	public void SetComparisonTime(DateTime Dt)
	{
		ComparisonBase = Dt;
	}


	#region Comparison Stream



	#endregion

	public DateTime CurrentComparisonTime
	{
		get
		{
			return ComparisonBase;
		}
	}


	#region Third-Party Comparisons

	/// <summary>
	/// RenderPreview receives the current and comparison values as strings. RenderCancel is called
	/// when comparison is switched off. ComparisonProperty is the SharedProperty used to find the
	/// renderer's points in both streams.
	/// </summary>
	public interface IComparisonRenderer
	{
		void RenderPreview(string A, string B);
		void RenderDetail(string[] Values);
		void RenderCancel();
		SharedProperty ComparisonProperty { get; }
	}

	private class TwoStateDisplay
	{
		public string StateA;
		public string StateB;
	}

	/// <summary>
	/// A holds the renderer's point from the primary stream and B its point from the comparison
	/// stream. Both stay null until LoadNonTrivialData finds them, and previews are skipped until
	/// both are set.
	/// </summary>
	private class ComparisonRenderer
	{
		public IComparisonRenderer Ren;
		public HistoryPoint A;
		public HistoryPoint B;
	}

	List<ComparisonRenderer> Comparitors = new List<ComparisonRenderer>();

	/// <summary>
	/// A new renderer is paired only at the next LoadNonTrivialData.
	/// </summary>
	public void RegisterComparisonRenderer(IComparisonRenderer Ren)
	{
		ComparisonRenderer CR = new ComparisonRenderer();
		CR.Ren = Ren;
		Comparitors.Add(CR);
	}

	/// <summary>
	/// Static helpers that reach the instance on the DataCore object.
	/// </summary>
	public static void RegisterComparitor(IComparisonRenderer Ren)
	{
		DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().RegisterComparisonRenderer(Ren);
	}

	public static void UnregisterComparitor(IComparisonRenderer Ren)
	{
		DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().UnregisterComparisonRenderer(Ren);
	}

	public void UnregisterComparisonRenderer(IComparisonRenderer Ren)
	{
		for (int q = 0; q < Comparitors.Count; q++)
		{
			if (Comparitors[q].Ren == Ren)
			{
				Comparitors.RemoveAt(q);
				// Stepping back after a removal keeps the shifted entry from being skipped, so
				// every entry for the renderer is removed.
				q--;
			}
		}
	}

	private class NonTrivialComparison
	{
		public class Prop
		{
			public SharedProperty Property;
			public int SourceID;
		}
		public bool Initialised;
		public INonTrivialHistory Item;
		public List<Prop> Properties;
		public bool NotAvailable;
	}

	/// <summary>
	/// Pairs each renderer with the points whose Prop list contains its ComparisonProperty; if
	/// several match, the last one wins. Without both streams, every pairing is cleared.
	/// </summary>
	private void LoadNonTrivialData()
	{
		if ((PrimaryStream == null) || (ComparisonStream == null))
		{
			foreach (ComparisonRenderer V in Comparitors)
			{
				V.A = null;
				V.B = null;
			}
			return;
		}

		foreach (ComparisonRenderer V in Comparitors)
		{
			V.A = null;
			V.B = null;
			SharedProperty Val = V.Ren.ComparisonProperty;

			foreach (HistoryPoint H in PrimaryStream.Points)
			{
				foreach (SharedProperty Prp in H.Prop.Prop)
				{
					if (Prp == Val)
					{
						V.A = H;
					}
				}
			}

			foreach (HistoryPoint H in ComparisonStream.Points)
			{
				foreach (SharedProperty Prp in H.Prop.Prop)
				{
					if (Prp == Val)
					{
						V.B = H;
					}
				}
			}
		}
	}



	private List<NonTrivialComparison> NTComparisonList = new List<NonTrivialComparison>();

	#endregion

	#region Non Trivial History

	private void FetchNonTrivialHistory(int[] Properties, DateTime From, DateTime To)
	{
		Debug.Log("Fetching Non-Trivial History");

		NTParams = new NTFetchParams();
		NTParams.From = From;
		NTParams.To = To;
		NTParams.Properties = Properties;

		// The coroutine is started by name. StartCoroutine runs it up to its first yield at once,
		// so it copies NTParams before any later call can replace it.
		StartCoroutine("RequestNTData");
	}

	private class NTFetchParams
	{
		public DateTime From, To;
		public int[] Properties;
	}

	/// <summary>
	/// Requests history for the selected DataList indices, with a grain that depends on the span,
	/// and passes the reply to LoadNTHistory.
	/// </summary>
	private IEnumerator RequestNTData()
	{
		NTFetchParams Params = NTParams;
		Scanning = true;
		WWWForm Frm = null;

		// The URL is built from WebServerURL and WebPortNumber here, not from WebURL.
		String url = Srv.WebServerURL + ":" + Srv.WebPortNumber + "/api/gethistorybulk";
		if (url.ToLower().IndexOf("http") == -1)
		{
			url = "http://" + url;
		}
		string Codes = string.Empty;

		foreach(int Index in Params.Properties)
		{
			if (Codes != string.Empty) { Codes += "_"; }
			Codes += Src.DataList[Index].Source;
		}

		Frm = new WWWForm();

		Frm.AddField("points", Codes);
		Frm.AddField("start", Params.From.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("end", Params.To.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("format", "tdle");
		Frm.AddField("context", PrimaryContext);
		Debug.Log("There are " + Params.Properties.Length + " Codes In The History Request");
		Debug.Log(Codes);

		// Spans over one day use grain 60 and spans over ten days 3200, so a three-day span sends
		// 60. Spans of a day or less send no grain field.
		float Grain = 1f;
		TimeSpan TS = Params.To - Params.From;
		float Seconds = (float)TS.TotalSeconds;
		if (Seconds > 1f * 24f * 60f * 60f) { Grain = 60f; }
		if (Seconds > 10f * 24f * 60f * 60f) { Grain = 3200f; }
		
		if (Grain > 1) { Frm.AddField("grain", Grain.ToString()); }

		Debug.Log("Requesting Non-Trivial Historian Data On " + url);
		WWW Query;
		if (Frm != null)
		{
			Query = new WWW(url, Frm);
		}
		else
		{
			Query = new WWW(url);
		}

		yield return Query;
		try
		{
			if (!string.IsNullOrEmpty(Query.error))
			{
				Debug.Log("Error Response: " + Query.error);
			} else
			{
				LoadNTHistory(Query.text);
			}
		}
		catch (Exception E)
		{
			Debug.LogError(E.Message + " / " + E.StackTrace);
		}
		Scanning = false;
	}

	private void LoadNTHistory(string Txt)
	{
	}

	/// <summary>
	/// Cancels every non-trivial display, ignoring their exceptions, then empties the list. A null
	/// list is left alone.
	/// </summary>
	private void CleanupNonTrivial()
	{
		// Cleanup existing Non-Trivial displays
		if (NTList == null) { return; }
		foreach (INonTrivialHistory I in NTList)
		{
			try
			{
				Debug.Log("Cacelling Non-Trival Display");
				I.NonTrivialCancel();
			} catch
			{

			}
		}
		NTList.Clear();
	}

	bool NTRefreshing = false;

	private void RefreshNonTrivial()
	{

		if (NTRefreshing) { return; }
		Debug.Log("Non Trivial Reload Not Required");
	}

	#endregion


	#region Buffered Comparison Mode
	#endregion


	#region Comparison History

	// Store as HistoryPoints so that playback can sample from the comparison stream using the same code

	private HistoryStream ComparisonStream;
	private bool ComparisonLoaded = true;

	#endregion



	#region Comparison Buffering

	#endregion


	#region Manage Comparison History
	#endregion
	/// <summary>
	/// Local-time moment being displayed; sampling converts it to UTC.
	/// </summary>
	public DateTime CurrentViewTime = DateTime.Now;


	#region Request Comparison Stream


	/// <summary>
	/// Local-time window of the latest comparison request.
	/// </summary>
	DateTime CompareRequestStart, CompareRequestEnd;
	/// <summary>
	/// Window of the parsed comparison data; SetComparisonContext resets it so the old window
	/// cannot match.
	/// </summary>
	DateTime CompareBufferStart, CompareBufferEnd;

	/// <summary>
	/// True from a comparison request until its parse ends. Update does not complete a primary load
	/// while it is set.
	/// </summary>
	bool BufferingComparison = false;
	Coroutine CompLoading;
	Coroutine CompBuffering;

	/// <summary>
	/// Builds the same form as RequestData, but for the comparison window and ComparisonContext,
	/// and never uses "continue". The reply goes to LoadComparison.
	/// </summary>
	private IEnumerator RequestComparisonData()
	{
		ComparisonStatus = HistorianStatus.requesting;

		BufferingComparison = true;
		Scanning = true;
		WWWForm Frm = null;

		ComparisonLoaded = false;
		Debug.Log("Loading Comparison Data from ARDI");
	
		// An existing stream keeps only the samples around its cursors; otherwise a new stream is
		// created.
		if (ComparisonStream != null)
		{
			ComparisonStream.ClearOld();
		} else
		{
			ComparisonStream = new HistoryStream();
		}



		String url = Srv.WebURL + "/api/gethistorybulk";
		if (url.ToLower().IndexOf("http") == -1)
		{
			url = "http://" + url;
		}

		// Shared with RequestData; both fill it from the same DataList by the same rule.
		IsDiscrete = new List<bool>();

		string Codes = string.Empty;

		StringBuilder SB = new StringBuilder();
		foreach (DynamicServerSource.DynamicData DD in Src.DataList)
		{
			if (SB.Length > 0) { SB.Append("_"); }
			bool Disc = false;
			if (DD.Source.Contains("measurement") == false) { Disc = true; }
			IsDiscrete.Add(Disc);
			SB.Append(DD.Source);
		}
		Codes = SB.ToString();

		if (ComparisonContext == 0) { ComparisonContext = 1; }

		DateTime RS = CompareRequestStart.ToUniversalTime();
		DateTime RE = CompareRequestEnd.ToUniversalTime();

		Frm = new WWWForm();

		Frm.AddField("points", Codes);
		Frm.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("format", "tdle");
		Frm.AddField("context", ComparisonContext);

		string F = "interp";
		DataSplit = -1;

		// Grain follows the primary window's length: under 30 s gives 1, longer windows -30, and
		// instant or range -1.
		TimeSpan TS = RequestEnd - RequestStart;
		int grain = (int)TS.TotalSeconds;
		if (grain < 30) { grain = 1; } else { grain = -30; } 

		if (Mode == HistorianMode.instant) { grain = -1; }
		if (Mode == HistorianMode.range)
		{
			F = "avg";
			if (RType == RangeType.min) { F = "min"; }
			if (RType == RangeType.max) { F = "max"; }
			grain = -1;
		}

		Frm.AddField("function", F);
		Frm.AddField("grain", grain);


		Debug.Log("Request Content: " + Frm);

		Debug.Log("There are " + Src.DataList.Count + " Codes In The Comparison History Request");
		Debug.Log("Loaded Codes: " + Codes);

		Debug.Log("Requesting Comparison Historian Data On " + url + "...");

		WWW Query = new WWW(url, Frm);


		yield return Query;
		try
		{
			if (!string.IsNullOrEmpty(Query.error))
			{
				Debug.Log("Error Response: " + Query.error);
			}
			else
			{
				ComparisonContent = Query.text;

				Debug.Log("Comparison Content: " + ComparisonContent);
				LoadComparison(RS, RE);
			}
		}
		catch (Exception E)
		{
			Debug.LogError(E.Message);
		}
		Scanning = false;
		CompLoading = null;
	}

	

	/// <summary>
	/// Status is requesting while the comparison reply is parsed.
	/// </summary>
	private void LoadComparison(DateTime StartTime, DateTime EndTime)
	{
		Status = HistorianStatus.requesting;
		CompBuffering =  StartCoroutine(ProcessComparison(StartTime, EndTime));
	}



	/// <summary>
	/// Maps a SourceID to its index in ComparisonStream.Points; rebuilt after every comparison
	/// parse for Compare.
	/// </summary>
	private Dictionary<int, int> ComparisonMap = null;
	private Dictionary<int, int> HistoryMap = null;
	private bool NonTrivialComparisionInit = false;





	#endregion

	#region Request-Buffer Switchover

	private string ComparisonContent = string.Empty;
	private string NTHistoryContent = string.Empty;

	/// <summary>
	/// Parses ComparisonContent into ComparisonStream like ProcessHistory, with a fixed 150 lines
	/// per frame. It then records the comparison window, builds ComparisonMap, installs or releases
	/// the stream on the DynamicServerSource, and pairs the renderers.
	/// </summary>
	private IEnumerator ProcessComparison(DateTime St, DateTime En)
	{
		ComparisonStatus = HistorianStatus.buffering;

		StringReader Rdr = null;
		Dictionary<string, int> Lookup = null;

		WasComparing = true;

		// A first load starts empty; later ones cut each point at the new window's UTC start.
		if (FirstCallCmp)
		{
			ComparisonStream.Clear();
		} else {
			ComparisonStream.TrimEnd(St);
		}

		Debug.Log("Beginning Comparison Processing...");

		float Tm = Time.time;
		try
		{

			Rdr = new StringReader(ComparisonContent);

			if (ComparisonStream == null)
			{
				ComparisonStream = new HistoryStream();
			}

			// As in ProcessHistory, only a load during playback keeps existing points.
			if (ComparisonStream.Points == null || Status != HistorianStatus.playback)
			{
				ComparisonStream.Points = new List<HistoryPoint>();
			}

			Lookup = new Dictionary<string, int>();

			if (ComparisonStream != null)
			{

				int Index = 0;
				Debug.Log("Adding Points to Stream");

				foreach (HistoryPoint H in ComparisonStream.Points)
				{
					Lookup.Add(H.SourceID.ToString(), Index);
					Index++;
				}
			}

		}
		catch (Exception E)
		{
			Debug.LogError("Failed To Process Comparison History - " + E.Message + " / " + E.StackTrace);
			Settled = true;
			ComparisonLoaded = true;
		}

		int tlcount = 0;
		if (Rdr != null)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			int lcount = 0;
			lock (this)
			{

				string Line = Rdr.ReadLine();
				while (Line != null)
				{
					string[] bits = Line.Split(',');
					if (bits.Length < 3)
					{
						Debug.Log("Too Small");
						Line = Rdr.ReadLine();
					}
					else
					{

						bool Good = false;
						string Val = bits[2];
						// Commas inside a value are restored, as in ProcessHistory.
						for (int xv = 3; xv < bits.Length; xv++)
						{
							Val = Val + "," + bits[xv];
						}
						int ValueID = int.Parse(bits[1]);

						DateTime DT = DateTime.Now;
						try
						{
							DT = epoch.AddSeconds(long.Parse(bits[0]));
							Good = true;
						}
						catch
						{
							Debug.Log("Could not interpret datestamp - " + bits[0]);
						}


						HistoryPoint.HistoryValue HV = null;
						try {
							if (IsDiscrete[ValueID])
							{
								HV = new HistoryPoint.HistoryValueString(DT, Val);
							}
							else
							{
								try
								{
									float Vl = float.Parse(Val);
									HV = new HistoryPoint.HistoryValueFloat(DT, Vl);
								}
								catch
								{
									HV = new HistoryPoint.HistoryValueString(DT, Val);
								}
							}
						} catch
						{
							HV = null;
						}
						if (HV != null)
						{
							if (Lookup.ContainsKey(bits[1]) == false)
							{
								HistoryPoint P = new HistoryPoint();

								P.Prop = Src.DataList[int.Parse(bits[1])];
								P.Values = new List<HistoryPoint.HistoryValue>();
								try { if (Good) { P.Values.Add(HV); } }
								catch (Exception E)
								{
									Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + E.Message + " - "+E.StackTrace+ ")");
									Good = false;
								}
								if (Good == true)
								{
									P.SourceID = int.Parse(bits[1]);
									ComparisonStream.Points.Add(P);
									Lookup[bits[1]] = ComparisonStream.Points.Count - 1;
								}
							}
							else
							{
								try
								{
									// Unlike ProcessHistory, samples are not checked against the
									// last stamp before AddPoint.
									if (Good) { ComparisonStream.Points[Lookup[bits[1]]].AddPoint(HV); }
								}
								catch
								{
								}
							}
						}

						Line = Rdr.ReadLine();
						lcount++;
						tlcount++;
						// Yields after every 150 lines.
						if (lcount > 150)
						{
							yield return null;
							lcount = 0;
						}

					}
				}
			}
		}
		Debug.Log("Comparison Processing Almost Done @ " + (Time.time - Tm)+" / "+tlcount + " lines.");

		// Recorded only after the parse, so an interrupted parse never marks its window as loaded.
		CompareBufferStart = CompareRequestStart;
		CompareBufferEnd = CompareRequestEnd;

		ComparisonContent = string.Empty;
		FirstCallCmp = false;

		// No comparison data: the status returns to live or playback, and no comparison stream
		// stays installed.
		if (ComparisonStream.Points.Count == 0)
		{
			if (CompareAgainstLive)
			{
				ComparisonStatus = HistorianStatus.nodata;
				Status = HistorianStatus.live;
			} else
			{
				ComparisonStatus = HistorianStatus.nodata;
				Status = HistorianStatus.playback;
			}
			DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
			DSS.ReleaseHistoryStream();
		} else
		{
			ComparisonStatus = HistorianStatus.playback;

			CompBuffering = null;

			if ((Loading == false))
			{
				if ((Comparison) && (CompareAgainstLive))
				{
					Status = HistorianStatus.livecomparison;
				} else
				{
					Status = HistorianStatus.playback;
				}
			}
			// Points with SourceIDs 4 and 7 give {4: 0, 7: 1}.
			ComparisonMap = null;
			ComparisonMap = new Dictionary<int, int>();
			int x = -1;
			foreach(HistoryPoint HP in ComparisonStream.Points)
			{
				x++;
				ComparisonMap.Add(HP.SourceID, x);
			}

			// Only a live comparison hands the stream to the DynamicServerSource; otherwise any
			// earlier one is released.
			if (CompareAgainstLive)
			{
				DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
				DSS.SetHistoryStream(ComparisonStream);
				Debug.Log("Installed Comparison Stream Into DynamicServerSource");


			} else
			{
				DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
				DSS.ReleaseHistoryStream();
			}

			LoadNonTrivialComparison();
		}

		BufferingComparison = false;
		FirstCallCmp = false;
		// The primary flags are left to ProcessHistory while its own reply is still to come.
		if (LoadingRoutine == null && BufferRoutine == null) { Updating = false; Loading = false; }
		Settled = true;

		// When stopped, SetCursor writes the new differences at once.
		if ((Loading == false) && (PlaybackSpeed == 0))
		{
			SetCursor(CurrentViewTime);
		}
		Debug.Log("And finalised after "+(Time.time-Tm));
	}

	/// <summary>
	/// Re-pairs renderers now that both streams hold fresh points.
	/// </summary>
	private void LoadNonTrivialComparison()
	{
		LoadNonTrivialData();
	}



	private void UpdateNonTrivialComparisons()
	{
	}



	#endregion

	#region Interpolation

	/// <summary>
	/// Time.time when the latest primary request began; Update turns it into the load duration that
	/// sizes segments and the prefetch margin.
	/// </summary>
	float LoadStartTime = -1;
	float TimeBuffer = 4.0f;
	#endregion

	#region Comparison


	/// <summary>
	/// True from EnableComparison until DisableComparison.
	/// </summary>
	bool Comparison = false;
	/// <summary>
	/// Moment in the comparison stream that matches CurrentViewTime; it moves with playback and
	/// with SetCursor.
	/// </summary>
	DateTime ComparisonBase = DateTime.MinValue;
	/// <summary>
	/// Local-time window covered by the primary data. MinValue and MaxValue act as sentinels that
	/// force a new request.
	/// </summary>
	DateTime BufferStart = DateTime.MinValue;
	DateTime BufferEnd = DateTime.MinValue;
	float ComparisonDistance = 600;
	bool Scanning = false;
	DateTime LastFrom;
	DateTime LastTo;
	Coroutine LoadingRoutine;
	Coroutine BufferRoutine;
	float DataSplit = -1f;
	/// <summary>
	/// True when the next primary parse must replace rather than append; it also selects "interp"
	/// instead of "continue".
	/// </summary>
	bool FirstCall = false;
	/// <summary>
	/// Per DataList index, true when that point's values are parsed as text.
	/// </summary>
	List<bool> IsDiscrete = new List<bool>();
	/// <summary>
	/// Raw reply text, held from RequestData until ProcessHistory finishes and empties it.
	/// </summary>
	string HistoryContent = string.Empty;
	HistoryStream PrimaryStream = new HistoryStream();
	bool FirstCallCmp = false;
	/// <summary>
	/// Set when parsing begins and cleared by Update's completion step.
	/// </summary>
	bool AwaitingLoad = false;
	/// <summary>
	/// True while a primary reply is parsed.
	/// </summary>
	bool Loading = false;
	/// <summary>
	/// True while a segment request is outstanding; it blocks further prefetch requests.
	/// </summary>
	bool Updating = false;
	bool MoreFetch = false;
	/// <summary>
	/// Twice the last load's duration in seconds; scaled by speed, it sets how early the next
	/// segment is requested.
	/// </summary>
	float MoreFetchThreshold = 0;
	/// <summary>
	/// False means values must be written on the next Update even when playback is stopped.
	/// </summary>
	bool Settled = false;
	bool WasRunning = false;
	List<INonTrivialHistory> NTList;
	NTFetchParams NTParams;
	#endregion
}
