using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class DynamicServerSource : MonoBehaviour {

    /*
     This component calls a server once per second to get the latest
     realtime data from a web server.
     Since the latest data operation in ARDI returns a simple list of XML formatted data, this component effectively reads the list and parses out everything it needs
     for the objects it is responsible for scanning for. 
     This includes automatically calling Set on all relevant SharedProperty objects
     */
    private class AnimatedProperties {
        public SharedProperty[] Prop;
        public float FromValue;
        public float ToValue;
        public float UpdateTime;
        /// <summary>
        /// Both strings must parse as floats for an animation; otherwise Target is applied straight
        /// to every property and Prop stays null, which the caller checks. Origin is the entry's
        /// LastValue, which starts empty, so the first value received for a code is never animated.
        /// </summary>
        public AnimatedProperties( SharedProperty[] P, string Target, string Origin, float Tm ) {
            try {
                FromValue = float.Parse( Origin );
                ToValue = float.Parse( Target );
            } catch {
                for( int a = 0; a < P.Length; a++ ) {
                    P[a].Set( Target, true );
                }
                return;
            }
            Prop = P;
            UpdateTime = Tm;
        }
    }

    /// <summary>
    /// A single data source and the shared properties it drives
    /// </summary>
    public class DynamicData {
        public SharedProperty[] Prop;
        public string Source;
        public ARDIHistoryPlayback.HistoryPoint HPoint;
        public bool Animatable = true;
        public string LastValue = string.Empty;
    }

    /// <summary>
    /// A pending out-of-band message call
    /// </summary>
    private class OOBCall {
        public string Type;
        public string Value;
        public OOBCall( string C, string V ) {
            Type = C;
            Value = V;
        }
    }

    // Operational History Mode Processing
    private ARDIHistoryPlayback.HistoryStream HStream;
    private ARDIHistoryPlayback AHP;

    // Recording service for the Live Data feed
    public DataChangeRecorder Recorder;

    // The list of dynamic actions to perform after each refresh
    [HideInInspector]
    public List<DynamicData> DataList = new List<DynamicData>();
    private Dictionary<string, int> DataIndex = new Dictionary<string, int>();

    // Lookup of data entries by point code for the current subscription
    private Dictionary<string, DynamicData> CodeLookup = new Dictionary<string, DynamicData>();

    /// <summary>
    /// Out-of-band (OOB) message handler delegate
    /// </summary>
    public delegate bool OOBHandlerFunction( string Type, string Code );
    private List<OOBHandlerFunction> OOBHandlers = new List<OOBHandlerFunction>();
    private List<string> OOBBuffer = new List<string>();

    [HideInInspector]
    public bool Subscribed;

    // The current subscription id
    private string Subscription = string.Empty;

    // Used to determine if we are subscribed first
    private bool Scanning;

    // Set while a scan job is in progress
    private bool Working;

    // Set when the list of data sources has changed
    private bool PublicDataChanged;

    // The server connection settings
    private ARDIServer ARDI;

    // used to detect if we are allowed to terminate at any time
    private bool Interrupted = true;

    public enum Status : int {
        Disconnected = 0,
        Waiting = 1,
        Processing = 2,
        Error = 3
    }

    /// <summary>
    /// Current status of the Server Source
    /// </summary>
    public Status Stat = Status.Disconnected;

    /// <summary>
    /// The duration (s) between consecutive connections
    /// </summary>
    private float updateRate = 2f;
    public bool AnimateIncoming;
    public bool SmoothUpdates;
    private bool SmoothingWarning;
    private float SmoothingShutdown = -1;
    private float AnimationTiming = 1f;
    private float ScanningTimeout = -1;
    private int unsubPort = -1;
    private string unsubHost = string.Empty;

    // Timing of recent live updates
    private float[] LiveTiming = new float[5];
    private int LiveTimingIndex;
    private float LiveTimingStamp = -1f;

    [HideInInspector]
    public bool GotData;

    // The refresh counter - used to make sure the subscriptions are well formed for the AnimateIncoming option
    private int refreshes;
    public int RefreshCount {
        get {
            return refreshes;
        }
    }

    /// <summary>
    /// Dictionary of properties to non-historical animate (because they are animatable)
    /// </summary>
    private Dictionary<string, AnimatedProperties> AnimationSet = new Dictionary<string, AnimatedProperties>();
    /// <summary>
    /// True while the frame-rate deadline set in ChangeScan is pending; false again once fps
    /// recovers after that deadline.
    /// </summary>
    public bool AnimationActive {
        get {
            return SmoothingShutdown != -1.0f;
        }
    }

    /// <summary>
    /// Suspends the DynamicServerSource component until the schedule is deactivated.
    /// </summary>
    public static void Suspend() {
        // Acts on the component attached to the DataCore object.
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        DSS.Pause();
    }

    /// <summary>
    /// Resumes the DynamicServerSource after the schedule is deactivated.
    /// </summary>
    public static void Resume() {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        DSS.Unpause();
    }

    public bool Paused;

    /// <summary>
    /// Suspends the live data feed pending schedule or animated state completion.
    /// </summary>
    public void Pause() {
        if( Subscription != string.Empty ) {
            // Stopping all coroutines ends any scan in progress before the unsubscribe starts.
            // Paused is set even with no subscription.
            StopAllCoroutines();
            StartCoroutine( Unsubscribe( Subscription ) );
            Debug.Log( "Pausing Live Data Feed" );
            Working = false;
        }
        Paused = true;
    }

    /// <summary>
    /// Resumes the live data feed after being interrupted by a schedule or animated state.
    /// </summary>
    public void Unpause() {
        Debug.Log( "Resuming Live Data Feed..." );
        // If a scan is still marked as working, Paused stays true and nothing restarts.
        if( !Working ) {
            Working = true;
            if( DataList.Count > 0 ) {
                StartCoroutine( ChangeScan() );
            }
            Paused = false;
        } else {
            Debug.Log( "Unable to resume live data feed - there is already a job in progress." );
        }
    }
    /// <summary>
    /// One source can drive many properties. A property already on the source is ignored. One added
    /// to an existing source takes its last received value at once and needs no resubscribe, while
    /// a new source sets PublicDataChanged so Update resubscribes.
    /// </summary>
    public void AddData( SharedProperty Prop, string Name, bool Animate = true ) {
        int Index = -1;

        // Search for a Matching data source (one point can drive many shared properties)
        foreach( DynamicData Data in DataList ) {
            Index++;
            if( Data.Source == Name ) {
                // Check for Matching Shared Property in this Index
                for( int a = 0; a < Data.Prop.Length; a++ ) {
                    if( Prop == Data.Prop[a] ) {
                        return;
                    }
                }

                // Add this property to this entry
                SharedProperty[] Sp = new SharedProperty[Data.Prop.Length + 1];
                for( int a = 0; a < Data.Prop.Length; a++ ) {
                    Sp[a] = Data.Prop[a];
                }
                Sp[Data.Prop.Length] = Prop;
                DataList[Index].Prop = Sp;
                Prop.SetValue( Data.LastValue );
                return;
            }
        }

        // Add a new entry for this data source
        DynamicData NewEntry = new DynamicData();

        // Do not animate any enumerated properties
        try {
            // An enumerated format (leading '|') turns animation off. Properties whose cast or
            // Format lookup throws keep the requested setting.
            SharedVariable SV = ( SharedVariable )Prop;
            if( SV.Format[0] == '|' ) {
                Animate = false;
            }
        } catch {
        }

        // Store to the list
        NewEntry.Prop = new SharedProperty[1];
        NewEntry.Prop[0] = Prop;
        NewEntry.Source = Name;
        NewEntry.Animatable = Animate;
        NewEntry.HPoint = null;
        DataList.Add( NewEntry );
        PublicDataChanged = true;
    }

    /// <summary>
    /// Registers a new OOB handler function.
    /// </summary>
    public void RegisterOOBHandler( OOBHandlerFunction Fn ) {
        OOBHandlers.Add( Fn );
    }

    /// <summary>
    /// Unregisters an OOB handler
    /// </summary>
    public void UnregisterOOBHandler( OOBHandlerFunction Fn ) {
        try {
            OOBHandlers.Remove( Fn );
        } catch {
        }
    }

    /// <summary>
    /// Check the OOB buffer to see if the OOB call has been recently called
    /// </summary>
    private bool FilterOOBBounce( string Type, string Code ) {
        if( OOBBuffer.Contains( Type + ":" + Code ) ) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Clear the OOB Buffer
    /// </summary>
    private void ClearOOBBuffer() {
        OOBBuffer.Clear();
    }

    /// <summary>
    /// Call the OOB Handler functions
    /// </summary>
    private void CallOOBHandler( string Type, string Code ) {
        // Recorded before dispatch so the next scan's FilterOOBBounce sees it even if a handler
        // throws.
        OOBBuffer.Add( Type + ":" + Code );

        // A handler returning true stops the remaining handlers. One that throws is removed, and
        // Idx steps back so the handler that moves into its slot is not skipped.
        for( int Idx = 0; Idx < OOBHandlers.Count; Idx++ ) {    // Note that the call may remove itself, changing the size of the list and whacking our iterator...
            try {
                if( OOBHandlers[Idx]( Type, Code ) ) {
                    break;  // Job Completed by Handler
                }
            } catch {
                OOBHandlers.RemoveAt( Idx );    // Probably a removed object reference!
                Idx--;
            }
        }
    }

    /// <summary>
    /// Returns at the first entry with this source if Prop is not on it. Removing an entry's last
    /// property drops the entry and triggers a resubscribe; otherwise the entry keeps its place
    /// with a shorter list.
    /// </summary>
    public void RemoveData( SharedProperty Prop, string Name ) {
        int Index = 0;
        for( int d = 0; d < DataList.Count; d++ ) {
            if( DataList[d].Source == Name ) {
                // Look for the deleting candidate in this entry
                int Found = -1;
                for( int p = 0; p < DataList[d].Prop.Length; p++ ) {
                    if( Prop == DataList[d].Prop[p] ) {
                        Found = p;
                        break;
                    }
                }
                if( Found == -1 ) {
                    return; // No problem - we're not in this table anyway!
                }

                // If this is the only entry - delete the whole data entry
                if( DataList[d].Prop.Length == 1 ) {
                    DataList.RemoveAt( d );
                    PublicDataChanged = true;
                    return;
                }

                // Otherwise build a new reduced list to replace this entry
                Index = -1;
                SharedProperty[] ReducedList = new SharedProperty[DataList[d].Prop.Length - 1];
                for( int p = 0; p < DataList[d].Prop.Length; p++ ) {
                    if( p == Found ) {
                        continue;
                    }
                    Index++;
                    ReducedList[Index] = DataList[d].Prop[p];
                }
                DataList[d].Prop = ReducedList;
                continue;
            }
        }
    }
    public float FPS {
        get {
            return fps;
        }
    }
    public float DUR {
        get {
            return updateRate;
        }
    }

    /// <summary>
    /// Each bound entry's properties show the live value less the history value at the comparison
    /// time. Parse failures, such as an empty LastValue, leave the property unchanged.
    /// </summary>
    public void SetHistoryStream( ARDIHistoryPlayback.HistoryStream Strm ) {
        HStream = Strm;

        // In History Mode - ignore all rutine updates.
        Unpause();

        Debug.LogWarning( "Installing Live History Stream!" );

        DateTime ComparisonTime = AHP.ComparisonTime;

        // Immediately launch into the new mode
        foreach( DynamicData Data in DataList ) {

            // Match DataList SharedPropertys to The History Stream Point
            foreach( ARDIHistoryPlayback.HistoryPoint HPoint in HStream.Points ) {
                foreach( SharedProperty Prop in HPoint.Prop.Prop ) {
                    for( int i = 0; i < Data.Prop.Length; i++ ) {
                        if( Prop == Data.Prop[i] ) {
                            Data.HPoint = HPoint;
                            break;
                        }
                    }
                    // Break - Match found!  Move to next point.
                    if( Data.HPoint != null ) {
                        break;
                    }
                }
                // Break - Match found!  Move to next point
                if( Data.HPoint != null ) {
                    break;
                }
            }

            // Apply History Adjusted Values to SharedPropertys
            foreach( SharedProperty Share in Data.Prop ) {

                // Pending animations are set to their targets first so none keeps running over the
                // adjusted values; after the first call the set is empty.
                ApplyAllAnimations();

                try {
                    if( Data.HPoint != null ) {
                        Share.SetValue( float.Parse( Data.LastValue ) - ( float )Data.HPoint.GetValueAt( ComparisonTime.ToUniversalTime() ) );
                    }
                } catch {
                }
            }
        }
    }
    /// <summary>
    /// With Revert the raw last live values are restored; without it properties keep the
    /// history-adjusted values until the next update sets them.
    /// </summary>
    public void ReleaseHistoryStream( bool Revert = false ) {
        HStream = null;
        if( Revert ) {
            foreach( DynamicData Data in DataList ) {
                Data.HPoint = null;
                foreach( SharedProperty Share in Data.Prop ) {
                    Share.Set( Data.LastValue, true );
                }
            }
        }
    }

    // Freshing Scan Task
    private IEnumerator ChangeScan() {
        Working = true;
        Scanning = true;

        WWWForm Frm = null;

        string Function = "update?id=" + Subscription;
        bool HadSubscription = false;
        // An empty id means subscribe: the sources are posted comma-joined, e.g. "A,B", and
        // CodeLookup is rebuilt. Its Add relies on AddData keeping sources unique.
        if( Subscription == string.Empty ) {
            // Build Codes list
            CodeLookup.Clear();
            string AllCodes = string.Empty;
            foreach( DynamicData DD in DataList ) {
                if( AllCodes != string.Empty ) {
                    AllCodes += ",";
                }
                if( DD.Source != null ) {
                    AllCodes += DD.Source;
                    CodeLookup.Add( DD.Source, DD );
                }
            }
            // Resubscribe
            Function = "subscribe";
            Frm = new WWWForm();
            Frm.AddField( "codes", AllCodes );
            Stat = Status.Disconnected;
            Subscribed = false;
            if( AHP == null ) {
                AHP = gameObject.GetComponent<ARDIHistoryPlayback>();
            }
        } else {
            Stat = Status.Waiting;
            HadSubscription = true;
        }
        string URL = ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber + "/" + Function;
        // The scheme is prefixed only when "http" appears nowhere in the URL, in any letter case.
        if( URL.ToLower().IndexOf( "http" ) == -1 ) {
            URL = "http://" + URL;
        }
        if( Function == "subscribe" ) {
            Debug.Log( "Resubscribing To " + URL );
        }
        WWW Query;
        if( Frm != null ) {
            Query = new WWW( URL, Frm );
        } else {
            // Request the update
            Query = new WWW( URL );
        }
        yield return Query;

        // Pause can arrive while the request is in flight; Working is reset so Unpause can start a
        // new scan.
        if( Paused ) {
            Working = false;
            yield break;
        }

        XmlDocument Doc = null;
        try {
            // An error response leaves Doc null but keeps the subscription, so the next scan
            // retries the same id. A body that fails to parse leaves an empty document, which
            // yields no points or messages.
            if( !string.IsNullOrEmpty( Query.error ) ) {
                Debug.Log( "Error Response: " + Query.error );
                Stat = Status.Error;
            } else {
                Stat = Status.Processing;
                Doc = new XmlDocument();
                Doc.LoadXml( Query.text );
            }
        } catch {
        }

        if( Paused ) {
            Debug.Log( "Discarding Data - Paused" );
            // Do not process data if Paused
            Working = false;
            yield break;
        }

        List<OOBCall> OOBList = new List<OOBCall>();

        yield return null;  // Give Unity an extra release...

        // Measured before processing. LiveTimingStamp starts at -1, so the first interval is
        // Time.time + 1.
        float TotalTime = Time.time - LiveTimingStamp;

        // Scan the response Document
        if( Doc != null ) {
            if( enabled && !Paused ) {
                try {
                    float Clocker = Time.time;
                    DateTime ComparisonTime = AHP.ComparisonTime;

                    // Read the subscription id if present
                    XmlNodeList NL = Doc.GetElementsByTagName( "id" );
                    // The id is accepted only from a subscribe response.
                    if( NL.Count > 0 && Function == "subscribe" ) {
                        Subscription = NL[0].InnerText;
                        Subscribed = true;
                        Debug.Log( "New Subscription to " + DataList.Count + " Points!" );
                    }

                    // All zoned in on our data feed - update SharedVariable points as necessary
                    bool GotOne = false;

                    string TempValue = string.Empty;
                    NL = Doc.GetElementsByTagName( "point" );
                    foreach( XmlNode Node in NL ) {
                        string Code = Node.Attributes["code"].Value;
                        // Points are found only through CodeLookup, so sources added since the
                        // last subscribe are skipped until the next one.
                        if( !CodeLookup.ContainsKey( Code ) ) {
                            continue;
                        }
                        DynamicData Find = CodeLookup[Code];

                        if( !GotOne ) {
                            GotOne = true;
                        }

                        float OriginalValue = 0;

                        // Locate the History Value for this entry
                        if( ( HStream != null ) && ( Find.HPoint != null ) ) {
                            // Operate in the presence of historical data stream
                            try {
                                OriginalValue = ( float )Find.HPoint.GetValueAt( ComparisonTime.ToUniversalTime() );
                            } catch {
                            }
                        }

                        TempValue = Node.Attributes["value"].Value;

                        if( Recorder != null ) {
                            Recorder.NewData( Code, TempValue, 1.0f );
                        }

                        // Interrupted starts true and is cleared only after a processed response,
                        // so the first response after start-up always applies values directly.
                        if( AnimateIncoming && !Interrupted && Find.Animatable ) {

                            // Add it to the animation set
                            float TargetValue = 0;
                            if( float.TryParse( TempValue, out TargetValue ) ) {
                                // The target is the live value less the history baseline; live 120
                                // with history 100 animates towards 20. OriginalValue is 0 outside
                                // history mode.
                                AnimatedProperties AP = new AnimatedProperties( Find.Prop, ( TargetValue - OriginalValue ).ToString(), Find.LastValue, Clocker );
                                if( AP.Prop != null ) {
                                    if( AnimationSet.ContainsKey( Code ) ) {
                                        // Already being animated, update the target
                                        AnimationSet[Code].FromValue = AnimationSet[Code].Prop[0].AsFloat;
                                        AnimationSet[Code].ToValue = ( TargetValue - OriginalValue );
                                        AnimationSet[Code].UpdateTime = Time.time;
                                    } else {
                                        // Recently created, process animation
                                        AnimationSet.Add( Code, AP );
                                    }
                                }
                            } else {
                                // some recorders will listen to this animatable property - and receive a string not a float.
                                if( Find.Animatable ) {
                                    // A non-numeric value marks the whole entry non-animatable for
                                    // good, so later numeric values for this code are also set
                                    // directly.
                                    Find.Animatable = false;
                                }
                                // Value is not Animatable - Install it ASAP
                                foreach( SharedProperty Share in Find.Prop ) {
                                    Share.Set( Node.Attributes["value"].Value, true );
                                }
                            }
                        } else {
                            if( HStream == null ) {
                                // Apply the value directly
                                foreach( SharedProperty Share in Find.Prop ) {
                                    Share.Set( Node.Attributes["value"].Value, true );
                                }
                            } else {
                                // Operate in the presence of historical data stream
                                if( Find.Animatable ) {

                                    float LastValue = 0;
                                    if( float.TryParse( Node.Attributes["value"].Value, out LastValue ) ) {
                                        foreach( SharedProperty Share in Find.Prop ) {
                                            // Operating in History Mode (subtract history value from live value)
                                            Share.Set( ( LastValue - OriginalValue ).ToString(), true );
                                        }
                                    } else {
                                        Find.Animatable = false;
                                        foreach( SharedProperty Share in Find.Prop ) {
                                            Share.Set( Node.Attributes["value"].Value, true );
                                        }
                                    }
                                } else {
                                    // Value is not animatable (OperatingCatagory, for example...
                                    foreach( SharedProperty Share in Find.Prop ) {
                                        Share.Set( Node.Attributes["value"].Value, true );
                                    }
                                }
                            }
                        }

                        // Save last value for this code
                        Find.LastValue = Node.Attributes["value"].Value;
                    }
                    // End of Point List

                    // Process OOB Events
                    NL = Doc.GetElementsByTagName( "message" );
                    foreach( XmlNode Node in NL ) {
                        // A message dispatched in the previous scan, or injected since, is skipped
                        // once. The buffer is cleared right after filtering and refilled by this
                        // scan's calls, so a message present in every response fires on every
                        // other scan.
                        if( FilterOOBBounce( Node.Attributes["code"].Value, Node.Attributes["value"].Value ) ) {
                            OOBList.Add( new OOBCall( Node.Attributes["code"].Value, Node.Attributes["value"].Value ) );
                        }
                    }
                    ClearOOBBuffer();
                    foreach( OOBCall Call in OOBList ) {
                        CallOOBHandler( Call.Type, Call.Value );
                    }

                    // Adjust Update Duration for best match between incoming frame rate and refresh rate
                    if( SmoothUpdates ) {
                        if( TotalTime > 0.5f ) {
                            // record tick granularity
                            LiveTiming[LiveTimingIndex] = TotalTime;
                            float Total = 0f;
                            for( int i = 0; i < 5; i++ ) {
                                Total += LiveTiming[i];
                            }
                            AnimationTiming = Total / 5f;
                            if( AnimationTiming > 6.0f ) {
                                AnimationTiming = 6.0f;
                            }
                            if( AnimationTiming < 1.0f ) {
                                AnimationTiming = 1.0f;
                            }
                            LiveTimingIndex++;
                            if( LiveTimingIndex > 4 ) {
                                LiveTimingIndex = 0;
                            }
                            LiveTimingStamp = Time.time;
                            // updateRate also sets the FPS sampling window in Update to
                            // 1/updateRate seconds, so a 4 s average samples every 0.25 s.
                            updateRate = AnimationTiming;
                        }

                        // The first low reading only warns. A further low reading while the
                        // warning is set pushes SmoothingShutdown 5 s ahead, renewed on each low
                        // reading. It returns to -1 only once fps is 25 or above and the deadline
                        // has passed. An fps of 0 means no measurement yet.
                        if( ( SmoothingShutdown != -1.0 ) || ( fps < 25.0f ) ) {
                            if( fps != 0.0f ) {
                                if( !SmoothingWarning ) {
                                    SmoothingWarning = true;
                                    Debug.Log( "Smoothing FPS Warning: " + fps );
                                } else if( fps < 25.0f ) {
                                    if( SmoothingShutdown == -1.0f ) {
                                        Debug.LogWarning( "Smoothing Disabled to Preserve Frame Rate" );
                                    }
                                    SmoothingShutdown = Time.time + 5.0f;
                                } else if( SmoothingShutdown < Time.time ) {
                                    SmoothingShutdown = -1.0f;
                                }
                            }
                        } else if( fps > 25.0f ) {
                            SmoothingWarning = false;
                        }
                    } else {

                        LiveTimingStamp = Time.time;
                    }

                    // Global NewData -> Flag to any child component that new data has arrived
                    NewDataArrived = true;

                    Interrupted = false;

                    // Counts only responses that carried at least one subscribed point.
                    if( GotOne ) {
                        refreshes++;
                    }
                } catch {
                    // Any failure while applying the response drops the subscription so the next
                    // scan subscribes afresh, and holds off Update's next scan for 5 s.
                    Stat = Status.Error;
                    // Drop Subscription
                    Subscription = string.Empty;
                    //Forcably launch rescan after 5 seconds
                    ScanningTimeout = Time.time + 5;
                }
            }
        }

        // Force sleep at end of encore job
        yield return new WaitForSeconds( 1.0f );
        // Cleared only after the 1 s wait, so Update starts scans at least 1 s apart on top of the
        // request time.
        Scanning = false;
        Working = false;
    }

    /// <summary>
    /// Used to unsubscribe from the remote data list
    /// </summary>
    private IEnumerator Unsubscribe( string Sub ) {
        // Unsubscription
        if( unsubPort == -1 ) {
            // Host and port captured by Clear or ChangeContext before a server switch take
            // precedence; otherwise the current settings are used. Both are reset once the request
            // returns.
            unsubPort = ARDI.SubscriptionPortNumber;
        }
        if( unsubHost == string.Empty ) {
            unsubHost = ARDI.SubscriptionHostName;
        }
        string URL = "http://" + unsubHost + ":" + unsubPort + "/unsubscribe";
        WWW query = new WWW( URL + "?id=" + Sub );
        yield return query;
        // Cleared when the request returns, whatever its result.
        Subscription = string.Empty;
        unsubPort = -1;
        unsubHost = string.Empty;
    }

    /// <summary>
    /// Unsubscribe from the current data source
    /// </summary>
    public void Clear() {
        unsubPort = ARDI.SubscriptionPortNumber;
        unsubHost = ARDI.SubscriptionHostName;
        // The unsubscribe coroutine receives the current id before it is cleared below.
        StartCoroutine( Unsubscribe( Subscription ) );
        DataList.Clear();
        AnimationSet.Clear();
        Subscription = string.Empty;
    }

    /// <summary>
    /// Name must be in DataIndex, which only Resubscribe rebuilds; an unknown name throws
    /// KeyNotFoundException. The same holds for the other lookups by name.
    /// </summary>
    public void Inject( string Name, float Value ) {
        foreach( SharedProperty Prop in DataList[DataIndex[Name]].Prop ) {
            Prop.SetNumeric( Value, true );
        }
    }

    public void Inject( string Name, string Value ) {
        foreach( SharedProperty Prop in DataList[DataIndex[Name]].Prop ) {
            Prop.Set( Value, true );
        }
    }

    public void InjectEvent( string MessageType, string Value ) {
        CallOOBHandler( MessageType, Value );
    }

    /// <summary>
    /// Returns the first property's value; NaN only when the entry has no properties.
    /// </summary>
    public float GetAsFloat( string Name ) {
        foreach( SharedProperty Prop in DataList[DataIndex[Name]].Prop ) {
            return Prop.AsFloat;
        }
        return float.NaN;
    }

    public string GetAsString( string Name ) {
        foreach( SharedProperty Prop in DataList[DataIndex[Name]].Prop ) {
            return Prop.Value;
        }
        return null;
    }

    /// <summary>
    /// Keyed by source; Add would throw on a duplicate, which AddData avoids by merging properties
    /// under one source.
    /// </summary>
    public Dictionary<string, string> GetSnapshot() {
        Dictionary<string, string> Lst = new Dictionary<string, string>();
        foreach( DynamicData DD in DataList ) {
            Lst.Add( DD.Source, DD.LastValue );
        }
        return Lst;
    }

    /// <summary>
    /// The old host and port are captured for the unsubscribe before switching. A null or empty
    /// host keeps the current one; the port is always replaced.
    /// </summary>
    public void ChangeContext( string Host, short PortNo ) {
        unsubPort = ARDI.SubscriptionPortNumber;
        unsubHost = ARDI.SubscriptionHostName;
        StartCoroutine( Unsubscribe( Subscription ) );
        if( ( Host != null ) && ( Host != string.Empty ) ) {
            ARDI.SubscriptionHostName = Host;
        }
        ARDI.SubscriptionPortNumber = PortNo;

        Debug.LogWarning( "DSS Switching Servers: " + ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber );

        Resubscribe();
    }

    private Dictionary<string, bool> Animatable = new Dictionary<string, bool>();
    /// <summary>
    /// Sets every pending animation to its target and empties the set.
    /// </summary>
    private void ApplyAllAnimations() {
        foreach( KeyValuePair<string, AnimatedProperties> Kvp in AnimationSet ) {
            foreach( SharedProperty Ss in Kvp.Value.Prop ) {
                Ss.SetNumeric( Kvp.Value.ToValue, true );
            }
        }
        AnimationSet.Clear();
    }

    /// <summary>
    /// Rebuilds the data index and resubscribes with the current list of shared properties.
    /// </summary>
    private void Resubscribe() {
        // DataIndex maps each source to its position in DataList. If a scan is already running,
        // the empty id makes the next scan subscribe.
        DataIndex.Clear();
        int Idx = -1;
        foreach( DynamicData DD in DataList ) {
            Idx++;
            if( DD.Source != null ) {
                DataIndex.Add( DD.Source, Idx );
            }
        }
        if( Subscription != string.Empty ) {
            StartCoroutine( Unsubscribe( Subscription ) );
        }
        Subscription = string.Empty;

        if( !Working ) {
            Working = true;
            if( DataList.Count > 0 ) {
                StartCoroutine( ChangeScan() );
            }
        }
    }

    private int frameCount;	// Frames executed since last timing averaging
    private float dt;			// Time duration since last timing average
    private float fps;			// Last measured FPS rate
    private bool NewDataArrived;

    private void Update() {
        // GotData follows NewDataArrived; neither is cleared in this class.
        if( NewDataArrived ) {
            GotData = true;
        }

        // Looked up each frame until found; scans read the host and port from it.
        if( !ARDI ) {
            ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        }

        if( Paused ) {
            return;
        }

        frameCount++;
        dt += Time.deltaTime;
        // FPS is sampled over 1/updateRate seconds and the overshoot carries over. With updateRate
        // 2 and 31 frames in 0.52 s, fps is about 59.6 and dt keeps 0.02.
        if( dt > 1.0f / updateRate ) {
            fps = frameCount / dt;
            frameCount = 0;
            dt -= 1.0f / updateRate;
        }

        if( PublicDataChanged ) {
            // The flag stays set until the server settings have a web URL.
            if( ( ARDI != null ) && ( ARDI.WebServerURL != string.Empty ) ) {
                PublicDataChanged = false;
                Debug.Log( "Resubscribing..." );
                Resubscribe();
            }
        }

        if( !Scanning ) {
            if( ( DataList.Count > 0 ) ) {
                // Don't burn out the server in idle mode!
                if( Time.time > ScanningTimeout ) {
                    if( !Working ) {
                        Working = true;
                        StartCoroutine( ChangeScan() );
                    }
                }
            }
        }

        // Check for Animations due to expire and activate them
        List<string> ClearSet = new List<string>();
        // With AnimateIncoming off, entries already in AnimationSet stay until ApplyAllAnimations
        // or Clear empties it.
        if( AnimateIncoming ) {
            float Now = Time.time;
            foreach( KeyValuePair<string, AnimatedProperties> Kvp in AnimationSet ) {
                if( Kvp.Value.UpdateTime != -1.0f ) {
                    // Linear progress over AnimationTiming seconds: started at 10 s with timing 1,
                    // at 10.5 s a move from 40 to 60 shows 50. Properties that are not Animatable
                    // take the target at once.
                    float Percentage = ( Now - Kvp.Value.UpdateTime ) / AnimationTiming;
                    if( Percentage > 1.0f ) {
                        // Animated value has expired - deposit the goody and continue
                        foreach( SharedProperty Ss in Kvp.Value.Prop ) {
                            Ss.SetNumeric( Kvp.Value.ToValue, true );
                        }
                        // Removed after the loop, since a dictionary cannot be changed while it is
                        // enumerated.
                        ClearSet.Add( Kvp.Key );
                    } else {
                        foreach( SharedProperty Ss in Kvp.Value.Prop ) {
                            if( Ss.Animatable ) {
                                // Animate - linear for now... A bell curve might be better
                                Ss.SetNumeric( Mathf.Lerp( Kvp.Value.FromValue, Kvp.Value.ToValue, Percentage ), true );
                            } else {
                                Ss.SetNumeric( Kvp.Value.ToValue, true );
                            }
                        }
                    }
                }
            }
            // Clean up Animation Set...
            foreach( string Clear in ClearSet ) {
                AnimationSet.Remove( Clear );
            }
        }
    }
}
