// Replacement for NSpeex (a Speex codec for .NET, not served by any registry), written from its callers in src/.
// The coding is handed to Concentus (Opus): each 20 ms frame is one Opus packet behind a 2-byte big-endian length.
// Speex's ultra-wide band (32 kHz) is carried by Opus at 48 kHz through Concentus's resampler.
using System;
using System.Collections.Generic;
using Concentus;
using Concentus.Enums;

namespace NSpeex
{
    public enum BandMode { Narrow, Wide, UltraWide }

    static class Band
    {
        public static int Rate(BandMode mode) { return mode == BandMode.Narrow ? 8000 : mode == BandMode.Wide ? 16000 : 32000; }
        public static int OpusRate(BandMode mode) { return mode == BandMode.UltraWide ? 48000 : Rate(mode); }
    }

    public class SpeexEncoder
    {
        readonly IOpusEncoder opus;
        readonly IResampler resampler;
        readonly BandMode mode;
        int quality = 8;

        public SpeexEncoder(BandMode mode)
        {
            this.mode = mode;
            opus = OpusCodecFactory.CreateEncoder(Band.OpusRate(mode), 1, OpusApplication.OPUS_APPLICATION_VOIP);
            if (mode == BandMode.UltraWide) resampler = ResamplerFactory.CreateResampler(1, 32000, 48000, 5);
            Quality = quality;
        }

        public int SampleRate { get { return Band.Rate(mode); } }
        public int FrameSize { get { return SampleRate / 50; } }
        // Speex's quality 0..10, mapped onto the Opus bit rate.
        public int Quality
        {
            get { return quality; }
            set { quality = Math.Max(0, Math.Min(10, value)); opus.Bitrate = 6000 + quality * SampleRate / 8; }
        }

        // Encodes whole frames of inData; returns the bytes written to outData.
        public int Encode(short[] inData, int inOffset, int inCount, byte[] outData, int outOffset, int outCount)
        {
            int written = 0;
            int opusFrame = Band.OpusRate(mode) / 50;
            short[] frame = new short[opusFrame];
            byte[] packet = new byte[1275];
            for (int start = inOffset; start + FrameSize <= inOffset + inCount; start += FrameSize)
            {
                if (resampler != null)
                {
                    int inLen = FrameSize, outLen = opusFrame;
                    resampler.Process(0, new Span<short>(inData, start, FrameSize), ref inLen, frame, ref outLen);
                }
                else Array.Copy(inData, start, frame, 0, FrameSize);
                int size = opus.Encode(frame, opusFrame, packet, packet.Length);
                if (written + 2 + size > outCount) break;
                outData[outOffset + written] = (byte)(size >> 8);
                outData[outOffset + written + 1] = (byte)size;
                Array.Copy(packet, 0, outData, outOffset + written + 2, size);
                written += 2 + size;
            }
            return written;
        }
    }

    public class SpeexDecoder
    {
        readonly IOpusDecoder opus;
        readonly IResampler resampler;
        readonly BandMode mode;

        /// <summary>
        /// enhanced is ignored in this stub, while NSpeex's decoder uses it to switch Speex's
        /// perceptual enhancement on or off.
        /// </summary>
        public SpeexDecoder(BandMode mode, bool enhanced)
        {
            this.mode = mode;
            opus = OpusCodecFactory.CreateDecoder(Band.OpusRate(mode), 1);
            if (mode == BandMode.UltraWide) resampler = ResamplerFactory.CreateResampler(1, 48000, 32000, 5);
        }

        public int SampleRate { get { return Band.Rate(mode); } }
        public int FrameSize { get { return SampleRate / 50; } }

        // Decodes every frame in inData (or one lost frame); returns the samples written to outData.
        public int Decode(byte[] inData, int inOffset, int inCount, short[] outData, int outOffset, bool lostFrame)
        {
            int opusFrame = Band.OpusRate(mode) / 50;
            short[] pcm = new short[opusFrame];
            int samples = 0;
            if (lostFrame || inData == null)
            {
                opus.Decode(ReadOnlySpan<byte>.Empty, pcm, opusFrame, false);
                return Output(pcm, outData, outOffset);
            }
            int p = inOffset, end = inOffset + inCount;
            while (p + 2 <= end && outOffset + samples + FrameSize <= outData.Length)
            {
                int size = inData[p] << 8 | inData[p + 1];
                if (size == 0 || p + 2 + size > end) break;
                opus.Decode(new ReadOnlySpan<byte>(inData, p + 2, size), pcm, opusFrame, false);
                samples += Output(pcm, outData, outOffset + samples);
                p += 2 + size;
            }
            return samples;
        }

        int Output(short[] pcm, short[] outData, int outOffset)
        {
            int count = Math.Min(FrameSize, outData.Length - outOffset);
            if (count <= 0) return 0;
            if (resampler == null) { Array.Copy(pcm, 0, outData, outOffset, count); return count; }
            int inLen = pcm.Length, outLen = count;
            resampler.Process(0, pcm, ref inLen, new Span<short>(outData, outOffset, count), ref outLen);
            return outLen;
        }
    }

    // Frames in arrival order; a Get with nothing waiting plays a lost frame.
    public class SpeexJitterBuffer
    {
        readonly SpeexDecoder decoder;
        readonly Queue<byte[]> frames = new Queue<byte[]>();

        public SpeexJitterBuffer(SpeexDecoder decoder) { this.decoder = decoder; }

        public void Put(byte[] frameData) { lock (frames) frames.Enqueue(frameData); }

        public void Get(short[] decodedFrame)
        {
            byte[] next = null;
            lock (frames) if (frames.Count > 0) next = frames.Dequeue();
            if (next == null) decoder.Decode(null, 0, 0, decodedFrame, 0, true);
            else decoder.Decode(next, 0, next.Length, decodedFrame, 0, false);
        }
    }
}
