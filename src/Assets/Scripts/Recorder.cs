/*
 * Records data changes to timestamped files in a folder tree under the user's Documents directory.
 * A live file, made of either markup-style script lines or CSV rows, is opened by StartRecording
 * and fed by NewData. A separate history CSV is opened lazily on the first NewHistoryAvailable
 * call made while recording. StartSession sets a name prefix, closes both writers and reopens the
 * live file if recording. The static methods go through the instance stored in Start, so they work
 * only after Start has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
 
public class DataChangeRecorder : MonoBehaviour
{
    public enum DataRecordingMode
    {
        csv,
        script
    }

    /// <summary>
    /// Chooses both the live file's extension and its line format.
    /// </summary>
    public DataRecordingMode Recordmode = DataRecordingMode.script;

    /// <summary>
    /// Backing field for Recording, written only by StartRecording and StopRecording.
    /// </summary>
    private bool m_Recording;

    public DynamicServerSource LiveSource;

    public ARDIHistoryPlayback HistorySource;

    private StreamWriter Wrtr;

    private StreamWriter HistoryWriter;

    public string Filename;

    /// <summary>
    /// Time.time when the current file was opened; CSV stamps are measured in seconds from this
    /// value.
    /// </summary>
    private float RecordingStartedAt = -1f;

    /// <summary>
    /// Prefixed directly onto the date stamp in file names, with no separator.
    /// </summary>
    private string SessionName = string.Empty;

    /// <summary>
    /// Set to the last instance whose Start ran; BeginSession and StartPlayback depend on it.
    /// </summary>
    private static DataChangeRecorder Instance = null;

    
    // Start is called before the first frame update
    void Start()
    {
        Instance = this;    
    }

    public static void BeginSession(string S)
    {
        Instance.StartSession(S);
    }

    public void StartSession(string Name)
    {
        SessionName = Name ?? string.Empty;

        // Close the previous session's stream.
        if (HistoryWriter != null)
        {
            HistoryWriter.Flush();
            HistoryWriter.Close();
            HistoryWriter = null;
        }

        if (Wrtr != null)
        {
            Wrtr.Flush();
            Wrtr.Close();
            Wrtr = null;
        }

        // Reopening the live file makes new data go to a file carrying the new session name; the
        // history file is reopened only when the next history batch arrives.
        if (Recording == true)
        {
            StartRecording();
        }
    }

    public static void StartPlayback(string File)
    {
        // Just hook up the playback to the incoming file.
        Instance.HistorySource.LoadRecordedHistory(File);
    }
    
    public void NewData(string Name, string Value, float Speed = 1f)
    {
        if (Wrtr != null)
        {
            if (Recordmode == DataRecordingMode.script)
            {
                // Name must be in asset:property form; with "a:b:c" the property written is "b".
                string[] Names = Name.Split(':');
                // Example: Name "Pump1:Speed", Value "40", Speed 1 writes <animatedata
                // asset="Pump1" property="Speed" value="40" duration="1"/> followed by an extra
                // blank line, because WriteLine adds its own newline after the \r\n.
                Wrtr.WriteLine("<animatedata asset=\"" + Names[0] + "\" property=\"" + Names[1] + "\" value=\"" + Value + "\" duration=\"" + Speed.ToString() + "\"/>\r\n");
            }
            else
            {
                // Seconds elapsed since the file was opened.
                float Stamp = Time.time - RecordingStartedAt;
                Wrtr.WriteLine(Stamp.ToString() + "," + Name + "," + Value);
            }
        }
    }

    public void NewHistoryAvailable(ARDIHistoryPlayback.HistoryStream Strm)
    {
        // History batches that arrive while not recording are dropped, not buffered.
        if (Recording == false) return;

        // Since this may be registered before an actual recording,
        // be careful until the file is ready to be written.
        try
        {
            // Is this the first instance of history?
            if (HistoryWriter == null)
            {
                // Use my Documents folder.
                String Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + System.IO.Path.DirectorySeparatorChar + "Ixvolix";
                if (Directory.Exists(Path) == false)
                {
                    Directory.CreateDirectory(Path);
                }
                Path += System.IO.Path.DirectorySeparatorChar + "ARDI";
                if (Directory.Exists(Path) == false)
                {
                    Directory.CreateDirectory(Path);
                }
                Path += System.IO.Path.DirectorySeparatorChar + "Recordings";
                if (Directory.Exists(Path) == false)
                {
                    Directory.CreateDirectory(Path);
                }

                // The history file is always CSV and uses the _History suffix, so it never
                // collides with the live file.
                string Type = "csv";

                // Lets get the current time
                System.DateTime Stamp = System.DateTime.Now;

                // Create a timestamped filename.
                Path = Path + System.IO.Path.DirectorySeparatorChar + SessionName +  Stamp.Year + "_" + Stamp.Month + "_" + Stamp.Day + "_" + Stamp.Hour + "_" + Stamp.Minute + "_" + Stamp.Second + "_History." + Type;
                Filename = Path;

                // Any exception in this block, including a failed file creation, is swallowed and
                // the batch is lost; if creation fails, HistoryWriter stays null and the next
                // batch tries again.
                HistoryWriter = File.CreateText(Filename);

                // This resets the shared start time, so later CSV stamps in the live file are
                // measured from the moment history began.
                RecordingStartedAt = Time.time;
            }

            // We dump based on a different data Structure, but the concept is
            // the same. - We're recording events that come back from the server.
            foreach(ARDIHistoryPlayback.HistoryPoint HP in Strm.Points)
            {
                // One row is written for each value of each point, using the value's own stamp
                // rather than elapsed time.
                string Name = HP.Prop.Source.ToString();

                foreach(ARDIHistoryPlayback.HistoryPoint.HistoryValue val in HP.Values)
                {
                    HistoryWriter.WriteLine(val.Stamp + "," + Name + "," + val.Value);
                }                
                
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reads a name-to-value snapshot from history playback while the live source is paused,
    /// otherwise from the live source.
    /// </summary>
    void Snapshot()
    {
        Dictionary<string, string> D = null;
        if (LiveSource.Paused == true)
        {
            D = HistorySource.GetSnapshot();
        }
        else
        {
            D = LiveSource.GetSnapshot();
        }


    }

    
    /// <summary>
    /// The getter reports the backing field; the setter delegates to StartRecording or
    /// StopRecording.
    /// </summary>
    public bool Recording
    {
        get
        {
            return m_Recording;
        }
        set
        {
            if (value == true)
            {
                StartRecording();
            }
            else
            {
                StopRecording();
            }
        }
    }

    /// <summary>
    /// Makes sure open files are flushed and closed when the component goes away.
    /// </summary>
    public void OnDestroy()
    {
        if (m_Recording == true)
        {
            StopRecording();
        }
    }

    public void StartRecording()
    {
        m_Recording = true;

        // Use my Documents folder.
        String Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + System.IO.Path.DirectorySeparatorChar + "Ixvolix";
        if (Directory.Exists(Path) == false)
        {
            Directory.CreateDirectory(Path);
        }
        Path += System.IO.Path.DirectorySeparatorChar + "ARDI";
        if (Directory.Exists(Path) == false)
        {
            Directory.CreateDirectory(Path);
        }
        Path += System.IO.Path.DirectorySeparatorChar + "Recordings";
        if (Directory.Exists(Path) == false)
        {
            Directory.CreateDirectory(Path);
        }

        // The extension follows the mode: "script" or "csv".
        string Type = "script";
        if (Recordmode == DataRecordingMode.csv)
        {
            Type = "csv";
        }

        // Lets get the current time
        System.DateTime Stamp = System.DateTime.Now;

        // Create a timestamped filename.
        Path = Path + System.IO.Path.DirectorySeparatorChar + SessionName + Stamp.Year + "_" + Stamp.Month + "_" + Stamp.Day + "_" + Stamp.Hour + "_" + Stamp.Minute + "_" + Stamp.Second + "_Live." + Type;
        // Date and time parts are not zero-padded, so a time of 9:05:03 appears as 9_5_3.
        Filename = Path;

        Wrtr = File.CreateText(Filename);

        // Record starting state.
        RecordingStartedAt = Time.time;

        Snapshot();
    }

    public void StopRecording()
    {
        // Both writers are nulled after closing, so later NewData and history calls write nothing.
        m_Recording = false;

        if (Wrtr != null)
        {
            Wrtr.Flush();
            Wrtr.Close();
            Wrtr = null;
        }

        if (HistoryWriter != null)
        {
            HistoryWriter.Flush();
            HistoryWriter.Close();
            HistoryWriter = null;
        }

    }
 }
