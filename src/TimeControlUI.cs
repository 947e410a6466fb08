/*
 * Drives a Unity time-control panel for the playback engine (ARDIHistoryPlayback): choosing a data
 * context, picking a date and time on a calendar, setting a span, jumping to a time range,
 * scrubbing, changing speed, and running a side-by-side comparison time. Popups are filled with
 * items whose positions match the switch cases in the click handlers, so item order and handler
 * order must stay in step. Calendar edits change CurrentDate, and CommitTime or JumpTo then push
 * it into the engine. Update polls the engine and the server source every frame to redraw the
 * state labels, buffering overlay, buttons and animator flags. DSS is fetched in Start and read in
 * Update, so Start must run before the first Update.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class TimeControlUI : MonoBehaviour
{
    public GameObject TimeEditor;
    public GameObject CalendarBase;
    public Button TimeSetButton;
    public ARDIHistoryPlayback ARDIPlaybackEngine;
    public GameObject PlaybackControl;
    public Text SpeedIndicator;
    public GameObject RangeControl;
    public GameObject SpeedDisplay;
    public Sprite PlaySprite;
    public Sprite PauseSprite;
    public Image PlayButton;
    DynamicServerSource DSS;
    /// <summary>
    /// Date the calendar editor works on; SubmitYear, SubmitMonth, SetDay and SetTime each rebuild
    /// it from its own fields with one part replaced.
    /// </summary>
    public DateTime CurrentDate;
    /// <summary>
    /// Window length in seconds, used for range fetches, span stepping and span-based playback
    /// speed; DeductSpanTime keeps it at 60 or more.
    /// </summary>
    public float SpanLength;
    public Text TimeText;
    public Text StateText;
    public Text SubStateText;
    public Text SpanTextA;
    public Text SpanTextB;

    public GameObject ProfileButton;
    public GameObject CompareProfileButton;
    /// <summary>
    /// Nonzero once a span has been committed by CommitRange or JumpTo; ShowSpanEditor reads it to
    /// decide whether closing the editor should also leave range mode.
    /// </summary>
    int CommittedSpanLength = 0;

    /// <summary>
    /// One selectable data context; its ID goes to the playback engine, and Host and Port go to the
    /// server source.
    /// </summary>
    class Profile
    {
        public string Name;
        public string Host;
        public int ID;
        public int Port;
    }


    /// <summary>
    /// Kept in insertion order, which is also the order of the context popup items, so a popup
    /// index maps straight to a profile.
    /// </summary>
    List<Profile> Profiles = new List<Profile>();

    /// <summary>
    /// True while the engine is in a non-playback state; Update uses it to show the playback and
    /// range controls once on entering playback and to hide them otherwise.
    /// </summary>
    bool WasOther = true;



   
    public PopupListMenu PopupUI;

    public ToggleSet UISet;

    /// <summary>
    /// The four span entries are added only while the time scroller is visible, and HandleMe checks
    /// the same condition to shift the index back, so both checks must agree at click time.
    /// </summary>
    public void SelectSpeed()
    {
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();
        if (TimeScroller.gameObject.activeSelf)
        {
            PopupUI.Items.Add("Playback in 15 sec.");
            PopupUI.Items.Add("Playback in 30 sec.");
            PopupUI.Items.Add("Playback in 1 min.");
            PopupUI.Items.Add("Playback in 2 mins.");
        }

        PopupUI.Items.Add("0.25x Speed");
        PopupUI.Items.Add("0.5x Speed");
        PopupUI.Items.Add("Normal");
        PopupUI.Items.Add("2x Speed");
        PopupUI.Items.Add("16x Speed");
        PopupUI.Items.Add("64x Speed");
        PopupUI.Items.Add("128x Speed");
        PopupUI.Items.Add("256x Speed");
        PopupUI.Items.Add("512x Speed");
        PopupUI.Items.Add("1024x Speed");

        PopupUI.ClickHandler = new PopupListMenu.HandleClick(HandleMe);

        PopupUI.PopupAt(400, 400, PopupListMenu.AppearOnSide.left, SpeedDisplay, "Select A Speed");
    }


    public void ClearProfiles()
    {
        if (Profiles != null)
            Profiles.Clear();
    }

    /// <summary>
    /// Context A is the primary context: picking it switches the engine's primary context and
    /// reconnects the server source.
    /// </summary>
    public void ChooseContextA()
    {
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();

        foreach (Profile X in Profiles)
        {
            PopupUI.Items.Add(X.Name);
        }

        PopupUI.ClickHandler = new PopupListMenu.HandleClick(ContextSelect);

        PopupUI.PopupAt(800, -200, PopupListMenu.AppearOnSide.left, ProfileButton, "Choose Context");

    }

    /// <summary>
    /// Context B only sets the engine's comparison context and does not touch the server
    /// connection.
    /// </summary>
    public void ChooseContextB()
    {
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();

        foreach (Profile X in Profiles)
        {
            PopupUI.Items.Add(X.Name);
        }

        PopupUI.ClickHandler = new PopupListMenu.HandleClick(ContextSelectB);

        PopupUI.PopupAt(800, -200, PopupListMenu.AppearOnSide.left, CompareProfileButton, "Choose Context");

    }

    /// <summary>
    /// The popup index i selects the profile; s (the item text) is not used.
    /// </summary>
    void ContextSelect(int i, string s)
    {
        string SelectedName = Profiles[i].Name;


        Text t = ProfileButton.GetComponentInChildren<Text>();

        // The button label doubles as the record of the active context, so picking the
        // already-active profile does nothing and causes no reconnect.
        if (t.text != SelectedName + " Data")
        {
            t.text = SelectedName + " Data";
            Debug.LogWarning("Context A Switched To " + SelectedName);

            ARDIPlaybackEngine.SetPrimaryContext(Profiles[i].ID);
            // Fetched here as well as in Start, so a selection made before Start has run still
            // finds the server source.
            if (DSS == null)
                DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();

            // The port is narrowed to short; values above 32767 wrap to negative numbers.
            DSS.ChangeContext(Profiles[i].Host, (short)Profiles[i].Port);

        }

    }

    void ContextSelectB(int i, string s)
    {
        string SelectedName = Profiles[i].Name;


        Text t = CompareProfileButton.GetComponentInChildren<Text>();

        if (t.text != SelectedName + " Data")
        {
            t.text = SelectedName + " Data";
            Debug.LogWarning("Comparison Context A Switched To " + SelectedName);

            ARDIPlaybackEngine.SetComparisonContext(Profiles[i].ID);
        }

    }

    /// <summary>
    /// Host is left unset; ID goes to the engine and Port to the server on selection.
    /// </summary>
    public void AddProfile(string Name, int ID, int Port)
    {
        Profile P = new Profile();
        P.ID = ID;
        P.Name = Name;
        P.Port = Port;
        Profiles.Add(P);
    }

    /// <summary>
    /// With one profile or none there is nothing to switch between, so the context button is
    /// hidden.
    /// </summary>
    public void ProfilesLoaded()
    {
        if (Profiles.Count <= 1)
            ProfileButton.SetActive(false);
    }

 

    /// <summary>
    /// Decodes a SelectSpeed popup index into a playback speed and applies it only if the engine is
    /// in instant or playback mode; in any other mode the click changes nothing.
    /// </summary>
    public  void HandleMe(int i, string code)
    {
        float NewSpeed = 1.0F;

        bool TimeSpan = false;

        // With the scroller visible, indices 0 to 3 are span durations in seconds and the fixed
        // speeds start at 4.
        if (TimeScroller.gameObject.activeSelf)
        {
            float n = 0;
            switch (i)
            {
                case 0:
                    n = 15;
                    break;
                case 1:
                    n = 30;
                    break;
                case 2:
                    n = 60;
                    break;
                case 3:
                    n = 120;
                    break;

            }

            if (n > 0)
            {
                TimeSpan = true;
                // The speed is chosen so the whole span plays in n seconds: a 3600 s span with
                // "Playback in 1 min." gives 3600 / 60 = 60x.
                NewSpeed = SpanLength / n ;
            }
            // Shifts the index so the fixed-speed switch below sees 0 for "0.25x Speed"; after a
            // span pick the value goes negative but is not used.
            i -= 4;
        }

        

        if (!TimeSpan)
        {
            // The non-short-circuit | evaluates both mode comparisons, with the same result as ||;
            // an index outside 0 to 9 leaves the 1.0 default.
            if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.instant | ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.playback)
            {


                switch (i)
                {
                    case 0:
                        NewSpeed = 0.25F;
                        break;
                    case 1:
                        NewSpeed = 0.5F;
                        break;
                    case 2:
                        NewSpeed = 1.0F;
                        break;
                    case 3:
                        NewSpeed = 2;
                        break;
                    case 4:
                        NewSpeed = 16;
                        break;
                    case 5:
                        NewSpeed = 64;
                        break;
                    case 6:
                        NewSpeed = 128;
                        break;
                    case 7:
                        NewSpeed = 256;
                        break;
                    case 8:
                        NewSpeed = 512;
                        break;
                    case 9:
                        NewSpeed = 1024;
                        break;
                }

            }
        }

        // Any pick switches instant mode into playback, so choosing a speed also starts playing.
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.instant | ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.playback)
        {
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.playback;
            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
            PlayButton.sprite = PauseSprite;

            ARDIPlaybackEngine.PlaybackSpeed = NewSpeed;
            ARDIPlaybackEngine.SetPlaybackSpeed(NewSpeed);

            // Large speeds use the shorter "x1024" form; smaller ones read like "16x Speed".
            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
        }

    }

    /// <summary>
    /// Works as a toggle: with no usable range it opens the playback UI set, and otherwise it
    /// clears the range and closes the range panel.
    /// </summary>
    public void RangeButton()
    {
        // MinValue and MaxValue act as "no range" markers, and an empty range (Min equals Max)
        // counts as none too.
        if ((TimeScroller.MinRange == DateTime.MinValue | TimeScroller.MinRange == DateTime.MaxValue) | (TimeScroller.MinRange == TimeScroller.MaxRange))
        {
            UISet.ToggleTo("Playback");
        }
        else
        {
              // Setting both ends to MinValue makes the next call take the first branch.
              TimeScroller.MinRange  = DateTime.MinValue;
             TimeScroller.MaxRange = DateTime.MinValue;

            TimeScroller.gameObject.SetActive(false);
            LocalAnim.SetBool("RangeOpen", false);

        }
    }

    /// <summary>
    /// Toggles the comparison panel, using the animator's ComparisonOpen flag as the record of
    /// whether it is open.
    /// </summary>
    public void CompareButton()
    {

        Animator anim =this.gameObject.GetComponent<Animator>();


        // Closing turns comparison off and, if the historian has been started, refetches the
        // current instant so only primary data is shown.
        if (anim.GetBool("ComparisonOpen") == true)
        {
            anim.SetBool("ComparisonOpen", false);
            SpeedIndicator.text = "Paused";
            ARDIPlaybackEngine.DisableComparison();

            if (ARDIPlaybackEngine.Status != ARDIHistoryPlayback.HistorianStatus.uninitilaised)
            {
                ARDIPlaybackEngine.FetchInstant();
            }

            SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;
        }
        else
        {
            // MinValue marks that no comparison time has been picked, and Update then shows the
            // "SELECT DATE/TIME" prompt.
            ComparisonTime = DateTime.MinValue;
            anim.SetBool("ComparisonOpen", true);
            ComparisonPending = true;
            if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.uninitilaised)
            {
                ComparisonTimeText.text = "SELECT";
                ComparisonTimeSubtitle.text = "DATE/TIME";
            }

        }


    }


    public Text ComparisonTimeText;
    public Text ComparisonTimeSubtitle;
 


    public PopupListMenu PopupList;
    public GameObject YearButton;
    public GameObject MonthButton;

    /// <summary>
    /// Item index 0 is January, so SubmitMonth turns index i into month number i + 1.
    /// </summary>
    public void ShowMonthList()
    {
        PopupList.Items.Clear();
        PopupList.Items.Add("January");
        PopupList.Items.Add("Feburary");
        PopupList.Items.Add("March");
        PopupList.Items.Add("April");
        PopupList.Items.Add("May");
        PopupList.Items.Add("June");
        PopupList.Items.Add("July");
        PopupList.Items.Add("August");
        PopupList.Items.Add("September");
        PopupList.Items.Add("October");
        PopupList.Items.Add("November");
        PopupList.Items.Add("December");
        PopupList.ClickHandler = new PopupListMenu.HandleClick(SubmitMonth);
        PopupList.PopupAt(5, 5, PopupListMenu.AppearOnSide.left, MonthButton, "Select Month");
    }

    /// <summary>
    /// Lists years from the current year down to ten years before it, 11 entries, newest first.
    /// </summary>
    public void ShowYearList()
    {
        PopupList.Items.Clear();
        int y = System.DateTime.Now.Year;

        while (y >= System.DateTime.Now.Year - 10)
        {
            PopupList.Items.Add(y.ToString());
            y--;
        }
        PopupList.ClickHandler = new PopupListMenu.HandleClick(SubmitYear);

        PopupList.PopupAt(5, 5, PopupListMenu.AppearOnSide.left, YearButton, "Select Year");
    }

    /// <summary>
    /// Sets the year from the item text (the index is ignored), pulling the day back where the date
    /// does not exist in that year.
    /// </summary>
    void SubmitYear(int i, string S)
    {
        Debug.Log("Submitting Year " + S);
        Text t = YearButton.GetComponent<Text>();
        t.text = S;
        int DayMove = 0;


        bool Repeat = true;

        // Each failed constructor moves the day back one, for up to four tries (DayMove 0 to 3):
        // 29 February moved into 2023 throws once and settles on the 28th. Any exception,
        // including a failed int.Parse, triggers a retry.
        while (Repeat)
        {
            Repeat = false;
            try
            {
                CurrentDate = new System.DateTime(int.Parse(S), CurrentDate.Month, CurrentDate.Day - DayMove, CurrentDate.Hour, CurrentDate.Minute, 0);
            }
            catch (System.Exception)
            {
                Repeat = true;
                DayMove++;
            }
            if (DayMove > 3)
                break;
        }

        // Still failing after the last try leaves CurrentDate unchanged, and the calendar is not
        // redrawn.
        if (Repeat)
        {
            Debug.LogError("Unable To Process Date!");
            return;
        }

        ShowDate();
    }

    /// <summary>
    /// Keeps the day only if the new month has it: 31 March switched to April becomes 30 April.
    /// </summary>
    void SubmitMonth(int i, string S)
    {

        Text t = MonthButton.GetComponent<Text>();
        t.text = S;

        int Day = Math.Min(CurrentDate.Day, DateTime.DaysInMonth(CurrentDate.Year, i + 1));
        CurrentDate = new System.DateTime(CurrentDate.Year, i + 1, Day, CurrentDate.Hour, CurrentDate.Minute, 0);

        ShowDate();

    }




    /// <summary>
    /// Switches the engine to range mode, which shows averaged data over SpanLength rather than
    /// playing; SpeedUp and SlowDown then step the window instead of changing speed.
    /// </summary>
    public void CommitRange()
    {
        CommittedSpanLength = (int)SpanLength;


        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.range;
        ARDIPlaybackEngine.PlaybackSpeed = 0f;
        // Shows the span text instead of a speed; Update leaves this text in place while the mode
        // is range.
        SpeedIndicator.text = FormatSpan();
        SpeedUpButton.interactable = true;
        SlowDownButton.interactable = true;
        Debug.LogError("Committing Range?");
        ARDIPlaybackEngine.FetchSpan((int)SpanLength, ARDIHistoryPlayback.RangeType.avg);

        SpanEditor.SetActive(false);
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        DMB.DataChanged();
    }

    void Start()
    {
        CurrentDate = System.DateTime.Now;

        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
    }

    /// <summary>
    /// Recomputes every status label each frame: S starts as "LIVE", is replaced by the connection
    /// state, and is then replaced again by whatever the historian status sets.
    /// </summary>
    void Update()
    {
        if (Anim == null)
            Anim = gameObject.GetComponent<Animator>();

        if (BufferAnim == null)
            BufferAnim = BufferOverlay.GetComponent<Animator>();

        // S also acts as a flag further down: a leading '.' means loading, and "LIVE" hides the
        // time scroller.
        string S = "LIVE";

        if (DSS.Stat == DynamicServerSource.Status.Iddle | DSS.Stat == DynamicServerSource.Status.Error)
        {
            S = "NO";
            SubStateText.text = "CONNECTION";

        }

        switch (ARDIPlaybackEngine.Status)
        {
            case ARDIHistoryPlayback.HistorianStatus.requesting:
                S = ".";
                SubStateText.text = "REQUESTING";
                BufferOverlay.SetActive(true);
                BufferAnim.SetBool("Buffering", true);
                break;
            // Downloading leaves SubStateText as the previous frame set it.
            case ARDIHistoryPlayback.HistorianStatus.downloading:
                S = "..";
                BufferOverlay.SetActive(true);
                BufferAnim.SetBool("Buffering", true);
                break;
            case ARDIHistoryPlayback.HistorianStatus.buffering:
                S = "...";
                BufferOverlay.SetActive(true);
                BufferAnim.SetBool("Buffering", true);
                SubStateText.text = "BUFFERING";
                break;
             // The loading states above do not touch WasOther, so the playback controls keep their
             // visibility while data is loading.
             case ARDIHistoryPlayback.HistorianStatus.nodata:
                S = "N/A";
                WasOther = true;
                if (BufferAnim.gameObject.activeSelf) BufferAnim.SetBool("Buffering", false);
                SubStateText.text = "NO DATA";
                break;
            case ARDIHistoryPlayback.HistorianStatus.live:
                WasOther = true;
                if (BufferAnim.gameObject.activeSelf) BufferAnim.SetBool("Buffering", false);
                SubStateText.text = "DATA";
                break;
            case ARDIHistoryPlayback.HistorianStatus.livecomparison:
                WasOther = true;
                if (BufferAnim.gameObject.activeSelf) BufferAnim.SetBool("Buffering", false); 
                SubStateText.text = "DATA";
                break;
            // Shows the engine's view time in place of the state word, with its date underneath.
            case ARDIHistoryPlayback.HistorianStatus.playback:
                S = ARDIPlaybackEngine.CurrentViewTime.ToString("HH:mm:ss");
                // Shows the controls only on the first playback frame after another state, so a
                // user who hides them is not overridden on every frame.
                if (WasOther)
                {
                    PlaybackControl.SetActive(true);
                    this.RangeControl.SetActive(true);
                    WasOther = false;

                }


                SubStateText.text = ARDIPlaybackEngine.CurrentViewTime.ToString("dd/MM/yyyy");
                if (BufferAnim.gameObject.activeSelf) BufferAnim.SetBool("Buffering", false);
                break;
        }


        // Any non-playback state that set WasOther hides both control groups, and activeSelf keeps
        // this from being repeated every frame.
        if (WasOther)
        {
            if (PlaybackControl.activeSelf)
            {
                PlaybackControl.SetActive(false);
                RangeControl.SetActive(false);
            }
        }

        if (ARDIPlaybackEngine.PlaybackSpeed > 0)
        {
            PlayButton.sprite = PauseSprite;
            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
        }
        else
        {
            PlayButton.sprite = PlaySprite;

            // In range mode the indicator keeps the span that CommitRange showed.
            if (ARDIPlaybackEngine.Mode != ARDIHistoryPlayback.HistorianMode.range)
            {
                SpeedUpButton.interactable = false;
                SlowDownButton.interactable = false;
                SpeedIndicator.text = "Paused";
            }
        }

        // While the primary view is loading, the comparison labels mirror its dots and sub-state
        // instead of showing a comparison time.
        if (S[0] == '.')
        {
            ComparisonTimeText.text = S;
            ComparisonTimeSubtitle.text = SubStateText.text;
        }
        else if (ARDIPlaybackEngine.CurrentViewTime != DateTime.MaxValue)
        {
            // ComparisonTime stays MinValue until CommitTime or CompareTo sets it, so until then
            // the user is prompted to pick one.
            if (this.ComparisonTime == DateTime.MinValue)
            {
                ComparisonTimeText.text = "SELECT";
                ComparisonTimeSubtitle.text = "DATE/TIME";
            }
            else
            {
                ComparisonTimeText.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("HH:mm:ss");
                ComparisonTimeSubtitle.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("dd/MM/yyyy");
            }
            // The comparison's own status can override the time just written, with "..." and
            // LOADING or NO DATA.
            switch (ARDIPlaybackEngine.ComparisonStatus)
            {
                case ARDIHistoryPlayback.HistorianStatus.downloading:
                case ARDIHistoryPlayback.HistorianStatus.buffering:
                if (BufferAnim.gameObject.activeSelf)
                    BufferAnim.SetBool("Buffering", true);

                ComparisonTimeText.text = "...";
                ComparisonTimeSubtitle.text = "LOADING";
                break;
			case ARDIHistoryPlayback.HistorianStatus.nodata:
				if (BufferAnim.gameObject.activeSelf)
					BufferAnim.SetBool("Buffering", false);
                
				 ComparisonTimeText.text = "NO";
				ComparisonTimeSubtitle.text = "DATA" ;
                break;
                default:
                if (BufferAnim.gameObject.activeSelf)
                    BufferAnim.SetBool("Buffering", false);

                    break;
            }
        }


        // "LIVE" survives only when the server is connected and the historian status left S
        // untouched (live, livecomparison or uninitialised), and in that state the time scroller
        // is hidden.
        if (S == "LIVE")
        {
            this.TimeScroller.gameObject.SetActive(false);
        }


        if (TimeScroller.gameObject.activeSelf)
        {
            TimeScroller.Current = ARDIPlaybackEngine.CurrentViewTime;
        }

        // The RangeOpen animator flag follows the scroller's visibility, and it is written only
        // when it differs so the animator is not retriggered.
        if (TimeScroller.gameObject.activeSelf)
        {
            if (LocalAnim == null)
                LocalAnim = gameObject.GetComponent<Animator>();

            if (LocalAnim.GetBool("RangeOpen") == false)
                LocalAnim.SetBool("RangeOpen", true);
        }
        else
        {
            if (LocalAnim == null)
                LocalAnim = gameObject.GetComponent<Animator>();

            if (LocalAnim.GetBool("RangeOpen") == true)
                LocalAnim.SetBool("RangeOpen", false);

        }




        // Written only on change, so the Text is not dirtied every frame.
        if (S != StateText.text)
            StateText.text = S;

    }

    Animator Anim;
    Animator BufferAnim;
    public GameObject BufferOverlay;
    Animator LocalAnim;
    void DayClicked()
    {
        Debug.LogWarning("Clicked On Something!");
    }



    public Text SpanTotalLength;


    public GameObject SpanEditor;


    public Button SpeedUpButton;
    public Button SlowDownButton;
    public Slider TimeSlider;

    /// <summary>
    /// Toggles the span editor; closing it before any span was committed calls RangeButton, which
    /// either opens playback or clears the range.
    /// </summary>
    public void ShowSpanEditor()
    {
        SpanEditor.SetActive(!SpanEditor.activeSelf);

  
        if (SpanEditor.activeSelf == false && CommittedSpanLength == 0)
            RangeButton();
    }




    /// <summary>
    /// Turns SpanLength into readable text, with plurals only for counts above 1: 90061 s gives "1
    /// day, 1 hr, 1 min, 1 sec" and 7320 s gives "2 hrs, 2 mins". Zero seconds gives an empty
    /// string.
    /// </summary>
    string FormatSpan()
    {
        string OUT = string.Empty;
        int Seconds = (int)SpanLength;

        // The fractional part of SpanLength is cut off before dividing into days, hours, minutes
        // and seconds.
        int Days = (int)SpanLength / (24 * 60 * 60);

        if (Days > 0)
            OUT = Days + " day";

        if (Days > 1)
            OUT = OUT + "s";

        Seconds -= Days * 24 * 60 * 60;

        int Hours = Seconds / (60 * 60);


        if (Hours > 0)
        {
            if (OUT != string.Empty)
                OUT = OUT + ", ";

            OUT = OUT + Hours + " hr";
        }

        if (Hours > 1)
            OUT = OUT + "s";

        Seconds -= Hours * 60 * 60;
        int Mins = Seconds / (60);

        if (Mins > 0)
        {
            if (OUT != string.Empty)
                OUT = OUT + ", ";

            OUT = OUT + Mins + " min";
        }

        if (Mins > 1)
            OUT = OUT + "s";

        Seconds -= Mins * 60;

        if (Seconds > 0)
        {
            if (OUT != string.Empty)
                OUT = OUT + ", ";

            OUT = OUT + Seconds + " sec";
        }

        if (Seconds > 1)
            OUT = OUT + "s";

        return OUT;



    }

    /// <summary>
    /// t is a whole number of seconds as text; the total has no upper limit, and the new text is
    /// copied to both labels.
    /// </summary>
    public void AddSpanTime(string t)
    {
        int seconds = int.Parse(t);
        SpanLength += seconds;
        SpeedIndicator.text = FormatSpan();

        SpanTotalLength.text = SpeedIndicator.text;
    }

    public void DeductSpanTime(string t)
    {
        int seconds = int.Parse(t);
        SpanLength -= seconds;

        // Deductions stop at a one-minute span: 90 s minus 60 s gives 60, not 30.
        if (SpanLength < 60)
            SpanLength = 60;
        SpeedIndicator.text = FormatSpan();

        SpanTotalLength.text = SpeedIndicator.text;
    }



    /// <summary>
    /// Redraws the calendar for CurrentDate's month: clears every day cell, places each day in its
    /// row and column, colours today and the selected day, and sets the time slider. TimeNow false,
    /// or an active comparison edit, puts the slider at CurrentDate's time instead of the clock's.
    /// </summary>
    void ShowDate(bool TimeNow = true)
    {
        Debug.Log("Preparing Calendar for " + CurrentDate.ToString("dd/MM/yyyy HH:mm"));

        // The first of the month, keeping the current time, gives the weekday that starts the grid
        // and the month shown on the buttons.
        DateTime Start = new DateTime(CurrentDate.Year, CurrentDate.Month, 1, CurrentDate.Hour, CurrentDate.Minute, CurrentDate.Second );

        int NextMonth = CurrentDate.Month + 1;
        int NextMonthYear = CurrentDate.Year;


        if (NextMonth > 12)
        {
            NextMonth = 1;
            NextMonthYear += 1;
        }


        DateTime End = new DateTime(NextMonthYear, NextMonth, 1).AddDays(-1);

        string[] Months = new string[13];
        Months[0] = string.Empty;
         Months[1] = "January";
         Months[2] = "Feburary";
        Months[3] = "March";
        Months[4] = "April";
        Months[5] = "May";
        Months[6] = "June";
        Months[7] = "July";
        Months[8] = "August";
        Months[9] = "September";
        Months[10] = "October";
        Months[11] = "November";
        Months[12] = "December";

        YearButton.GetComponent<Text>().text = Start.Year.ToString();
        MonthButton.GetComponent<Text>().text = Months[Start.Month];

        // Number of days in the month, e.g. 30 for April.
        int Days = DateTime.DaysInMonth(Start.Year, Start.Month);

        // Only the minute is zero-padded: 9:05 shows as "9:05", not "09:05".
        if (Start.Minute < 10)
            TimeText.text = Start.Hour + ":0" + Start.Minute;
        else
            TimeText.text = Start.Hour + ":" + Start.Minute;


        DayOfWeek dw = Start.DayOfWeek;

        // Hides every cell of every row first, so days from a longer earlier month do not stay
        // visible.
        for (int i = 0; i < CalendarBase.transform.childCount; i++)
        {
            Transform C = CalendarBase.transform.GetChild(i);
            for (int k = 0; k < C.childCount; k++)
            {
                C.GetChild(k).gameObject.SetActive(false);
            }
        }




        int StartColumn = 0;


        // The grid starts on Monday: Monday takes the default column 0 and Sunday is column 6.
        switch (dw)
        {
 
            case DayOfWeek.Tuesday:
                StartColumn = 1;
                break;
            case DayOfWeek.Wednesday:
                StartColumn = 2;
                break;
                case DayOfWeek.Thursday:
                StartColumn = 3;
                break;
                case DayOfWeek.Friday:
                StartColumn = 4;
                break;
                case DayOfWeek.Saturday:
                StartColumn = 5;
                break;
                case DayOfWeek.Sunday:
                StartColumn = 6;
                break;
        }

        // Column starts one before the first day's column because the loop increments before
        // placing; a month starting on Wednesday puts day 1 in Column 2, which is cell "CAL3" of
        // "Row1".
        int Column = StartColumn - 1;
        int Row = 1;



        for (int i = 0; i < Days; i++)
        {
            Column++;


            //Months that need a 6th row get their rows spread out
            if (Column >= 7)
            {
                Row++;
                Column = 0;


                // On reaching a sixth row, Row6 is shown and Rows 1 to 5 are moved to even steps
                // from Row1's height toward Row6's, so all six rows end up evenly spaced.
                if (Row == 6)
                {

                    float R5P = 0;
                    float R6P = 0;
                    for (int x = 0; x < CalendarBase.transform.childCount; x++)
                    {
                        Transform row = CalendarBase.transform.GetChild(x);
                        if (row.gameObject.name == "Row1")
                            R5P = row.gameObject.GetComponent<RectTransform>().localPosition.y;
                        if (row.gameObject.name == "Row6")
                        {
                            R6P = row.gameObject.GetComponent<RectTransform>().localPosition.y;
                            row.gameObject.SetActive(true);
                        }
                    }


                    // Dividing by 5 gives the step between six evenly spaced rows; Row1 stays at
                    // R5P and Row5 lands at four steps.
                    float Distance = R6P - R5P;

                    float Increment = Distance / 5;

                    for (int x = 1; x < 6; x++)
                    {
                        for (int y = 0; y < CalendarBase.transform.childCount; y++)
                        {
                            Transform row = CalendarBase.transform.GetChild(y);
                            if (row.gameObject.name == "Row" + x)
                            {

                                row.localPosition = new Vector3(row.localPosition.x, R5P + ((x - 1) * Increment), row.localPosition.z);
                            }
                        }
                    }

                }


            }

            bool F = false;


            // The slider value is seconds since midnight: 14:30 gives 52200.
            if (TimeNow && !ComparisonEditing)
            {
                DateTime d = System.DateTime.Now;
                TimeSlider.value = (float)(d - new DateTime(d.Year, d.Month, d.Day, 0, 0, 0)).TotalSeconds;
            }
            else
            {
                DateTime d = CurrentDate;
                TimeSlider.value = (float)(d - new DateTime(d.Year, d.Month, d.Day, 0, 0, 0)).TotalSeconds;
            }

            DateTime NowD = System.DateTime.Now;


            for (int x = 0; x < CalendarBase.transform.childCount; x++)
            {
                Transform row = CalendarBase.transform.GetChild(x);
                if (row.gameObject.name == "Row" + Row)
                {
                    for (int y = 0; y < row.childCount; y++)
                    {
                        if (row.GetChild(y).gameObject.name == "CAL" + (Column + 1))
                        {

                            Text T = row.GetChild(y).gameObject.GetComponent<Text>();
                            T.text = (i + 1).ToString();
                            // Days below 10 are zero-padded, so day 5 shows as "05".
                            if (T.text.Length == 1) T.text = "0" + (i + 1).ToString();
                            T.gameObject.SetActive(true);
                            F = true;
                            T.color = new Color(0, 0, 0, 0.8f);
                            // Today is red and the selected day is blue; blue is set last, so it
                            // wins when the two are the same day.
                            if (CurrentDate.Year == NowD.Year && CurrentDate.Month == NowD.Month && NowD.Day == i + 1) T.color = new Color(0.8f, 0.1f, 0.1f, 1);

                            if (CurrentDate.Day == i + 1) T.color = new Color(0.1f, 0.1f, 0.8f, 1);
                            DateButton B = T.gameObject.GetComponent<DateButton>();
                            if (B == null) B = T.gameObject.AddComponent<DateButton>();

                            Button Z = T.gameObject.GetComponent<Button>();

                            // The click listener is added only when the Button is first created,
                            // so redrawing the calendar does not stack listeners; TimeControl is
                            // updated on each redraw.
                            if (Z == null)
                            {
                                Z = T.gameObject.AddComponent<Button>();
                                Z.onClick.AddListener(B.SaveThisDate);
                            }

                            B.TimeControl = this;
                        }
                    }

                }
            }
            if (F == false)
                Debug.LogWarning("Unable To Find Row " + Row + " Column " + (Column + 1));
        }
    }

    /// <summary>
    /// S is a day number as text, and it must exist in the current month or the DateTime
    /// constructor throws.
    /// </summary>
    public void SetDay(string S)
    {
        int Day = int.Parse(S);
        CurrentDate = new System.DateTime(CurrentDate.Year, CurrentDate.Month, Day, CurrentDate.Hour, CurrentDate.Minute, 0);
        ShowDate();
    }

    /// <summary>
    /// Changing the time clears the engine's CompareFromName label.
    /// </summary>
    public void SetTime(int Hour, int Minute, int Seconds)
    {
        CurrentDate = new System.DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, Hour, Minute, Seconds);
        this.ARDIPlaybackEngine.CompareFromName = string.Empty;
    }

    /// <summary>
    /// Toggles the main date editor, first moving it back to the spot saved by the comparison
    /// editor if that one has been opened.
    /// </summary>
    public void ShowTimeEditor()
    {
        if (!TimeEditor.activeSelf)
        {
            // Vector3.zero means no position has been saved yet.
            if (TimeEditorBase != Vector3.zero)
                this.TimeEditor.transform.position = TimeEditorBase;

            ShowDate();
            TimeEditor.SetActive(true);
        }
        else
        {
            TimeEditor.SetActive(false);
        }
    }

    /// <summary>
    /// True while the shared editor is choosing a comparison date; CommitTime and ShowDate branch
    /// on it.
    /// </summary>
    bool ComparisonEditing = false;
    /// <summary>
    /// The editor's original position, captured the first time the comparison editor opens.
    /// </summary>
    private Vector3 TimeEditorBase = Vector3.zero;
    /// <summary>
    /// CurrentDate saved before a comparison edit and put back in CommitTime, so picking a
    /// comparison date leaves the main date unchanged.
    /// </summary>
    DateTime ComparisonBase;
    public void ShowTimeEditorForComparison()
    {
        if (!TimeEditor.activeSelf)
        {
            // Captures the position before it is first moved, so each opening starts from the same
            // spot rather than 60 units lower every time.
            if (TimeEditorBase == Vector3.zero)
                TimeEditorBase = TimeEditor.transform.position;

            this.TimeEditor.transform.position = TimeEditorBase;

            ComparisonEditing = true;
            ComparisonBase = CurrentDate;
            ShowDate(false);
            Debug.LogWarning("Editing Comparisong Date");
            TimeEditor.SetActive(true);

            // Moves the comparison editor 60 units below the main editor's position.
            this.TimeEditor.transform.Translate(0, -60, 0);
        }
        else
        {

            ComparisonEditing = false;
            TimeEditor.SetActive(false);
        }
    }

    /// <summary>
    /// Cancelling the editor also turns off the historian, hides the playback and range controls,
    /// and closes the range panel.
    /// </summary>
    public void CancelTimeEditor()
    {
        TimeEditor.SetActive(false);
        ARDIPlaybackEngine.DisableHistorian();

        PlaybackControl.SetActive(false);
        this.RangeControl.SetActive(false);
        Animator Anim = this.gameObject.GetComponent<Animator>();
        Anim.SetBool("RangeOpen", false);

        ComparisonEditing = false;
    }

    /// <summary>
    /// Applies the edited date either as the main cursor or as the comparison start, depending on
    /// ComparisonEditing. Both paths leave the engine paused in instant mode, reset the scroller
    /// and end comparison editing.
    /// </summary>
    public void CommitTime()
    {

        if (!ComparisonEditing)
        {
            TimeEditor.SetActive(false);
            ARDIPlaybackEngine.EnableHistorian();
            ARDIPlaybackEngine.PlaybackSpeed = 0f;
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
            ARDIPlaybackEngine.SetCursor(this.CurrentDate);

            SpeedIndicator.text = "Paused";

            ARDIPlaybackEngine.CompareFromName = string.Empty;

        }
        else
        {
            // The chosen date becomes both the comparison time and the base that MovePointer adds
            // scroll offsets to.
            this.ComparisonTime = this.CurrentDate;
            ComparisonStartPoint = CurrentDate;
            ARDIPlaybackEngine.EnableComparison(1, ComparisonTime);
            ARDIPlaybackEngine.PlaybackSpeed = 0f;
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
            ComparisonTimeText.text = CurrentDate.ToString("dd/MM/yyyy HH:mm");

            // Puts back the main date saved when the comparison editor opened.
            this.CurrentDate = this.ComparisonBase;

            TimeEditor.SetActive(false);
            SpeedIndicator.text = "Paused";

            this.ARDIPlaybackEngine.CompareToName = string.Empty;
        }

        TimeScroller.Reset();



        ComparisonEditing = false;
    }

    public void ShowProfileList()
    {
    }

    public void StartComparison()
    {

    }



    public TimeshiftUI TimeScroller;

    /// <summary>
    /// Scrubs to D: pauses, fetches the instant there and moves the comparison by the same offset
    /// from the scroller's range start. With the range starting at 10:00, a comparison start of
    /// 08:00 and D at 10:15, the comparison goes to 08:15.
    /// </summary>
    public void MovePointer(DateTime D)
    {
        this.CurrentDate = D;
        this.ARDIPlaybackEngine.Pause();
        this.ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
        this.ARDIPlaybackEngine.SetPlaybackSpeed(0);
        this.ARDIPlaybackEngine.CurrentViewTime = D;
        this.ARDIPlaybackEngine.SetComparisonTime(ComparisonStartPoint.AddSeconds((D - TimeScroller.MinRange).TotalSeconds));


        this.ARDIPlaybackEngine.FetchInstant();

        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
    }

    /// <summary>
    /// Toggles play and pause: instant mode starts playback at 1x, and any other mode, range
    /// included, pauses.
    /// </summary>
    public void Play()
    {


        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.instant)
        {
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.playback;
            ARDIPlaybackEngine.PlaybackSpeed = 1f;

            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";

            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
        }
        else
        {
            ARDIPlaybackEngine.Pause();
            SpeedIndicator.text = "Paused";

            SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;

        }



    }

    /// <summary>
    /// In range mode it moves the window one span later and refetches; otherwise it doubles the
    /// speed, for example 16x to 32x.
    /// </summary>
    public void SpeedUp()
    {

        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.range)
        {
            CurrentDate = ARDIPlaybackEngine.CurrentViewTime.AddSeconds(SpanLength);
            ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
            ARDIPlaybackEngine.FetchSpan((int)SpanLength, ARDIHistoryPlayback.RangeType.avg);
        }
        else
        {
            ARDIPlaybackEngine.SetPlaybackSpeed(ARDIPlaybackEngine.PlaybackSpeed * 2f);

            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
        }
    }

    /// <summary>
    /// In range mode it moves the window one span earlier and refetches; otherwise it halves the
    /// speed, for example 16x to 8x.
    /// </summary>
    public void SlowDown()
    {
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.range)
        {
            CurrentDate = ARDIPlaybackEngine.CurrentViewTime.AddSeconds(-SpanLength);
            ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
            ARDIPlaybackEngine.FetchSpan((int)SpanLength, ARDIHistoryPlayback.RangeType.avg);
        }
        else
        {
            ARDIPlaybackEngine.SetPlaybackSpeed(ARDIPlaybackEngine.PlaybackSpeed * 0.5f);

            if (ARDIPlaybackEngine.PlaybackSpeed > 500)
                SpeedIndicator.text = "x" + Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            else
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
        }

    }


    bool ComparisonPending = false;
    /// <summary>
    /// Sets the scroller range and loads the instant at Start, paused; the data display is told to
    /// refresh.
    /// </summary>
    public void JumpTo(DateTime Start, DateTime End)
    {
        CurrentDate = Start;

        // End equal to MinValue means a single instant, so a 60-second window centred on it is
        // used.
        if (End == DateTime.MinValue)
        {
            End = Start.AddSeconds(30);
            Start = Start.AddSeconds(-30);
        }

        // CurrentDate was taken before Start moved, so the view opens at the requested instant
        // (the window centre) rather than at the window's start.
        SpanLength = (float)(End - Start).TotalSeconds;

        // Counts as committed, so closing the span editor later does not leave range mode.
        CommittedSpanLength = (int)SpanLength;


        TimeScroller.MinRange = Start;
        TimeScroller.MaxRange = End;

        // The <b> tags use uGUI rich text to make the time bold before the date.
        SpanTextA.text = "<b>" + TimeScroller.MinRange.ToString("HH:mm") + "</b> " + TimeScroller.MinRange.ToString("dd/MM/yyyy");
        SpanTextB.text = "<b>" + TimeScroller.MaxRange.ToString("HH:mm") + "</b> " + TimeScroller.MaxRange.ToString("dd/MM/yyyy");

        if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.uninitilaised)
            ARDIPlaybackEngine.EnableHistorian();

        ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
        ARDIPlaybackEngine.FetchInstant();
        ARDIPlaybackEngine.PlaybackSpeed = 0F;
        TimeScroller.gameObject.SetActive(true);
        TimeText.text = CurrentDate.ToString();

        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        DMB.DataChanged();
    }

    /// <summary>
    /// Enables comparison for the given window and opens the comparison panel, with the engine
    /// paused in instant mode.
    /// </summary>
    public void CompareTo(DateTime Start, DateTime End)
    {
        // Before the historian has started, the comparison is enabled at the window's midpoint
        // (10:00 to 11:00 gives 10:30); otherwise at its start.
        if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.uninitilaised)
            this.ComparisonTime = Start.AddSeconds((End - Start).TotalSeconds / 2);
        else
            this.ComparisonTime = Start;

        ARDIPlaybackEngine.EnableComparison(1, ComparisonTime);
        ARDIPlaybackEngine.PlaybackSpeed = 0F;
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
        ComparisonTimeText.text = CurrentDate.ToString("dd/MM/yyyy HH:mm");
        this.ComparisonStartPoint = Start;
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;

        // The field ends up as Start whichever time was sent to the engine, and being no longer
        // MinValue it makes Update show comparison times instead of the prompt.
        ComparisonTime = Start;

        Animator Anim = this.gameObject.GetComponent<Animator>();
        Anim.SetBool("ComparisonOpen", true);

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        DMB.DataChanged();
    }

    /// <summary>
    /// MinValue means no comparison time has been chosen.
    /// </summary>
    DateTime ComparisonTime;
    /// <summary>
    /// Base for MovePointer: the comparison time equals this plus D's offset from the scroller's
    /// range start.
    /// </summary>
    DateTime ComparisonStartPoint;


}
