/*
 * Connects the collaboration client's network callbacks to Unity. Every user and channel change is
 * routed to the connection's channel list refresh, and text messages and per-speaker voice data
 * are forwarded to CollabConnection. Raw Speex packets are decoded into a looping ten-second
 * AudioClip played from the main camera. Voice streams are created through CreateIVoice, which
 * links each one back to this client so that it can reach Con.
 */
using System;
using System.Text;
using ColabClient;
using NSpeex;
using UnityEngine;
using UnityEngine.UI;

class UnityCollabClient : CollabClient
{
    public CollabConnection Con;
    private SpeexDecoder Decoder;

    private AudioSource ASrc;
    private AudioClip AC;
    private int LastWrite;
    private int AudioLoopPoint;

    /// <summary>
    /// Scratch buffer reused by every NewSpeexData call, into which Decode writes samples starting
    /// at index 0.
    /// </summary>
    private short[] DecodeBuffer = new short[1048576];

    public UnityCollabClient()
    {

    }

    public void ChangeGroup(int GroupID)
    {
        
    }

    public void UpdateList()
    {
        
    }

    public override void ChannelsChanged()
    {
        Con.UpdateChannelList();
    }

    /// <summary>
    /// 44100 Hz is above 16000, so the decoder below is created in ultra-wide mode.
    /// </summary>
    private static BandMode GetBandMode(int sampleRate)
    {
        if (sampleRate <= 8000)
        {
            return BandMode.Narrow;
        }
        else if (sampleRate <= 16000)
        {
            return BandMode.Wide;
        }
        else
        {
            return BandMode.UltraWide;
        }
    }

    public override void NewSpeexData(byte[] buffer, int offset, ulong Sequence)
    {
        // Decode the Speex, and write into an audio buffer...
        Debug.LogError("NEWSPEEXDATA");
        if (this.Decoder == null)
        {
            // bandMode = 2 here
            BandMode BM = GetBandMode(44100);
            this.Decoder = new SpeexDecoder(BM, true);
            
        }

        // Decodes everything from offset to the end of buffer, and Count is then used as the
        // number of decoded samples.
        int Count = this.Decoder.Decode(buffer, offset, buffer.Length - offset, DecodeBuffer, 0, false);

        
        if (AC == null)
        {
            AudioLoopPoint = 441000; // Ten seconds of audio
            AC = AudioClip.Create("Incoming Audio", AudioLoopPoint, 1, 44100, false);
        }

        
        float[] TBuffer = new float[Count];


        for (int i = 0; i < Count; i++)
        {
            // Convert From signed short to -1 to 1 float32
            TBuffer[i] = (float)DecodeBuffer[i] / 32767f;
        }

        // Write to audio...
        Debug.Log("Writing out a total of " + Count + " bytes to the audio sample.");
        // Writes land 1024 samples ahead of the play position, and if that would pass the end of
        // the clip the block goes to sample 0. With timeSamples 440000 and 320 samples, 441344
        // exceeds 441000, so the write starts at 0.
        LastWrite = 0;
        if (this.ASrc != null)
            LastWrite = ASrc.timeSamples + 1024;
        if (LastWrite + Count > this.AudioLoopPoint)
        {
            // Turn back to the start...
            Debug.Log("Forget this!");
            LastWrite = 0;
            AC.SetData(TBuffer, LastWrite);
        }        
        else
        {
            AC.SetData(TBuffer, LastWrite);
        }
        

        // On the first call there is no source yet, so the first block is written at 0 and a
        // looping source is added to the main camera.
        if (ASrc == null)
        {
            ASrc = Camera.main.gameObject.AddComponent<AudioSource>();

            if (ASrc != null)
            {
                ASrc.loop = true;
                ASrc.clip = this.AC;
                
                ASrc.Play();
            }
        }
    }

    public override void Connected(int Sess)
    {
        Con.HasConnected();
        // Con is told before the base class handles the session ID.
        base.Connected(Sess);
    }

    public override void UsersChanged()
    {
        ChannelsChanged();
    }

    public override void UserStateChanged(User U)
    {
        ChannelsChanged();
    }
    public override void ChannelAdded(Channel C)
    {
        ChannelsChanged();
    }
    public override void UserAdded(User U)
    {
        ChannelsChanged();
    }
    public override void ChannelRemoved(Channel C)
    {
        ChannelsChanged();
    }
    public override void UserRemoved(User U)
    {
        ChannelsChanged();
    }
    public override void NewTextMessage(string Msg, uint From, bool IsPrivate)
    {
        // Falls back to the shared CollabConnection instance when Con was never assigned, and the
        // sender ID is cast from uint to int.
        if (Con == null)
            Con = CollabConnection.Instance;

        Con.TextMessageArrived(Msg, (int)From, IsPrivate);
    }
    
    public override IncomingVoice CreateIVoice()
    {
        UnityIncomingVoice Result = new UnityIncomingVoice();
        Result.Client = this;

        return Result;
    }

    public class UnityIncomingVoice : IncomingVoice
    {
        public AudioClip CircularBuffer;
        public AudioSource CircularSource; 
        public UnityCollabClient Client;
        private int BufLen;
        private int LastWrite;

        public override void NewVoiceData()
        {
            // Next voice data has arrived...
            byte[] Bytes = GetFrameBytes(0);
            // Each sample is two bytes in machine byte order, scaled by 32768, so on a
            // little-endian machine 00 80 gives -1.0 and FF 7F gives just under 1.
            int SampCount = Bytes.Length / 2;
            int i = 0;
            float[] TBuffer = new float[SampCount];
            for (; i < SampCount; i++)
            {
                TBuffer[i] = (float)System.BitConverter.ToInt16(Bytes, i * 2);
                TBuffer[i] = TBuffer[i] / 32768f;
            }

            // LastWrite is not assigned in this class, so the offset passed is always 0.
            Client.Con.BufferAudioData(TBuffer, LastWrite, SpeakerID);
        }

        public override void StartSpeaking()
        {
            Debug.Log("Someone has started speaking!");
            
            

        }

        /// <summary>
        /// Fills data with samples from frame 0 using the same conversion, so the frame must hold
        /// at least two bytes for each requested sample.
        /// </summary>
        private void OnAudioRead(float[] data)
        {
            byte[] Bytes = GetFrameBytes(0);

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (float)System.BitConverter.ToInt16(Bytes, i * 2) / 32768f;

            }
        }

        public override void StopSpeaking()
        {
            Debug.Log("Someone has stopped speaking!");
            // Passes this speaker's ID to the connection's StopSpeaking.
            Client.Con.StopSpeaking(this.SpeakerID);
        }
    }
}
