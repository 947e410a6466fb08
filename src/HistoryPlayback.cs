/*
 * Replays historian data in place of live values. The live source is paused, and bulk history is
 * fetched over HTTP form posts in SampleWidth-second segments. Each response is parsed into
 * HistoryStream samples, the primary stream on a worker thread, and each frame Update advances a
 * cursor time and pushes interpolated values into the SharedProperty objects of each source. With
 * a comparison date set, a second stream offset to DR.ComparisonTime is fetched and the difference
 * is written instead; non-trivial history objects get sample packages for a window around the
 * cursor. RequestStart/RequestEnd, BufferStart/BufferEnd and the Loading, AwaitingLoad, Updating
 * and BufferingComparison flags are shared by the request coroutines, the parse thread and Update,
 * and they decide when the next request or load hand-off may happen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Threading;


/// <summary>
/// Unity component driven by Update. It implements EscapableAction so that it can be registered
/// with Escapable, which calls Escaped to stop playback.
/// </summary>
public class HistoryPlayback : MonoBehaviour, EscapableAction {
    
    /// <summary>
    /// Live source whose DataList fixes the order of sources: a response line's second field is an
    /// index into this list.
    /// </summary>
    DynamicServerSource Src;
    /// <summary>
    /// Supplies WebURL, the base address for every history request.
    /// </summary>
    ARDIServer Srv;

    public DateRangeUI DR;
    /// <summary>
    /// Playback state: offline until EnableHistorian, waiting until a range arrives, buffering
    /// while a segment loads, playback while the cursor advances, nodata when a load returned no
    /// points.
    /// </summary>
    public HistorianMode Mode = HistorianMode.offline;
    /// <summary>
    /// Update advances the cursor only when this is playback; point makes RequestData ask for one
    /// interpolated instant.
    /// </summary>
    public HistoryType HType = HistoryType.none;

    /// <summary>
    /// Seconds of history per request. RequestWholeRange resets it to 60, and Update recomputes it
    /// after each load from the sample rate.
    /// </summary>
    int SampleWidth = 60;
    Thread ProcessingThread;
    DateTime RequestStart;
    DateTime RequestEnd;

    bool Scanning = false;
    DateTime LastFrom = DateTime.MinValue;
    DateTime LastTo = DateTime.MinValue;
    /// <summary>
    /// Span of data currently held. MinValue in BufferStart means nothing is held, which FetchData
    /// checks.
    /// </summary>
    DateTime BufferStart = DateTime.MinValue;
    DateTime BufferEnd = DateTime.MinValue;
    /// <summary>
    /// Grain in seconds sent with non-raw requests, -1 for raw data.
    /// </summary>
    float DataSplit = -1;
    /// <summary>
    /// Raw response text passed from RequestData to the parse thread and emptied after a successful
    /// parse.
    /// </summary>
    string HistoryContent = string.Empty;

    HistoryStream PrimaryStream = new HistoryStream();
    /// <summary>
    /// Null until a comparison request creates it; RequestWholeRange drops it again.
    /// </summary>
    HistoryStream ComparisonStream = null;

    /// <summary>
    /// Set when a parse starts and cleared by Update once the parse and any comparison load are
    /// done.
    /// </summary>
    bool AwaitingLoad = false;
    /// <summary>
    /// True while the parse thread runs; Update waits on it before starting playback.
    /// </summary>
    bool Loading = false;
    /// <summary>
    /// True while a follow-on segment is outstanding, so Update does not start another.
    /// </summary>
    bool Updating = false;

    /// <summary>
    /// Playback cursor in local time, the same clock the requests and parsed timestamps use.
    /// </summary>
    public DateTime CurrentViewTime = DateTime.Now;
    /// <summary>
    /// Seconds of history per real second. SetCursor sets 0 when snapping to a split and 1
    /// otherwise; the bracket keys double or halve it.
    /// </summary>
    [HideInInspector]
    public float PlaybackSpeed = 1;

    bool MoreFetch = false;
    /// <summary>
    /// Twice the last load duration in seconds. Update starts the next segment when the cursor is
    /// within MoreFetchThreshold * PlaybackSpeed * 2 seconds of BufferEnd.
    /// </summary>
    float MoreFetchThreshold = 0.0f;
    /// <summary>
    /// Time.time when the last primary request started, used to measure how long the load took.
    /// </summary>
    float LoadStartTime = -1;
    float TimeBuffer = 4;
    /// <summary>
    /// Cleared by each request so that Update, when not advancing, applies the cursor once to the
    /// properties.
    /// </summary>
    bool Settled = false;

    /// <summary>
    /// Remembers that DR was enabled, so Cooldown runs once when DR is disabled and not every
    /// frame.
    /// </summary>
    bool WasRunning = false;

    /// <summary>
    /// History App Non-Trivial Objects
    /// </summary>
    List<INonTrivialHistory> NTList;
    /// <summary>
    /// Window and DataList indices of the last non-trivial fetch. The response's index field refers
    /// to positions in Properties.
    /// </summary>
    NTFetchParams NTParams;
    /// <summary>
    /// Set when a non-trivial fetch begins and cleared when its results are rendered;
    /// RefreshNonTrivial returns while it is set.
    /// </summary>
    bool NTRefreshing = false;
    string NTHistoryContent = string.Empty;

    // Comparison Playback Meta Data
    string ComparisonContent = string.Empty;
    DateTime CompareRequestStart;
    DateTime CompareRequestEnd;
    DateTime CompareBufferStart;
    DateTime CompareBufferEnd;
    /// <summary>
    /// True from the start of a comparison request until it is parsed or fails; Update holds back
    /// the primary load hand-off while it is set.
    /// </summary>
    bool BufferingComparison;
    /// <summary>
    /// Maps SourceID (DataList index) to the position in ComparisonStream.Points; HistoryMap does
    /// the same for PrimaryStream. Both are rebuilt after each parse.
    /// </summary>
    Dictionary<int, int> ComparisonMap;
    Dictionary<int, int> HistoryMap;

    // Comparison Playback - Non Trivial Items
    List<NonTrivialComparison> NTComparisonList = new List<NonTrivialComparison>();
    /// <summary>
    /// LoadNonTrivialComparison returns at once while this is true.
    /// </summary>
    bool NonTrivialComparisionInit = false;

    /// <summary>
    /// Stops an active playback, resumes live data, hides the range UI and unregisters. From
    /// offline or waiting it only unregisters.
    /// </summary>
    public void Escaped() {
        if (Mode != HistorianMode.offline && Mode != HistorianMode.waiting) {
            Debug.Log("Stopping");
            Mode = HistorianMode.offline;
            Cooldown();
            if (DR != null) DR.enabled = false;
        }
        Escapable.RemoveEscapable(this);
    }

    /// <summary>
    /// Finds the live source and server on the DataCore object. DR comes from the inspector, else
    /// the core object, else the main camera, and stays disabled until playback is wanted.
    /// </summary>
    void Start() {
        Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        if (DR == null) DR = DataCore.GetCore().GetComponent<DateRangeUI>();
        if (DR == null) DR = Camera.main.gameObject.GetComponent<DateRangeUI>();

        if (DR != null) DR.enabled = false;
    }

    /// <summary>
    /// Only acts from offline: it pauses live data and waits. Loading starts later, when Update
    /// sees the range change.
    /// </summary>
    public void EnableHistorian() {
        if (Mode == HistorianMode.offline) {
            Warmup();
            Mode = HistorianMode.waiting;
            if (DR != null) {
            }
        }
    }

    /// <summary>
    /// Any non-offline state returns to offline and live data resumes.
    /// </summary>
    public void DisableHistorian() {
        if (Mode != HistorianMode.offline) {
            Debug.Log("Stopping");
            Mode = HistorianMode.offline;
            Cooldown();
            // Show/Hide the date range UI for locking
            if (DR != null) DR.enabled = false;
            
        }
    }

    // Control Mode Transitions
    private void OnDestroy()
    {
        // Stops the parse thread so it does not write into a destroyed component.
        if (ProcessingThread != null && ProcessingThread.IsAlive)
        {
            Mode = HistorianMode.offline;
            ProcessingThread.Abort();
            ProcessingThread = null;
        }
    }

    /// <summary>
    /// Suspends Live Source
    /// </summary>
    void Warmup()
    {
        Debug.Log("Warming Up Historian...");
        // Pauses the live feed so history values are not overwritten by live updates.
        Src.Pause();
        Debug.LogWarning("Live Data Is Suspended During Historian Playback");
    }

    /// <summary>
    /// Resumes Live Source
    /// </summary>
    void Cooldown() {
        Debug.Log("Stopping History Playback");
        // Lets the live feed write values again.
        Src.Unpause();
    }

    /// <summary>
    /// Changes the range and initiates a load
    /// </summary>
    void RangeChanged()
    {
        // Called from Update when DR.From changes or DR.StartHistorian is raised. From waiting it
        // pauses live data first.
        Debug.Log("Range Has Changed");
        if (Mode == HistorianMode.offline) return;
        if(Mode == HistorianMode.waiting) Warmup();

        // Registers so that Escape can stop playback. Escaped removes the registration again; an
        // earlier registration is dropped, not escaped, so a new range does not stop playback.
        Escapable.AddEscapable(this, false);
        Debug.LogError("Range Has Changed: Going Into Buffering State");
        Mode = HistorianMode.buffering;

        // Clearing the stream and both buffer markers makes FetchData see that no data is held and
        // request the whole range.
        PrimaryStream.Clear();
        BufferStart = DateTime.MinValue;
        BufferEnd = DateTime.MinValue;
        FetchData();
    }

    /// <summary>
    /// Determines if we have some data loaded.
    /// If we don't then kick off a request for data!
    /// </summary>
    void FetchData() {
        // Loads the whole range only when nothing is held; with data held it does nothing.
        if (BufferStart == DateTime.MinValue) {
            Debug.Log("We have no existing data. Please fetch some for me!");
            RequestWholeRange();
        }
    }

    /// <summary>
    /// Instigates a full data request process for the entire time range.
    /// Also resets the stream to remove any older data in it.
    /// </summary>
    void RequestWholeRange() {
        // Starts a fresh range. Old samples and any comparison stream are dropped, and the segment
        // width returns to 60 s.
        PrimaryStream.Clear();
        if (ComparisonStream != null) ComparisonStream = null;
        SampleWidth = 60;

        Debug.LogError("New Request for a Range: Going Into Buffering State");
        Mode = HistorianMode.buffering; //prevents fetching new data

        RequestStart = DR.From;
        RequestEnd = DR.To;

        Debug.Log("Total Request Size: " + RequestEnd.Subtract(RequestStart).TotalSeconds);

        // Are we asking for too much data?
        if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth) {
            RequestEnd = RequestStart.AddSeconds(SampleWidth);
            Debug.Log("Resizing Initial Data Grab - " + RequestStart.ToString() + " - " + RequestEnd.ToString());
            Debug.Log("Flagging For Buffered Data Loading...");
            MoreFetch = true;
        }

        Debug.Log("Sending Data Request...");
        StartCoroutine(RequestData());

        // Here RequestStart equals DR.From, so Delta is 0 and the comparison window starts exactly
        // at DR.ComparisonTime with the same length.
        if (DR.Comparison)
        {
            // Get The Dates To Request Data For
            float Delta = (float)(RequestStart - DR.From).TotalSeconds;
            CompareRequestStart = DR.ComparisonTime.AddSeconds(Delta);
            CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
            StartCoroutine(RequestComparisonData());
        }
    }

    /// <summary>
    /// Requests the next segment of data.
    /// </summary>
    void RequestNextSegment() {
        // Continues from the end of the held data for SampleWidth seconds. Updating stays true
        // until ProcessHistory finishes or the request fails.
        Updating = true;

        RequestStart = BufferEnd;
        RequestEnd = BufferEnd.AddSeconds(SampleWidth);

        Debug.Log("Sending Update Request...");
        StartCoroutine(RequestData());

        if (DR != null && DR.Comparison)
        {
            // Get The Dates To Request Data For
            float Delta = (float)(RequestStart - DR.From).TotalSeconds;
            CompareRequestStart = DR.ComparisonTime.AddSeconds(Delta);
            CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);

            StartCoroutine(RequestComparisonData());
        }
    }

    /// <summary>
    /// Moves the request window to start at CV, used when the cursor jumps outside the current
    /// window.
    /// </summary>
    void RequestAtTime(DateTime CV)
    {
        Updating = true;

        RequestStart = CV;
        RequestEnd = CV.AddSeconds(SampleWidth);

        // A jump from waiting enters buffering, so Update does not advance the cursor until the
        // load is done.
        if (Mode == HistorianMode.waiting)
        {
            Debug.LogError("Reqesting From Waiting State: Going Into Buffering State");
            Mode = HistorianMode.buffering;
        }

        MoreFetch = false;
        if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth)
        {
            RequestEnd = RequestStart.AddSeconds(SampleWidth);
            Debug.Log("Resizing Resync Data Grab - " + RequestStart.ToString() + " - " + RequestEnd.ToString());
            MoreFetch = true;
        }

        StartCoroutine(RequestData());

        if (DR.Comparison)
        {
            // Get The Dates To Request Data For
            float Delta = (float)(RequestStart - DR.From).TotalSeconds;
            CompareRequestStart = DR.ComparisonTime.AddSeconds(Delta);
            CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
            StartCoroutine(RequestComparisonData());
        }
    }

    /// <summary>
    /// Coroutine for one primary segment. It posts the source list, the window and the format,
    /// waits for the reply and hands the text to the parse thread.
    /// </summary>
    IEnumerator RequestData()
    {
        Scanning = true;
        WWWForm Frm = null;
        LoadStartTime = Time.time;
        Settled = false;

        // Clear Any Unused Data From Previous Syncs
        PrimaryStream.ClearOld();

        // Get Server
        string url = Srv.WebURL + "/api/gethistorybulk.php";
        // A scheme is added only when "http" appears nowhere in the address, so https addresses
        // are left alone.
        if (url.ToLower().IndexOf("http") == -1) url = "http://" + url;
            

        // Build Source List
        string Codes = string.Empty;
        // Sources are joined with "_" in DataList order; the server's index field is read back as
        // a position in this order.
        foreach (DynamicServerSource.DynamicData DD in Src.DataList) {
            if (Codes != string.Empty) Codes += "_";
            Codes += DD.Source;
        }
        
            // Create Caller
            Frm = new WWWForm();
            Frm.AddField("points", Codes);
            // Times are sent as local wall-clock text with no zone.
            Frm.AddField("start", RequestStart.ToString("yyyy-MM-dd HH:mm:ss"));
            Frm.AddField("end", RequestEnd.ToString("yyyy-MM-dd HH:mm:ss"));
            Frm.AddField("format", "tdl");
            
            string F = DR.GetFunction();
            DataSplit = -1;

            // Point history asks for one interpolated instant, so start and end are equal.
            if (HType == HistoryPlayback.HistoryType.point)
            {
                F = "interp";
                RequestEnd = RequestStart;
            }

            // Only non-raw functions send a function and a grain, the DR split length in seconds.
            if (F != "raw" )
            {
                DataSplit = DR.GetSplitLength();
                Frm.AddField("function", F);
                Frm.AddField("grain", DataSplit.ToString());
            }

            Debug.Log("Loading Range Between " + RequestStart.ToString("yyyy-MM-dd HH:mm:ss") + " to " + RequestEnd.ToString("yyyy-MM-dd HH:mm:ss"));
            Debug.Log("Requesting Historian Data On " + url);
            Debug.Log(url + "?start=" + RequestStart.ToString("yyyy-MM-dd HH:mm:ss") + "&end=" + RequestEnd.ToString("yyyy-MM-dd HH:mm:ss") + "&format=tdl&points=" + Codes);

        
        // Get Data
        WWW query;
        if (Frm != null) query = new WWW(url, Frm);
        else query = new WWW(url);

        Debug.Log("Waiting For Response!");
        // Suspends the coroutine until the WWW request completes; the frames go on meanwhile.
        yield return query;
        Debug.Log("Query Returned!");

        try
        {
            // A failed request changes no data, and clearing Updating lets Update ask for the
            // segment again.
            if (!string.IsNullOrEmpty(query.error))
            {
                Debug.Log("Error Response: " + query.error);
                // A failed segment may be asked for again.
                Updating = false;
            }
            else
            {
                HistoryContent = query.text;

                // Set The Buffer End Times
                if (RequestStart < BufferStart || BufferStart == DateTime.MinValue) BufferStart = RequestStart;
                if (RequestEnd > BufferEnd) BufferEnd = RequestEnd;

                LoadHistory();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }

        Scanning = false;
    }

    /// <summary>
    /// Entry Call Point For Allowing The Loading Process To Thread
    /// </summary>
    void LoadHistory()
    {   
        // Marks the load in progress before starting the thread, so Update waits for it. A running
        // parse is aborted first, so only one thread writes the stream and buffer fields.
        Debug.Log("Loading " + HistoryContent);
        Loading = true;
        AwaitingLoad = true;

        if (ProcessingThread != null)
        {
            ProcessingThread.Abort();
            ProcessingThread = null;
        }

        ProcessingThread = new Thread(ProcessHistory);
        ProcessingThread.Start();
    }

    /// <summary>
    /// Parses The Loaded History Content Into The Primary Stream
    /// </summary>
    void ProcessHistory()
    {
        // Runs on the worker thread. Each line reads "time,index,value", and any further commas
        // belong to the value. For "T,2,a,b" the value is "a,b", which is not a float, so it is
        // stored as a string sample.
        try
        {
            StringReader SR = new StringReader(HistoryContent);
            // The points are replaced, not merged, so each segment fully replaces the previous
            // samples. They are gathered in a list of their own and handed over once complete, so
            // playback on the main thread never walks a list that is being filled.
            List<HistoryPoint> Points = new List<HistoryPoint>();
            Dictionary<string, int> PToI = new Dictionary<string, int>();

            lock (this)
            {
                string LineContent = SR.ReadLine();
                while (LineContent != null)
                {
                    string[] Inst = LineContent.Split(',');
                    // Lines with fewer than three fields, such as blank lines, are skipped.
                    if (Inst.Length < 3)
                    {
                        LineContent = SR.ReadLine();
                        continue;
                    }

                    // Extract Timestamp And Vlaue
                    bool Success = false;
                    string VTxt = Inst[2];
                    for(int c=3; c<Inst.Length; c++) VTxt = VTxt + "," + Inst[c];

                    // Success stays false when both time formats fail, and the sample is then
                    // dropped.
                    DateTime Tm = DateTime.Now;
                    try
                    {
                        // DateTime.Parse is tried first. If it fails, the field is read as Unix
                        // seconds and becomes the local time that the requests and the cursor use.
                        Tm = DateTime.Parse(Inst[0]);
                        Success = true;
                    }
                    catch
                    {
                        try
                        {
                            Tm = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(long.Parse(Inst[0])).ToLocalTime();
                            Success = true;
                        }
                        catch
                        {
                            Debug.Log("Could not interpret datestamp - " + Inst[0]);
                        }
                    }

                    // Parse Value
                    HistoryPoint.HistoryValue Val = null;
                    try
                    {
                        // Numeric text becomes an interpolatable float sample; any other text
                        // becomes a string sample that is held until the next one.
                        float f = float.Parse(VTxt);
                        Val = new HistoryPoint.HistoryValueFloat(Tm, f);
                    }
                    catch
                    {
                        Val = new HistoryPoint.HistoryValueString(Tm, VTxt);
                    }

                    if (Val != null)
                    {
                        // Add The Timestamp And Value To The Current Point
                        if (!PToI.ContainsKey(Inst[1]))
                        {
                            // The first line for an index creates its point. A non-numeric or
                            // out-of-range index throws to the outer catch, so the whole segment
                            // is discarded and PrimaryStream keeps its old points.
                            HistoryPoint HP = new HistoryPoint();
                            HP.Prop = Src.DataList[int.Parse(Inst[1])];
                            HP.Values = new List<HistoryPoint.HistoryValue>();

                            try
                            {
                                if (Success) HP.Values.Add(Val);
                            }
                            catch (Exception e)
                            {
                                Debug.Log("Record Not Loaded From '" + LineContent + "' (" + e.Message + ")");
                            }

                            // A point is only registered with a good first timestamp; otherwise a
                            // later line with the same index creates it.
                            if (Success)
                            {
                                HP.SourceID = int.Parse(Inst[1]);

                                Points.Add(HP);
                                PToI[Inst[1]] = Points.Count - 1;
                            }
                        }
                        else
                        {
                            try
                            {
                                // A sample with the same stamp as the previous one is ignored by
                                // AddPoint.
                                if (Success) Points[PToI[Inst[1]]].AddPoint(Val);
                            }
                            catch (Exception e)
                            {
                                Debug.Log("Record Not Loaded From '" + LineContent + "' (" + e.Message + ")");
                            }
                        }
                    }

                    // Next Line
                    LineContent = SR.ReadLine();
                }
            }
            // The finished list is swapped in with one assignment.
            PrimaryStream.Points = Points;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed To Process History - " + e.Message + " / " + e.StackTrace);
            ProcessingThread = null;
            // Playback goes on from the points already held, or shows that there is no data.
            Loading = false;
            Updating = false;
            return;
        }

        // Marks exactly the parsed window as held, which Update compares with the cursor.
        BufferStart = RequestStart;
        BufferEnd = RequestEnd;

        ProcessingThread = null;
        Loading = false;

        HistoryContent = string.Empty;

        // Rebuilt so that UpdateNonTrivialComparisons can find a source's position in the new
        // point list.
        HistoryMap = new Dictionary<int, int>();
        int Ind = -1;
        foreach (HistoryPoint HP in PrimaryStream.Points)
        {
            Ind++;
            HistoryMap.Add(HP.SourceID, Ind);
        }


        Debug.Log("History Processed");
        ProcessingThread = null;
        // Cleared last, so no new segment is requested before the parse is fully done.
        Updating = false;
    }

    /// <summary>
    /// Moves The Time Cursor
    /// </summary>
    /// <param name="Tm"></param>
    public void SetCursor(DateTime Tm) {
        // Moves the cursor, snapping it to a split middle when a split is set, then either replays
        // the held data or requests new data.
        CurrentViewTime = Tm;

        // Snap The Cursor To The Middle Of The Split Border
        DataSplit = DR.GetSplitLength();
        // With a split, the cursor snaps to the middle of its split and playback freezes. With a
        // 60 s split, From 10:00:00 and Tm 10:02:10: index 130/60 = 2, so the cursor becomes
        // 10:00:00 + 30 + 120 = 10:02:30.
        if (DataSplit > 0)
        {
            float SplitMid = DataSplit / 2;
            int SplitIndex = (int)((CurrentViewTime - DR.From).TotalSeconds / DataSplit);
            CurrentViewTime = DR.From.AddSeconds(SplitMid + (DataSplit * SplitIndex));

            PlaybackSpeed = 0;
        }
        else
        {
            PlaybackSpeed = 1;
        }

        Debug.LogWarning("Setting Time Cursor to " + Tm);

        // Do We Need To Grab More Data?
        if (CurrentViewTime >= RequestStart && CurrentViewTime <= RequestEnd)
        {
            Debug.Log("  Time is within our frame...");
            PrimaryStream.Resync(CurrentViewTime);
        }
        else
        {
            Debug.Log("  Time is outside our frame....");
            RequestAtTime(CurrentViewTime);
        }

        // Refrest Non Trivial History
        if (DR.GetSplitLength() > 0) RefreshNonTrivial();

        // Refresh Comparison
        if (DR.Comparison)
        {
            if (CurrentViewTime >= RequestStart && CurrentViewTime <= RequestEnd)
                ComparisonStream.Resync(CurrentViewTime);
            else
            {
                RequestAtTime(CurrentViewTime);
            }
        }
    }

    /// <summary>
    /// Wait for Load to Finish then create and start animating from history!
    /// </summary>
    void Update() {
        // Every completed load, background segments included, passes here. The cursor restarts at
        // that segment's start, and SetCursor snaps and resyncs it.
        if (AwaitingLoad && !Loading) {

            // Playback waits until the comparison data has arrived as well.
            if (!BufferingComparison)
            {
                // Cleared only here, so the load is taken up once comparison data has arrived too.
                AwaitingLoad = false;
                Mode = HistorianMode.playback;
                CurrentViewTime = RequestStart;

                // Segment width is four times the smallest sample gap times the speed, at least 15
                // s. Gaps of 5 s at speed 1 give 20 s; 1 s gaps give 4, raised to 15.
                float MinRate = PrimaryStream.GetMinHistoryRate();
                float BufferRate = MinRate * 4 * PlaybackSpeed;
                if(BufferRate < 15) BufferRate = 15;

                SampleWidth = (int)BufferRate;
                float LoadTime = Time.time - LoadStartTime;

                // Background Reloading Settings
                MoreFetch = true;
                // A load that took 1.5 s gives a threshold of 3, so at speed 1 the next segment is
                // requested 6 s before BufferEnd.
                MoreFetchThreshold = LoadTime * 2;

                if (PrimaryStream.Points.Count == 0) {
                    Debug.LogError("No Data Available");
                    Mode = HistorianMode.nodata;
                } else {
                    Debug.Log("Replay Started Across " + PrimaryStream.Points.Count + " properties.");
                    SetCursor(CurrentViewTime);
                }

            }
            else
            {
                Debug.LogWarning("Still Loading Comparison Data?");
            }
        }

        // Go Through Each Primary Stream, Animating
        if ((Mode == HistorianMode.playback || Mode == HistorianMode.comparison) && HType == HistoryType.playback) {

            // A frame longer than 0.1 s adds no time, so a hitch does not jump the cursor.
            float delta = Time.deltaTime;

            // not sure why i had to add this here? maybe by initialising a second history stream?
            // something like that... messes up my time accuracy
            if (delta > .1f) {
                delta = 0;
            }
            
            CurrentViewTime = CurrentViewTime.AddSeconds(delta * PlaybackSpeed);

            // Past the held data, buffering stops the cursor until the next segment is loaded.
            if(CurrentViewTime > BufferEnd)
            {
                Debug.LogError("Exceeded Buffer End: Going Into Buffering State");
                RequestStart = BufferEnd;
                Mode = HistorianMode.buffering; //prevents fetching new data
            }
            

            if (DR != null) { // Are we able to show comparison?
                if (!DR.Comparison) { // are we comparing?
                    PrimaryStream.Playback(CurrentViewTime);
                }
                else
                {
                    // Find the comparison time base on the current time - DR.From + DR.ComparisonTime
                    DateTime ComparisonTime = DR.ComparisonTime.AddSeconds((CurrentViewTime - DR.From).TotalSeconds);
                    // In comparison mode, properties get the primary value minus the comparison
                    // value rather than the primary value.
                    if (ComparisonStream != null) PrimaryStream.Compare(CurrentViewTime, ComparisonTime, ref ComparisonStream, ref ComparisonMap);
                    else Debug.Log("Comparison Stream Not Ready Yet");
                }
            } else {
                PrimaryStream.Playback(CurrentViewTime);
            }

            // How Close Are We To The End?
            DateTime FetchNewData = BufferEnd.AddSeconds(-(MoreFetchThreshold * PlaybackSpeed) * 2);
            // Only one background request at a time: none starts while a parse runs or a segment
            // is outstanding.
            if (CurrentViewTime > FetchNewData && !Loading && !Updating) {
                Debug.LogWarning("Initiating Background Data Load");
                RequestNextSegment();
            }

            // Update Non Trivial and Comparison, once comparison data has arrived
            if (DR.Comparison && ComparisonMap != null) UpdateNonTrivialComparisons();

            Settled = true;

        } else {
            // Outside playback, the cursor is applied once after each request, so properties show
            // its value after range or cursor changes.
            if (!Settled)
            {
                // Forcably Resettle To Handle Date Range, Time Cursor Changes
                PrimaryStream.Playback(CurrentViewTime);
                Settled = true;
            }
        }
        
        // Restart Playback If Range Has Changed
        if (DR.From != LastFrom || DR.StartHistorian) {
            DR.StartHistorian = false;

            if (DR.ShowTimeControl) {
                RangeChanged();

                LastFrom = DR.From;
                LastTo = DR.To;
            }
        }

        // Fetch Regardless of Start Mode if Wanted
        if (DR.To != LastTo) {
            LastTo = DR.To;
        }

        // Allow DR To Disable Playback
        if (!DR.enabled) {
            if (WasRunning) {
                Cooldown();
                WasRunning = false;
            }
        } else {
            WasRunning = true;
        }

        // DEBUG!
        if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            PlaybackSpeed *= 2;
        }

        if (Input.GetKeyDown(KeyCode.LeftBracket))
        {
            PlaybackSpeed /= 2;
        }
    }

    // Non Trivial History
    void LoadNonTrivial()
    {
        NTList = new List<INonTrivialHistory>();
        NTRefreshing = true;

        // Find All NonTrivials
        Transform[] AllObjs = GameObject.FindObjectsOfType<Transform>();
        foreach (Transform T in AllObjs)
        {
            // Searching children from root objects only visits each object once.
            if (T.parent == null)
            {
                NonTrivialHistory[] NTHs = T.gameObject.GetComponentsInChildren<NonTrivialHistory>();
                foreach (NonTrivialHistory NTH in NTHs) NTList.Add(NTH.Target);
            }
        }

        if (NTList.Count == 0)
        {
            Debug.Log("No Non-Trivial Objects Found! Woohoo!");
            return;
        }

        // Find All Properties That Are Meant To Be Exclusive to Non-Trivia
        List<int> PropertyList = new List<int>();
        foreach (INonTrivialHistory NTH in NTList)
        {
            SharedProperty[] Props = NTH.GetNonTrivialProperties();
            // The break leaves only the innermost loop, so an index is added once for each of the
            // item's properties it holds.
            if (Props.Length == 0) continue;

            int ind = -1;
            foreach (DynamicServerSource.DynamicData DD in Src.DataList)
            {
                ind++;
                foreach (SharedProperty Prop in Props)
                {
                    foreach (SharedProperty Prop2 in DD.Prop)
                    {
                        if (Prop == Prop2)
                        {
                            PropertyList.Add(ind);
                            break;
                        }
                    }
                }
            }
        }

        // Get History Request Times
        float Delta = DR.GetSplitLength() / 2;
        DateTime From = CurrentViewTime.AddSeconds(-Delta);
        DateTime To = CurrentViewTime.AddSeconds(Delta);

        // Request History
        FetchNonTrivialHistory(PropertyList.ToArray(), From, To);
    }

    void FetchNonTrivialHistory(int[] Properties, DateTime From, DateTime To)
    {
        Debug.Log("Fetching Non-Trivial History");

        NTParams = new NTFetchParams();
        NTParams.From = From;
        NTParams.To = To;
        NTParams.Properties = Properties;

        // Started by name, so the coroutine can also be stopped by that name.
        StartCoroutine("RequestNTData");
    }


    IEnumerator RequestNTData()
    {
        // Works on the parameters captured at start.
        NTFetchParams Params = NTParams;

        Scanning = true;
        WWWForm Frm = null;

        // Get Server
        string url = Srv.WebURL + "/api/gethistorybulk.php";
        if (url.ToLower().IndexOf("http") == -1) url = "http://" + url;

        // Build Source List
        string Codes = string.Empty;
        foreach (int i in Params.Properties)
        {
            if (Codes != string.Empty) Codes += "_";
            Codes += Src.DataList[i].Source;
        }

        // Create Caller
        Frm = new WWWForm();
        Frm.AddField("points", Codes);
        Frm.AddField("start", Params.From.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("end", Params.To.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("format", "tdl");


        // Calculate The Gain Based On Total Timespan
        Debug.Log("There are " + Params.Properties.Length + " Codes In The History Request");
        Debug.Log(Codes);

        float Grain = 1;
        TimeSpan Diff = Params.To - Params.From;
        float Seconds = (float)Diff.TotalSeconds;
        
        // Windows over a day use a 60 s grain and over ten days a 3200 s grain; shorter windows
        // send no grain and get raw samples.
        if (Seconds > 86400) Grain = 60;
        if (Seconds > 86400 * 10) Grain = 3200;

        if (Grain > 1)
        {
            Frm.AddField("grain", Grain.ToString());
        }

        Debug.Log("Requesting Non-Trivial Historian Data On " + url);
        WWW query;
        if (Frm != null) query = new WWW(url, Frm);
        else query = new WWW(url);

        yield return query;

        try
        {
            if (!string.IsNullOrEmpty(query.error)) Debug.Log("Error Response: " + query.error);
            else
            {
                LoadNTHistory(query.text);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + " / " + e.StackTrace);
        }

        Scanning = false;
    }

    /// <summary>
    /// Parses the non-trivial response. Here the index field is a position in NTParams.Properties,
    /// in request order, and is mapped back to the DataList entry. Values must be floats.
    /// </summary>
    private void LoadNTHistory(string Txt)
    {
        HistoryStream NTHistory = new HistoryStream();

        try
        {
            StringReader SR = new StringReader(Txt);
            Dictionary<string, int> PToI = new Dictionary<string, int>();
            NTHistory.Points = new List<HistoryPoint>();

            string LineContent = SR.ReadLine();
            while (LineContent != null)
            {
                string[] Inst = LineContent.Split(',');
                if (Inst.Length < 3)
                {
                    LineContent = SR.ReadLine();
                    continue;
                }

                if (!PToI.ContainsKey(Inst[1]))
                {
                    HistoryPoint HP = new HistoryPoint();
                    HP.Prop = Src.DataList[NTParams.Properties[int.Parse(Inst[1])]];
                    HP.Values = new List<HistoryPoint.HistoryValue>();

                    try
                    {
                        float f = float.Parse(Inst[2]);
                        // Both fields must parse or the first sample is skipped, but the point is
                        // still registered. A float sample, so Trim can interpolate it.
                        HP.Values.Add(new HistoryPoint.HistoryValueFloat(DateTime.Parse(Inst[0]), float.Parse(Inst[2])));
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Record Not Loaded From '" + LineContent + "' (" + e.Message + ")");
                    }

                    HP.SourceID = int.Parse(Inst[1]);

                    NTHistory.Points.Add(HP);
                    PToI[Inst[1]] = NTHistory.Points.Count - 1;
                }
                else
                {
                    try
                    {
                        NTHistory.Points[PToI[Inst[1]]].AddPoint(DateTime.Parse(Inst[0]), float.Parse(Inst[2]));
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Record Not Loaded From '" + LineContent + "' (" + e.Message + ")");
                    }
                }

                // Next Line
                LineContent = SR.ReadLine();
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Failed To Process History - " + e.Message + " / " + e.StackTrace);
        }

        if (NTHistory == null) return;

        // Trim The Non-Trivial Time Frame To Streamline Our Implementations
        NTHistory.Trim(NTParams.From, NTParams.To);

        // Upload History To Non Trivial Items
        Debug.Log("Reloading NT Data with " + NTList.Count + " Identified NT Items");
        foreach (INonTrivialHistory NTH in NTList)
        {
            SharedProperty[] Props = NTH.GetNonTrivialProperties();

            Debug.Log("Preparing History Package...");
            NTHistoryPackage Package = new NTHistoryPackage();
            // Each item's package gets one channel per fetched point whose source holds one of the
            // item's properties.
            foreach(HistoryPoint Pnt in NTHistory.Points)
            {
                foreach (SharedProperty Prop in Props)
                {
                    Debug.Log("Trying To Locate " + Prop.name + "." + Prop.Name);
                    foreach (SharedProperty PProp in Pnt.Prop.Prop)
                    {
                        if (Prop == PProp)
                        {
                            NTHistoryPackage.Channel Channel = new NTHistoryPackage.Channel();
                            Channel.Prop = Prop;
                            Channel.Samples = Pnt;
                            if (Package.Channels == null) Package.Channels = new List<NTHistoryPackage.Channel>();
                            Package.Channels.Add(Channel);
                        }
                    }
                }
            }

            Debug.Log("Calling Non-Trivial History Renderer...");
            // The false argument asks for a plain history render, not a comparison one.
            NTH.NonTrivialRender(Package, false);
            NTRefreshing = false;
        }
    }

    /// <summary>
    /// Cancels every non-trivial display and forgets the list; an exception from one item is
    /// ignored so the rest are still cancelled.
    /// </summary>
    void CleanupNonTrivial()
    {
        if (NTList == null) return;
        foreach (INonTrivialHistory NTH in NTList)
        {
            try
            {
                Debug.Log("Cacelling Non-Trival Display");
                NTH.NonTrivialCancel();
            }
            catch
            {
            };
        }
        NTList.Clear();
    }

    /// <summary>
    /// Runs only with a split and no fetch outstanding. The first call loads; later calls reload
    /// only when the cursor has left the fetched window.
    /// </summary>
    void RefreshNonTrivial()
    {
        if (DR.GetSplitLength() <= 0) return;
        else Debug.Log("Current Split Length " + DR.GetSplitLength());
        if (NTRefreshing) return;
        Debug.Log("Refreshing NT...");

        if (NTParams == null)
        {
            LoadNonTrivial();
            return;
        }

        // The displays are cancelled and reloaded only when the cursor left the fetched window.
        if (CurrentViewTime > NTParams.To || CurrentViewTime < NTParams.From)
        {
            CleanupNonTrivial();
            LoadNonTrivial();
            return;
        }

        Debug.Log("Non Trivial Reload Not Required");
    }

    /// <summary>
    /// COMPARISON!!!
    /// </summary>
    IEnumerator RequestComparisonData()
    {
        // Comparison counterpart of RequestData for CompareRequestStart to CompareRequestEnd. It
        // reuses the stream or creates it, and parses on the main thread.
        BufferingComparison = true;
        Scanning = true;
        WWWForm Frm = null;

        Debug.Log("Loading Comparison Data from ARDI");

        if(ComparisonStream != null)  ComparisonStream.ClearOld();
        else ComparisonStream = new HistoryStream();

        // Get Server
        string url = Srv.WebURL + "/api/gethistorybulk.php";
        if (url.ToLower().IndexOf("http") == -1) url = "http://" + url;


        // Build Source List
        string Codes = string.Empty;
        foreach (DynamicServerSource.DynamicData DD in Src.DataList)
        {
            if (Codes != string.Empty) Codes += "_";
            Codes += DD.Source;
        }

        // Create Caller
        Frm = new WWWForm();
        Frm.AddField("points", Codes);
        Frm.AddField("start", CompareRequestStart.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("end", CompareRequestEnd.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("format", "tdl");

            string F = DR.GetFunction();
            DataSplit = -1;
            if (F != "raw")
            {
                DataSplit = DR.GetSplitLength();
                Frm.AddField("function", DR.GetFunction());
                Frm.AddField("grain", DataSplit.ToString());
            }

            Debug.Log("There are " + Src.DataList.Count + " Codes In The History Request");

            Debug.Log("Requesting Comparison Data On " + url);

        // Get Data
        WWW query;
        if (Frm != null) query = new WWW(url, Frm);
        else query = new WWW(url);

        yield return query;

        try
        {
            // A failed comparison drops the stream and clears the flag, so Update can finish the
            // primary load.
            if (!string.IsNullOrEmpty(query.error))
            {
                Debug.Log("Error Response: " + query.error);
                // Playback goes on without a comparison stream until a later segment brings one.
                ComparisonStream = null;
                BufferingComparison = false;
            }
            else
            {
                ComparisonContent = query.text;

                // Set The Buffer End Times
                if (RequestStart < BufferStart || BufferStart == DateTime.MinValue) BufferStart = RequestStart;
                if (RequestEnd > BufferEnd) BufferEnd = RequestEnd;

                LoadComparison();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }

        Scanning = false;
    }

    void LoadComparison()
    {
        Debug.Log("Loading Comparison Data: " + ComparisonContent);

        // Threading Not Working, Trying Simple ARDI Side Loading
        ProcessComparison();
    }

    /// <summary>
    /// Parses the comparison text into a new point list. Unlike the primary parse, values must be
    /// floats, and a line that fails is logged and skipped.
    /// </summary>
    void ProcessComparison()
    {
        try
        {
            StringReader SR = new StringReader(ComparisonContent);
            ComparisonStream.Points = new List<HistoryPoint>();
            Dictionary<string, int> PToI = new Dictionary<string, int>();

            string LineContent = SR.ReadLine();
            while (LineContent != null)
            {
                string[] Inst = LineContent.Split(',');
                if (Inst.Length < 3)
                {
                    LineContent = SR.ReadLine();
                    continue;
                }

                if (!PToI.ContainsKey(Inst[1]))
                {
                    HistoryPoint HP = new HistoryPoint();
                    HP.Prop = Src.DataList[int.Parse(Inst[1])];
                    HP.Values = new List<HistoryPoint.HistoryValue>();

                    try
                    {
                        HP.Values.Add(new HistoryPoint.HistoryValue(DateTime.Parse(Inst[0]), float.Parse(Inst[2])));
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Record Not Loaded From '" + LineContent + "' (" + e.Message + ")");
                    }

                    HP.SourceID = int.Parse(Inst[1]);

                    ComparisonStream.Points.Add(HP);
                    PToI[Inst[1]] = ComparisonStream.Points.Count - 1;
                }
                else
                {
                    try
                    {
                        // A repeated stamp overwrites the last value through AddPoint.
                        ComparisonStream.Points[PToI[Inst[1]]].AddPoint(DateTime.Parse(Inst[0]), float.Parse(Inst[2]));
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Record Not Loaded From '" + LineContent + "' (" + e.Message + ")");
                    }
                }

                // Next Line
                LineContent = SR.ReadLine();
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Failed To Process History - " + e.Message + " / " + e.StackTrace);
        }

        // Comparison buffer markers are set to the requested window whether or not parsing
        // succeeded.
        CompareBufferStart = CompareRequestStart;
        CompareBufferEnd = CompareRequestEnd;

        ComparisonContent = string.Empty;

        ComparisonMap = new Dictionary<int, int>();
        int Ind = -1;
        foreach (HistoryPoint HP in ComparisonStream.Points)
        {
            Ind++;
            ComparisonMap.Add(HP.SourceID, Ind);
        }

        // Clearing this lets Update finish the pending load.
        BufferingComparison = false;


        // Load Non Trivial Comparison
        LoadNonTrivialComparison();
    }

    /// <summary>
    /// Builds, once, the list of non-trivial items with each property's DataList index. It replaces
    /// NTList with the targets found in the scene.
    /// </summary>
    private void LoadNonTrivialComparison()
    {
        if (NonTrivialComparisionInit) return;

        NTList = new List<INonTrivialHistory>();
        NTComparisonList = new List<NonTrivialComparison>();
        NTRefreshing = true;

        // Find All NonTrivials
        Transform[] AllObjs = GameObject.FindObjectsOfType<Transform>();
        foreach (Transform T in AllObjs)
        {
            if (T.parent == null)
            {
                NonTrivialHistory[] NTHs = T.gameObject.GetComponentsInChildren<NonTrivialHistory>();
                foreach (NonTrivialHistory NTH in NTHs) NTList.Add(NTH.Target);
            }
        }

        if (NTList.Count == 0)
        {
            Debug.Log("No Non-Trivial Objects Found! Woohoo!");
            return;
        }

        // Configure Items To LOcate and Use For Comparison
        foreach (INonTrivialHistory NTH in NTList)
        {
            SharedProperty[] Props = NTH.GetNonTrivialProperties();
            NonTrivialComparison Item = new NonTrivialComparison();
            Item.Item = NTH;
            Item.Properties = new List<NonTrivialComparison.Prop>();

            Debug.Log("Getting NT Object Properties...");
            foreach (SharedProperty Prop in Props)
            {
                NonTrivialComparison.Prop P = new NonTrivialComparison.Prop();
                int ind = -1;
                // SourceID stays -1 when no source holds the property, and
                // UpdateNonTrivialComparisons then marks the item unavailable.
                P.SourceID = ind;
                P.Property = Prop;

                foreach (DynamicServerSource.DynamicData DD in Src.DataList)
                {
                    ind++;
                    foreach (SharedProperty Prop2 in DD.Prop)
                    {
                        if (Prop2 == Prop)
                        {
                            P.SourceID = ind;
                            break;
                        }
                    }
                    // The first source holding the property wins; later matches are not searched.
                    if (P.SourceID >= 0) break;
                }

                Item.Properties.Add(P);
            }
            NTComparisonList.Add(Item);
        }


    }

    /// <summary>
    /// Each frame, builds for every item a package with, per property, the comparison value at the
    /// comparison time and the primary value at the cursor, and writes the primary value to the
    /// property.
    /// </summary>
    private void UpdateNonTrivialComparisons()
    {
        string DebugMap = string.Empty;
        foreach (KeyValuePair<int, int> p in ComparisonMap) DebugMap += p + " | ";

        DebugMap = string.Empty;
        foreach (HistoryPoint P in ComparisonStream.Points) DebugMap += P.SourceID.ToString() + " | ";

        bool Active = false;
        DateTime ComparisonTime = DR.ComparisonTime.AddSeconds((CurrentViewTime - DR.From).TotalSeconds);
        int SourceIDNum = -1;
        // SourceIDNum counts the list position of c, so it indexes NTComparisonList alongside the
        // loop.
        foreach (NonTrivialComparison c in NTComparisonList)
        {
            SourceIDNum++;
            if (c.NotAvailable) continue;

            NTHistoryPackage Package = new NTHistoryPackage();
            foreach (NonTrivialComparison.Prop Prp in c.Properties)
            {
                NTHistoryPackage.Channel Channel = new NTHistoryPackage.Channel();
                Channel.Samples = new HistoryPoint();
                Channel.Samples.Values = new List<HistoryPoint.HistoryValue>();

                // A property without comparison data cancels the item's display; it is skipped
                // from then on.
                if (!ComparisonMap.ContainsKey(Prp.SourceID))
                {
                    c.Item.NonTrivialCancel();
                    NTComparisonList[SourceIDNum].NotAvailable = true;
                }
                else
                {
                    int SourceID = ComparisonMap[Prp.SourceID];
                    Channel.Samples.Values.Add(new HistoryPoint.HistoryValue(ComparisonTime, ComparisonStream.Points[SourceID].GetValueAt(ComparisonTime)));
                    SourceID = HistoryMap[Prp.SourceID];
                    Channel.Samples.Values.Add(new HistoryPoint.HistoryValue(CurrentViewTime, PrimaryStream.Points[SourceID].GetValueAt(CurrentViewTime)));
                    Package.Channels.Add(Channel);

                    if (Channel.Samples.Values[0].Value != Channel.Samples.Values[1].Value) Active = true;
                    Prp.Property.Set(Channel.Samples.Values[1].Value.ToString(), true);
                }

            }
            // The first package initialises the display through NonTrivialRender with the
            // comparison flag; later ones go to NonTrivialComparison.
            if (!c.Initialised)
            {
                c.Item.NonTrivialRender(Package, true);
                NTComparisonList[SourceIDNum].Initialised = true;
            }
            else
            {
                c.Item.NonTrivialComparison(Package);
            }
        }
    }

    /// <summary>
    /// One source's samples in time order plus a forward cursor. NextIndex is the first sample not
    /// before the last time asked for, and -2 means playback is past the last sample.
    /// </summary>
    public class HistoryPoint {

        public DynamicServerSource.DynamicData Prop;
        public List<HistoryValue> Values;    // X-time, Y-value
        public int SourceID;
        int NextIndex;

        public HistoryPoint() {
        }

        /// <summary>
        /// The next Animate or GetValueAt scans forward from the first sample.
        /// </summary>
        public void Restart() {
            NextIndex = 0;
        }

        /// <summary>
        /// Needs at least one sample already, since it compares with the last. An equal stamp
        /// overwrites that value instead of adding.
        /// </summary>
        public void AddPoint(DateTime Stamp, float Value) {
            if (Stamp == Values[Values.Count-1].Stamp)
            {
                Values[Values.Count - 1].Value = Value;
            }
            else
            {
                Values.Add(new HistoryValueFloat(Stamp, Value));
            }
        }

        /// <summary>
        /// An equal stamp keeps the existing sample.
        /// </summary>
        public void AddPoint(HistoryValue HV) {
            if (HV.Stamp == Values[Values.Count - 1].Stamp)
            {
                return;
            }
            Values.Add(HV);
        }


        /// <summary>
        /// Clears Old Data To Save Memory On Buffering
        /// </summary>
        public void Cleanup() {
            for (int c = 0; c < NextIndex - 1; c++) {
                Values.RemoveAt(0);
            }

            if (NextIndex > 0) NextIndex = 1;
        }

        /// <summary>
        /// Trims The Data To A Given Range
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        public void Trim(DateTime From, DateTime To)
        {
            for (int c = 0; c < Values.Count; c++)
            {
                // If its ahead of the starting time - reduce to 0 and stop
                if (Values[c].Stamp < From)
                {
                    // Only One So Cant Reduce
                    if (Values.Count == 1)
                    {
                        Values[c].Stamp = From;
                        continue;
                    }

                    // Get Next Point - Is It In Range? If So - Shift
                    if (Values[c + 1].Stamp < From)
                    {
                        Values.RemoveAt(c);
                        c--;
                        continue;
                    }

                    // New Time Is Inbetween This And Next.
                    // Calc And Interpoalte The New Point
                    float Sample = (float)(Values[c + 1].Stamp - Values[c].Stamp).TotalSeconds;
                    float DeadZoneLength = (float)(From - Values[c].Stamp).TotalSeconds;
                    float Progress = DeadZoneLength / Sample;

                    Values[c].Stamp = From;
                    Values[c].Value = Values[c].InterpolateBetween(Values[c].Value, Values[c + 1].Value, Progress);
                }

                // If its after the end - reduce to Count-1 and stop
                if (Values[c].Stamp > To)
                {
                    // Only One So Cant Reduce
                    if (Values.Count == 1)
                    {
                        return;
                    }

                    // Get Previous Point - Is It In Range? If So - 
                    if (Values[c - 1].Stamp >= To)
                    {
                        Values.RemoveAt(c);
                        c--;
                    }
                    else
                    {
                        // New Time Is Inbetween This And Previous.
                        // Calc And Interpoalte The New Point
                        float Sample = (float)(Values[c].Stamp - Values[c - 1].Stamp).TotalSeconds;
                        float DeadZoneLength = (float)(To - Values[c -1].Stamp).TotalSeconds;
                        float Progress = DeadZoneLength / Sample;

                        Values[c].Stamp = To;
                        Values[c].Value = Values[c].InterpolateBetween(Values[c - 1].Value, Values[c].Value, Progress);
                    }
                }
            }
        }

        // We Are Trimmed into the range by now
        public object GetValueAt(DateTime Stamp)
        {
            if (Values.Count == 0) return 0;

            if (Values.Count == 1)
            {
                return Values[0].Value;
            }

            if (NextIndex < 0) return Values[Values.Count-1].Value;

            // Find The Reference Range
            while (Stamp > Values[NextIndex].Stamp)
            {
                NextIndex++;
                // Running past the end writes the last value to the properties once and marks the
                // point finished.
                if (NextIndex >= Values.Count)
                {
                    foreach (SharedProperty Prop in Prop.Prop)
                    {
                        Debug.Log(Prop.name + " " + Prop.Name + " Current Time ( " + Stamp + " ) > " + Values[Values.Count - 1].Stamp.ToString() + " - Moving On");
                        Prop.Set(Values[Values.Count-1].Value.ToString(), true);
                    }

                    NextIndex = -2;
                    return Values[Values.Count-1].Value;
                }
            }

            // We Are On The First Index - No Interpolation Required
            if (NextIndex == 0)
            {
                return float.Parse(Values[0].Value.ToString());
            }

            float TotalSeconds = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
            float ElapsedSeconds = (float)(Stamp - Values[NextIndex-1].Stamp).TotalSeconds;
            float Percentage = ElapsedSeconds / TotalSeconds;
            return Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, Percentage);

        }
        /// <summary>
        /// Writes the value at Stamp into every SharedProperty of the source. Float samples are
        /// interpolated; other samples hold the previous value until the next stamp.
        /// </summary>
        public void Animate(DateTime Stamp) {

            // Dead End
            if (NextIndex < 0) return;

            // Dead End
            if (NextIndex >= Values.Count) NextIndex = -2;

            // Find The Reference Range
            while (Stamp > Values[NextIndex].Stamp) {
                NextIndex++;
                if (NextIndex >= Values.Count) {
                    foreach (SharedProperty Prop in Prop.Prop)
                    {
                        Prop.Set(Values[Values.Count - 1].Value.ToString(), true);
                    }

                    NextIndex = -2;
                    return;
                }
            }

            // We Are On The First Index - No Interpolation Required
            if (NextIndex == 0) {
                foreach (SharedProperty Prop in Prop.Prop)
                {
                    Prop.Set(Values[0].Value.ToString(), true);
                }
                return;
            }

            float TotalSeconds = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
            float ElapsedSeconds = (float)(Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
            float Percentage = ElapsedSeconds / TotalSeconds;

            foreach (SharedProperty Prop in Prop.Prop)
            {
                if (Values[NextIndex].CanInterpolate())
                {
                    Prop.Set(Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, Percentage).ToString(), true);
                }
                else Prop.Set(Values[NextIndex-1].Value.ToString(), true);
            }

        }

        public class DVec3
        {
            double x;
            double y;
            double z;
        }

        /// <summary>
        /// Base sample: it cannot interpolate and returns null from InterpolateBetween and Parse.
        /// </summary>
        public class HistoryValue
        {
            public object Value;
            public DateTime Stamp;

            public HistoryValue(DateTime D, object V)
            {
                Stamp = D;
                Value = V;
            }

            public virtual object InterpolateBetween(object A, object B, float Perc)
            {
                return null;
            }

            public virtual object Parse(string S)
            {
                return null;
            }

            public virtual bool CanInterpolate()
            {
                return false;
            }
        }

        public class HistoryValueFloat : HistoryValue
        {
            public HistoryValueFloat(DateTime D, float V) : base(D, V) { }

            /// <summary>
            /// Unboxing needs boxed floats: any other boxed type throws InvalidCastException.
            /// Mathf.Lerp clamps Perc to 0..1, so a stamp before the earlier sample gives its
            /// value.
            /// </summary>
            public override object InterpolateBetween(object A, object B, float Perc)
            {
                float A1 = (float)A;
                float B1 = (float)B;
                return Mathf.Lerp(A1, B1, Perc);
            }

            public override object Parse(string S)
            {
                return float.Parse(S);
            }

            public override bool CanInterpolate()
            {
                return true;
            }
        }

        public class HistoryValueString : HistoryValue
        {
            public HistoryValueString(DateTime D, string V) : base(D, V) { }

            public override object InterpolateBetween(object A, object B, float Perc)
            {
                // String is always a keyframe
                return A;
            }

            public override object Parse(string S)
            {
                return S;
            }
        }
    }
    
    /// <summary>
    /// The set of points for one time window; Points is replaced as a whole on clear or load.
    /// </summary>
    private class HistoryStream {
        public List<HistoryPoint> Points = new List<HistoryPoint>();
        public DateTime EndsAt;
        public HistoryStream() {
            EndsAt = DateTime.Now;
        }

        public void Clear() {
            Points = new List<HistoryPoint>();
        }

        // Clears Old Data to Save Memory On Buffering
        public void ClearOld() {
            // Trims each point to the sample before its cursor.
            foreach (HistoryPoint HP in Points) HP.Cleanup();
        }

        /// <summary>
        /// Locks on the stream; ProcessHistory fills a list of its own and hands it over when
        /// complete.
        /// </summary>
        public void Playback(DateTime CurrentViewTime) {
            Debug.Log("Playing Back " + Points.Count + " Points @ " + CurrentViewTime);
            lock (this) {
                foreach (HistoryPoint P in Points)
                {
                    P.Animate(CurrentViewTime);
                }
            }
        }

        /// <summary>
        /// Writes, for each primary point, its value at CurrentViewTime minus the value of the same
        /// source at CompareTime, found through Map. 42 and 40.5 give "1.5". A source missing from
        /// Map throws.
        /// </summary>
        public void Compare(DateTime CurrentViewTime, DateTime CompareTime, ref HistoryStream Other, ref Dictionary<int, int> Map) {
            int Ind = -1;
            foreach(HistoryPoint HP in Points)
            {
                Ind++;
                float Mine = (float)HP.GetValueAt(CurrentViewTime);
                float Other2 = (float)(Other.Points[Map[HP.SourceID]].GetValueAt(CompareTime));

                float Diff = Mine - Other2;

                foreach (SharedProperty Prop in HP.Prop.Prop) Prop.Set(Diff.ToString(), true);
            }
        }

        /// <summary>
        /// Only resets the indices; the next playback call scans forward from the first sample to
        /// the cursor.
        /// </summary>
        public void Resync(DateTime CurrentViewTime) {
            foreach (HistoryPoint HP in Points) {
                HP.Restart();
            }
        }

        public void Trim(DateTime From, DateTime To)
        {
            foreach (HistoryPoint HP in Points) HP.Trim(From, To);
        }

        /// <summary>
        /// Smallest gap between neighbouring samples over all points: stamps at 0, 5 and 7 s give
        /// 2.
        /// </summary>
        public float GetMinHistoryRate()
        {
            // If every point has fewer than two samples there is no rate, and 0 leaves Update's
            // SampleWidth at its 15 s minimum.
            float MinSeconds = 999999f;
            foreach (HistoryPoint HP in Points)
            {
                for (int c = 1; c < HP.Values.Count; c++)
                {
                    float TotalSeconds = (float)(HP.Values[c].Stamp - HP.Values[c-1].Stamp).TotalSeconds;
                    if (TotalSeconds < MinSeconds) MinSeconds = TotalSeconds;
                }
            }

            return MinSeconds == 999999f ? 0 : MinSeconds;
        }
    }


    /// <summary>
    /// Parameters of the last non-trivial fetch; Properties lists DataList indices in the order
    /// they were requested.
    /// </summary>
    private class NTFetchParams
    {
        public DateTime From;
        public DateTime To;
        public int[] Properties;
    }


    private class NonTrivialComparison
    {
        public bool Initialised = false;
        public INonTrivialHistory Item;
        public List<Prop> Properties;
        public bool NotAvailable = false;

        /// <summary>
        /// One watched property and the DataList index holding it, -1 when none.
        /// </summary>
        public class Prop
        {
            public SharedProperty Property;
            public int SourceID;
        }
    }


    /// <summary>
    /// Kind of history wanted; only playback lets Update advance the cursor, and point requests a
    /// single instant.
    /// </summary>
    public enum HistoryType {
        none,
        point,
        playback,
        range
    }

    public enum HistorianMode {
        offline,
        waiting,
        buffering,
        playback,
        pause,
        comparison,
        nodata
    }

}
