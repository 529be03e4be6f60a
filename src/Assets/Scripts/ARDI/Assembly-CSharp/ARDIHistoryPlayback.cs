/*
 * Replaces the live server feed with recorded historian data and plays it back through the same
 * shared properties. Public entry points (FetchInstant, FetchSpan, SetCursor, Pause,
 * EnableComparison) set a request window and go through RequestWholeRange, RequestAtTime or
 * RequestNextSegment, which start the RequestData coroutine. RequestData posts to the server's
 * gethistorybulk endpoint and hands the reply text to ProcessHistory, which parses it into
 * PrimaryStream a few hundred lines per frame. Update waits for the Loading, AwaitingLoad and
 * BufferingComparison flags to clear, then moves Status to playback, advances CurrentViewTime and
 * pushes values into properties. Comparison mode runs the same pipeline into ComparisonStream at
 * ComparisonBase and writes differences between the two streams instead of raw values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

public class ARDIHistoryPlayback : MonoBehaviour, EscapableAction
{
    /// <summary>
    /// Live data source found on the DataCore object; its DataList order defines the integer codes
    /// the server echoes back, which index DataList and IsDiscrete.
    /// </summary>
    private DynamicServerSource Src;

    private ARDIServer Srv;

    /// <summary>
    /// Drives Update's state machine; live means the historian is off and the live source runs, and
    /// time only advances while this is playback.
    /// </summary>
    public HistorianStatus Status;

    public HistorianMode Mode;

    private HistorianMode LastMode;

    public DataChangeRecorder Recorder;

    private Thread ProcessingThread;

    /// <summary>
    /// Sent as the context form field of primary requests; RequestData turns 0 into 1 before
    /// sending.
    /// </summary>
    private int PrimaryContext;

    private int ComparisonContext;

    private RangeType RType;

    private DateTime RequestStart;

    private DateTime RequestEnd;

    private bool WasComparing;

    private bool CompareAgainstLive;

    private bool Comparison;

    private bool Scanning;

    private DateTime LastFrom;

    private DateTime LastTo;

    /// <summary>
    /// Handles to the running download and parse coroutines, kept so a newer request can stop them
    /// before starting its own.
    /// </summary>
    private Coroutine LoadingRoutine;

    private Coroutine BufferRoutine;

    /// <summary>
    /// True for a fresh request: RequestData sends interp instead of continue and ProcessHistory
    /// clears the stream instead of trimming its tail.
    /// </summary>
    private bool FirstCall;

    private bool FirstCallCmp;

    private HistoryStream ComparisonStream;

    /// <summary>
    /// Set by LoadHistory and cleared by Update once Loading is false, which is where the status
    /// moves from buffering to playback.
    /// </summary>
    private bool AwaitingLoad;

    private bool Loading;

    private bool Updating;

    private bool LoadedEverything;

    private bool MoreFetch;

    /// <summary>
    /// Twice the duration of the last load in seconds; Update scales it by speed to decide how
    /// early to prefetch the next segment.
    /// </summary>
    private float MoreFetchThreshold;

    /// <summary>
    /// False means Update must push values into properties once even when not playing, for example
    /// after a seek or a finished load.
    /// </summary>
    private bool Settled;

    private bool WasRunning;

    private NTFetchParams NTParams;

    private bool NTRefreshing;

    private DateTime CompareRequestStart;

    private DateTime CompareRequestEnd;

    private DateTime CompareBufferStart;

    private DateTime CompareBufferEnd;

    private bool BufferingComparison;

    private Coroutine CompLoading;

    private Coroutine CompBuffering;

    /// <summary>
    /// Maps a point's SourceID to its index in ComparisonStream.Points; rebuilt by
    /// ProcessComparison and read by HistoryStream.Compare.
    /// </summary>
    private Dictionary<int, int> ComparisonMap;

    private Dictionary<int, int> HistoryMap;

    private bool NonTrivialComparisionInit;

    public HistorianStatus ComparisonStatus = HistorianStatus.waiting;

    /// <summary>
    /// Length in seconds of each segment fetched during playback; grown by SetPlaybackSpeed,
    /// RequestNextSegment and Update.
    /// </summary>
    private int SampleWidth = 60;

    [HideInInspector]
    public string CompareToName = string.Empty;

    [HideInInspector]
    public string CompareFromName = string.Empty;

    /// <summary>
    /// Span of data held in PrimaryStream, in local time; setting it to MinValue or MaxValue makes
    /// the equality check in RequestWholeRange fail so the next fetch goes to the server.
    /// </summary>
    private DateTime BufferStart = DateTime.MinValue;

    private DateTime BufferEnd = DateTime.MinValue;

    /// <summary>
    /// Time on the comparison side; SetCursor and Update shift it by the same amount as
    /// CurrentViewTime so the gap between the two stays fixed.
    /// </summary>
    private DateTime ComparisonBase = DateTime.MinValue;

    private float ComparisonDistance = 600f;

    private float DataSplit = -1f;

    /// <summary>
    /// Parallel to Src.DataList; true for any source whose text lacks measurement, whose values are
    /// then kept as strings.
    /// </summary>
    private List<bool> IsDiscrete = new List<bool>();

    private string HistoryContent = string.Empty;

    private HistoryStream PrimaryStream = new HistoryStream();

    private bool ComparisonLoaded = true;

    /// <summary>
    /// Local playback cursor; converted to UTC before lookups because parsed stamps are built from
    /// a UTC epoch.
    /// </summary>
    public DateTime CurrentViewTime = DateTime.Now;

    [HideInInspector]
    public float PlaybackSpeed = 1f;

    private float LoadStartTime = -1f;

    private float TimeBuffer = 4f;

    private List<ComparisonRenderer> Comparitors = new List<ComparisonRenderer>();

    private string NTHistoryContent = string.Empty;

    private string ComparisonContent = string.Empty;

    private List<NonTrivialComparison> NTComparisonList = new List<NonTrivialComparison>();

    /// <summary>
    /// Called through EscapableAction; returns to live data unless already live or in nodata, then
    /// removes itself from the escape list in both cases.
    /// </summary>
    public void Escaped()
    {
        if (this.Status != HistorianStatus.live && this.Status != HistorianStatus.nodata)
        {
            this.DisableHistorian();
        }
        Escapable.RemoveEscapable(this);
    }

    /// <summary>
    /// Resetting BufferEnd to MinValue and BufferStart to MaxValue makes the buffered range
    /// impossible to match, so FetchInstant issues a new server request for the new context.
    /// </summary>
    public void SetPrimaryContext(int i)
    {
        if (i != this.PrimaryContext)
        {
            this.PrimaryContext = i;
            this.BufferEnd = DateTime.MinValue;
            this.BufferStart = DateTime.MaxValue;
            if (this.Status != HistorianStatus.live && this.Status != HistorianStatus.livecomparison)
            {
                this.PlaybackSpeed = 0f;
                this.FetchInstant();
            }
        }
    }

    /// <summary>
    /// Switching comparison context keeps CompareAgainstLive true once set or while the historian
    /// is live, and resets the comparison buffer so new data is fetched.
    /// </summary>
    public void SetComparisonContext(int i)
    {
        if (i != this.ComparisonContext)
        {
            this.ComparisonContext = i;
            // A comparison that was never given a time starts at the present.
            if (this.ComparisonBase == DateTime.MinValue)
            {
                this.ComparisonBase = DateTime.Now;
            }

            if (this.CompareAgainstLive || this.Status == HistorianStatus.live || this.Status == HistorianStatus.livecomparison)
            {
                this.CompareAgainstLive = true;
            } else {
                this.CompareAgainstLive = false;
            }

            this.CompareBufferEnd = DateTime.MinValue;
            this.CompareBufferStart = DateTime.MaxValue;
            if (this.Status != HistorianStatus.live)
            {
                if (this.ComparisonStream != null)
                {
                    this.PlaybackSpeed = 0f;
                    this.FetchInstant();
                }
            } else if (this.ComparisonContext != 1 && this.ComparisonBase == DateTime.MinValue)
            {
                this.SetComparisonTime(DateTime.Now);
            }

            // Either starts comparison at ComparisonBase or, if already comparing, refetches both
            // streams at the cursor.
            this.PlaybackSpeed = 0f;
            if (this.Comparing == false)
            {
                this.EnableComparison(i, this.ComparisonBase);
            } else {
                this.FetchInstant();
            }
        }
    }

    /// <summary>
    /// Components are cached from the DataCore object; RequestData and the other fetch paths read
    /// Srv and Src, so Start has to have run first.
    /// </summary>
    private void Start()
    {
        this.Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
        this.Srv = DataCore.GetCore().GetComponent<ARDIServer>();
    }

    /// <summary>
    /// Builds source text to current value text for every primary point; a point whose lookup or
    /// insert throws, for example a repeated source key, is left out. GetValueAt moves each point's
    /// NextIndex forward as a side effect.
    /// </summary>
    public Dictionary<string, string> GetSnapshot()
    {
        Dictionary<string, string> Snapshot = new Dictionary<string, string>();
        foreach (HistoryPoint historyPoint in this.PrimaryStream.Points)
        {
            try
            {
                Snapshot.Add(historyPoint.Prop.Source, historyPoint.GetValueAt(this.CurrentViewTime.ToUniversalTime()).ToString());
            }
            catch
            {
            }
        }

        return Snapshot;
    }

    /// <summary>
    /// Leaves live mode only if currently live; Warmup pauses the live source so history values are
    /// not overwritten.
    /// </summary>
    public void EnableHistorian()
    {
        if (this.Status == HistorianStatus.live)
        {
            this.Warmup();
            this.Status = HistorianStatus.waiting;
        }
    }

    /// <summary>
    /// Returns to live only if not already live, and unpauses the live source.
    /// </summary>
    public void DisableHistorian()
    {
        if (this.Status != HistorianStatus.live)
        {
            this.Status = HistorianStatus.live;
            this.Cooldown();
        }
    }

    /// <summary>
    /// Only acts when a processing thread is still running: restores live data before the thread is
    /// aborted.
    /// </summary>
    private void OnDestroy()
    {
        if (this.ProcessingThread != null && this.ProcessingThread.IsAlive)
        {
            this.Status = HistorianStatus.live;
            this.Cooldown();
            this.ProcessingThread.Abort();
            this.ProcessingThread = null;
        }
    }

    private void Warmup()
    {
        Debug.Log("Warming Up Historian...");
        this.Src.Pause();
        InteractionSystem Interactions = DataCore.GetCore().GetComponent<InteractionSystem>();
        // Preload on the interaction system is set to zero while history plays.
        Interactions.Preload = 0f;
        Debug.LogWarning("Live Data Is Suspended During Historian Playback");
        this.Status = HistorianStatus.waiting;
    }

    private void Cooldown()
    {
        Debug.Log("Stopping History Playback");
        this.Src.Unpause();
    }

    /// <summary>
    /// Always ends with speed 0 and instant mode. Above normal speed the buffer ahead was sized for
    /// fast playback, so running downloads and parsing are stopped and an instant fetch at the
    /// current cursor replaces them.
    /// </summary>
    public void Pause()
    {
        this.Mode = HistorianMode.instant;
        if (this.PlaybackSpeed > 1f)
        {
            this.PlaybackSpeed = 0f;
            this.Status = HistorianStatus.requesting;
            if (this.Loading || this.Updating)
            {
                this.StopAllCoroutines();
                if (this.ProcessingThread != null)
                {
                    this.ProcessingThread.Abort();
                    this.ProcessingThread = null;
                }
            }

            // Clearing BufferStart keeps the request from matching the buffered range, so
            // RequestWholeRange goes to the server.
            this.BufferStart = DateTime.MinValue;
            this.RequestStart = this.CurrentViewTime;
            this.RequestEnd = this.CurrentViewTime;
            this.RequestWholeRange();
        }
        this.PlaybackSpeed = 0f;
    }

    private void RangeChanged()
    {
        Debug.Log("Range Has Changed");
    }

    /// <summary>
    /// Requests an aggregate over Offset seconds from the cursor; for example Offset 3600 with
    /// RangeType.max asks for the maximum of each point over the next hour.
    /// </summary>
    public void FetchSpan(int Offset, RangeType RT)
    {
        this.BufferStart = DateTime.MinValue;
        this.Mode = HistorianMode.range;
        this.RequestStart = this.CurrentViewTime;
        this.RequestEnd = this.CurrentViewTime.AddSeconds(Offset);
        this.RType = RT;
        this.FetchData();
    }

    /// <summary>
    /// Once a whole recorded snapshot is loaded, everything is already in memory, so values are
    /// only reapplied at the cursor.
    /// </summary>
    public void FetchInstant()
    {
        if (this.LoadedEverything)
        {
            this.PrimaryStream.Playback(this.CurrentViewTime);
            return;
        }

        this.Mode = HistorianMode.instant;
        this.RequestStart = this.CurrentViewTime;
        this.RequestEnd = this.CurrentViewTime;
        this.FetchData();
    }

    private void FetchData()
    {
        this.RequestWholeRange();
    }

    /// <summary>
    /// Three paths: if the request equals the buffered range, only comparison data is refetched (or
    /// renderers are cancelled after comparison was turned off); when comparing against live, the
    /// primary stream is emptied and only comparison data is fetched; otherwise the primary stream
    /// is cleared and refetched, with comparison data alongside if enabled.
    /// </summary>
    private void RequestWholeRange()
    {
        if (this.RequestStart == this.BufferStart && this.RequestEnd == this.BufferEnd)
        {
            if (this.Comparison)
            {
                if (this.ComparisonStream != null)
                {
                    this.ComparisonStream = null;
                }

                this.CompareRequestStart = this.ComparisonBase;
                // The comparison window has the same length as the primary one but starts at
                // ComparisonBase; a 60 s request with ComparisonBase at 09:00 gives 09:00 to
                // 09:01.
                this.CompareRequestEnd = this.ComparisonBase.AddSeconds((this.RequestEnd - this.RequestStart).TotalSeconds);
                if (this.CompLoading != null)
                {
                    this.StopCoroutine(this.CompLoading);
                }

                if (this.CompBuffering != null)
                {
                    this.StopCoroutine(this.CompBuffering);
                }

                this.CompLoading = null;
                this.CompBuffering = null;
                this.Status = HistorianStatus.requesting;
                this.CompLoading = this.StartCoroutine(this.RequestComparisonData());
                this.WasComparing = true;
                return;
            }

            if (this.WasComparing)
            {
                foreach (ComparisonRenderer comparisonRenderer in this.Comparitors)
                {
                    comparisonRenderer.Ren.RenderCancel();
                }
                return;
            }

            return;
        }

        if (this.Comparison && this.CompareAgainstLive)
        {
            // Against live, current values come from the live source, so the primary stream stays
            // empty and only the comparison download runs.
            this.PrimaryStream = new HistoryStream();
            if (this.Comparison)
            {
                this.CompareRequestStart = this.ComparisonBase;
                this.CompareRequestEnd = this.ComparisonBase.AddSeconds((this.RequestEnd - this.RequestStart).TotalSeconds);
                if (this.CompLoading != null)
                {
                    this.StopCoroutine(this.CompLoading);
                }

                if (this.CompBuffering != null)
                {
                    this.StopCoroutine(this.CompBuffering);
                }

                this.CompLoading = null;
                this.CompBuffering = null;
                this.FirstCallCmp = true;
                this.CompLoading = this.StartCoroutine(this.RequestComparisonData());
            }
            return;
        }

        // Fresh request: both first-call flags make the parsers clear rather than extend their
        // streams, and SampleWidth returns to 60 s.
        this.FirstCall = true;
        this.PrimaryStream.Clear();
        if (this.ComparisonStream != null)
        {
            this.ComparisonStream = null;
        }

        this.FirstCall = true;
        this.FirstCallCmp = true;
        this.SampleWidth = 60;
        Debug.Log("New Request for a Range: Going Into Buffering State");
        this.Status = HistorianStatus.requesting;
        Debug.Log("New Request for a Range: Going Into Buffering for " + this.RequestEnd.Subtract(this.RequestStart).TotalSeconds + "s");
        // In playback mode a long range is cut to its first SampleWidth seconds; a 600 s request
        // becomes 60 s and MoreFetch is set so the rest is loaded later in segments.
        if (this.Mode == HistorianMode.playback && this.RequestEnd.Subtract(this.RequestStart).TotalSeconds > this.SampleWidth)
        {
            this.RequestEnd = this.RequestStart.AddSeconds(this.SampleWidth);
            Debug.Log("Resizing Initial Data Grab - " + this.RequestStart.ToString() + " - " + this.RequestEnd.ToString());
            Debug.Log("Flagging For Buffered Data Loading...");
            this.MoreFetch = true;
        }

        Debug.Log("Sending Data Request...");
        // Any earlier download or parse is stopped so only one response writes into HistoryContent
        // and PrimaryStream.
        if (this.LoadingRoutine != null)
        {
            this.StopCoroutine(this.LoadingRoutine);
        }

        if (this.BufferRoutine != null)
        {
            this.StopCoroutine(this.BufferRoutine);
        }

        this.LoadingRoutine = null;
        this.BufferRoutine = null;
        this.LoadingRoutine = this.StartCoroutine(this.RequestData());
        if (this.Comparison)
        {
            this.CompareRequestStart = this.ComparisonBase;
            this.CompareRequestEnd = this.ComparisonBase.AddSeconds((this.RequestEnd - this.RequestStart).TotalSeconds);
            if (this.CompLoading != null)
            {
                this.StopCoroutine(this.CompLoading);
            }

            if (this.CompBuffering != null)
            {
                this.StopCoroutine(this.CompBuffering);
            }

            this.CompLoading = null;
            this.CompBuffering = null;
            this.CompLoading = this.StartCoroutine(this.RequestComparisonData());
        }
    }

    [HideInInspector]
    public DateTime ComparisonTime
    {
        get { return this.ComparisonBase; }
    }

    /// <summary>
    /// Extends the buffer forward from BufferEnd during playback. FirstCall false makes RequestData
    /// send continue and ProcessHistory trim the tail instead of clearing.
    /// </summary>
    private void RequestNextSegment()
    {
        this.Updating = true;
        this.RequestStart = this.BufferEnd;
        this.FirstCall = false;
        // Each segment covers at least ten times the integer speed; at speed 8 a 60 s width grows
        // to 80 s, while speeds below 1 truncate to 0 and leave the width unchanged.
        if (this.SampleWidth < 10 * (int)this.PlaybackSpeed)
        {
            this.SampleWidth = (10 * (int)this.PlaybackSpeed);
        }

        this.RequestEnd = this.BufferEnd.AddSeconds(this.SampleWidth);
        Debug.Log("Requesting " + this.SampleWidth + " seconds of data!");
        Debug.Log("Sending Update Request...");
        if (this.LoadingRoutine != null)
        {
            this.StopCoroutine(this.LoadingRoutine);
        }

        if (this.BufferRoutine != null)
        {
            this.StopCoroutine(this.BufferRoutine);
        }

        this.LoadingRoutine = null;
        this.BufferRoutine = null;
        this.LoadingRoutine = this.StartCoroutine(this.RequestData());
        if (this.Comparison)
        {
            this.CompareRequestStart = this.ComparisonBase;
            this.CompareRequestEnd = this.CompareRequestStart.AddSeconds((this.RequestEnd - this.RequestStart).TotalSeconds);
            if (this.CompLoading != null)
            {
                this.StopCoroutine(this.CompLoading);
            }

            if (this.CompBuffering != null)
            {
                this.StopCoroutine(this.CompBuffering);
            }

            this.CompLoading = null;
            this.CompBuffering = null;
            this.CompLoading = this.StartCoroutine(this.RequestComparisonData());
        }
    }

    /// <summary>
    /// Refetches a SampleWidth window starting at CV; used by SetCursor when the cursor leaves the
    /// requested window, and it restarts both the primary and comparison downloads.
    /// </summary>
    private void RequestAtTime(DateTime CV)
    {
        this.Updating = true;
        this.RequestStart = CV;
        this.RequestEnd = CV.AddSeconds(this.SampleWidth);
        if (this.Status == HistorianStatus.waiting)
        {
            Debug.LogError("Moving from Waiting into Requesting State");
            this.Status = HistorianStatus.requesting;
        }

        this.MoreFetch = false;
        if (this.RequestEnd.Subtract(this.RequestStart).TotalSeconds > this.SampleWidth)
        {
            this.RequestEnd = this.RequestStart.AddSeconds(this.SampleWidth);
            Debug.Log("Resizing Resync Data Grab - " + this.RequestStart.ToString() + " - " + this.RequestEnd.ToString());
            this.MoreFetch = true;
        }

        Debug.Log("Sending Update Request...");
        if (this.LoadingRoutine != null)
        {
            this.StopCoroutine(this.LoadingRoutine);
        }

        if (this.BufferRoutine != null)
        {
            this.StopCoroutine(this.BufferRoutine);
        }

        this.BufferRoutine = null;
        this.LoadingRoutine = this.StartCoroutine(this.RequestData());
        if (this.Comparison)
        {
            this.CompareRequestStart = this.ComparisonBase;
            this.CompareRequestEnd = this.ComparisonBase.AddSeconds((this.RequestEnd - this.RequestStart).TotalSeconds);
            if (this.CompLoading != null)
            {
                this.StopCoroutine(this.CompLoading);
            }

            if (this.CompBuffering != null)
            {
                this.StopCoroutine(this.CompBuffering);
            }

            this.CompBuffering = null;
            this.CompLoading = this.StartCoroutine(this.RequestComparisonData());
        }
    }

    /// <summary>
    /// Coroutine that posts one history request for RequestStart to RequestEnd and, on success,
    /// hands the text to LoadHistory. ClearOld first drops values already played past, so the
    /// stream does not grow during long playback.
    /// </summary>
    private IEnumerator RequestData()
    {
        this.Scanning = true;
        WWWForm Frm = null;
        this.LoadStartTime = Time.time;
        this.PrimaryStream.ClearOld();
        string url = this.Srv.WebURL + "/api/gethistorybulk";
        if (url.ToLower().IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        string Codes = string.Empty;
        StringBuilder SB = new StringBuilder();
        this.IsDiscrete = new List<bool>();
        // Point codes are the DataList sources joined with underscores, in DataList order, and
        // IsDiscrete is rebuilt in the same order so a reply's code can index both.
        foreach (DynamicServerSource.DynamicData dynamicData in this.Src.DataList)
        {
            if (SB.Length > 0)
            {
                SB.Append("_");
            }

            SB.Append(dynamicData.Source);
            bool Discrete = false;
            if (!dynamicData.Source.Contains("measurement"))
            {
                Discrete = true;
            }

            this.IsDiscrete.Add(Discrete);
        }

        Codes = SB.ToString();
        if (this.PrimaryContext == 0)
        {
            this.PrimaryContext = 1;
        }

        // Times are sent in UTC with second precision, for example a local 10:00:00 in a zone one
        // hour ahead of UTC becomes 09:00:00.
        DateTime RS = this.RequestStart.ToUniversalTime();
        DateTime RE = this.RequestEnd.ToUniversalTime();
        Frm = new WWWForm();
        Frm.AddField("points", Codes);
        Frm.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("format", "tdle");
        Frm.AddField("context", this.PrimaryContext);
        // Function and grain depend on the mode: instant uses interp with grain -1, range uses
        // avg, min or max with grain -1, playback uses grain -30, and any follow-up segment uses
        // continue unless the mode is range.
        string Function = "interp";
        this.DataSplit = -1f;
        if (this.Mode == HistorianMode.instant)
        {
            Function = "interp";
            this.RequestEnd = this.RequestStart;
        }

        if (!this.FirstCall)
        {
            Function = "continue";
        }

        int Grain = (int)(this.RequestEnd - this.RequestStart).TotalSeconds;
        Grain = -30;
        if (this.Mode == HistorianMode.instant)
        {
            Grain = -1;
        }

        if (this.Mode == HistorianMode.range)
        {
            Function = "avg";
            if (this.RType == RangeType.min)
            {
                Function = "min";
            }

            if (this.RType == RangeType.max)
            {
                Function = "max";
            }

            Grain = -1;
        }

        Frm.AddField("function", Function);
        Frm.AddField("grain", Grain);
        Debug.Log("Requesting History: " + url + "?function=" + Function + "&grain=" + Grain.ToString() + "&start=" + RS.ToString("yyyy-MM-dd HH:mm:ss") + "&end=" + RE.ToString("yyyy-MM-dd HH:mm:ss") + "&format=tdle");

        WWW query;
        if (Frm != null)
        {
            query = new WWW(url, Frm);
        } else {
            query = new WWW(url);
        }

        this.LoadingRoutine = null;
        float Tm = Time.time;
        yield return query;
        Debug.Log("Total Query Time: " + (Time.time - Tm));
        // During playback the status stays playback so the cursor keeps moving while the next
        // segment downloads.
        if (this.Status != HistorianStatus.playback)
        {
            this.Status = HistorianStatus.downloading;
        }

        try
        {
            // A transport error leaves the stream as it was and sets nodata.
            if (!string.IsNullOrEmpty(query.error))
            {
                Debug.Log("Error Response: " + query.error);
                this.Status = HistorianStatus.nodata;
            }
            else
            {
                Debug.Log("Loading History...");
                this.HistoryContent = query.text;
                // The buffer only widens here: BufferStart moves earlier or is set when unset, and
                // BufferEnd only moves later.
                if (this.RequestStart < this.BufferStart || this.BufferStart == DateTime.MinValue)
                {
                    this.BufferStart = this.RequestStart;
                }

                if (this.RequestEnd > this.BufferEnd)
                {
                    this.BufferEnd = this.RequestEnd;
                }

                this.LoadHistory(RS, RE);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
        this.Scanning = false;
    }

    /// <summary>
    /// Marks the load as in progress so Update waits, stops any processing thread, and starts
    /// parsing HistoryContent as a coroutine.
    /// </summary>
    private void LoadHistory(DateTime St, DateTime En)
    {
        this.Loading = true;
        this.AwaitingLoad = true;
        if (this.ProcessingThread != null)
        {
            this.ProcessingThread.Abort();
            this.ProcessingThread = null;
        }

        this.LoadingRoutine = null;
        // Outside playback the status becomes buffering; during playback it is left alone so
        // playback continues.
        if (this.Status != HistorianStatus.playback)
        {
            this.Status = HistorianStatus.buffering;
        }

        this.BufferRoutine = this.StartCoroutine(this.ProcessHistory(St, En));
    }

    /// <summary>
    /// Coroutine that parses HistoryContent into PrimaryStream, spreading the work over frames,
    /// then sets the buffer bounds, notifies the recorder and releases the load flags.
    /// </summary>
    private IEnumerator ProcessHistory(DateTime St, DateTime En)
    {
        StringReader Rdr = null;
        Dictionary<string, int> Lookup = null;
        Debug.Log("Processing Started Between " + St.ToString() + " and " + En.ToString());
        float PTime = Time.time;
        // A fresh request empties the stream; a continuation removes values stamped after St so
        // the new segment appends in time order without overlap.
        if (this.FirstCall)
        {
            this.PrimaryStream.Clear();
        }
        else
        {
            this.PrimaryStream.TrimEnd(St);
        }

        yield return null;
        DynamicServerSource DSS = this.gameObject.GetComponent<DynamicServerSource>();
        // The DynamicServerSource on this object is told to stop using a history stream before the
        // primary stream is rebuilt.
        DSS.ReleaseHistoryStream(false);
        try
        {
            Rdr = new StringReader(this.HistoryContent);
            if (this.PrimaryStream == null)
            {
                this.PrimaryStream = new HistoryStream();
                Debug.Log("Reset History Data.");
            }

            // Outside playback status, and in instant mode, points start from an empty list;
            // during playback existing points are kept so continuation values can be appended to
            // them.
            if (this.PrimaryStream.Points == null || this.Status != HistorianStatus.playback)
            {
                this.PrimaryStream.Points = new List<HistoryPoint>();
                Debug.Log("Reset History Points");
            }

            if (this.Mode == HistorianMode.instant)
            {
                this.PrimaryStream.Points = new List<HistoryPoint>();
            }

            // Lookup maps each existing point's SourceID, as text, to its list index, so reply
            // lines whose code text matches extend that point.
            Lookup = new Dictionary<string, int>();
            if (this.PrimaryStream != null)
            {
                int Index = 0;
                foreach (HistoryPoint historyPoint in this.PrimaryStream.Points)
                {
                    Lookup.Add(historyPoint.SourceID.ToString(), Index);
                    Index++;
                }
            }

            // With no points left, the parse counts as a first call, so LoadNonTrivialData runs at
            // the end.
            if (this.PrimaryStream.Points.Count == 0)
            {
                this.FirstCall = true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed To Process History - " + ex.Message + " / " + ex.StackTrace);
            this.ProcessingThread = null;
            this.Loading = false;
            this.HistoryContent = string.Empty;
            this.Updating = false;
            this.Settled = true;
            Rdr = null;
        }
        yield return null;

        // Lines parsed per frame before yielding; after the first yield it is rescaled towards a
        // 0.03 s frame, then nudged by 25 per frame. With a 0.015 s frame the first rescale gives
        // 251 times 2, which is 502.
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
                    // A line such as 60,3,1.5 means a stamp 60 seconds after the Unix epoch,
                    // DataList index 3 and value text 1.5; lines with fewer than three fields are
                    // skipped.
                    string[] bits = Line.Split(',');
                    if (bits.Length < 3)
                    {
                        Line = Rdr.ReadLine();
                    } else {
                        //  0  =  date
                        //  1  =  code
                        //  2+ =  data
                        bool Good = false;
                        // Fields after the code are joined back with commas, so a value that
                        // contains commas survives the split.
                        string Val = bits[2];
                        for (int f = 3; f < bits.Length; f++)
                        {
                            Val = Val + "," + bits[f];
                        }

                        int ValueID = int.Parse(bits[1]);
                        // If the stamp does not parse, Good stays false and the value is neither
                        // used to create a point nor appended.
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
                        try
                        {
                            // Discrete sources keep text; others are parsed as float and fall back
                            // to text; a code outside IsDiscrete leaves HV null and the line is
                            // dropped.
                            if (this.IsDiscrete[ValueID])
                            {
                                HV = new HistoryPoint.HistoryValueString(DT, Val);
                            } else {
                                try
                                {
                                    float a = float.Parse(Val);
                                    HV = new HistoryPoint.HistoryValueFloat(DT, a);
                                }
                                catch
                                {
                                    HV = new HistoryPoint.HistoryValueString(DT, Val);
                                }
                            }
                        }
                        catch
                        {
                            HV = null;
                        }
                        if (HV != null)
                        {
                            // A code seen for the first time gets a new HistoryPoint bound to its
                            // DataList entry, added only if its first stamp was good.
                            if (!Lookup.ContainsKey(bits[1]))
                            {
                                HistoryPoint historyPoint = new HistoryPoint();
                                historyPoint.Prop = this.Src.DataList[ValueID];
                                historyPoint.Values = new List<HistoryPoint.HistoryValue>();
                                try
                                {
                                    if (Good)
                                    {
                                        historyPoint.Values.Add(HV);
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + ex2.Message + " - " + ex2.StackTrace + ")");
                                    Good= false;
                                }
                                if (Good)
                                {
                                    historyPoint.SourceID = ValueID;
                                    this.PrimaryStream.Points.Add(historyPoint);
                                    Lookup[bits[1]] = this.PrimaryStream.Points.Count - 1;
                                }
                            } else {
                                HistoryPoint historyPoint = this.PrimaryStream.Points[Lookup[bits[1]]];
                                // For a known point, a value is appended only if its stamp is not
                                // earlier than the last stored one, keeping Values time-ordered;
                                // AddPoint then drops repeats.
                                if (historyPoint.Values.Count != 0 && Good && DT >= historyPoint.Values[historyPoint.Values.Count - 1].Stamp)
                                {
                                    try
                                    {
                                        this.PrimaryStream.Points[Lookup[bits[1]]].AddPoint(HV);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        Line = Rdr.ReadLine();
                        lcount++;
                        if (lcount > AdaptiveThreshold)
                        {
                            // Yields once the per-frame line budget is spent, so a large reply
                            // does not freeze the frame.
                            yield return null;
                            if (AdaptiveThreshold == 251)
                            {
                                float aTarg = ((TargetTimeMax - TargetTimeMin) / 2.0f) / Time.deltaTime;
                                AdaptiveThreshold = (int)(AdaptiveThreshold * aTarg);
                                Debug.Log("Initial Adaptive Threshold = " + AdaptiveThreshold);
                            }
                            if (Time.deltaTime < TargetTimeMin)
                            {
                                AdaptiveThreshold += 25;
                            }
                            // Slow frames lower the budget by 25 but never below 100 lines.
                            if (Time.deltaTime > (TargetTimeMax))
                            {
                                AdaptiveThreshold -= 25;
                                if (AdaptiveThreshold < 100)
                                {
                                    AdaptiveThreshold = 100;
                                }
                            }
                            lcount = 0;
                        }
                    }
                }
            }
        }
        if (this.Recorder != null)
        {
            this.Recorder.NewHistoryAvailable(this.PrimaryStream);
        }
        Debug.Log("Processing Complete - Total Time " + (Time.time - PTime).ToString() + " / " + AdaptiveThreshold);

        // Also calls Restart on every point it checks, so playback lookups scan from the first
        // value of the new data.
        this.CheckForMissingHistory();
        // Buffer bounds are reset to the requested window; during playback BufferStart is pulled
        // back to the cursor if the window started after it.
        this.BufferStart = this.RequestStart;
        if (this.Status == HistorianStatus.playback)
        {
            if (this.BufferStart > this.CurrentViewTime)
            {
                this.BufferStart = this.CurrentViewTime;
            }
        }

        this.BufferEnd = this.RequestEnd;
        this.ProcessingThread = null;
        this.BufferRoutine = null;
        this.HistoryContent = string.Empty;
        this.ProcessingThread = null;
        // On a first call the comparison renderers are bound to the freshly built points.
        if (this.FirstCall)
        {
            this.LoadNonTrivialData();
        }

        this.FirstCall = false;
        float TTime = Time.time - this.LoadStartTime;
        Debug.Log("Total Request Time: " + TTime);
        // When a comparison download is still in progress the load flags stay set;
        // ProcessComparison clears them once both primary coroutine handles are null.
        if (!this.Comparison || !this.BufferingComparison)
        {
            this.Settled = false;
            this.Updating = false;
            this.Loading = false;
            // When paused, values at the cursor are applied once now that the data is in.
            if (this.PlaybackSpeed == 0f)
            {
                this.PrimaryStream.Playback(this.CurrentViewTime);
            }
        }
    }

    /// <summary>
    /// Downloads a recorded history file or URL and parses it only if there was no error.
    /// </summary>
    private IEnumerator FetchHistorySnapshot(string Pth)
    {
        WWW www = new WWW(Pth);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
            this.StartCoroutine(this.BufferHistorySnapshot(www.text));
    }

    /// <summary>
    /// Loads a whole recording at once: lines are date text, source text and value, the source text
    /// is matched against DataList sources rather than by index, and parsing runs in one frame
    /// until the first empty line.
    /// </summary>
    public IEnumerator BufferHistorySnapshot(string S)
    {
        Dictionary<string, int> DynamicDataLookup = new Dictionary<string, int>();
        Dictionary<string, int> HistoryPointLookup = new Dictionary<string, int>();
        DynamicServerSource DSS = this.gameObject.GetComponent<DynamicServerSource>();
        DSS.ReleaseHistoryStream(false);
        if (this.PrimaryStream == null)
        {
            this.PrimaryStream = new HistoryStream();
        }

        this.PrimaryStream.Points = new List<HistoryPoint>();
        int Index = -1;
        foreach (DynamicServerSource.DynamicData dynamicData in DSS.DataList)
        {
            Index++;
            DynamicDataLookup.Add(dynamicData.Source, Index);
        }

        DateTime Earliest = DateTime.MaxValue;
        DateTime Latest = DateTime.MinValue;
        StringReader Rdr = new StringReader(S);
        string Ln = Rdr.ReadLine();
        while (Ln != null)
        {
            string[] bits = Ln.Split(',');
            if (Ln == string.Empty)
                break;
            if (bits.Length < 3)
            {
                Ln = Rdr.ReadLine();
            } else {
            string Val = bits[2];
            for (int i = 3; i < bits.Length; i++)
            {
                Val = Val + "," + bits[i];
            }

            int PointIndex = -1;
            if (!HistoryPointLookup.ContainsKey(bits[1]))
            {
                if (DynamicDataLookup.ContainsKey(bits[1]))
                {
                    DynamicServerSource.DynamicData Data = DSS.DataList[DynamicDataLookup[bits[1]]];
                    HistoryPoint historyPoint = new HistoryPoint();
                    historyPoint.Prop = Data;
                    // SourceID here is the point's position in the list, not a DataList index.
                    historyPoint.SourceID = this.PrimaryStream.Points.Count;
                    historyPoint.Values = new List<HistoryPoint.HistoryValue>();
                    this.PrimaryStream.Points.Add(historyPoint);
                    HistoryPointLookup.Add(bits[1], this.PrimaryStream.Points.Count - 1);
                    PointIndex = this.PrimaryStream.Points.Count - 1;
                }
            } else {
                PointIndex = HistoryPointLookup[bits[1]];
            }

            if (PointIndex != -1)
            {
                DateTime Stamp = DateTime.Parse(bits[0]);
                // Values are stored as base HistoryValue in UTC, which neither interpolates nor
                // counts as numeric, so Animate steps from each value to the next.
                this.PrimaryStream.Points[HistoryPointLookup[bits[1]]].AddPoint(new HistoryPoint.HistoryValue(Stamp.ToUniversalTime(), Val));
                if (Stamp < Earliest)
                {
                    Earliest = Stamp;
                }

                if (Stamp > Latest)
                {
                    Latest = Stamp;
                }
            }
            Ln = Rdr.ReadLine();
            }
        }
        yield return 0;
        this.BufferStart = Earliest;
        if (this.Status == HistorianStatus.playback)
        {
            if (this.BufferStart > this.CurrentViewTime)
            {
                this.BufferStart = this.CurrentViewTime;
            }
        }

        this.BufferEnd = Latest;
        this.ProcessingThread = null;
        this.BufferRoutine = null;
        this.HistoryContent = string.Empty;
        this.ProcessingThread = null;
        this.FirstCall = false;
        // The cursor jumps to the earliest stamp and LoadedEverything makes later FetchInstant
        // calls replay from memory without any server request.
        this.CurrentViewTime = Earliest;
        if (!this.Comparison || !this.BufferingComparison)
        {
            this.Settled = false;
            this.Updating = false;
            this.Loading = false;
            if (this.PlaybackSpeed == 0f)
            {
                this.PrimaryStream.Playback(this.CurrentViewTime);
            }
        }

        this.Status = HistorianStatus.playback;
        this.Mode = HistorianMode.instant;
        this.BufferStart = Earliest;
        this.BufferEnd = Latest;
        this.LoadedEverything = true;
    }

    public void LoadRecordedHistory(string Path)
    {
        this.StartCoroutine(this.FetchHistorySnapshot(Path));
    }

    /// <summary>
    /// For each DataList entry, looks for a point whose first property is the same object as the
    /// entry's first property and logs a warning listing entries with no point or no values.
    /// </summary>
    private void CheckForMissingHistory()
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (DynamicServerSource.DynamicData dynamicData in this.Src.DataList)
        {
            bool Found = false;
            foreach (HistoryPoint historyPoint in this.PrimaryStream.Points)
            {
                if (historyPoint.Prop.Prop[0] == dynamicData.Prop[0])
                {
                    historyPoint.Restart();
                    if (historyPoint.Values.Count > 0)
                    {
                        Found = true;
                        break;
                    }

                    Debug.LogWarning("History Points for " + dynamicData.Prop[0].gameObject.name + "." + dynamicData.Prop[0].Name + " Present, But Empty");
                }
            }

            if (!Found)
            {
                stringBuilder.Append("," + dynamicData.Prop[0].gameObject.name + "." + dynamicData.Prop[0].Name);
            }
        }

        string Missing = stringBuilder.ToString();
        if (Missing != string.Empty)
        {
            // Substring(1) drops the leading comma added before each name.
            Debug.LogWarning("History Not Fetched For " + Missing.Substring(1));
        }
    }

    /// <summary>
    /// Widens SampleWidth to 30 seconds of data per unit of speed but never shrinks it; speed 4
    /// gives 120 s if the width was smaller.
    /// </summary>
    public void SetPlaybackSpeed(float spd)
    {
        this.PlaybackSpeed = spd;
        float Width = 30f * spd;
        if (this.SampleWidth < Width)
        {
            this.SampleWidth = (int)Width;
        }
    }

    public bool Comparing
    {
        get { return this.Comparison; }
    }

    /// <summary>
    /// From live, comparison runs against live data: the live source keeps running and the
    /// historical stream is installed into it later. Otherwise live data stays paused.
    /// ComparisonDistance is the cursor's offset from Spot in seconds.
    /// </summary>
    public void EnableComparison(int Context, DateTime Spot)
    {
        Debug.LogWarning("Beginning Comparison");
        if (this.Status == HistorianStatus.live || this.Status == HistorianStatus.livecomparison)
        {
            this.CompareAgainstLive = true;
            this.CompareToName = "Earlier";
            this.Src.Unpause();
        } else {
            this.Src.Pause();
            this.CompareAgainstLive = false;
        }
        this.Comparison = true;
        this.ComparisonContext = Context;
        this.ComparisonBase = Spot;
        this.CompareRequestStart = Spot;
        this.CompareRequestEnd = Spot;
        this.ComparisonDistance = (float)(this.CurrentViewTime - Spot).TotalSeconds;
        this.FetchInstant();
        DisplayModeBase DisplayModes = DataCore.GetCore().GetComponent<DisplayModeBase>();
        DisplayModes.Differential = true;
    }

    /// <summary>
    /// Turns off differential display; if comparing against live the status goes back to live and
    /// the live source drops the comparison stream, otherwise primary data at the cursor is
    /// refetched.
    /// </summary>
    public void DisableComparison()
    {
        Debug.LogWarning("Disabling Comparison!");
        this.Comparison = false;
        this.ComparisonStream = null;
        this.ComparisonStatus = HistorianStatus.waiting;
        if (this.CompareAgainstLive)
        {
            this.Status = HistorianStatus.live;
            this.Src.ReleaseHistoryStream(true);
        }
        if (this.Status != HistorianStatus.live)
        {
            this.FetchInstant();
        }

        DisplayModeBase DisplayModes = DataCore.GetCore().GetComponent<DisplayModeBase>();
        DisplayModes.Differential = false;
    }

    /// <summary>
    /// Moves the cursor and shifts ComparisonBase by the same number of seconds, so a +30 s seek
    /// moves both sides by 30 s. Inside the requested window only lookup indexes are reset; outside
    /// it, or with ForceReload, a new fetch starts at the cursor.
    /// </summary>
    public void SetCursor(DateTime Tm, bool ForceReload = false)
    {
        float Shift = (float)(Tm - this.CurrentViewTime).TotalSeconds;
        this.CurrentViewTime = Tm;
        if (this.Comparison)
        {
            this.ComparisonBase = this.ComparisonBase.AddSeconds(Shift);
        }

        if (!ForceReload && this.CurrentViewTime >= this.RequestStart && this.CurrentViewTime <= this.RequestEnd)
        {
            if (this.ComparisonStream == null)
            {
                // Resync resets each point's forward-only index, which is needed when the cursor
                // moves backwards.
                this.PrimaryStream.Resync(this.CurrentViewTime);
            } else {
                this.PrimaryStream.Resync(this.CurrentViewTime);
                this.ComparisonStream.Resync(this.ComparisonBase);
                // Writes comparison-minus-current differences into properties, then gives each
                // renderer that has both points the two raw values as text; renderer errors are
                // swallowed.
                this.PrimaryStream.Compare(this.CurrentViewTime, this.ComparisonBase, ref this.ComparisonStream, ref this.ComparisonMap);
                if (this.Comparitors.Count > 0)
                {
                    try
                    {
                        foreach (ComparisonRenderer comparisonRenderer in this.Comparitors)
                        {
                            if (comparisonRenderer.A != null && comparisonRenderer.B != null)
                            {
                                comparisonRenderer.Ren.RenderPreview(comparisonRenderer.A.GetValueAt(this.CurrentViewTime).ToString(), comparisonRenderer.B.GetValueAt(this.ComparisonBase).ToString());
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        else
        {
            Debug.Log("  Time is outside our frame....");
            this.FirstCall = true;
            this.FirstCallCmp = true;
            this.Status = HistorianStatus.requesting;
            this.RequestAtTime(this.CurrentViewTime);
        }
    }

    /// <summary>
    /// Runs once per frame: applies speed defaults on a mode change, finishes pending loads,
    /// advances playback and prefetches, or applies values once when paused.
    /// </summary>
    private void Update()
    {
        if (this.Mode != this.LastMode)
        {
            if (this.Mode == HistorianMode.instant)
            {
                this.PlaybackSpeed = 0f;
            }

            if (this.Mode == HistorianMode.playback && this.PlaybackSpeed == 0f)
            {
                this.PlaybackSpeed = 1f;
            }

            if (this.Mode == HistorianMode.range)
            {
                this.PlaybackSpeed = 0f;
            }
        }
        this.LastMode = this.Mode;
        if (!this.Comparison && this.BufferingComparison)
        {
            this.BufferingComparison = false;
        }

        // A load has finished parsing; it is finalised only when no comparison parse is still
        // running.
        if (this.AwaitingLoad && !this.Loading)
        {
            if (!this.BufferingComparison)
            {
                if (this.Status != HistorianStatus.playback)
                {
                    this.CurrentViewTime = this.RequestStart;
                }

                // Width is 30 s per unit of speed (30 s when paused), raised to cover 1.5 times
                // what the last load time would play; a 4 s load at speed 10 gives 60 s, below the
                // 300 s width, so 300 stays.
                float Width = 30f * this.PlaybackSpeed;
                if (this.PlaybackSpeed == 0f)
                {
                    Width = 30f;
                }

                float FinalWidth = Width;
                if (FinalWidth < Width)
                {
                    FinalWidth = Width;
                }

                this.SampleWidth = (int)FinalWidth;
                float LoadTime = Time.time - this.LoadStartTime;
                float LoadWidth = LoadTime * this.PlaybackSpeed * 1.5f;
                if (LoadWidth > this.SampleWidth)
                {
                    this.SampleWidth = (int)LoadWidth;
                }

                if (this.PlaybackSpeed != 0f)
                {
                    Debug.Log("Final Sample Rate - " + this.SampleWidth + " ( " + this.SampleWidth / this.PlaybackSpeed + "s Worth )");
                }

                this.MoreFetch = true;
                // Prefetch lead is based on twice the last load time; see FetchPoint below.
                this.MoreFetchThreshold = LoadTime * 2f;
                // An empty stream after a load means the server had nothing for the window, so the
                // status becomes nodata.
                if (this.PrimaryStream.Points.Count == 0)
                {
                    Debug.LogError("No Data Available For Query");
                    this.Status = HistorianStatus.nodata;
                }
                else
                {
                    if (this.Status == HistorianStatus.buffering)
                    {
                        this.SetCursor(this.CurrentViewTime, false);
                    }
                    if (this.Comparison && this.CompareAgainstLive)
                    {
                        this.Status = HistorianStatus.livecomparison;
                    }
                    else
                    {
                        this.Status = HistorianStatus.playback;
                    }
                }
                this.Settled = false;
                this.AwaitingLoad = false;
            }
            else
            {
                Debug.LogWarning("Still Loading Comparison Data?");
            }
            if (this.PrimaryStream.Points.Count > 0 && !this.BufferingComparison)
            {
                if (this.Comparison && this.CompareAgainstLive)
                {
                    this.Status = HistorianStatus.livecomparison;
                }
                else
                {
                    this.Status = HistorianStatus.playback;
                }
            }
        }
        if (this.Mode == HistorianMode.playback && this.Status == HistorianStatus.playback)
        {
            // A frame longer than 0.1 s advances the cursor by nothing, so a hitch does not jump
            // playback forward.
            float Delta = Time.deltaTime;
            if (Delta > 0.1f)
            {
                Delta = 0f;
            }

            this.CurrentViewTime = this.CurrentViewTime.AddSeconds(Delta * this.PlaybackSpeed);
            if (this.Comparison)
            {
                this.ComparisonBase = this.ComparisonBase.AddSeconds(Delta * this.PlaybackSpeed);
            }
            // Past the buffered data, playback stops in buffering status and the next request
            // starts at BufferEnd.
            if (this.CurrentViewTime > this.BufferEnd)
            {
                if (this.Status != HistorianStatus.buffering)
                {
                    Debug.LogError("Exceeded Buffer End: Going Into Buffering State");
                    this.RequestStart = this.BufferEnd;
                    this.Status = HistorianStatus.buffering;
                }
            }
            else if (!this.Comparison)
            {
                this.PrimaryStream.Playback(this.CurrentViewTime);
            }
            else if (this.ComparisonStream != null)
            {
                this.PrimaryStream.Compare(this.CurrentViewTime, this.ComparisonBase, ref this.ComparisonStream, ref this.ComparisonMap);
                if (this.Comparitors.Count > 0)
                {
                    foreach (ComparisonRenderer comparisonRenderer in this.Comparitors)
                    {
                        if (comparisonRenderer.A != null && comparisonRenderer.B != null)
                        {
                            comparisonRenderer.Ren.RenderPreview(comparisonRenderer.A.GetValueAt(this.CurrentViewTime).ToString(), comparisonRenderer.B.GetValueAt(this.ComparisonBase).ToString());
                        }
                    }
                }
            }
            else
            {
                Debug.Log("Comparison Stream Not Ready Yet");
            }
            // Prefetches ahead of BufferEnd by MoreFetchThreshold times speed times 2; a 1.5 s
            // load gives threshold 3, so at speed 2 the next segment is requested 12 s before the
            // buffer runs out.
            DateTime FetchPoint = this.BufferEnd.AddSeconds(-(this.MoreFetchThreshold * this.PlaybackSpeed) * 2.0);
            if (this.CurrentViewTime > FetchPoint && !this.Loading && !this.Updating)
            {
                this.RequestNextSegment();
            }
            if (this.Comparison)
            {
                this.UpdateNonTrivialComparisons();
            }
            this.Settled = true;
        }
        else if (!this.Settled)
        {
            if (!this.Comparison)
            {
                this.PrimaryStream.Playback(this.CurrentViewTime);
            } else if (this.ComparisonStream != null)
            {
                this.PrimaryStream.Compare(this.CurrentViewTime, this.ComparisonBase, ref this.ComparisonStream, ref this.ComparisonMap);
                if (this.Comparitors.Count > 0)
                {
                    foreach (ComparisonRenderer comparisonRenderer in this.Comparitors)
                    {
                        if (comparisonRenderer.A != null && comparisonRenderer.B != null)
                        {
                            comparisonRenderer.Ren.RenderPreview(comparisonRenderer.A.GetValueAt(this.CurrentViewTime).ToString(), comparisonRenderer.B.GetValueAt(this.ComparisonBase).ToString());
                        }
                    }
                }
            }
            else
            {
                Debug.Log("Comparison Stream Not Ready Yet");
            }
            this.Settled = true;
        }
        // Right and left bracket keys double or halve the speed directly, bypassing
        // SetPlaybackSpeed.
        if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            this.PlaybackSpeed *= 2f;
        }

        if (Input.GetKeyDown(KeyCode.LeftBracket))
        {
            this.PlaybackSpeed /= 2f;
        }
    }

    public void SetComparisonTime(DateTime Dt)
    {
        this.ComparisonBase = Dt;
    }

    public DateTime CurrentComparisonTime
    {
        get { return this.ComparisonBase; }
    }

    /// <summary>
    /// A renderer starts with no bound points; LoadNonTrivialData sets A and B after the next load.
    /// </summary>
    public void RegisterComparisonRenderer(IComparisonRenderer Ren)
    {
        ComparisonRenderer comparisonRenderer = new ComparisonRenderer();
        comparisonRenderer.Ren = Ren;
        this.Comparitors.Add(comparisonRenderer);
    }

    /// <summary>
    /// Static helpers find the playback component on the DataCore object, so one must be attached
    /// there.
    /// </summary>
    public static void RegisterComparitor(IComparisonRenderer Ren)
    {
        DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().RegisterComparisonRenderer(Ren);
    }

    public static void UnregisterComparitor(IComparisonRenderer Ren)
    {
        DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().UnregisterComparisonRenderer(Ren);
    }

    /// <summary>
    /// Removes every entry for the renderer; stepping i back after RemoveAt keeps the next entry
    /// from being skipped.
    /// </summary>
    public void UnregisterComparisonRenderer(IComparisonRenderer Ren)
    {
        for (int i = 0; i < this.Comparitors.Count; i++)
        {
            if (this.Comparitors[i].Ren == Ren)
            {
                this.Comparitors.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Binds each renderer's A and B to the primary and comparison points that carry its
    /// ComparisonProperty; if a point has several matches the last one wins, and with either stream
    /// null all bindings are cleared.
    /// </summary>
    private void LoadNonTrivialData()
    {
        if (this.PrimaryStream == null || this.ComparisonStream == null)
        {
            foreach (ComparisonRenderer comparisonRenderer in this.Comparitors)
            {
                comparisonRenderer.A = null;
                comparisonRenderer.B = null;
            }
            return;
        }
        foreach (ComparisonRenderer comparisonRenderer in this.Comparitors)
        {
            comparisonRenderer.A = null;
            comparisonRenderer.B = null;
            SharedProperty comparisonProperty = comparisonRenderer.Ren.ComparisonProperty;
            foreach (HistoryPoint historyPoint in this.PrimaryStream.Points)
            {
                foreach (SharedProperty sharedProperty in historyPoint.Prop.Prop)
                {
                    if (sharedProperty == comparisonProperty)
                    {
                        comparisonRenderer.A = historyPoint;
                    }
                }
            }
            foreach (HistoryPoint historyPoint in this.ComparisonStream.Points)
            {
                foreach (SharedProperty sharedProperty in historyPoint.Prop.Prop)
                {
                    if (sharedProperty == comparisonProperty)
                    {
                        comparisonRenderer.B = historyPoint;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parameters go through the NTParams field because the coroutine is started by name;
    /// RequestNTData copies them at its start.
    /// </summary>
    private void FetchNonTrivialHistory(int[] Properties, DateTime From, DateTime To)
    {
        Debug.Log("Fetching Non-Trivial History");
        this.NTParams = new NTFetchParams();
        this.NTParams.From = From;
        this.NTParams.To = To;
        this.NTParams.Properties = Properties;

        this.StartCoroutine("RequestNTData", null);
    }

    /// <summary>
    /// Requests the given DataList indexes over From to To through the host and port form of the
    /// server address; dates are sent as given, not converted to UTC.
    /// </summary>
    private IEnumerator RequestNTData()
    {
        NTFetchParams Params = this.NTParams;
        this.Scanning = true;
        WWWForm Frm = null;
        string url = this.Srv.WebServerURL + ":" + this.Srv.WebPortNumber + "/api/gethistorybulk";
        if (url.ToLower().IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        string Codes = string.Empty;
        foreach (int Index in Params.Properties)
        {
            if (Codes != string.Empty)
            {
                Codes += "_";
            }
            Codes += this.Src.DataList[Index].Source;
        }
        Frm = new WWWForm();
        Frm.AddField("points", Codes);
        Frm.AddField("start", Params.From.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("end", Params.To.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("format", "tdle");
        Frm.AddField("context", this.PrimaryContext);

        Debug.Log("There are " + Params.Properties.Length + " Codes In The History Request");
        Debug.Log(Codes);
        // Grain grows with span: over one day 60, over ten days 3200; up to a day no grain field
        // is sent.
        float Grain = 1f;
        float Seconds = (float)(Params.To - Params.From).TotalSeconds;
        if (Seconds > 86400f)
        {
            Grain = 60f;
        }

        if (Seconds > 864000f)
        {
            Grain = 3200f;
        }

        if (Grain > 1f)
        {
            Frm.AddField("grain", Grain.ToString());
        }

        Debug.Log("Requesting Non-Trivial Historian Data On " + url);
        WWW query;
        if (Frm != null)
        {
            query = new WWW(url, Frm);
        } else {
            query = new WWW(url);
        }

        yield return query;
        try
        {
            if (!string.IsNullOrEmpty(query.error))
            {
                Debug.Log("Error Response: " + query.error);
            }
            else
            {
                this.LoadNTHistory(query.text);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + " / " + ex.StackTrace);
        }
        this.Scanning = false;
    }

    private void LoadNTHistory(string Txt)
    {
    }

    private void CleanupNonTrivial()
    {
    }

    /// <summary>
    /// Returns at once while a refresh is in progress; otherwise only logs.
    /// </summary>
    private void RefreshNonTrivial()
    {
        if (this.NTRefreshing)
        {
            return;
        }
        Debug.Log("Non Trivial Reload Not Required");
    }

    /// <summary>
    /// Comparison counterpart of RequestData for CompareRequestStart to CompareRequestEnd in
    /// ComparisonContext. BufferingComparison stays true until ProcessComparison ends, which holds
    /// Update from finishing the primary load.
    /// </summary>
    private IEnumerator RequestComparisonData()
    {
        this.ComparisonStatus = HistorianStatus.requesting;
        this.BufferingComparison = true;
        this.Scanning = true;
        WWWForm Frm = null;
        this.ComparisonLoaded = false;
        Debug.Log("Loading Comparison Data from ARDI");
        // An existing comparison stream drops values already played; otherwise a new stream is
        // made.
        if (this.ComparisonStream != null)
        {
            this.ComparisonStream.ClearOld();
        }
        else
        {
            this.ComparisonStream = new HistoryStream();
        }
        string url = this.Srv.WebURL + "/api/gethistorybulk";
        if (url.ToLower().IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        this.IsDiscrete = new List<bool>();
        string Codes = string.Empty;
        StringBuilder SB = new StringBuilder();
        foreach (DynamicServerSource.DynamicData dynamicData in this.Src.DataList)
        {
            if (SB.Length > 0)
            {
                SB.Append("_");
            }

            bool Discrete = false;
            if (!dynamicData.Source.Contains("measurement"))
            {
                Discrete = true;
            }

            this.IsDiscrete.Add(Discrete);
            SB.Append(dynamicData.Source);
        }

        Codes = SB.ToString();
        if (this.ComparisonContext == 0)
        {
            this.ComparisonContext = 1;
        }

        DateTime RS = this.CompareRequestStart.ToUniversalTime();
        DateTime RE = this.CompareRequestEnd.ToUniversalTime();
        Frm = new WWWForm();
        Frm.AddField("points", Codes);
        Frm.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("format", "tdle");
        Frm.AddField("context", this.ComparisonContext);
        string Function = "interp";
        this.DataSplit = -1f;
        // Grain comes from the primary window: under 30 s it is 1, otherwise -30, with -1 for
        // instant and range; unlike primary segments this request never sends continue.
        int Grain = (int)(this.RequestEnd - this.RequestStart).TotalSeconds;
        if (Grain < 30)
        {
            Grain = 1;
        }
        else
        {
            Grain = -30;
        }

        if (this.Mode == HistorianMode.instant)
        {
            Grain = -1;
        }

        if (this.Mode == HistorianMode.range)
        {
            Function = "avg";
            if (this.RType == RangeType.min)
            {
                Function = "min";
            }

            if (this.RType == RangeType.max)
            {
                Function = "max";
            }

            Grain = -1;
        }

        Frm.AddField("function", Function);
        Frm.AddField("grain", Grain);
        Debug.Log("Request Content: " + Frm.ToString());
        Debug.Log("There are " + this.Src.DataList.Count + " Codes In The Comparison History Request");
        Debug.Log("Loaded Codes: " + Codes);
        Debug.Log("Requesting Comparison Historian Data On " + url + "...");
        WWW query = new WWW(url, Frm);
        yield return query;
        try
        {
            if (!string.IsNullOrEmpty(query.error))
            {
                Debug.Log("Error Response: " + query.error);
            }
            else
            {
                this.ComparisonContent = query.text;
                Debug.Log("Comparison Content: " + this.ComparisonContent);
                this.LoadComparison(RS, RE);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
        this.Scanning = false;
        this.CompLoading = null;
    }

    /// <summary>
    /// Sets Status, not ComparisonStatus, to requesting, then parses the reply as a coroutine.
    /// </summary>
    private void LoadComparison(DateTime StartTime, DateTime EndTime)
    {
        this.Status = HistorianStatus.requesting;
        this.CompBuffering = this.StartCoroutine(this.ProcessComparison(StartTime, EndTime));
    }

    /// <summary>
    /// Parses ComparisonContent into ComparisonStream 150 lines per frame with the same line format
    /// as ProcessHistory, then builds ComparisonMap, sets the statuses and either installs the
    /// stream into the live source or releases it.
    /// </summary>
    private IEnumerator ProcessComparison(DateTime St, DateTime En)
    {
        this.ComparisonStatus = HistorianStatus.buffering;
        StringReader Rdr = null;
        Dictionary<string, int> Lookup = null;
        this.WasComparing = true;
        // First comparison call clears the stream; later ones trim values after St.
        if (this.FirstCallCmp)
        {
            this.ComparisonStream.Clear();
        } else {
            this.ComparisonStream.TrimEnd(St);
        }
        Debug.Log("Beginning Comparison Processing...");
        float Tm = Time.time;
        try
        {
            Rdr = new StringReader(this.ComparisonContent);
            if (this.ComparisonStream == null)
            {
                this.ComparisonStream = new HistoryStream();
            }

            // As in ProcessHistory, points are kept only while the status is playback.
            if (this.ComparisonStream.Points == null || this.Status != HistorianStatus.playback)
            {
                this.ComparisonStream.Points = new List<HistoryPoint>();
            }

            Lookup = new Dictionary<string, int>();
            if (this.ComparisonStream != null)
            {
                int Index = 0;
                Debug.Log("Adding Points to Stream");
                foreach (HistoryPoint historyPoint in this.ComparisonStream.Points)
                {
                    Lookup.Add(historyPoint.SourceID.ToString(), Index);
                    Index++;
                }
            }
        } catch (Exception ex)
        {
            Debug.LogError("Failed To Process Comparison History - " + ex.Message + " / " + ex.StackTrace);
            this.Settled = true;
            this.ComparisonLoaded = true;
        }

        int tlcount = 0;
        if (Rdr != null)
        {
            int lcount = 0;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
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
                    } else {
                        //  0  =  date
                        //  1  =  code
                        //  2+ =  data
                        bool Good = false;
                        string Val = bits[2];
                        for (int f = 3; f < bits.Length; f++)
                        {
                            Val = Val + "," + bits[f];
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
                        try
                        {
                            if (this.IsDiscrete[ValueID])
                            {
                                HV = new HistoryPoint.HistoryValueString(DT, Val);
                            } else {
                                try
                                {
                                    float a = float.Parse(Val);
                                    HV = new HistoryPoint.HistoryValueFloat(DT, a);
                                }
                                catch
                                {
                                    HV = new HistoryPoint.HistoryValueString(DT, Val);
                                }
                            }
                        }
                        catch
                        {
                            HV = null;
                        }
                        if (HV != null)
                        {
                            if (!Lookup.ContainsKey(bits[1]))
                            {
                                HistoryPoint historyPoint = new HistoryPoint();
                                historyPoint.Prop = this.Src.DataList[int.Parse(bits[1])];
                                historyPoint.Values = new List<HistoryPoint.HistoryValue>();
                                try
                                {
                                    if (Good)
                                    {
                                        historyPoint.Values.Add(HV);
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + ex2.Message + " - " + ex2.StackTrace + ")");
                                    Good = false;
                                }
                                if (Good)
                                {
                                    historyPoint.SourceID = int.Parse(bits[1]);
                                    this.ComparisonStream.Points.Add(historyPoint);
                                    Lookup[bits[1]] = this.ComparisonStream.Points.Count - 1;
                                }
                            } else {
                                // Known points append every good value without the time-order
                                // check the primary parser uses; AddPoint still drops a value with
                                // the same stamp as the last one.
                                try
                                {
                                    if (Good)
                                    {
                                        this.ComparisonStream.Points[Lookup[bits[1]]].AddPoint(HV);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        Line = Rdr.ReadLine();
                        lcount++;
                        tlcount++;
                        if (lcount > 150)
                        {
                            yield return null;
                            lcount = 0;
                        }
                    }
                }
            }
        }
        Debug.Log("Comparison Processing Almost Done @ " + (Time.time - Tm) + " / " + tlcount + " lines.");

        this.CompareBufferStart = this.CompareRequestStart;
        this.CompareBufferEnd = this.CompareRequestEnd;
        this.ComparisonContent = string.Empty;
        this.FirstCallCmp = false;
        // No comparison data: the status returns to live or playback depending on the comparison
        // target, and the live source stops using a history stream.
        if (this.ComparisonStream.Points.Count == 0)
        {
            if (this.CompareAgainstLive)
            {
                this.ComparisonStatus = HistorianStatus.nodata;
                this.Status = HistorianStatus.live;
            }
            else
            {
                this.ComparisonStatus = HistorianStatus.nodata;
                this.Status = HistorianStatus.playback;
            }
            DynamicServerSource DSS = this.gameObject.GetComponent<DynamicServerSource>();
            DSS.ReleaseHistoryStream(false);
        }
        else
        {
            this.ComparisonStatus = HistorianStatus.playback;
            this.CompBuffering = null;
            if (!this.Loading)
            {
                if (this.Comparison && this.CompareAgainstLive)
                {
                    this.Status = HistorianStatus.livecomparison;
                }
                else
                {
                    this.Status = HistorianStatus.playback;
                }
            }
            // Map from SourceID to list index, so Compare can find the comparison point for each
            // primary point.
            this.ComparisonMap = new Dictionary<int, int>();
            int Index = -1;
            foreach (HistoryPoint historyPoint in this.ComparisonStream.Points)
            {
                Index++;
                this.ComparisonMap.Add(historyPoint.SourceID, Index);
            }
            // Against live, the comparison stream is handed to the live source; otherwise the
            // source is released.
            if (this.CompareAgainstLive)
            {
                DynamicServerSource DSS = this.gameObject.GetComponent<DynamicServerSource>();
                DSS.SetHistoryStream(this.ComparisonStream);
                Debug.Log("Installed Comparison Stream Into DynamicServerSource");
            } else {
                DynamicServerSource DSS = this.gameObject.GetComponent<DynamicServerSource>();
                DSS.ReleaseHistoryStream(false);
            }
            this.LoadNonTrivialComparison();
        }

        this.BufferingComparison = false;
        this.FirstCallCmp = false;
        // Load flags are cleared here only when no primary download or parse handle is still set.
        if (this.LoadingRoutine == null && this.BufferRoutine == null)
        {
            this.Updating = false;
            this.Loading = false;
        }
        this.Settled = true;
        // When paused on historical data, a SetCursor call at the same time redraws differences
        // with the new comparison data.
        if (this.Loading == false && this.PlaybackSpeed == 0f && !this.CompareAgainstLive)
        {
            this.SetCursor(this.CurrentViewTime, false);
        }
        Debug.Log("And finalised after " + (Time.time - Tm));
    }

    private void LoadNonTrivialComparison()
    {
        this.LoadNonTrivialData();
    }

    private void UpdateNonTrivialComparisons()
    {
    }


    //-----------------------------------------------------------------------------
    // History Playback Structures:


    public class HistoryPoint
    {
        /// <summary>
        /// One source's time-ordered values; SourceID is the reply code (DataList index) for server
        /// data, or list position for a loaded recording.
        /// </summary>
        public int SourceID;

        public DynamicServerSource.DynamicData Prop;

        public List<HistoryPoint.HistoryValue> Values;

        /// <summary>
        /// Forward-only position in Values used by GetValueAt and Animate; Restart sets it to 0 and
        /// GetValueAt sets -2 once it has run past the last value.
        /// </summary>
        private int NextIndex;

        /// <summary>
        /// Removes trailing values stamped after T, so a new segment starting at T can be appended
        /// in order.
        /// </summary>
        public void TrimEnd(DateTime T)
        {
            while (this.Values.Count > 0 && this.Values[this.Values.Count - 1].Stamp > T)
            {
                this.Values.RemoveAt(this.Values.Count - 1);
            }
        }

        public void Restart()
        {
            this.NextIndex = 0;
        }

        /// <summary>
        /// Needs at least one existing float value. A value with the same stamp overwrites the last
        /// one; an unchanged value within 1.5 s is skipped, so 5.0 at t then 5.0 at t+1 is dropped
        /// but 5.0 at t+2 is kept.
        /// </summary>
        public void AddPoint(DateTime Stamp, float Value)
        {
            float LastValue = (float)((HistoryPoint.HistoryValueFloat)this.Values[this.Values.Count - 1]).Value;
            if (Stamp == ((HistoryPoint.HistoryValueFloat)this.Values[this.Values.Count - 1]).Stamp)
            {
                this.Values[this.Values.Count - 1].Value = Value;
                return;
            }
            if (LastValue == Value && (Stamp - this.Values[this.Values.Count - 1].Stamp).TotalSeconds < 1.5)
            {
                return;
            }
            this.Values.Add(new HistoryPoint.HistoryValueFloat(Stamp, Value));
        }

        /// <summary>
        /// The first value is always stored and a same-stamp value is dropped; when both values
        /// cast to float, an unchanged value within 1.5 s is skipped; otherwise the cast throws and
        /// the value is appended.
        /// </summary>
        public void AddPoint(HistoryPoint.HistoryValue HV)
        {
            if (this.Values.Count == 0)
            {
                this.Values.Add(HV);
                return;
            }
            HistoryPoint.HistoryValue Last = this.Values[this.Values.Count - 1];
            if (HV.Stamp == Last.Stamp)
            {
                return;
            }
            try
            {
                float LastValue = (float)Last.Value;
                float NewValue = (float)HV.Value;
                if (LastValue == NewValue && (HV.Stamp - Last.Stamp).TotalSeconds < 1.5)
                {
                    return;
                }
            } catch { }

            this.Values.Add(HV);
        }

        /// <summary>
        /// Drops values before NextIndex-1 while keeping the one just before the cursor for
        /// interpolation; with NextIndex 5, four values go and NextIndex becomes 1, still the same
        /// value.
        /// </summary>
        public void Cleanup()
        {
            for (int i = 0; i < this.NextIndex - 1; i++)
            {
                this.Values.RemoveAt(0);
            }
            if (this.NextIndex > 0)
            {
                this.NextIndex = 1;
            }
        }

        /// <summary>
        /// Clips values to From to To, moving a value just outside an edge onto that edge with an
        /// interpolated value; 10 at 0 s and 20 at 10 s with From at 5 s gives 15 at 5 s.
        /// </summary>
        public void Trim(DateTime From, DateTime To)
        {
            for (int i = 0; i < this.Values.Count; i++)
            {
                if (this.Values[i].Stamp < From)
                {
                    if (this.Values.Count == 1)
                    {
                        this.Values[i].Stamp = From;
                        continue;
                    }
                    if (this.Values[i + 1].Stamp < From)
                    {
                        this.Values.RemoveAt(i);
                        i--;
                        continue;
                    }
                    float Span = (float)(this.Values[i + 1].Stamp - this.Values[i].Stamp).TotalSeconds;
                    float Offset = (float)(From - this.Values[i].Stamp).TotalSeconds;
                    float Fraction = Offset / Span;
                    this.Values[i].Stamp = From;
                    this.Values[i].Value = this.Values[i].InterpolateBetween(this.Values[i].Value, this.Values[i + 1].Value, Fraction);
                }
                if (this.Values[i].Stamp > To)
                {
                    if (this.Values.Count == 1)
                    {
                        return;
                    }
                    if (this.Values[i - 1].Stamp >= To)
                    {
                        this.Values.RemoveAt(i);
                        i--;
                    } else {
                        float Span = (float)(this.Values[i].Stamp - this.Values[i - 1].Stamp).TotalSeconds;
                        float Offset = (float)(To - this.Values[i - 1].Stamp).TotalSeconds;
                        float Fraction = Offset / Span;
                        this.Values[i].Value = this.Values[i].InterpolateBetween(this.Values[i - 1].Value, this.Values[i].Value, Fraction);
                        this.Values[i].Stamp = To;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when empty, the only value when there is one, and the last value once the
        /// index has run out; otherwise it scans forward and interpolates, so 10 at 0 s and 20 at
        /// 10 s give 14 at 4 s.
        /// </summary>
        public object GetValueAt(DateTime Stamp)
        {
            if (this.Values.Count == 0)
            {
                return 0;
            }
            if (this.Values.Count == 1) return this.Values[0].Value;

            if (NextIndex < 0)
            {
                return this.Values[this.Values.Count - 1].Value;
            }

            while (Stamp > this.Values[this.NextIndex].Stamp)
            {
                this.NextIndex++;
                // Running past the last value also writes that value into every bound property and
                // sets the -2 marker, so later calls return the last value at once.
                if (this.NextIndex >= this.Values.Count)
                {
                    SharedProperty[] prop = this.Prop.Prop;
                    for (int j = 0; j < prop.Length; j++)
                    {
                        prop[j].Set(this.Values[this.Values.Count - 1].Value.ToString(), true);
                    }
                    this.NextIndex = -2;
                    return this.Values[this.Values.Count - 1].Value;
                }
            }

            // A time at or before the first value's stamp returns that value parsed as float.
            if (this.NextIndex == 0) return (float.Parse(Values[0].Value.ToString()));

            float Span = (float)(this.Values[this.NextIndex].Stamp - this.Values[this.NextIndex - 1].Stamp).TotalSeconds;
            float Offset = (float)(Stamp - this.Values[this.NextIndex - 1].Stamp).TotalSeconds;
            float Fraction = Offset / Span;
            return this.Values[this.NextIndex].InterpolateBetween(this.Values[this.NextIndex - 1].Value, this.Values[this.NextIndex].Value, Fraction);
        }

        /// <summary>
        /// Pushes the value at Stamp into every bound property: past the end the last value, at or
        /// before the first stamp the first value, otherwise interpolated values for animatable
        /// properties and the previous value for the rest.
        /// </summary>
        public void Animate(DateTime Stamp)
        {
            if (this.NextIndex >= this.Values.Count)
            {
                SharedProperty[] prop2 = this.Prop.Prop;
                for (int i = 0; i < prop2.Length; i++)
                {
                    prop2[i].Set(this.Values[this.Values.Count - 1].Value.ToString(), true);
                }
                return;
            }
            while (Stamp > this.Values[this.NextIndex].Stamp)
            {
                this.NextIndex++;
                if (this.NextIndex >= this.Values.Count)
                {
                    SharedProperty[] prop2 = this.Prop.Prop;
                    for (int i = 0; i < prop2.Length; i++)
                    {
                        prop2[i].Set(this.Values[this.Values.Count - 1].Value.ToString(), true);
                    }
                    return;
                }
            }
            SharedVariable sharedVariable = null;
            if (this.NextIndex == 0)
            {
                SharedProperty[] prop = this.Prop.Prop;
                for (int j = 0; j < prop.Length; j++)
                {
                    SharedProperty sharedProperty = prop[j];
                    try
                    {
                        sharedVariable = (SharedVariable)sharedProperty;
                        // Variables whose format starts with a vertical bar get the first value
                        // parsed as an integer, or 0 if it does not parse.
                        if (sharedVariable.Format[0] == '|')
                        {
                            try
                            {
                                float f = int.Parse(this.Values[0].Value.ToString());
                                sharedProperty.Set(Mathf.Round(f).ToString(), true);
                            }
                            catch
                            {
                                sharedProperty.Set("0", true);
                            }
                        } else {
                            try
                            {
                                sharedProperty.SetValue(this.Values[0].Value);
                            }

                            catch (Exception ex)
                            {
                                Debug.LogError("Exception During Data Playback: " + ex.Message + " / " + ex.StackTrace);
                            }
                        }
                    }
                    catch
                    {
                        sharedProperty.SetValue(this.Values[0].Value);
                    }
                }
                return;
            }
            float Span = (float)(this.Values[this.NextIndex].Stamp - this.Values[this.NextIndex - 1].Stamp).TotalSeconds;
            float Offset = (float)(Stamp - this.Values[this.NextIndex - 1].Stamp).TotalSeconds;
            float Fraction = Offset / Span;
            string TextValue = string.Empty;
            float Current = float.MinValue;
            float Previous = float.MinValue;
            // Non-numeric values use interpolation only if the type allows it; strings and base
            // values stay at the previous value until the next stamp is reached.
            if (!this.Values[this.NextIndex].IsNumeric())
            {
                if (this.Values[this.NextIndex].CanInterpolate())
                {
                    TextValue = this.Values[this.NextIndex].InterpolateBetween(this.Values[this.NextIndex - 1].Value, this.Values[this.NextIndex].Value, Fraction).ToString();
                }

                else
                {
                    TextValue = this.Values[this.NextIndex - 1].Value.ToString();
                }
                SharedProperty[] prop = this.Prop.Prop;
                for (int j = 0; j < prop.Length; j++)
                {
                    SharedProperty sharedProperty = prop[j];
                    if (sharedProperty.Animatable)
                    {
                        sharedProperty.Set(TextValue, true);
                    }
                    else
                    {
                        sharedProperty.Set(this.Values[this.NextIndex - 1].Value.ToString(), true);
                    }
                }
                return;
            }
            // Numeric: animatable properties get the interpolated value, the others step with the
            // previous value.
            Current = (float)this.Values[this.NextIndex].InterpolateBetween(this.Values[this.NextIndex - 1].Value, this.Values[this.NextIndex].Value, Fraction);
            Previous = (float)this.Values[this.NextIndex - 1].Value;
            SharedProperty[] prop3 = this.Prop.Prop;
            for (int i = 0; i < prop3.Length; i++)
            {
                SharedProperty sharedProperty = prop3[i];
                if (sharedProperty.Animatable)
                {
                    sharedProperty.SetNumeric(Current, true);
                }
                else
                {
                    sharedProperty.SetNumeric(Previous, true);
                }
            }
        }

        public class DVec3
        {
            private double x;

            private double y;

            private double z;
        }

        /// <summary>
        /// Stamped value; the base type does not interpolate, is not numeric and is what
        /// BufferHistorySnapshot stores.
        /// </summary>
        public class HistoryValue
        {
            public object Value;

            public DateTime Stamp;

            public HistoryValue(DateTime D, object V)
            {
                this.Stamp = D;
                this.Value = V;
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

            public virtual bool IsNumeric()
            {
                return false;
            }
        }

        /// <summary>
        /// Numeric value; Mathf.Lerp clamps the fraction to 0 to 1, so Lerp of 10 and 20 at 0.25
        /// gives 12.5 and a fraction past 1 gives 20.
        /// </summary>
        public class HistoryValueFloat : HistoryPoint.HistoryValue
        {
            public HistoryValueFloat(DateTime D, float V) : base(D, V)
            {
            }

            public override object InterpolateBetween(object A, object B, float Perc)
            {
                float a = (float)A;
                float b = (float)B;
                return Mathf.Lerp(a, b, Perc);
            }

            public override object Parse(string S)
            {
                return float.Parse(S);
            }

            public override bool CanInterpolate()
            {
                return true;
            }

            public override bool IsNumeric()
            {
                return true;
            }
        }

        /// <summary>
        /// Text value; interpolation returns the earlier value, so text changes as a step.
        /// </summary>
        public class HistoryValueString : HistoryPoint.HistoryValue
        {
            public HistoryValueString(DateTime D, string V) : base(D, V)
            {
            }

            public override object InterpolateBetween(object A, object B, float Perc)
            {
                return A;
            }

            public override object Parse(string S)
            {
                return S;
            }
        }
    }

    /// <summary>
    /// instant fetches one moment, playback advances the cursor each frame, range fetches one
    /// aggregate over a span.
    /// </summary>
    public enum HistorianMode
    {
        instant,
        playback,
        range
    }

    /// <summary>
    /// live means history is off; Update advances the cursor only in playback; livecomparison is
    /// playback while comparing against live data.
    /// </summary>
    public enum HistorianStatus
    {
        live,
        waiting,
        requesting,
        downloading,
        buffering,
        playback,
        livecomparison,
        nocomparisondata,
        nodata
    }

    /// <summary>
    /// ComparisonProperty picks which primary and comparison points are shown; RenderPreview gets
    /// both values as text and RenderCancel is called when comparison has been turned off.
    /// </summary>
    public interface IComparisonRenderer
    {
        SharedProperty ComparisonProperty
        {
            get;
        }

        void RenderPreview(string A, string B);

        void RenderDetail(string[] Values);

        void RenderCancel();
    }

    /// <summary>
    /// Aggregate used for range requests, sent as the avg, min or max function.
    /// </summary>
    public enum RangeType
    {
        avg,
        min,
        max
    }

    private class NonTrivialComparison
    {
        public bool Initialised;

        public List<NonTrivialComparison.Prop> Properties;

        public bool NotAvailable;

        public class Prop
        {
            public SharedProperty Property;

            public int SourceID;
        }
    }

    private class TwoStateDisplay
    {
        public string StateA;

        public string StateB;
    }

    public class HistoryStream
    {
        /// <summary>
        /// One HistoryPoint per source that had usable values in the last parse.
        /// </summary>
        public List<HistoryPoint> Points = new List<HistoryPoint>();

        public DateTime EndsAt = DateTime.Now;

        /// <summary>
        /// Replaces the point list with a new empty one and clears MapIssues.
        /// </summary>
        public void Clear()
        {
            this.Points = new List<HistoryPoint>();
            this.MapIssues = false;
        }

        public bool MapIssues;

        /// <summary>
        /// Drops values already played past in every point; see HistoryPoint.Cleanup.
        /// </summary>
        public void ClearOld()
        {
            foreach (HistoryPoint historyPoint in this.Points)
            {
                historyPoint.Cleanup();
            }
        }

        public void TrimEnd(DateTime T)
        {
            foreach (HistoryPoint historyPoint in this.Points)
            {
                historyPoint.TrimEnd(T);
            }
        }

        /// <summary>
        /// Writes each point's property names and its stamp = value lines to a file named from Fldr
        /// and a counter that goes up with each dump.
        /// </summary>
        public void Dump(string Fldr)
        {
            TextWriter textWriter = File.CreateText(Fldr + this.qd + ".txt");
            this.qd++;
            foreach (HistoryPoint historyPoint in this.Points)
            {
                textWriter.WriteLine("-----");
                foreach (SharedProperty sharedProperty in historyPoint.Prop.Prop)
                {
                    textWriter.WriteLine(sharedProperty.gameObject.name + "." + sharedProperty.Name);
                }
                textWriter.WriteLine("-----");
                foreach (HistoryPoint.HistoryValue historyValue in historyPoint.Values)
                {
                    try
                    {
                        HistoryPoint.HistoryValueFloat historyValueFloat = (HistoryPoint.HistoryValueFloat)historyValue;
                        textWriter.WriteLine("  " + historyValue.Stamp.ToString() + " = " + historyValueFloat.Value.ToString());
                    }
                    catch
                    {
                        HistoryPoint.HistoryValueString historyValueString = (HistoryPoint.HistoryValueString)historyValue;
                        textWriter.WriteLine("  " + historyValue.Stamp.ToString() + " = '" + historyValueString.Value + "'");
                    }
                }
            }
            textWriter.Flush();
            textWriter.Close();
        }

        private int qd = 1;

        /// <summary>
        /// Stamps are UTC, so the cursor is converted first; each point's exception is swallowed so
        /// one bad point does not stop the rest.
        /// </summary>
        public void Playback(DateTime CurrentViewTime)
        {
            DateTime ViewTime = CurrentViewTime.ToUniversalTime();
            lock (this)
            {
                foreach (HistoryPoint historyPoint in this.Points)
                {
                    try {  historyPoint.Animate(ViewTime); } catch { }

                }
            }
        }

        /// <summary>
        /// For each point, writes comparison value minus current value into its properties; current
        /// 12 and comparison 15 writes 3. Text values are written as is, and any lookup failure,
        /// such as a missing map entry, sets MapIssues.
        /// </summary>
        public void Compare(DateTime CurrentViewTime, DateTime CompareTime, ref HistoryStream Other, ref Dictionary<int, int> Map)
        {
            DateTime ViewTime = CurrentViewTime.ToUniversalTime();
            DateTime ComparedTime = CompareTime.ToUniversalTime();
            foreach (HistoryPoint historyPoint in this.Points)
            {
                float Current;
                try
                {
                    Current = (float)historyPoint.GetValueAt(ViewTime);
                }
                catch
                {
                    string TextValue = (string)historyPoint.GetValueAt(ViewTime);
                    SharedProperty[] prop = historyPoint.Prop.Prop;
                    for (int i = 0; i < prop.Length; i++)
                    {
                        prop[i].Set(TextValue, true);
                    }
                    continue;
                }
                try
                {
                    float Compared = (float)Other.Points[Map[historyPoint.SourceID]].GetValueAt(ComparedTime);
                    float Difference = Compared - Current;
                    SharedProperty[] prop = historyPoint.Prop.Prop;
                    for (int i = 0; i < prop.Length; i++)
                    {
                        prop[i].Set(Difference.ToString(), true);
                    }
                }
                catch (Exception)
                {
                    this.MapIssues = true;
                }
            }
        }

        /// <summary>
        /// Ignores the time argument and restarts each point's index so the next lookup scans from
        /// the first value.
        /// </summary>
        public void Resync(DateTime CurrentViewTime)
        {
            foreach (HistoryPoint historyPoint in this.Points)
            {
                historyPoint.Restart();
            }
        }

        public void Trim(DateTime From, DateTime To)
        {
            foreach (HistoryPoint historyPoint in this.Points)
            {
                historyPoint.Trim(From, To);
            }
        }

        /// <summary>
        /// Smallest gap in seconds between consecutive values over all points; 999999 if no point
        /// has two values, and absolute so an out-of-order pair still gives a positive rate.
        /// </summary>
        public float GetMinHistoryRate()
        {
            float Shortest = 999999f;
            foreach (HistoryPoint historyPoint in this.Points)
            {
                for (int i = 1; i < historyPoint.Values.Count; i++)
                {
                    float Gap = (float)(historyPoint.Values[i].Stamp - historyPoint.Values[i - 1].Stamp).TotalSeconds;
                    if (Gap < Shortest)
                    {
                        Shortest = Gap;
                    }
                }
            }
            return Mathf.Abs(Shortest);
        }
    }

    /// <summary>
    /// Window and DataList indexes for one RequestNTData run.
    /// </summary>
    private class NTFetchParams
    {
        public DateTime From;

        public DateTime To;

        public int[] Properties;
    }

    /// <summary>
    /// A registered renderer with the primary point A and comparison point B for its
    /// ComparisonProperty; both null until LoadNonTrivialData binds them.
    /// </summary>
    private class ComparisonRenderer
    {
        public IComparisonRenderer Ren;

        public HistoryPoint A;

        public HistoryPoint B;
    }
}
