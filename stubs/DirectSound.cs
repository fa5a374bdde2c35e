// Ersatz für Microsoft.DirectX.DirectSound (Managed DirectX), das kein Paket-Register anbietet.
// Nur die Mitglieder, die Synth aufruft. Die Wiedergabe und die Aufnahme gibt er an NAudio.WinMM
// (WaveOutEvent, WaveInEvent) weiter; er läuft daher nur unter Windows.
using System;
using NAudio.Wave;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel { Normal }
    public enum WaveFormatTag { Pcm = 1 }
    public enum LockFlag { None, EntireBuffer }
    public enum BufferPlayFlags { Default }

    public class Device
    {
        /// <summary>
        /// This stub ignores both arguments and does nothing, whereas DirectSound uses the
        /// cooperative level to decide how the application shares the sound device with other
        /// applications.
        /// </summary>
        public void SetCooperativeLevel(IntPtr owner, CooperativeLevel level) { }
    }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public short BitsPerSample;
        public short BlockAlign;
        public int AverageBytesPerSecond;

        internal NAudio.Wave.WaveFormat ToNAudio()
        {
            return new NAudio.Wave.WaveFormat(SamplesPerSecond, BitsPerSample, Channels);
        }
    }

    public class BufferDescription
    {
        public WaveFormat Format;
        public bool ControlPan, ControlVolume, ControlFrequency, ControlEffects, DeferLocation, GlobalFocus;
        public int BufferBytes;

        public BufferDescription(WaveFormat format) { Format = format; }
    }

    /// <summary>
    /// Behält die geschriebenen Bytes und spielt sie ab der aktuellen Position bis zum Ende.
    /// </summary>
    public class SecondaryBuffer : IWaveProvider
    {
        private readonly byte[] daten;
        private readonly NAudio.Wave.WaveFormat format;
        private int position;
        private int volume;
        private WaveOutEvent wiedergabe;

        public SecondaryBuffer(BufferDescription desc, Device device)
        {
            daten = new byte[desc.BufferBytes];
            format = desc.Format.ToNAudio();
        }

        NAudio.Wave.WaveFormat IWaveProvider.WaveFormat { get { return format; } }

        /// <summary>Lautstärke in Hundertstel dB, 0 = voll, -10000 = still.</summary>
        public int Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                if (wiedergabe != null) wiedergabe.Volume = (float)Math.Pow(10, value / 2000.0);
            }
        }

        public void Write(int offset, Array data, LockFlag flags)
        {
            lock (daten)
            {
                int bytes = Math.Min(Buffer.ByteLength(data), daten.Length - offset);
                Buffer.BlockCopy(data, 0, daten, offset, bytes);
            }
        }

        public void SetCurrentPosition(int newPosition)
        {
            lock (daten) position = newPosition;
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
            if (wiedergabe == null)
            {
                wiedergabe = new WaveOutEvent();
                wiedergabe.Init(this);
            }
            wiedergabe.Volume = (float)Math.Pow(10, volume / 2000.0);
            wiedergabe.Play();
        }

        public void Stop()
        {
            if (wiedergabe != null) wiedergabe.Stop();
        }

        int IWaveProvider.Read(byte[] buffer, int offset, int count)
        {
            lock (daten)
            {
                int n = Math.Max(0, Math.Min(count, daten.Length - position));
                Buffer.BlockCopy(daten, position, buffer, offset, n);
                position += n;
                return n;
            }
        }
    }

    public class DeviceInformation
    {
        public Guid DriverGuid;
    }

    /// <summary>
    /// Die Aufnahmegeräte von WinMM; die DriverGuid trägt die Gerätenummer.
    /// </summary>
    public class CaptureDevicesCollection
    {
        public DeviceInformation this[int i]
        {
            // Any index yields an entry here, with an invented GUID carrying the index in its
            // first four bytes, which Capture reads back as the WinMM device number; DirectSound
            // instead lists the real driver GUIDs of the installed devices.
            get { return new DeviceInformation { DriverGuid = new Guid(i, 0, 0, new byte[8]) }; }
        }
    }

    public class Capture
    {
        internal readonly int Geraet;

        public Capture(Guid driverGuid)
        {
            Geraet = BitConverter.ToInt32(driverGuid.ToByteArray(), 0);
        }
    }

    public class CaptureBufferDescription
    {
        public WaveFormat Format;
        public int BufferBytes;
    }

    /// <summary>
    /// Ringpuffer, in den WaveInEvent die Aufnahme schreibt.
    /// </summary>
    public class CaptureBuffer : IDisposable
    {
        private readonly byte[] daten;
        private readonly WaveInEvent aufnahme;
        private int schreibPosition;
        private bool schleife;

        public CaptureBuffer(CaptureBufferDescription desc, Capture capture)
        {
            if (capture.Geraet >= WaveInEvent.DeviceCount)
                throw new InvalidOperationException("Kein Aufnahmegerät " + capture.Geraet);
            daten = new byte[desc.BufferBytes];
            aufnahme = new WaveInEvent { DeviceNumber = capture.Geraet, WaveFormat = desc.Format.ToNAudio() };
            aufnahme.DataAvailable += Empfangen;
        }

        private void Empfangen(object sender, WaveInEventArgs e)
        {
            lock (daten)
            {
                for (int i = 0; i < e.BytesRecorded; i++)
                {
                    if (schreibPosition == daten.Length)
                    {
                        if (!schleife) return;
                        schreibPosition = 0;
                    }
                    daten[schreibPosition++] = e.Buffer[i];
                }
            }
        }

        public void Start(bool looping)
        {
            schleife = looping;
            aufnahme.StartRecording();
        }

        public void Stop()
        {
            aufnahme.StopRecording();
        }

        public void GetCurrentPosition(out int capturePosition, out int readPosition)
        {
            // Both outputs get the same write position here, whereas DirectSound reports a read
            // position that trails the capture position.
            lock (daten) capturePosition = readPosition = schreibPosition % daten.Length;
        }

        /// <summary>Liest ranks[0] Bytes ab offset (im Ring) als Feld vom Typ returnedDataType.</summary>
        public Array Read(int offset, Type returnedDataType, LockFlag flag, params int[] ranks)
        {
            int groesse = Buffer.ByteLength(Array.CreateInstance(returnedDataType, 1));
            Array ergebnis = Array.CreateInstance(returnedDataType, Math.Max(0, ranks[0]) / groesse);
            byte[] bytes = new byte[Buffer.ByteLength(ergebnis)];
            lock (daten)
                for (int i = 0; i < bytes.Length; i++) bytes[i] = daten[(offset + i) % daten.Length];
            Buffer.BlockCopy(bytes, 0, ergebnis, 0, bytes.Length);
            return ergebnis;
        }

        public void Dispose()
        {
            aufnahme.Dispose();
        }
    }
}
