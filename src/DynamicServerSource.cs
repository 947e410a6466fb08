/*
 * Polls an HTTP subscription service for the values of a list of point codes and writes them into
 * the SharedProperty objects bound to each code. Update drives the loop: it resubscribes when the
 * code list changes, and it starts ChangeScan whenever no scan is running and any retry delay has
 * passed. ChangeScan posts the codes to "subscribe" when no id is held, or calls "update?id="
 * otherwise, then parses the XML reply for an id and point values. Each value is written directly,
 * offset against a history stream's recorded value, or queued as an AnimatedProperties ease that
 * Update advances each frame. Pause, Clear and ChangeContext end the server-side subscription
 * through the Unsubscribe coroutine, and these share Subscription, Scanning and ScanningTimeout
 * with Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Collections;

public class DynamicServerSource : MonoBehaviour
{
    /// <summary>
    /// One entry per point code, each holding every property bound to that code; ChangeScan builds
    /// the subscribe request from this list.
    /// </summary>
    [HideInInspector]
    public List<DynamicData> DataList = new List<DynamicData>();

    private ARDIHistoryPlayback.HistoryStream HStream;
    /// <summary>
    /// Server-issued subscription id; while it is empty the next scan subscribes anew instead of
    /// asking for updates.
    /// </summary>
    private string Subscription = string.Empty;
    private Dictionary<string, bool> Animatable = new Dictionary<string, bool>();
    /// <summary>
    /// Maps code to entry and is rebuilt on every subscribe; reply points whose code is not in it
    /// are skipped.
    /// </summary>
    private Dictionary<string, DynamicData> CodeLookup = new Dictionary<string, DynamicData>();

    private ARDIHistoryPlayback AHP;
    [HideInInspector]
    public bool Subscribed = false;

    public Status Stat;
    public bool AnimateIncoming = false;
    /// <summary>
    /// Starts true so the first reply after startup is written straight through rather than eased;
    /// a successful parse sets it false.
    /// </summary>
    private bool Interrupted = true;
    /// <summary>
    /// Time.time before which Update will not start a new scan; -1 means no wait, and failures set
    /// it to now plus 5 s.
    /// </summary>
    private float ScanningTimeout = -1;
    public bool SmoothUpdates = false;
    private bool Scanning = false;
    private int refreshes;
    [HideInInspector]
    public bool GotData = false;
    private bool PublicDataChanged = false;
    private float updateRate = 2.0F;
    /// <summary>
    /// Ring buffer of the five most recent intervals between replies, averaged into AnimationTiming
    /// when SmoothUpdates is on.
    /// </summary>
    private float[] LiveTiming = new float[5];
    private int LiveTimingIndex = 0;
    /// <summary>
    /// Starts at -1, so the first measured interval is Time.time + 1 rather than a real gap between
    /// replies.
    /// </summary>
    private float LiveTimingStamp = -1;
    /// <summary>
    /// Length in seconds of one ease from the old value to the new one.
    /// </summary>
    private float AnimationTiming = 1;
    /// <summary>
    /// -1 while easing runs normally; otherwise the time until which easing stays forced to 0.25 s
    /// because of low frame rate.
    /// </summary>
    private float SmoothingShutdown = -1;
    private Dictionary<string, AnimatedProperties> AnimationSet = new Dictionary<string, AnimatedProperties>();
    private ARDIServer ARDI;
    public bool Paused = false;
    private bool SmoothingWarning = false;
    /// <summary>
    /// frameCount, dt and fps measure the frame rate over windows of 1 / updateRate = 0.5 s.
    /// </summary>
    private int frameCount;
    private float dt;
    private float fps;
    /// <summary>
    /// Set by each parsed reply; Update turns it into GotData.
    /// </summary>
    private bool NewDataArrived;

    /// <summary>
    /// Counts parsed replies that carried at least one known code.
    /// </summary>
    public int RefreshCount
    {
        get
        {
            return refreshes;
        }
    }

    /// <summary>
    /// Suspend and Resume reach the instance that sits on the DataCore object.
    /// </summary>
    public static void Suspend()
    {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        DSS.Pause();
    }

    public static void Resume()
    {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        DSS.Unpause();
    }

    /// <summary>
    /// Paused makes Update return early, and a ChangeScan already waiting on the server drops its
    /// reply.
    /// </summary>
    public void Pause()
    {
        if (Subscription != string.Empty)
        {
            StartCoroutine(Unsubscribe(Subscription));
            Debug.Log("Killing Subscription...");
        }
        Paused = true;
    }

    /// <summary>
    /// Acts only once Subscription is empty, which Unsubscribe does only after its request returns,
    /// so an Unpause issued right after Pause leaves Paused true.
    /// </summary>
    public void Unpause()
    {
        if (Subscription == string.Empty)
        {
            if (this.DataList.Count > 0)
            {
                StartCoroutine(ChangeScan());
            }
            Paused = false;
        }
    }

    /// <summary>
    /// Server to send the unsubscribe to; -1 and empty mean the current ARDI settings are read when
    /// Unsubscribe runs, and it resets both afterwards.
    /// </summary>
    private int UnsubPort = -1;
    private string UnsubHost = string.Empty;

    private IEnumerator Unsubscribe(string Sub)
    {
        if (UnsubPort == -1)
        {
            UnsubPort = ARDI.SubscriptionPortNumber;
        }

        if (UnsubHost == string.Empty)
        {
            UnsubHost = ARDI.SubscriptionHostName;
        }

        string url = UnsubHost + ":" + UnsubPort + "/unsubscribe";

        if (url.ToLower().IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        var query = new WWW(url + "?id=" + Sub);

        // The reply and any error are not inspected; the id is cleared either way.
        yield return query;

        Subscription = string.Empty;
        UnsubPort = -1;
        UnsubHost = string.Empty;
    }

    /// <summary>
    /// Captures the current server before unsubscribing; Subscription is cleared at once, and with
    /// DataList empty Update starts no new scan.
    /// </summary>
    public void Clear()
    {
        UnsubPort = ARDI.SubscriptionPortNumber;
        UnsubHost = ARDI.SubscriptionHostName;
        StartCoroutine(Unsubscribe(Subscription));
        DataList.Clear();
        AnimationSet.Clear();
        Subscription = string.Empty;
    }

    /// <summary>
    /// The old server is copied into UnsubHost and UnsubPort before it is overwritten, so the
    /// pending unsubscribe goes to the server that issued the id; a null or empty Host keeps the
    /// current host, but the port is always replaced.
    /// </summary>
    public void ChangeContext(string Host, short PortNo)
    {
        UnsubPort = ARDI.SubscriptionPortNumber;
        UnsubHost = ARDI.SubscriptionHostName;
        StartCoroutine(Unsubscribe(Subscription));

        if (Host != null && Host != string.Empty)
        {
            ARDI.SubscriptionHostName = Host;
        }

        ARDI.SubscriptionPortNumber = PortNo;

        Debug.LogWarning("DSS Switching Servers: " + ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber);
        Resubscribe();
    }

    /// <summary>
    /// A known code gains the property unless it is already bound; an unknown code gets a new entry
    /// and flags a resubscribe. Only the second case changes the code list sent to the server.
    /// </summary>
    public void AddData(SharedProperty Prop, string Name, bool Animate = true)
    {
        int n = -1;

        foreach (DynamicData SD in this.DataList)
        {
            // n tracks the index of SD within DataList for the write-back below.
            n++;

            if (SD.Source == Name)
            {
                for (int i = 0; i < SD.Prop.Length; i++)
                {
                    if (Prop == SD.Prop[i])
                    {
                        return;
                    }
                }

                // Arrays are grown by copying, e.g. two bound properties become a three-element
                // array with the new one at index 2.
                SharedProperty[] wk = new SharedProperty[SD.Prop.Length + 1];

                for (int j = 0; j < SD.Prop.Length; j++)
                {
                    wk[j] = SD.Prop[j];
                }

                wk[SD.Prop.Length] = Prop;
                this.DataList[n].Prop = wk;
                // A late subscriber (a pinned reading) takes the value shown now and joins a running easing.
                Prop.Set(wk[0].Value, true);
                if (AnimationSet.ContainsKey(Name)) AnimationSet[Name].Prop = wk;

                return;
            }
        }

        DynamicData DD = new DynamicData();

        // The cast throws for a property that is not a SharedVariable, and the index throws on an
        // empty Format; both are swallowed and the passed Animate is kept.
        try
        {
            // For Situations Where Servers Use **|+BooleanFormat+BooleanFormat|** 
            // For Acknowledge Indicator Lights
            SharedVariable wk = (SharedVariable)Prop;
            if (wk.Format[0] == '|')
            {
                Animate = false;
            }
        }
        catch { ;}

        DD.Prop = new SharedProperty[1];
        DD.Prop[0] = Prop;
        DD.Source = Name;
        DD.Animatable = Animate;
        DD.HPoint = null;

        this.DataList.Add(DD);
        // Update sees this flag and resubscribes, so the server learns the new code.
        PublicDataChanged = true;
    }

    /// <summary>
    /// Unbinds one property from a code; the entry goes away when it held the last property, and
    /// only then is a resubscribe flagged. A code found without that property returns without
    /// changes.
    /// </summary>
    public void RemoveData(SharedProperty Prop, string Name)
    {
        int n = 0;

        for (int i = 0; i < DataList.Count; i++)
        {
            if (DataList[i].Source == Name)
            {
                int WhichOne = -1;
                for (int j = 0; j < DataList[i].Prop.Length; j++)
                {
                    if (Prop == DataList[i].Prop[j])
                    {
                        WhichOne = j;
                        break;
                    }
                }

                if (WhichOne == -1)
                {
                    return;
                }

                if (DataList[i].Prop.Length == 1)
                {
                    this.DataList.RemoveAt(i);
                    PublicDataChanged = true;
                    return;
                }

                int c = -1;
                // The property at WhichOne is skipped while copying, e.g. removing index 1 of
                // three keeps the old [0] and [2] as [0] and [1].
                SharedProperty[] wk = new SharedProperty[DataList[i].Prop.Length - 1];

                for (int j = 0; j < DataList[i].Prop.Length; j++)
                {
                    if (j == WhichOne)
                    {
                        continue;
                    }
                    else
                    {
                        c++;
                        wk[c] = DataList[i].Prop[j];
                    }
                }

                DataList[i].Prop = wk;
            }
        }
    }

    public void SetHistoryStream(ARDIHistoryPlayback.HistoryStream Strm)
    {
        this.HStream = Strm;
        // Subscribing again brings every current value, shown against the recorded ones.
        PublicDataChanged = true;
        Unpause();
        Debug.LogWarning("Installing Live History Stream!");

        // Links each entry to the history point that shares one of its properties, so ChangeScan
        // can subtract the recorded value.
        foreach (DynamicData DD in this.DataList)
        {
            foreach (ARDIHistoryPlayback.HistoryPoint HP in Strm.Points)
            {
                foreach (SharedProperty SP in HP.Prop.Prop)
                {
                    for (int i = 0; i < DD.Prop.Length; i++)
                    {
                        if (SP == DD.Prop[i])
                        {
                            DD.HPoint = HP;
                            break;
                        }
                    }

                    if (DD.HPoint != null)
                    {
                        break;
                    }
                }
                if (DD.HPoint != null)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Flags a resubscribe only when a stream was installed, so values arrive again without the
    /// recorded offset.
    /// </summary>
    public void ReleaseHistoryStream()
    {
        PublicDataChanged |= HStream != null;
        this.HStream = null;

        foreach (DynamicData DD in this.DataList)
        {
            DD.HPoint = null;
        }
    }

    /// <summary>
    /// One request cycle; Scanning stays true until the end, so Update never overlaps two scans.
    /// </summary>
    private IEnumerator ChangeScan()
    {
        Scanning = true;
        WWWForm Frm = null;

        string Function = "update?id=" + Subscription;

        // Without an id, a subscribe is posted listing every code, e.g. codes "A1" and "B2" give
        // "A1,B2". CodeLookup.Add throws on a repeated code, which AddData prevents.
        if (Subscription == string.Empty)
        {
            CodeLookup.Clear();
            string Codes = string.Empty;

            foreach (DynamicData DD in this.DataList)
            {
                if (Codes != string.Empty)
                {
                    Codes += ",";
                }
                Codes += DD.Source;
                CodeLookup.Add(DD.Source, DD);
            }

            Function = "subscribe";
            Frm = new WWWForm();
            Frm.AddField("codes", Codes);

            Stat = Status.Disconnected;
            this.Subscribed = false;

            if (AHP == null)
            {
                AHP = this.gameObject.GetComponent<ARDIHistoryPlayback>();
            }
        }
        else
        {
            Stat = Status.Waiting;
        }

        // The same scheme rule as in Unsubscribe applies to the subscription URL.
        string url = ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber + "/" + Function;

        if (url.ToLower().IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        if (Function == "subscribe")
        {
            Debug.Log("Resubscribing To " + url);
        }

        WWW query;

        if (Frm != null)
        {
            query = new UnityEngine.WWW(url, Frm);
        }
        else
        {
            query = new UnityEngine.WWW(url);
        }

        yield return query;

        // A reply that arrives after Pause is discarded without being parsed.
        if (Paused)
        {
            yield break;
        }

        XmlDocument Doc = null;

        try
        {
            if (!string.IsNullOrEmpty(query.error))
            {
                Debug.Log("Error Response: " + query.error);
                throw new Exception(query.error);
            }

            // An error or an unparsable body leaves Doc null and skips the block below.
            Stat = Status.Processing;
            Doc = new XmlDocument();
            Doc.LoadXml(query.text);
        }
        catch
        {
            // As for a failed reply below: the id is dropped and the next scan waits 5 s.
            Doc = null;
            Stat = Status.Error;
            Subscription = string.Empty;
            ScanningTimeout = Time.time + 5;
        }

        if (Paused)
        {
            yield break;
        }

        // Values are applied on the frame after the reply is parsed.
        yield return null;

        if (Doc != null && this.enabled && !Paused)
        {
            try
            {
                // An <id> element, when present, becomes the subscription id, so the following
                // scans call update with it.
                XmlNodeList Lst = Doc.GetElementsByTagName("id");
                if (Lst.Count > 0)
                {
                    Subscription = Lst[0].InnerText;
                    this.Subscribed = true;
                }

                float T = Time.time;
                // Read once so every point in this reply is compared with the same recorded
                // instant.
                DateTime CmpTime = AHP.ComparisonTime;
                bool AnyUpdates = false;

                Lst = Doc.GetElementsByTagName("point");
                foreach (XmlNode N in Lst)
                {
                    string cd = N.Attributes["code"].Value;

                    if (!CodeLookup.ContainsKey(cd))
                    {
                        continue;
                    }

                    DynamicData D = CodeLookup[cd];

                    if (!AnyUpdates)
                    {
                        AnyUpdates = true;
                    }

                    // Three paths: eased when AnimateIncoming is on, a reply has already been
                    // handled and the entry is animatable; direct with no history stream;
                    // otherwise written as the difference from the recorded value.
                    if (AnimateIncoming == true && Interrupted == false && D.Animatable == true)
                    {
                        float tst = 0;
                        if (float.TryParse(N.Attributes["value"].Value, out tst))
                        {
                            float ComparedTo = 0;

                            if (HStream != null && D.HPoint != null)
                            {
                                try
                                {
                                    // Shows the difference from the recording, e.g. live 105
                                    // against recorded 100 gives 5; a failed lookup leaves 0 and
                                    // the raw value is shown.
                                    ComparedTo = (float)D.HPoint.GetValueAt(CmpTime);
                                }
                                catch { ;}
                            }

                            SharedProperty[] wk = D.Prop;

                            // The constructor leaves Prop null when it cannot parse, after writing
                            // the value itself, so nothing is queued.
                            AnimatedProperties AP = new AnimatedProperties(wk, (tst - ComparedTo).ToString(), T);
                            if (AP.Prop != null)
                            {
                                // An ease already running is retargeted from the value shown now
                                // and its clock restarted; the new object is dropped.
                                if (AnimationSet.ContainsKey(cd))
                                {
                                    AnimationSet[cd].FromValue = float.Parse(D.Prop[0].Value);
                                    AnimationSet[cd].ToValue = tst - ComparedTo;
                                    AnimationSet[cd].UpdateTime = Time.time;
                                }
                                else
                                {
                                    AnimationSet.Add(cd, AP);
                                }
                            }
                        }
                        else
                        {
                            // A value that is not numeric marks the code as not animatable from
                            // then on, and the text is written as is.
                            if (D.Animatable == true)
                            {
                                D.Animatable = false;
                            }

                            foreach (SharedProperty SP in D.Prop)
                            {
                                SP.Set(N.Attributes["value"].Value, true);
                            }
                        }
                    }
                    else if (HStream == null)
                    {
                        foreach (SharedProperty SP in D.Prop)
                        {
                            SP.Set(N.Attributes["value"].Value, true);
                        }
                    }
                    else
                    {
                        // With a history stream, animatable codes get the offset value at once
                        // instead of an ease.
                        if (D.Animatable == true)
                        {
                            float tst = 0;
                            if (float.TryParse(N.Attributes["value"].Value, out tst))
                            {
                                float ComparedTo = 0;

                                if (D.HPoint != null)
                                {
                                    try
                                    {
                                        ComparedTo = (float)D.HPoint.GetValueAt(CmpTime);
                                    }
                                    catch { ;}
                                }

                                foreach (SharedProperty SP in D.Prop)
                                {
                                    SP.Set((tst - ComparedTo).ToString(), true);
                                }
                            }
                            else
                            {
                                D.Animatable = false;

                                foreach (SharedProperty SP in D.Prop)
                                {
                                    SP.Set(N.Attributes["value"].Value, true);
                                }
                            }
                        }
                        else
                        {
                            foreach (SharedProperty SP in D.Prop)
                            {
                                SP.Set(N.Attributes["value"].Value, true);
                            }
                        }
                    }
                }

                // Time since the previous reply, fed to the smoothing average.
                float TotalTime = Time.time - LiveTimingStamp;

                if (SmoothUpdates)
                {
                    // For example, intervals of 2, 2, 2, 3 and 6 s give a 3 s ease; the average is
                    // capped at 6 s.
                    LiveTiming[LiveTimingIndex] = TotalTime;
                    float Ttl = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        Ttl += LiveTiming[i];
                    }

                    AnimationTiming = Ttl / 5;

                    if (AnimationTiming > 6)
                    {
                        AnimationTiming = 6;
                    }

                    LiveTimingIndex++;
                    if (LiveTimingIndex > 4)
                    {
                        LiveTimingIndex = 0;
                    }

                    if (SmoothingShutdown != -1 || fps < 25)
                    {
                        // fps is 0 until the first 0.5 s window closes, so the guard is skipped
                        // then.
                        if (fps != 0)
                        {
                            // The first low reading only logs; later ones force 0.25 s eases and
                            // keep the shutdown until 5 s after the last reading below 25.
                            if (SmoothingWarning == false)
                            {
                                SmoothingWarning = true;
                                Debug.Log("Smoothing FPS Warning: " + fps);
                            }
                            else
                            {
                                AnimationTiming = 0.25F;
                                if (fps < 25)
                                {
                                    if (SmoothingShutdown == -1)
                                    {
                                        Debug.LogWarning("Smoothing Disabled to Preserve Frame Rate");
                                    }
                                    SmoothingShutdown = Time.time + 5;
                                }
                                else if (SmoothingShutdown < Time.time)
                                {
                                    SmoothingShutdown = -1;
                                }
                            }
                        }
                    }
                    else if (fps > 25)
                    {
                        // The warning resets only once fps is above 25 and no shutdown is active.
                        SmoothingWarning = false;
                    }
                }

                LiveTimingStamp = Time.time;
                NewDataArrived = true;

                Interrupted = false;

                if (AnyUpdates)
                {
                    refreshes++;
                }
            }
            catch
            {
                Stat = Status.Error;
                Subscription = string.Empty;
                ScanningTimeout = Time.time + 5;
            }
        }

        Scanning = false;
    }

    /// <summary>
    /// Any held id is released first; an empty id makes ChangeScan subscribe with the full code
    /// list.
    /// </summary>
    private void Resubscribe()
    {
        if (Subscription != string.Empty)
        {
            StartCoroutine(Unsubscribe(Subscription));
        }

        Subscription = string.Empty;

        if (this.DataList.Count > 0)
        {
            StartCoroutine(ChangeScan());
        }
    }

    /// <summary>
    /// Runs once per frame: it measures frame rate, resubscribes when flagged, keeps one scan going
    /// and advances eases.
    /// </summary>
    void Update()
    {
        if (NewDataArrived == true)
        {
            GotData = true;
        }

        if (ARDI == null)
        {
            ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        }

        if (Paused)
        {
            return;
        }

        frameCount++;
        dt += Time.deltaTime;
        // Every 0.5 s the rate is taken, e.g. 31 frames in 0.51 s gives about 60.8 fps; the
        // leftover time stays in dt.
        if (dt > 1.0 / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            dt -= 1.0F / updateRate;
        }

        // The flag stays set until ARDI is found and WebServerURL is non-empty, so an early change
        // is not lost.
        if (PublicDataChanged == true && ARDI != null && ARDI.WebServerURL != string.Empty)
        {
            PublicDataChanged = false;
            Debug.Log("Resubscribing...");
            Resubscribe();
        }

        // A new request starts on the first frame after the previous one ends, unless a failure
        // delay is still running.
        if (Scanning == false && this.DataList.Count > 0)
        {
            if (Time.time > ScanningTimeout)
            {
                StartCoroutine(ChangeScan());
            }
        }

        // Finished keys are collected first because the dictionary cannot change while it is being
        // enumerated.
        List<string> Remove = new List<string>();

        if (AnimateIncoming == true)
        {
            float Now = Time.time;

            foreach (KeyValuePair<string, AnimatedProperties> AP in AnimationSet)
            {
                if (AP.Value.UpdateTime == -1)
                {
                    continue;
                }

                // Fraction of the ease done, e.g. 0.5 s into a 2 s window gives 0.25 and shows a
                // quarter of the way; past 1 the final value is written and the ease removed.
                float prc = (Now - AP.Value.UpdateTime) / AnimationTiming;

                if (prc > 1)
                {
                    foreach (SharedProperty SP in AP.Value.Prop)
                    {
                        SP.Set(AP.Value.ToValue.ToString(), true);
                    }
                    Remove.Add(AP.Key);
                }
                else
                {
                    foreach (SharedProperty SP in AP.Value.Prop)
                    {
                        SP.Set(Mathf.Lerp(AP.Value.FromValue, AP.Value.ToValue, prc).ToString(), true);
                    }
                }
            }

            foreach (string Cd in Remove)
            {
                AnimationSet.Remove(Cd);
            }
        }
    }

    /// <summary>
    /// One subscribed code with every property bound to it and its optional history point.
    /// </summary>
    public class DynamicData
    {
        public SharedProperty[] Prop;
        public string Source;
        public ARDIHistoryPlayback.HistoryPoint HPoint;
        /// <summary>
        /// Cleared once the code sends a value that is not numeric; AddData also clears it for "|"
        /// formats.
        /// </summary>
        public bool Animatable = true;
    }

    /// <summary>
    /// One running ease from FromValue to ToValue, started at UpdateTime.
    /// </summary>
    private class AnimatedProperties
    {
        public SharedProperty[] Prop;
        public float FromValue;
        public float ToValue;
        public float UpdateTime;

        /// <summary>
        /// FromValue comes from the first property's numeric value; if either parse fails, Target
        /// is written directly and Prop stays null to tell the caller.
        /// </summary>
        public AnimatedProperties(SharedProperty[] P, string Target, float Tm)
        {
            try
            {
                FromValue = P[0].GetNumeric(false);
                ToValue = float.Parse(Target);
            }
            catch
            {
                foreach (SharedProperty SP in P)
                {
                    SP.Set(Target, true);
                }
                return;
            }
            this.Prop = P;
            this.UpdateTime = Tm;
        }
    }

    /// <summary>
    /// Iddle has the same value as Disconnected.
    /// </summary>
    public enum Status
    {
        Disconnected, Waiting, Processing, Error, Iddle = Disconnected
    }
}
