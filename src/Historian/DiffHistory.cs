/*
 * Replays timestamped records and compares two replays. A HistoryProvider yields records in time
 * order and can seek; TDHistoryProvider reads them from a tab-separated text file whose first
 * column is the timestamp. InterHistory wraps one provider and keeps the records on either side of
 * a moving CurrentTime. From them it produces an interpolated record or holds the previous one,
 * and tracks whether the time is before, within or after the data. DiffHistory drives two
 * InterHistory instances at the same moment, optionally offset, and publishes the field-by-field
 * difference; callers set granularity, call Begin once, then set CurrentTime and call Update as
 * time moves.
 */
using System;
using System.IO;
using UnityEngine;

namespace Historian
{
   /// <summary>
   /// Record holds Compared minus Base for each field while both sides are running, and is null
   /// otherwise.
   /// </summary>
   public class DiffHistory
    {
        public HistoryRecord Record;
        /// <summary>
        /// Seconds added to the compared side's time; it may be negative or fractional.
        /// </summary>
        public float Slippage=0;

        InterHistory Base;
        InterHistory Compared;

        public int GranularityBase = 1;
        public int GranularityCompared = 1;

        public DateTime CurrentTime;

        public InterHistory.RecordingState State;

        public DiffHistory(HistoryProvider A, HistoryProvider B)
        {
            Base = new InterHistory(A);
            Compared = new InterHistory(B);
        }

        /// <summary>
        /// Granularity must be set before this call, because each InterHistory reads it while
        /// positioning on its first records. CurrentTime is not passed down here, so each side
        /// seeks from its own CurrentTime as it stands.
        /// </summary>
        public void Begin()
        {
            Base.Granularity = GranularityBase;
            Base.Begin();
            Compared.Granularity = GranularityCompared;
            Compared.Begin();
        }

        public void Update()
        {
            Base.CurrentTime = CurrentTime;
            Compared.CurrentTime = CurrentTime;
            // With a non-zero slippage, the compared side follows CurrentTime offset by
            // Slippage seconds.
            if (Slippage != 0.0f)
            {
                // For example, a Slippage of 2.5 reads the compared data 2500 ms after
                // CurrentTime.
                Compared.CurrentTime = CurrentTime.AddMilliseconds(1000 * Slippage);
            }

            Base.Update();
            Compared.Update();

            State = InterHistory.RecordingState.running;
            if (Base.State == InterHistory.RecordingState.running && Compared.State == InterHistory.RecordingState.running)
            {
                if (Record == null)
                {
                    // The result record is built once, sized from the base record's field count,
                    // and reused on later calls until a non-running state clears it.
                    Record = new HistoryRecord();
                    Record.Stamp = CurrentTime;
                    Record.Values = new HistoryValue[Base.Record.Values.Length];
                    for (int I = 0; I < Base.Record.Values.Length; I++)
                    {
                        Record.Values[I] = new HistoryValue();
                    }
                }


                Record.Stamp = CurrentTime;
                for (int I = 0; I < Base.Record.Values.Length; I++)
                {
                    // The difference is Compared minus Base, so 23.0 against 21.5 gives 1.5.
                    Record.Values[I].Value = Compared.Record.Values[I].Value - Base.Record.Values[I].Value;
                }
            }
            else
            {
                Record = null;
                State = InterHistory.RecordingState.before;
                // After takes priority: if either side has run past its data, the pair is after;
                // otherwise it is before.
                if (Base.State == InterHistory.RecordingState.after || Compared.State == InterHistory.RecordingState.after)
                    State = InterHistory.RecordingState.after;
            }
        }

    }

    /// <summary>
    /// Base provider that holds at most one pushed-back record and reopens its stored address in
    /// order to seek; subclasses do the real reading.
    /// </summary>
    public class HistoryProvider
    {
        string StoredAddress = string.Empty;
        /// <summary>
        /// A record read ahead by Seek, which the next call to Next returns before any new read.
        /// </summary>
        protected HistoryRecord BufferedRecord = null;
        public HistoryField[] Fields;
        public int Granulatiry = 1;

        public HistoryProvider()
        {

        }

        public string Address
        {
            get { return StoredAddress; }
        }

        public virtual HistoryRecord Next()
        {
            if (BufferedRecord != null)
            {
                HistoryRecord H = BufferedRecord;
                BufferedRecord = null;
                return H;
            }

            return null;
        }

        /// <summary>
        /// Only stores the address; the base version has nothing to open and returns false.
        /// </summary>
        public virtual bool Open(string Address)
        {
            StoredAddress = Address;
            return false;
        }

        public virtual void Close()
        {
        }


        /// <summary>
        /// Rewinds by closing and reopening, then reads forward. With records at 10:00, 10:01 and
        /// 10:02, Seek(10:01:30) returns 10:01 and buffers 10:02 for the next call to Next. A time
        /// before all records returns the first record with nothing buffered, a time past all
        /// records returns the last one, and an empty source returns null.
        /// </summary>
        public virtual HistoryRecord Seek(DateTime Dt)
        {
            //Generic Version, Only Forwards
            Close();
            Open(StoredAddress);
            HistoryRecord H = Next();
            HistoryRecord Prev = null;

            //This Works If Seek Is Last
            while (H !=null && H.Stamp < Dt)
            {
                Prev = H;
                H = Next();
            }

            if (Prev == null && H != null)
                return H;
            BufferedRecord = H;
            return Prev;
        }
    }

    public class HistoryField
    {
        public string Name;

    }

    public class HistoryRecord
    {
        public DateTime Stamp;
        public HistoryValue[] Values;
    }

    public class HistoryValue
    {
        public float Value;

        public enum QualityValue { good, bad };
        /// <summary>
        /// Quality starts as bad; a reader has to set it to good.
        /// </summary>
        public HistoryValue.QualityValue Quality = HistoryValue.QualityValue.bad;
    }


    public class TDHistoryProvider : HistoryProvider
    {
        TextReader Rdr;

        public TDHistoryProvider()
        {

        }

        /// <summary>
        /// Open CSV-file "address" for reading 
        /// </summary>
        public override bool Open(string Address)
        {
            base.Open(Address);
            Rdr = File.OpenText(Address);
            //"Time, humidity, light, temperature, voltage, latitude, longitude, coverUp"

            //Parse Header
            string EntryP1 = Rdr.ReadLine();
            // The first line is the header. Its first column is the time and is skipped, so a
            // header with a timestamp column and three names yields three Fields.
            string[] EntryPR1 = EntryP1.Split('\t');
            Fields = new HistoryField[EntryPR1.Length-1];
            for (int I=1;I<EntryPR1.Length;I++)
            {
                Fields[I - 1] = new HistoryField();
                Fields[I-1].Name = EntryPR1[I];
            }

            return true;
        }

        /// <summary>
        /// Close CSV-file
        /// </summary>
        public override void Close()
        {
            Rdr.Close();
        }

        /// <summary>
        /// Return the next record from the CSV-file (or null if at the end)
        /// </summary>
        public override HistoryRecord Next()
        {
            //Unwind One-At-A-Time Buffered Read
            if (BufferedRecord!=null)
            {
                HistoryRecord H = BufferedRecord;
                BufferedRecord = null;
                return H;
            }

            //Read And Assemble
            string Entry = Rdr.ReadLine();
            if (Entry == null)
                return null;
            string[] EntryPR = Entry.Split('\t');
            HistoryRecord Res = new HistoryRecord();
            // Every field starts as a bad-quality zero, so a row with fewer columns than the
            // header leaves its trailing fields bad.
            Res.Values = new HistoryValue[Fields.Length];
            for (int I = 0; I < Fields.Length; I++)
            {
                Res.Values[I] = new HistoryValue();
            }

            for (int I=1;I<EntryPR.Length;I++)
            {
                Res.Values[I - 1] = new HistoryValue();
                // Each present column is marked good before parsing; if float.Parse throws, the
                // exception is caught and Value stays 0.
                Res.Values[I - 1].Quality = HistoryValue.QualityValue.good;
                try
                {
                    Res.Values[I-1].Value = float.Parse(EntryPR[I]);
                }
                catch
                {
                }
            }
            // The timestamp comes from the first column; if it does not parse, TryParse leaves
            // Stamp at DateTime.MinValue.
            DateTime.TryParse(EntryPR[0], out Res.Stamp);

            return Res;
        }
    }
    
    /// <summary>
    /// Walks one provider alongside CurrentTime. Previous is the last record before CurrentTime and
    /// Next is the first record at or after it, and Record is filled in for that moment.
    /// </summary>
    public class InterHistory
    {
        /// <summary>
        /// Current Interpolated Record
        /// </summary>
        public HistoryRecord Record;

        /// <summary>
        /// Wrapped History Provider
        /// </summary>
        HistoryProvider History;

        /// <summary>
        /// Previous Record
        /// </summary>
        HistoryRecord Previous;

        /// <summary>
        /// Next Record
        /// </summary>
        HistoryRecord Next;

        /// <summary>
        /// Current Time
        /// </summary>
        public DateTime CurrentTime;

        /// <summary>
        /// Time Of Last Record
        /// </summary>
        public DateTime LastStamp;

        /// <summary>
        /// Length Of The Interpolation
        /// </summary>
        float InterpolateLength = 0;

        /// <summary>
        /// Largest gap, in seconds, between neighbouring records that is still interpolated; across
        /// wider gaps the previous record's values are held instead.
        /// </summary>
        public int Granularity = 1;

        /// <summary>
        /// Whether To Interpolate Between Previous And Next
        /// </summary>
        bool Interpolate = true;

        /// <summary>
        /// before means CurrentTime precedes the first record, running means there is a record on
        /// both sides, and after means the data has run out.
        /// </summary>
        public enum RecordingState { running, before, after };

        /// <summary>
        /// Recording State. Starts As "Before" For Translate In.
        /// </summary>
        public RecordingState State = RecordingState.before;

        /// <summary>
        /// Wrap!
        /// </summary>
        public InterHistory(HistoryProvider Pro)
        {
            History = Pro;
        }

        /// <summary>
        /// Open History, Seek First 2 Records. False For Bad Seek
        /// </summary>
        public bool Begin()
        {
            State = RecordingState.running;

            //Warm Up
            HistoryRecord H = History.Seek(CurrentTime);
            // Seek returns the record before CurrentTime and buffers the one after, so this loop
            // normally runs once: it makes that record Previous and the buffered one Next.
            while (H != null && H.Stamp < CurrentTime)
            {
                Previous = H;
                H = History.Next();
            }
            Next = H;

            if (Next == null)
            {
                Debug.Log("No 'Next' Found");
                State = RecordingState.after;
                return false;
            }

            // LastStamp is set to Next here; the gap computed below is measured from Previous.
            LastStamp = Next.Stamp;

            if (Previous == null)
            {
                State = RecordingState.before;
                return true;
            }

            Interpolate = true;
            InterpolateLength = (float)(Next.Stamp - Previous.Stamp).TotalSeconds;
            // For example, Previous at 10:00:00 and Next at 10:00:05 give a 5-second gap. With
            // Granularity 1 the values are held; with Granularity 10 they are interpolated over 5
            // seconds.
            if ((Next.Stamp - Previous.Stamp).TotalSeconds > Granularity)
            {
                Interpolate = false;
            }

            return true;
        }

        /// <summary>
        /// Lerp Function.
        /// </summary>
        static float Lerp(float a,float b, float perc)
        {
            return a + perc * (b - a);
        }

        /// <summary>
        /// Update With Time Moment CurrentTime Calculating As Ever Where We Are Value-Wise
        /// Historian.CurrentTime For Moments. CurrentRecord For Values.
        /// </summary>
        public void Update()
        {
            // Unless time has moved back behind Previous, a missing Next means the data is
            // finished.
            if (Previous != null && CurrentTime < Previous.Stamp)
            {
                //Related To Previous
            }
            else
            {
                //If We're Finished, We Are Finished
                if (Next == null)
                {
                    State = RecordingState.after;
                    return;
                }
            }

            // Time has moved behind Previous, so the provider is sought again from CurrentTime,
            // the same way Begin does it.
            if (Previous != null && CurrentTime < Previous.Stamp)
            {
                Debug.Log("Skip Backwards Required!");
                HistoryRecord H = History.Seek(CurrentTime);
                while (H != null && H.Stamp < CurrentTime)
                {
                    Previous = H;
                    H = History.Next();
                }
                Next = H;
                if (Next == null)
                {
                    State = RecordingState.after;
                    return;
                }
                State = RecordingState.running;
            }

            // Steps forward through as many records as CurrentTime has passed, so a large jump
            // reads several records in one call.
            while (CurrentTime > Next.Stamp)
            {
                State = RecordingState.running;

                Previous = Next;
                Next = History.Next();

                if (Next == null)
                {
                    State = RecordingState.after;
                    return;
                }

                // LastStamp is the old Next, which is now Previous, so this compares the new gap
                // between neighbours against Granularity.
                if ((Next.Stamp - LastStamp).TotalSeconds > Granularity)
                {
                    Interpolate = false;
                }
                else
                {
                    Interpolate = true;
                    InterpolateLength = (float)(Next.Stamp - Previous.Stamp).TotalSeconds;
                }
                LastStamp = Next.Stamp;                
            }

            // Hold mode: the previous record's values stand for the whole gap, stamped with
            // CurrentTime.
            if (!Interpolate)
            {
                Record = Previous;
                Record.Stamp = CurrentTime;
                return;
            }

            //Prepare Record
            if (Record == null)
            {
                // The interpolated record is allocated once, with one value for each provider
                // field, and reused.
                Record = new HistoryRecord();
                Record.Stamp = CurrentTime;
                Record.Values = new HistoryValue[History.Fields.Length];
                for (int I = 0; I < History.Fields.Length; I++)
                {
                    Record.Values[I] = new HistoryValue();
                }
            }

            // Before the first record, Previous is set to Next, so both ends match and the output
            // equals Next's values.
            if (Previous == null)
            {
                Debug.Log("No Previous Record!");
                Previous = Next;
            }

            //Target-2-Source Renorm.
            float Alpha = 1.0f - (float)(Next.Stamp - CurrentTime).TotalSeconds/InterpolateLength;
            // Alpha is the fraction of the gap already passed. With Previous 20 at 10:00:00, Next
            // 28 at 10:00:04 and CurrentTime 10:00:01, 3 of 4 seconds remain, so Alpha is 0.25 and
            // the value is 22.
            for (int I = 0; I < History.Fields.Length; I++)
            {
                Record.Stamp = CurrentTime;
                Record.Values[I].Value = Lerp(Previous.Values[I].Value, Next.Values[I].Value, Alpha);
            }
        }
    }
}
