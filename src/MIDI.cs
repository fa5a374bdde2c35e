using System;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Controls;

namespace Synth
{
    public partial class MIDI : System.Windows.Window
    {
        /// <summary>
        /// winmm success code; CreateMidi treats any other midiOutOpen result as failure.
        /// </summary>
        private const Int32 MMSYSERR_NOERROR = 0;
        /// <summary>
        /// Device id of the MIDI mapper, used only by StartMidi to ask whether output capabilities
        /// can be read.
        /// </summary>
        private const Int32 MIDI_MAPPER = -1;
        /// <summary>
        /// Passed as dwFlags by InitInput so winmm calls the Callback delegate for every input
        /// message.
        /// </summary>
        public const Int32 CALLBACK_FUNCTION = 0x00030000;      /* dwCallback is a FARPROC */
        /// <summary>
        /// CreateMidi opens the output with this flag, so output operations send no notifications
        /// back.
        /// </summary>
        public const Int32 CALLBACK_NULL = 0;      /* no callback */

        /// <summary>
        /// Mirrors the native input capabilities record field by field. CharSet.Auto matches the
        /// same setting on midiInGetDevCaps, so the fixed name buffer is marshalled in the same
        /// character width the chosen entry point fills. Marshal.SizeOf of this struct is the size
        /// argument the API checks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MidiInCapabilities
        {
            /// <summary>
            /// Length in characters of the fixed product name buffer in the native record.
            /// </summary>
            private const int MaxProductNameLength = 32;

            private UInt16 manufacturerId;
            private UInt16 productId;
            private UInt32 driverVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxProductNameLength)]
            private string productName;
#pragma warning disable 169, 414
            private Int32 support;
#pragma warning restore 169, 414

            /// <summary>
            /// Widens the unsigned 16-bit id to Int32 for the device list in DeviceDetails.
            /// </summary>
            public Int32 ProductId { get { return this.productId; } }
            public String ProductName { get { return this.productName; } }

        }


        /// <summary>
        /// Static helpers that unpack a short MIDI message packed into an Int32 as winmm delivers
        /// it: status byte in bits 0..7, first data byte in bits 8..15, second in bits 16..23.
        /// </summary>
        public class MidiEvent
        {
            /// <summary>
            /// First data byte, the note number for note messages; for 0x00643C90 this gives 0x3C =
            /// 60.
            /// </summary>
            public static Int32 Ton(Int32 rawMessage)
            {
                return (rawMessage & 0x0000ff00) >> 8;
            }
            /// <summary>
            /// Second data byte, the velocity for note messages; for 0x00643C90 this gives 0x64 =
            /// 100.
            /// </summary>
            public static Int32 Vel(Int32 rawMessage)
            {
                return (rawMessage & 0x00ff0000) >> 16;
            }

            /// <summary>
            /// Low byte, the status including its channel nibble, e.g. 0x90 = 144 on channel 0 or
            /// 0x93 = 147 on channel 3; Callback folds the channel away afterwards.
            /// </summary>
            public static Int32 FromRawMessage(Int32 rawMessage)
            {
                return rawMessage & 0x000000ff;
            }
        }

        /// <summary>
        /// Field order follows the winmm stream event record: delta time, stream id, event word,
        /// then parameters.
        /// </summary>
        public struct MIDIEVENT
        {
            public Int32 dwDeltaTime;
            public Int32 dwStreamID;
            public Int32 dwEvent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public Int32 dwParms;
        }

        /// <summary>
        /// Message codes winmm passes as the second Callback argument for the input device; only
        /// Data is acted on.
        /// </summary>
        public enum MidiInMes
        {
            Open = 0x3C1,  // 961
            Close = 0x3C2,  // 962
            Data = 0x3C3,  // 963
            LongData = 0x3C4,  // 964
            Error = 0x3C5,  // 965
            LongError = 0x3C6,  // 966
            MoreData = 0x3CC,  // 972
        }

        /// <summary>
        /// Signature of the input callback. InitInput stores the instance in the field callback, so
        /// the delegate stays referenced while winmm holds its pointer.
        /// </summary>
        public delegate void MidiInCallback(IntPtr midiInHandle, MidiInMes message, IntPtr userData, IntPtr messageParameter1, IntPtr messageParameter2);

        /// <summary>
        /// Sends one packed short message to an open output handle; ChangeSound, NoteOn, NoteOff
        /// and NoteStop ignore the result.
        /// </summary>
        [DllImport("winmm.dll")]
  
        public static extern IntPtr midiOutShortMsg(IntPtr handleMIDIOut, Int32 messageMIDI);


        /// <summary>
        /// Fills a MIDIOUTCAPS record for device id; StartMidi calls it with MIDI_MAPPER only as a
        /// check before opening output.
        /// </summary>
        [DllImport("winmm.dll")]

        public static extern Int32 midiOutGetDevCaps(int id, ref MIDIOUTCAPS MidiOutCaps, uint cbMidiOutCaps);
        /// <summary>
        /// Managed copy of the native output capabilities record with a fixed 32-character name
        /// buffer.
        /// </summary>
        public struct MIDIOUTCAPS
        {
            public Int16 wMid;
            public Int16 wPid;
            public Int32 vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String szPname;
            public Int16 wTechnology;
            public Int16 wVoices;
            public Int16 wNotes;
            public Int16 wChannelMask;
            public Int32 dwSupport;
        }

        /// <summary>
        /// Number of MIDI output devices present.
        /// </summary>
        [DllImport("winmm.dll")]
    
        public static extern uint midiOutGetNumDevs();

        /// <summary>
        /// Opens output device id and writes the new handle into handleMIDIOut through the ref
        /// parameter.
        /// </summary>
        [DllImport("winmm.dll")]
    
        public static extern uint midiOutOpen(ref IntPtr handleMIDIOut, uint id, IntPtr callback, IntPtr callbackInstance, Int32 flags);
        /// <summary>
        /// Releases an output handle obtained from midiOutOpen.
        /// </summary>
        [DllImport("winmm.dll")]
        
        public static extern uint midiOutClose(IntPtr handleMIDIOut);

        /// <summary>
        /// Opens an input device; winmm calls callback for each message because InitInput passes
        /// CALLBACK_FUNCTION.
        /// </summary>
        [DllImport("winmm.dll")]
        
        public static extern int midiInOpen(out IntPtr hMidiIn, int uDeviceID, MidiInCallback callback, int dwInstance, int dwFlags);

        /// <summary>
        /// Stops input and returns pending buffers; Dispose calls it before closing.
        /// </summary>
        [DllImport("winmm.dll")]
        
        public static extern int midiInReset(IntPtr hMidiIn);


        /// <summary>
        /// Starts delivery of input messages; Data timestamps in messageParameter2 count
        /// milliseconds from this call.
        /// </summary>
        [DllImport("winmm.dll")]
        
        public static extern int midiInStart(IntPtr hMidiIn);

        /// <summary>
        /// Halts input delivery without closing the handle.
        /// </summary>
        [DllImport("winmm.dll")]
        
        public static extern int midiInStop(IntPtr hMidiIn);


        /// <summary>
        /// Count of input devices; zero makes the constructor skip opening input.
        /// </summary>
        [DllImport("winmm.dll")]
        
        public static extern int midiInGetNumDevs();

        /// <summary>
        /// Releases the input handle; DeviceDetails and Dispose call it before a new handle is made
        /// or the object goes away.
        /// </summary>
        [DllImport("winmm.dll")]
        
        public static extern int midiInClose(IntPtr hMidiIn);


        /// <summary>
        /// Fills MidiInCapabilities for deviceId; size must be Marshal.SizeOf of the struct.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        public static extern Int32 midiInGetDevCaps(Int32 deviceId, out MidiInCapabilities capabilities, Int32 size);

        [DllImport("winmm.dll")]
        public static extern Int32 midiInGetErrorText(Int32 err, string lpText, Int32 uSize);

        [DllImport("winmm.dll")]
        public static extern Int32 midiInGetID(IntPtr hMidiIn, Int32 lpuDeviceId);

        /// <summary>
        /// Output handle, IntPtr.Zero until CreateMidi opens the device; every note and sound
        /// message goes through it.
        /// </summary>
        private IntPtr handleMidi = IntPtr.Zero;
        /// <summary>
        /// Buffer handed by ref to midiOutGetDevCaps in StartMidi.
        /// </summary>
        private MIDIOUTCAPS midiOutCaps = new MIDIOUTCAPS();
        /// <summary>
        /// Display name of the active input device; the fixed fallback text is restored whenever no
        /// device exists or the capability query throws.
        /// </summary>
        public string MidiInName = "Kein Device aktiv";

        /// <summary>
        /// Called by winmm for every input message. For Data, messageParameter1 holds the packed
        /// message and messageParameter2 the milliseconds since midiInStart. PosFaktor converts
        /// milliseconds to ticks and tickFaktor converts milliseconds to quarter notes: with Ticks
        /// 120 and Tempo 120, PosFaktor is 0.24 and tickFaktor 0.002, so 500 ms become 120 ticks or
        /// 1.0 quarter. Note on/off messages are appended to track InpTrack; other data messages
        /// can only reinitialise the track while MidiInStarte is 2.
        /// </summary>
        void Callback(IntPtr midiInHandle, MidiInMes message, IntPtr userData, IntPtr messageParameter1, IntPtr messageParameter2)
        {
            Int32 raw;
            double PosFaktor = ((double)Ticks * (double)Tempo / 60000.0);
            double tickFaktor = (double)Tempo / 60000.0;
            switch (message)
            {
                case MidiInMes.Open:
                    break;

                case MidiInMes.Close:
                    break;

                case MidiInMes.Data:

                    // Keeps only the status byte so the channel can be folded below.
                    raw = MidiEvent.FromRawMessage(messageParameter1.ToInt32());
                    // Every note-off status 128..143 becomes 128 and every note-on 144..159
                    // becomes 144. A note-on with velocity 0 also becomes 128, because keyboards
                    // commonly send it to release a key.
                    if (raw >= 128 & raw < 144) { raw = 128; }
                    if (raw >= 144 & raw < 160) { raw = 144; if (MidiEvent.Vel(messageParameter1.ToInt32()) == 0) raw = 128; }

                    switch (raw)
                    {
                        // Note off: the slot counter wraps from 10000 back to 1, so recorded
                        // events stay within 1..10000 and older entries get overwritten.
                        case 128:
                            if (EventNummer[InpTrack] < 10000) EventNummer[InpTrack]++;
                            else EventNummer[InpTrack] = 1;
                            Event[InpTrack, EventNummer[InpTrack]] = raw;
                            Ton[InpTrack, EventNummer[InpTrack]] = MidiEvent.Ton(messageParameter1.ToInt32());
                            // Channel comes from the track number, not from the keyboard: track 1
                            // gives channel 0 and track 17 gives 0 again, while track 0 gives
                            // (−1)&15 = 15.
                            TonKanal[InpTrack, EventNummer[InpTrack]] = (InpTrack - 1) & 15;
                            Velo[InpTrack, EventNummer[InpTrack]] = MidiEvent.Vel(messageParameter1.ToInt32());
                            AbsZeit[InpTrack, EventNummer[InpTrack]] = messageParameter2.ToInt32();
                            // Delta in ticks from the previous stored event of this track. With
                            // the previous entry at 1000 ms, this one at 1500 ms and PosFaktor
                            // 0.24, the delta is 120. For the first slot this uses AbsZeit index
                            // 0, which the reinitialisation block below sets.
                            DeltaZeit[InpTrack, EventNummer[InpTrack]] = (Int32)(PosFaktor * (AbsZeit[InpTrack, EventNummer[InpTrack]] - AbsZeit[InpTrack, EventNummer[InpTrack] - 1]));
                            // Absolute position in quarter notes, the same unit as Start from the
                            // file parsers: 1500 ms at 120 bpm gives 3.0.
                            Start[InpTrack, EventNummer[InpTrack]] = tickFaktor * AbsZeit[InpTrack, EventNummer[InpTrack]];
                            Dauer[InpTrack, EventNummer[InpTrack]] = 0;
                            ni[InpTrack] = EventNummer[InpTrack];
                            // Walks back to the newest earlier entry with the same note number and
                            // sets its length to the gap. A note-on at 1000 ms released at 1500 ms
                            // at 120 bpm gets Dauer 1.0. The loop stops at the first hit, so only
                            // the most recent matching entry is changed.
                            for (Int32 t = EventNummer[InpTrack] - 1; t >= 1; t--)
                            {
                                if (Ton[InpTrack, EventNummer[InpTrack]] == Ton[InpTrack, t])
                                {
                                    Dauer[InpTrack, t] = tickFaktor * (AbsZeit[InpTrack, EventNummer[InpTrack]] - AbsZeit[InpTrack, t]);
                                    break;
                                }
                            }

                            // Returning here keeps note messages out of the reinitialisation block
                            // after the switch.
                            return;

                        // Note on.
                        case 144:
                            if (EventNummer[InpTrack] < 10000) EventNummer[InpTrack]++;
                            else EventNummer[InpTrack] = 1;
                            // On the first note of a new recording with Record 0, the input is
                            // stopped and restarted so that later timestamps count from this note,
                            // and this note is placed at time 0.
                            if (EventNummer[InpTrack] == 1 && Record == 0)
                            {
                                EventReadPosition[InpTrack] = 0;
                                MidiInRestart();
                                AbsZeit[InpTrack, EventNummer[InpTrack]] = 0;
                            }
                            else AbsZeit[InpTrack, EventNummer[InpTrack]] = messageParameter2.ToInt32();
                            Event[InpTrack, EventNummer[InpTrack]] = raw;
                            Ton[InpTrack, EventNummer[InpTrack]] = MidiEvent.Ton(messageParameter1.ToInt32());
                            TonKanal[InpTrack, EventNummer[InpTrack]] = (InpTrack - 1) & 15;
                            Velo[InpTrack, EventNummer[InpTrack]] = MidiEvent.Vel(messageParameter1.ToInt32());
                            DeltaZeit[InpTrack, EventNummer[InpTrack]] = (Int32)(PosFaktor * (AbsZeit[InpTrack, EventNummer[InpTrack]] - AbsZeit[InpTrack, EventNummer[InpTrack] - 1]));
                            Start[InpTrack, EventNummer[InpTrack]] = tickFaktor * AbsZeit[InpTrack, EventNummer[InpTrack]];
                            // Provisional length of 250 ms in quarters, 0.5 at 120 bpm; the
                            // backward search in the note-off case replaces it when the key is
                            // released.
                            Dauer[InpTrack, EventNummer[InpTrack]] = tickFaktor * 250;
                            // Event was just set to 144, so this counts each recorded note.
                            if (Event[InpTrack, EventNummer[InpTrack]] == 144) NumNotes[InpTrack]++;
                            // ni mirrors the input counter so the display and the analysis methods
                            // see the new entry.
                            ni[InpTrack] = EventNummer[InpTrack];
                            return;
                    }
                    // Reached only for data messages that are neither note on nor note off. While
                    // MidiInStarte is 2 and the track is still empty, the track's counters are
                    // cleared, slot 0 receives the current timestamp as the base for the first
                    // delta, and MidiInStarte becomes 1.
                    if (MidiInStarte == 2 && EventNummer[InpTrack] == 0)
                    {
                        EventNummer[InpTrack] = 0;
                        EventReadPosition[InpTrack] = 0;
                        AbsZeit[InpTrack, EventNummer[InpTrack]] = messageParameter2.ToInt32();
                        NumNotes[InpTrack] = 0;
                        MidiInStarte = 1;
                        stop = 0;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the delegate in the callback field before handing it to winmm, then opens
        /// deviceNo with instance data 0. The result of midiInOpen is not checked. No messages
        /// arrive until Starte calls midiInStart.
        /// </summary>
        public void InitInput()
        {
            callback = Callback;
            midiInOpen(out hMidiIn, deviceNo, callback, 0, CALLBACK_FUNCTION);
        }

        /// <summary>
        /// Input handle written by midiInOpen and used by Starte, Stop, Reset and the close calls.
        /// </summary>
        private IntPtr hMidiIn = IntPtr.Zero;
        /// <summary>
        /// Selected input device; −1 until the constructor finds at least one device and sets 0.
        /// </summary>
        public Int32 deviceNo = -1;

        /// <summary>
        /// Live count from winmm on every read, not a cached value.
        /// </summary>
        public static Int32 NumberOfDevices
        {
            get { return midiInGetNumDevs(); }
        }

        /// <summary>
        /// Last written slot per recording track for Callback, with 17 entries for tracks 0..16.
        /// </summary>
        public int[] EventNummer = new int[17];
        /// <summary>
        /// Cleared by Callback at the start of a recording.
        /// </summary>
        public int[] EventReadPosition = new int[17];

        /// <summary>
        /// Builds the window, fills the name tables, then counts input devices. With none it keeps
        /// the fallback name and opens nothing. Otherwise it reads device 0's name and opens it.
        /// deviceNo is set to 0 before anything in the try can throw, so InitInput still runs if
        /// only the name lookup fails.
        /// </summary>
        public MIDI()
        {
            InitializeComponent();
            Init();
            NumberDevices = midiInGetNumDevs();
            if (NumberDevices == 0)
            {
                MidiInName = "Kein Device aktiv";
                return;
            }
            MidiInCapabilities caps;
            Int32 capSize;

            try
            {
                deviceNo = 0;
                caps = new MidiInCapabilities();
                // Unmanaged size of the struct, which the API uses to know how much it may fill.
                capSize = Marshal.SizeOf(caps);

                midiInGetDevCaps(deviceNo, out caps, capSize);
                MidiInName = caps.ProductName;
            }
            catch
            { MidiInName = "Kein Device aktiv"; }
            if (deviceNo >= 0) InitInput();
        }


        /// <summary>
        /// Lists every input device in a MidiInDevices dialog, shows it modally, and takes the
        /// selection, or device 0 if SelDev is negative. It then reads the new device name and
        /// closes the current handle before InitInput overwrites hMidiIn with the reopened device.
        /// Input is restarted at the end.
        /// </summary>
        public void DeviceDetails()
        {
            MidiInDevices w2 = new MidiInDevices();
            
            w2.Visibility = Visibility.Visible;
            MidiInCapabilities caps;
            Int32 capSize;
            caps = new MidiInCapabilities();
            capSize = Marshal.SizeOf(caps);

            NumberDevices = midiInGetNumDevs();
            w2.NumDevices = NumberDevices;
            for (int t = 0; t < NumberDevices; t++)
            {
                midiInGetDevCaps(t, out caps, capSize);
                w2.ID[t] = caps.ProductId;
                w2.Produkt[t] = caps.ProductName;
            }
            w2.ShowDialog();
            if (w2.SelDev >= 0) deviceNo = w2.SelDev;
            else deviceNo = 0;

            midiInGetDevCaps(deviceNo, out caps, capSize);
            MidiInName = caps.ProductName;

            // Closing first releases the previous device; InitInput would otherwise replace
            // hMidiIn and the old handle could no longer be closed.
            midiInClose(hMidiIn);
            if (deviceNo >= 0) InitInput();
            Starte();
        }
        /// <summary>
        /// Resets, then closes the input. KeepAlive keeps the callback delegate reachable until
        /// after midiInClose, so winmm cannot call into a collected delegate while the handle is
        /// still open.
        /// </summary>
        public void Dispose()
        {
            Reset();
            midiInClose(hMidiIn);
            GC.KeepAlive(callback);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stop followed by start; Callback uses it on the first recorded note so timestamps count
        /// from that note.
        /// </summary>
        public void MidiInRestart()
        {
            Stop();
            Starte();
        }

        /// <summary>
        /// Begins input delivery on hMidiIn; Data messages only reach Callback after this.
        /// </summary>
        public void Starte()
        {
            midiInStart(hMidiIn);
        }

        public void Stop()
        {
            midiInStop(hMidiIn);
        }

        public void Reset()
        {
            midiInReset(hMidiIn);
        }


        /// <summary>
        /// Channel nibble ORed into every outgoing status byte by ChangeSound, NoteOn and NoteOff;
        /// 1 selects the second channel.
        /// </summary>
        private Int32 KANAL = 1;
        /// <summary>
        /// Velocity of notes played through the output methods.
        /// </summary>
        private Int32 Starke = 120;
        /// <summary>
        /// Holds the note that NoteStop last released.
        /// </summary>
        private Int32 Note = 60;
        /// <summary>
        /// Velocity given to notes inserted by InsertTon.
        /// </summary>
        public Int32 Velocity = 100;

        /// <summary>
        /// Set from the time signature event by MetaEvent0.
        /// </summary>
        private Int32 Clocks = 1;
        private Int32 Aufloesung = 1;
        /// <summary>
        /// MetaEvent0 sets these two from fixed byte offsets of the time signature event; they
        /// appear only in its description text.
        /// </summary>
        public Int32 TaktNom = 4;
        public Int32 TaktViertel = 4;
        public Int32 Notenlange = 1;
        /// <summary>
        /// Beats per minute. OpenMidi starts at 120 and a tempo meta event sets 60000000 divided by
        /// microseconds per quarter. Most methods derive 60000/Tempo milliseconds per quarter from
        /// it, 500 at 120.
        /// </summary>
        public Int64 Tempo = 120;
        public Int32 Oktave = 3;


        /// <summary>
        /// Each event handler compares its counter with this limit before storing and skips storing
        /// beyond it.
        /// </summary>
        private int EVENTZAHL = 100000;
        /// <summary>
        /// Per-track name from the track name meta event; OpenMidi sets "No Name" as the default
        /// for format 1 and a count summary for format 0.
        /// </summary>
        public string[] Trackname = new string[33];
        /// <summary>
        /// Chunk body length of each track as read from the file header.
        /// </summary>
        private int[] Lange = new int[33];
        /// <summary>
        /// Scratch bytes for header fields and format 1 chunk bodies before they are copied into
        /// track.
        /// </summary>
        byte[] buffer = new byte[100000];
        /// <summary>
        /// Raw body of each format 1 track chunk, one row per track, kept until the second parsing
        /// pass.
        /// </summary>
        byte[,] track = new byte[33, 100000];
        /// <summary>
        /// Bytes of the chunk currently being parsed; every event handler reads from it at absolute
        /// offsets.
        /// </summary>
        byte[] b = new byte[100000];

        /// <summary>
        /// 1 for a track without notes, 0 otherwise. OpenMidi sets it after loading, and
        /// BestimmeStartDauerNeu lengthens notes of free tracks by a sixteenth.
        /// </summary>
        public int[] Frei = new int[33];
        /// <summary>
        /// Full path of the file last opened or saved.
        /// </summary>
        public string MidiPath = "";
        public string MidiFileName = "";
        public string MidiName = "";

        /// <summary>
        /// Ticks per quarter note from the file header; dividing by it turns tick sums into
        /// quarter-note positions.
        /// </summary>
        public int Ticks = 120;
        public int Takt = 120;

        /// <summary>
        /// Controller names indexed by controller number, filled by InitController and used in
        /// event descriptions.
        /// </summary>
        private string[] Control = new string[128];
        private string mes = "";
        /// <summary>
        /// Only events with an index below this get a description, and UpdateList shows at most 200
        /// rows.
        /// </summary>
        int NIDoc = 200;

        public string Copyright = "";


        /// <summary>
        /// Highest used event index per track. The parsers and InsertTon store events from index 1,
        /// and loops that start at 0 treat entry 0 as a base entry.
        /// </summary>
        public int[] ni = new int[33];
        /// <summary>
        /// Total ticks of a track, the sum of all its deltas.
        /// </summary>
        public int[] NumTicks = new int[33];
        public int[] Kanal = new int[33];
        /// <summary>
        /// Program number per track, taken from program change events and written as a program
        /// change at the head of each saved track.
        /// </summary>
        public int[] TrackSound = new int[33];
        /// <summary>
        /// Instrument name of the first program change seen in a track, or a fixed label for the
        /// input track.
        /// </summary>
        public string[] SoundName = new string[33];


        /// <summary>
        /// Text description of each event for the list view; only events with an index below NIDoc
        /// get one.
        /// </summary>
        public string[,] EText = new string[33, 1000];
        /// <summary>
        /// Scratch flags used during length calculation: a note-off that has already been paired
        /// with a note-on is marked so a later note-on of the same pitch takes the next one.
        /// </summary>
        private int[] Verwendet = new int[50000];
        /// <summary>
        /// Event type per track and index: 128 note off, 144 note on, 160, 176, 192, 208 and 224
        /// for the other channel messages, 597 for stored meta events, 0 for SysExc7. The channel
        /// is kept apart in TonKanal.
        /// </summary>
        public int[,] Event = new int[21, 50000];
        /// <summary>
        /// Ticks since the previous entry of the same track; saving adds these up, so every entry's
        /// delta counts even if the entry is not written.
        /// </summary>
        public int[,] DeltaZeit = new int[21, 50000];
        /// <summary>
        /// Start in quarter notes from the track beginning; with Ticks 480, a tick sum of 960 gives
        /// 2.0.
        /// </summary>
        public double[,] Start = new double[21, 50000];
        /// <summary>
        /// Absolute tick of the event.
        /// </summary>
        public int[,] Begin = new int[21, 50000];
        /// <summary>
        /// Note length in quarter notes, set on note-on entries; note-off entries get 0 from
        /// InsertTon.
        /// </summary>
        public double[,] Dauer = new double[21, 50000];
        /// <summary>
        /// First data byte: note number for notes, controller number, program number or pitch-bend
        /// low byte.
        /// </summary>
        public int[,] Ton = new int[21, 50000];
        /// <summary>
        /// Channel 0..15 of the entry; SaveMidi adds it to Event to form the status byte.
        /// </summary>
        public int[,] TonKanal = new int[21, 50000];
        /// <summary>
        /// Second data byte: velocity for notes, controller value, pitch-bend high byte.
        /// </summary>
        public int[,] Velo = new int[21, 50000];
        /// <summary>
        /// Millisecond timestamps of recorded events, filled only by Callback.
        /// </summary>
        public int[,] AbsZeit = new int[21, 50000];
        /// <summary>
        /// 1 where the parser found running status for the entry, otherwise 0.
        /// </summary>
        public int[,] Run = new int[21, 50000];
        /// <summary>
        /// Note-on count per track; several methods use a count above zero to decide whether a
        /// track holds music.
        /// </summary>
        public int[] NumNotes = new Int32[21];

        public int Nachklang = 100;

        /// <summary>
        /// Length of a 4/4 bar in milliseconds, 240000/Tempo, i.e. 2000 at 120 bpm; recomputed by
        /// Init and the analysis methods.
        /// </summary>
        public double Taktlange = 2000;
        public double Viertellange = 500;

        /// <summary>
        /// Copied once from Window1; ReadEvents0 shows parse exceptions only when it is 1.
        /// </summary>
        public int ErrorMess = Window1.ErrorMess;
        /// <summary>
        /// General MIDI program names by program number 0..127.
        /// </summary>
        public string[] Instrument = new string[128];
        public Int32[,] Daten = new Int32[21, 50000];
        /// <summary>
        /// Lowest and highest note-on pitch per track and a flag set to 1 when the track has notes,
        /// all written by the analysis methods.
        /// </summary>
        public int[] TiefsteNote = new int[33];
        public int[] HochsteNote = new int[33];
        public int[] TrackTyp = new int[33];
        public int[,] TaktMerker = new int[33, 5000];
        /// <summary>
        /// Start of the latest note in milliseconds and the song length in bars derived from it.
        /// </summary>
        public int MaxDauer = 8000;
        public int MaxTakte = 4;

        /// <summary>
        /// Keeps the input delegate referenced for as long as this object lives.
        /// </summary>
        MidiInCallback callback;
        public int SoundNummer = 0;



        /// <summary>
        /// Key signature byte taken by MetaEvent0.
        /// </summary>
        private int Vorzeichen;

        /// <summary>
        /// True after a successful midiOutOpen; CreateMidi and CloseMidi use it so the device is
        /// opened and closed at most once.
        /// </summary>
        public bool MidiOffen;
        /// <summary>
        /// Output device id passed to midiOutOpen; it stays 0.
        /// </summary>
        private uint OutDevice;
        /// <summary>
        /// State shared with Callback: 2 lets the next non-note data message reinitialise the input
        /// track, after which Callback sets it to 1.
        /// </summary>
        public int MidiInStarte;
        /// <summary>
        /// Incremented by several edit and analysis methods and zeroed by Callback.
        /// </summary>
        private int stop;
        /// <summary>
        /// Bar at which SucheErsteNote's four-bar window begins.
        /// </summary>
        public int TaktStart;
        /// <summary>
        /// Current track: parsers store into it, and DelNote, SuchEvent and SucheErsteNote act on
        /// it.
        /// </summary>
        public int Track;
        public int Format;
        public int Tracks;
        /// <summary>
        /// Last channel status byte seen, reused for events written with running status.
        /// </summary>
        private int StatusByte;
        /// <summary>
        /// During format 1 parsing, the slot counter of the current track; in format 0 handlers,
        /// the slot just taken in ni[Track].
        /// </summary>
        public int NI;
        public int CopyrightTrack;
        /// <summary>
        /// 1 while the current event uses running status, so handlers read data bytes from pos
        /// instead of pos + 1.
        /// </summary>
        public int Running;
        /// <summary>
        /// Delta ticks handed to the handler for the current event.
        /// </summary>
        private int Zeit;
        private int Eventcode;
        /// <summary>
        /// Running absolute tick position inside the chunk being parsed.
        /// </summary>
        private int TickSumme;
        /// <summary>
        /// First and last event index of the window found by SucheErsteNote.
        /// </summary>
        public int Anfang;
        public int Ende;
        /// <summary>
        /// Indices of the note-on and note-off found by DelNote and SuchEvent, 0 when nothing
        /// matched.
        /// </summary>
        public int MerkEvent;
        public int MerkOff;
        public int NumberDevices;
        /// <summary>
        /// Sum of all note lengths in milliseconds after analysiereMidi.
        /// </summary>
        public double SumDauer;
        public int Moll;
        /// <summary>
        /// Track that Callback records into; OpenMidi sets it to 0.
        /// </summary>
        public int InpTrack;
        /// <summary>
        /// When 0, the first recorded note restarts the input clock.
        /// </summary>
        public int Record;


        /// <summary>
        /// Returns in milliseconds the earliest first note across tracks 1..16. For each track only
        /// the first note-on is checked, since entries are ordered by time. The sentinel of 1e6
        /// quarters marks "nothing found" and yields 0. At Tempo 120 an earliest Start of 2.0 gives
        /// 500 × 2.0 = 1000 ms.
        /// </summary>
        public double SuchAnfang()
        {
            int t, x;
            double Anfangsposition = 1000000.0;
            double msProViertel = 60000.0 / (double)Tempo;
            for (t = 1; t <= 16; t++)
            {
                for (x = 1; x <= ni[t]; x++)
                {
                    if (Event[t, x] == 144)
                    {
                        if (Start[t, x] < Anfangsposition) Anfangsposition = Start[t, x];
                        break;
                    }
                }
            }
            if (Anfangsposition < 1000000.0) return (msProViertel * Anfangsposition);
            return (0);
        }

        /// <summary>
        /// Finds the range of entries of Track covering four bars from bar TaktStart. Start is
        /// scaled to milliseconds and compared with bar boundaries: at Tempo 120 each bar is 2000
        /// ms, so TaktStart 2 covers 4000 up to 12000 ms, Start 8 up to 24 quarters. Anfang keeps
        /// its previous value if no entry reaches the window; the return value is always 0.
        /// </summary>
        public int SucheErsteNote()
        {
            Taktlange = 240000.0 / (double)Tempo;
            double msProViertel = 60000.0 / (double)Tempo;
            int x;
            for (x = 0; x < ni[Track]; x++)
            {
                if (msProViertel * Start[Track, x] >= Taktlange * TaktStart)
                {
                    Anfang = x;
                    break;
                }
            }
            Ende = 0;
            for (x = Anfang; x <= ni[Track]; x++)
            {
                // The first entry at or beyond the window end marks Ende as the entry just before
                // it.
                if (msProViertel * Start[Track, x] >= Taktlange * (TaktStart + 4))
                {
                    Ende = x - 1;
                    break;
                }
            }
            // When no later entry was found, Ende falls back to ni − 1, and it is never left
            // negative.
            if (Ende == 0) Ende = ni[Track] - 1;
            if (Ende < 0) Ende = 0;
            return (0);
        }

        /// <summary>
        /// Inserts a note through InsertTon, then recomputes every delta of track t from the Start
        /// positions, so all deltas agree with the shifted entries. With Ticks 120, Starts of 1.0
        /// and 1.5 give a delta of 60 ticks.
        /// </summary>
        public void InsertDrum(int t, int Tonnummer, double AbsZeit, double Delta)
        {
            InsertTon(t, Tonnummer, AbsZeit, Delta);
            // Deltazeiten aus den Startpositionen neu berechnen
            DeltaZeit[t, 1] = (Int32)(Ticks * Start[t, 1]);
            for (int x = 2; x <= ni[t]; x++)
                DeltaZeit[t, x] = (Int32)Math.Round(Ticks * (Start[t, x] - Start[t, x - 1]));
            stop++;
        }

        /// <summary>
        /// Inserts a note-on and its note-off into track t so entries stay sorted by Start. AbsZeit
        /// and Delta are milliseconds; a Delta of 0 means one quarter. At Tempo 120, AbsZeit 1000
        /// with Delta 0 gives StartPos 2.0, Delta 500 and EndPos 3.0. Each insertion moves eight
        /// per-event arrays up by one slot; AbsZeit, Run and EText are not moved.
        /// </summary>
        public void InsertTon(int t, int Tonnummer, double AbsZeit, double Delta)
        {
            int x, Position, Suchbeginn;
            double msProViertel = 60000.0 / (double)Tempo;
            double StartPos = AbsZeit / msProViertel;
            if (Delta == 0) Delta = msProViertel;
            double EndPos = (AbsZeit + Delta) / msProViertel;

            // Note On einfügen
            Position = ni[t] + 1;
            // The note-on goes before the first entry that starts strictly later, so it follows
            // entries with the same start; with none later it is appended.
            for (x = 1; x <= ni[t]; x++)
            {
                if (Start[t, x] > StartPos)
                {
                    Position = x;
                    break;
                }
            }
            // Moves from the end downward so every entry is copied before its slot is overwritten.
            for (x = ni[t]; x >= Position; x--)
            {
                Event[t, x + 1] = Event[t, x];
                DeltaZeit[t, x + 1] = DeltaZeit[t, x];
                Start[t, x + 1] = Start[t, x];
                Begin[t, x + 1] = Begin[t, x];
                Dauer[t, x + 1] = Dauer[t, x];
                Ton[t, x + 1] = Ton[t, x];
                TonKanal[t, x + 1] = TonKanal[t, x];
                Velo[t, x + 1] = Velo[t, x];
            }
            ni[t]++;
            Event[t, Position] = 144;
            Start[t, Position] = StartPos;
            // Absolute ticks: 1000 ms × 120 ticks / 500 ms per quarter = 240.
            Begin[t, Position] = (Int32)(AbsZeit * Ticks / msProViertel);
            // Delta from the preceding entry's start, or the absolute tick count when the note
            // becomes the first entry.
            if (Position > 1)
                DeltaZeit[t, Position] = (Int32)Math.Round((Start[t, Position] - Start[t, Position - 1]) * Ticks);
            else
                DeltaZeit[t, Position] = Begin[t, Position];
            Dauer[t, Position] = Delta / msProViertel;
            Ton[t, Position] = Tonnummer;
            // Takes the channel of the neighbouring entry so the new note plays like the rest of
            // the track; the first entry gets the channel derived from the track number.
            if (Position > 1) TonKanal[t, Position] = TonKanal[t, Position - 1];
            else TonKanal[t, Position] = (t - 1) & 15;
            Velo[t, Position] = Velocity;
            // The entry that now follows starts after the new note, so its delta shrinks by the
            // new delta, clamped at 0; this keeps its absolute time unchanged.
            DeltaZeit[t, Position + 1] = DeltaZeit[t, Position + 1] - DeltaZeit[t, Position];
            if (DeltaZeit[t, Position + 1] < 0) DeltaZeit[t, Position + 1] = 0;

            // Note Off einfügen
            Suchbeginn = Position + 1;
            Position = ni[t] + 1;
            for (x = Suchbeginn; x <= ni[t]; x++)
            {
                if (Start[t, x] > EndPos)
                {
                    Position = x;
                    break;
                }
            }
            for (x = ni[t]; x >= Position; x--)
            {
                Event[t, x + 1] = Event[t, x];
                DeltaZeit[t, x + 1] = DeltaZeit[t, x];
                Start[t, x + 1] = Start[t, x];
                Begin[t, x + 1] = Begin[t, x];
                Dauer[t, x + 1] = Dauer[t, x];
                Ton[t, x + 1] = Ton[t, x];
                TonKanal[t, x + 1] = TonKanal[t, x];
                Velo[t, x + 1] = Velo[t, x];
            }
            ni[t]++;
            Event[t, Position] = 128;
            // The note-off delta runs from the entry before it to EndPos: EndPos 3.0 after an
            // entry at 2.0 with Ticks 120 gives 120.
            DeltaZeit[t, Position] = (Int32)Math.Round((EndPos - Start[t, Position - 1]) * Ticks);
            Start[t, Position] = (AbsZeit + Delta) / msProViertel;
            Begin[t, Position] = (Int32)((AbsZeit + Delta) * Ticks / msProViertel);
            Dauer[t, Position] = 0;
            Ton[t, Position] = Tonnummer;
            TonKanal[t, Position] = TonKanal[t, Position - 1];
            Velo[t, Position] = Velocity;
            DeltaZeit[t, Position + 1] = DeltaZeit[t, Position + 1] - DeltaZeit[t, Position];
            if (DeltaZeit[t, Position + 1] < 0) DeltaZeit[t, Position + 1] = 0;
            // A pair counts as one note.
            NumNotes[t]++;
        }

        /// <summary>
        /// Removes the note of pitch Tonnummer that sounds at AbsZeit milliseconds in Track. The
        /// note-on must start before AbsZeit and end after it: at Tempo 120, Start 2.0 and Dauer
        /// 1.0 cover 1000..1500 ms, so 1200 hits. The note-off is the next entry of that pitch
        /// after the on whose time lies past AbsZeit. Index 0 means "not found", so nothing changes
        /// if either search fails.
        /// </summary>
        public void DelNote(int Tonnummer, double AbsZeit, int NeueNote)
        {
            int x;
            int OffPosition = 0;
            double msProViertel = 60000.0 / (double)Tempo;
            MerkEvent = 0;
            MerkOff = 0;

            // Note On an der Position suchen
            for (x = 0; x <= ni[Track]; x++)
            {
                if (Event[Track, x] == 144 && Ton[Track, x] == Tonnummer
                    && msProViertel * (Start[Track, x] + Dauer[Track, x]) > AbsZeit
                    && msProViertel * Start[Track, x] < AbsZeit)
                {
                    MerkEvent = x;
                    break;
                }
            }
            // passendes Note Off suchen
            for (x = MerkEvent + 1; x <= MerkEvent + 10 || x <= ni[Track]; x++)
            {
                if (msProViertel * (Start[Track, x] + Dauer[Track, x]) > AbsZeit && Event[Track, x] == 128 && Ton[Track, x] == Tonnummer)
                {
                    OffPosition = x;
                    MerkOff = x;
                    break;
                }
            }
            if (MerkEvent == 0 || MerkOff == 0) return;

            // Deltazeiten von Note On und Note Off dem jeweils folgenden Event zuschlagen
            DeltaZeit[Track, MerkEvent + 1] += DeltaZeit[Track, MerkEvent];
            DeltaZeit[Track, OffPosition + 1] += DeltaZeit[Track, OffPosition];
            if (MerkOff < 1) return;

            {
                // If other entries lie between on and off, those slide down one slot over the on,
                // then everything after the off slides down two. If the off follows directly,
                // everything after the pair slides down two.
                if (OffPosition > MerkEvent + 1)
                {
                    for (x = MerkEvent; x < OffPosition; x++)
                    {
                        Event[Track, x] = Event[Track, x + 1];
                        DeltaZeit[Track, x] = DeltaZeit[Track, x + 1];
                        Start[Track, x] = Start[Track, x + 1];
                        Begin[Track, x] = Begin[Track, x + 1];
                        Dauer[Track, x] = Dauer[Track, x + 1];
                        Ton[Track, x] = Ton[Track, x + 1];
                        TonKanal[Track, x] = TonKanal[Track, x + 1];
                        Velo[Track, x] = Velo[Track, x + 1];
                    }
                    for (x = OffPosition - 1; x <= ni[Track]; x++)
                    {
                        Event[Track, x] = Event[Track, x + 2];
                        DeltaZeit[Track, x] = DeltaZeit[Track, x + 2];
                        Start[Track, x] = Start[Track, x + 2];
                        Begin[Track, x] = Begin[Track, x + 2];
                        Dauer[Track, x] = Dauer[Track, x + 2];
                        Ton[Track, x] = Ton[Track, x + 2];
                        TonKanal[Track, x] = TonKanal[Track, x + 2];
                        Velo[Track, x] = Velo[Track, x + 2];
                    }
                }
                else
                {
                    for (x = MerkEvent; x <= ni[Track]; x++)
                    {
                        Event[Track, x] = Event[Track, x + 2];
                        DeltaZeit[Track, x] = DeltaZeit[Track, x + 2];
                        Start[Track, x] = Start[Track, x + 2];
                        Begin[Track, x] = Begin[Track, x + 2];
                        Dauer[Track, x] = Dauer[Track, x + 2];
                        Ton[Track, x] = Ton[Track, x + 2];
                        TonKanal[Track, x] = TonKanal[Track, x + 2];
                        Velo[Track, x] = Velo[Track, x + 2];
                    }
                }
                // Two entries removed; the count and the note counter are clamped at 0.
                ni[Track] = ni[Track] - 2;
            }
            if (ni[Track] < 0) ni[Track] = 0;
            NumNotes[Track]--;
            if (NumNotes[Track] < 0) NumNotes[Track] = 0;
        }

        /// <summary>
        /// Finds a note of pitch Tonnummer around AbsZeit in Track and sets the pitch of its on and
        /// off to NeueNote, or to 0 when NeueNote is not positive. The note-off is the first
        /// matching off after AbsZeit, and the note-on is the last matching on seen before it. If
        /// nothing matches, both indices stay 0 and entry 0 is written.
        /// </summary>
        public void SuchEvent(int Tonnummer, double AbsZeit, int NeueNote)
        {
            double msProViertel = 60000.0 / (double)Tempo;
            MerkEvent = 0;
            MerkOff = 0;
            for (int x = 0; x <= ni[Track]; x++)
            {
                if (Event[Track, x] == 144 && Ton[Track, x] == Tonnummer) MerkEvent = x;
                if (msProViertel * Start[Track, x] > AbsZeit && Event[Track, x] == 128 && Ton[Track, x] == Tonnummer)
                {
                    MerkOff = x;
                    break;
                }
            }
            if (NeueNote > 0)
            {
                Ton[Track, MerkEvent] = NeueNote;
                Ton[Track, MerkOff] = NeueNote;
                return;
            }
            Ton[Track, MerkEvent] = 0;
            Ton[Track, MerkOff] = 0;
        }

        /// <summary>
        /// Resets names, counts, sounds and the free flag of all 33 track slots, sets the
        /// lowest-note default to 48, derives Taktlange from Tempo and fills the controller and
        /// instrument tables. Every load calls it before OpenMidi; event arrays are left as they
        /// are because ni marks their valid part.
        /// </summary>
        private void Init()
        {
            for (int t = 0; t < 33; t++)
            {
                Trackname[t] = "";
                SoundName[t] = "";
                ni[t] = 0;
                TrackSound[t] = 0;
                Frei[t] = 1;
                TiefsteNote[t] = 48;
            }
            Taktlange = 240000.0 / (double)Tempo;
            InitController();
            InitInstrument();
        }


        /// <summary>
        /// German program names laid out like InitInstrument.
        /// </summary>
        private void InitInstrumentDE()
        {
            Instrument[0] = "Klavier";
            Instrument[1] = "Konzertflügel";
            Instrument[2] = "Elekrisches Piano 1";
            Instrument[3] = "Honky-Tonk Piano";
            Instrument[4] = "Elektrisches Piano 2";
            Instrument[5] = "Elektrisches Piano 3";
            Instrument[6] = "Harpsichord";
            Instrument[7] = "Klavichord";
            Instrument[8] = "Celesta";
            Instrument[9] = "Glockenspiel";
            Instrument[10] = "Spieldose";
            Instrument[11] = "Vibraphon";
            Instrument[12] = "Marimbaphon";
            Instrument[13] = "Xylophon";
            Instrument[14] = "Röhrenglocken";
            Instrument[15] = "Hackbrett";
            Instrument[16] = "Zugrieglorgel";
            Instrument[17] = "Perkussionsorgel";
            Instrument[18] = "Rockorgel";
            Instrument[19] = "Kirchenorgel";
            Instrument[20] = "Pfeifenorgel";
            Instrument[21] = "Akkordeon";
            Instrument[22] = "Mundharmonika";
            Instrument[23] = "Tangoakkordeon";
            Instrument[24] = "Akustische Gitarre (Nylon)";
            Instrument[25] = "Akustische Gitarre (Stahl)";
            Instrument[26] = "Jazz Gitarre";
            Instrument[27] = "Elektrogitarre";
            Instrument[28] = "Elektrogitarre (gedämpft)";
            Instrument[29] = "Übersteuerte Elektrogitarre";
            Instrument[30] = "Verzerrte Elektrogitarre";
            Instrument[31] = "Gitarren Akkord";
            Instrument[32] = "Akustischer Bass";
            Instrument[33] = "Elekrobass 1";
            Instrument[34] = "Elektrobass 2";
            Instrument[35] = "Elektrobass 3";
            Instrument[36] = "Geschlagener Bass 1";
            Instrument[37] = "Geschlagener Bass 2";
            Instrument[38] = "Synthesizer Bass 1";
            Instrument[39] = "Synthesizer Bass 2";
            Instrument[40] = "Violine";
            Instrument[41] = "Viola";
            Instrument[42] = "Cello";
            Instrument[43] = "Contrabass";
            Instrument[44] = "Tremolo Geigen";
            Instrument[45] = "Pizzicato Geigen";
            Instrument[46] = "Orchester Harfe";
            Instrument[47] = "Timpani";
            Instrument[48] = "Streichorchester 1";
            Instrument[49] = "Streichorchester 2";
            Instrument[50] = "Synthesizer Streicher 1";
            Instrument[51] = "Synthesizer Streicher 2";
            Instrument[52] = "Chor Aaah";
            Instrument[53] = "Stimme Oooh";
            Instrument[54] = "Synthetische Stimme";
            Instrument[55] = "Orchester";
            Instrument[56] = "Trompete";
            Instrument[57] = "Posaune";
            Instrument[58] = "Tuba";
            Instrument[59] = "Gedämpfte Trompete";
            Instrument[60] = "Französisches Horn";
            Instrument[61] = "Bläser Chor";
            Instrument[62] = "Synth Bläser 1";
            Instrument[63] = "Synth Bläser 2";
            Instrument[64] = "Sopran Saxophon";
            Instrument[65] = "Alt Saxophon";
            Instrument[66] = "Tenor Saxophon";
            Instrument[67] = "Bariton Saxophon";
            Instrument[68] = "Oboe";
            Instrument[69] = "Englisches Horn";
            Instrument[70] = "Fagott";
            Instrument[71] = "Klarinette";
            Instrument[72] = "Pikkolo";
            Instrument[73] = "Flöte";
            Instrument[74] = "Recorder";
            Instrument[75] = "Panflöte";
            Instrument[76] = "Flasche";
            Instrument[77] = "Shakuhashi";
            Instrument[78] = "Pfiff";
            Instrument[79] = "Okarina";
            Instrument[80] = "Rechteckschwingung";
            Instrument[81] = "Sägezahnschwingung";
            Instrument[82] = "Lead 3";
            Instrument[83] = "Lead 4";
            Instrument[84] = "Lead 5";
            Instrument[85] = "Lead 6";
            Instrument[86] = "Lead 7";
            Instrument[87] = "Lead 8";
            Instrument[88] = "New Age";
            Instrument[89] = "Warm";
            Instrument[90] = "Polysynth";
            Instrument[91] = "Choir";
            Instrument[92] = "Bowed";
            Instrument[93] = "Metallic";
            Instrument[94] = "Halo";
            Instrument[95] = "Sweep";
            Instrument[96] = "Rain";
            Instrument[97] = "Soundtrack";
            Instrument[98] = "Crystal";
            Instrument[99] = "Atmosphere";
            Instrument[100] = "Brightness";
            Instrument[101] = "Goblins";
            Instrument[102] = "Echoes";
            Instrument[103] = "Sci-Fi";
            Instrument[104] = "Sitar";
            Instrument[105] = "Banjo";
            Instrument[106] = "Shamisen";
            Instrument[107] = "Koto";
            Instrument[108] = "Kalimba";
            Instrument[109] = "Duddelsack";
            Instrument[110] = "Fiddle";
            Instrument[111] = "Shanai";
            Instrument[112] = "Glocke";
            Instrument[113] = "Agogo";
            Instrument[114] = "Stahl Trommel";
            Instrument[115] = "Holzblock";
            Instrument[116] = "Taiko Trommel";
            Instrument[117] = "Melodische Trommel";
            Instrument[118] = "Synth Trommel";
            Instrument[119] = "Reverse Cymbal";
            Instrument[120] = "Gitarrenbogen";
            Instrument[121] = "Atem";
            Instrument[122] = "Meeresstrand";
            Instrument[123] = "Vogel";
            Instrument[124] = "Telefon";
            Instrument[125] = "Hubschrauber";
            Instrument[126] = "Applaus";
            Instrument[127] = "Schuß";
            // Replaces the name assigned on the previous line, so index 127 ends with this text.
            Instrument[127] = "Nummer 128";
        }

        /// <summary>
        /// English General MIDI program names indexed by program number; Change, Change0 and
        /// GetInstrument read them.
        /// </summary>
        private void InitInstrument()
        {
            Instrument[0] = "Acoustic Grand Piano";
            Instrument[1] = "Bright Acoustic Piano";
            Instrument[2] = "Electric Grand Piano";
            Instrument[3] = "Honky-Tonk Piano";
            Instrument[4] = "Electric Piano 1";
            Instrument[5] = "Electric Piano 2";
            Instrument[6] = "Harpsichord";
            Instrument[7] = "Clavi";
            Instrument[8] = "Celesta";
            Instrument[9] = "Glockenspiel";
            Instrument[10] = "Music Box";
            Instrument[11] = "Vibraphone";
            Instrument[12] = "Marimba";
            Instrument[13] = "Xylophone";
            Instrument[14] = "Tubular Bells";
            Instrument[15] = "Dulcimer";
            Instrument[16] = "Drawbar Organ";
            Instrument[17] = "Percussive Organ";
            Instrument[18] = "Rock Organ";
            Instrument[19] = "Church Organ";
            Instrument[20] = "Reed Organ";
            Instrument[21] = "Accordion";
            Instrument[22] = "Harmonica";
            Instrument[23] = "Tango Accordion";
            Instrument[24] = "Acoustic Guitar (nylon)";
            Instrument[25] = "Acoustic Guitar (steel)";
            Instrument[26] = "Electric Guitar (jazz)";
            Instrument[27] = "Electric Guitar (clean)";
            Instrument[28] = "Electric Guitar (muted)";
            Instrument[29] = "Overdriven Guitar";
            Instrument[30] = "Distortion Guitar";
            Instrument[31] = "Guitar Harmonics";
            Instrument[32] = "Acoustic Bass";
            Instrument[33] = "Electric Bass (finger)";
            Instrument[34] = "Electric Bass (pick)";
            Instrument[35] = "Fretless Bass";
            Instrument[36] = "Slap Bass 1";
            Instrument[37] = "Slap Bass 2";
            Instrument[38] = "Synth Bass 1";
            Instrument[39] = "Synth Bass 2";
            Instrument[40] = "Violin";
            Instrument[41] = "Viola";
            Instrument[42] = "Cello";
            Instrument[43] = "Contrabass";
            Instrument[44] = "Tremolo Strings";
            Instrument[45] = "Pizzicato Strings";
            Instrument[46] = "Orchesteral Harp";
            Instrument[47] = "Timpani";
            Instrument[48] = "String Ensemble 1";
            Instrument[49] = "String Ensemble 2";
            Instrument[50] = "Synth Strings 1";
            Instrument[51] = "Synth Strings 2";
            Instrument[52] = "Choir Aahs";
            Instrument[53] = "Voics Oohs";
            Instrument[54] = "Synth Voice";
            Instrument[55] = "Orchestra Hit";
            Instrument[56] = "Trumpet";
            Instrument[57] = "Trombone";
            Instrument[58] = "Tuba";
            Instrument[59] = "Muted Trumpet";
            Instrument[60] = "French Horn";
            Instrument[61] = "Brass Section";
            Instrument[62] = "Synth Brass 1";
            Instrument[63] = "Synth Brass 2";
            Instrument[64] = "Soprano Sax";
            Instrument[65] = "Alto Sax";
            Instrument[66] = "Tenor Sax";
            Instrument[67] = "Baritone Sax";
            Instrument[68] = "Oboe";
            Instrument[69] = "English Horn";
            Instrument[70] = "Bassoon";
            Instrument[71] = "Clarinet";
            Instrument[72] = "Piccolo";
            Instrument[73] = "Flute";
            Instrument[74] = "Recorder";
            Instrument[75] = "Pan Flute";
            Instrument[76] = "Blown Bottle";
            Instrument[77] = "Shakuhashi";
            Instrument[78] = "Whistle";
            Instrument[79] = "Ocarina";
            Instrument[80] = "Lead 1 (square)";
            Instrument[81] = "Lead 2 (sawtooth)";
            Instrument[82] = "Lead 3 (calliope)";
            Instrument[83] = "Lead 4 (chiff)";
            Instrument[84] = "Lead 5 (charang)";
            Instrument[85] = "Lead 6 (voice)";
            Instrument[86] = "Lead 7 (fifths)";
            Instrument[87] = "Lead 8 (bass+lead)";
            Instrument[88] = "New Age";
            Instrument[89] = "Warm";
            Instrument[90] = "Polysynth";
            Instrument[91] = "Choir";
            Instrument[92] = "Bowed";
            Instrument[93] = "Metallic";
            Instrument[94] = "Halo";
            Instrument[95] = "Sweep";
            Instrument[96] = "Rain";
            Instrument[97] = "Soundtrack";
            Instrument[98] = "Crystal";
            Instrument[99] = "Atmosphere";
            Instrument[100] = "Brightness";
            Instrument[101] = "Goblins";
            Instrument[102] = "Echoes";
            Instrument[103] = "Sci-Fi";
            Instrument[104] = "Sitar";
            Instrument[105] = "Banjo";
            Instrument[106] = "Shamisen";
            Instrument[107] = "Koto";
            Instrument[108] = "Kalimba";
	    Instrument[109] = "Bag Pipe";
	    Instrument[110] = "Fiddle";
	    Instrument[111] = "Shanai";
	    Instrument[112] = "Tinkle Bell";
	    Instrument[113] = "Agogo";
	    Instrument[114] = "Steel Drums";
	    Instrument[115] = "Woodblock";
	    Instrument[116] = "Taiko Drum";
	    Instrument[117] = "Melodic Tom";
	    Instrument[118] = "Synth Drum";
	    Instrument[119] = "Reverse Cymbal";
	    Instrument[120] = "Guitar Fret";
	    Instrument[121] = "Breath";
	    Instrument[122] = "Seashore";
	    Instrument[123] = "Bird Tweet";
	    Instrument[124] = "Telephone Ring";
	    Instrument[125] = "Helicopter";
	    Instrument[126] = "Applause";
	    Instrument[127] = "Gunshot";
		// Replaces the name assigned on the previous line, so index 127 ends with this text.
		Instrument[127] = "Number 128";
	}
	

	/// <summary>
	/// Loads a file through the dialog as soon as the window's load event fires.
	/// </summary>
	private void MIDI_Load(object sender, System.EventArgs e)
	{
		LoadMidi();
	}

        /// <summary>
        /// Lets the user pick a .mid file, copies it into the Keyboard\Midi folder under Documents
        /// unless a file of that name already exists there, then runs Init and OpenMidi. It returns
        /// 0 if the dialog returns no name, otherwise 1. Errors from creating the folder or copying
        /// are ignored, and MidiPath still points into that folder.
        /// </summary>
        public Int32 LoadMidi()
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "MIDI (*.mid)|*.mid";
            openFileDialog1.Title = "MIDI File laden";
            string uePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Midi\\";
            openFileDialog1.InitialDirectory = uePath;
            int t = 0;
            string Name = "";
            mes = "";
            NI = 0;

            openFileDialog1.ShowDialog();
            if (openFileDialog1.FileName.Length > 0)
            {
                Name = openFileDialog1.SafeFileName;
                t = Name.LastIndexOf('.');
                // Removes the dot and three characters: "song.mid" gives "song". A dot at index 0
                // or 1 leaves MidiFileName unchanged.
                if (t > 1) MidiFileName = Name.Remove(t, 4);
                MidiName = MidiFileName;
                // Default path in the program folder; the copy below replaces it with the full
                // copied name.
                MidiPath = uePath + MidiFileName + ".mid";
            }
            else
                return (0);

            string outpath = uePath + Name;
            try
            {
                System.IO.Directory.CreateDirectory(uePath);
                if (!System.IO.File.Exists(outpath))
                {
                    // Copies only when the folder lacks the file, so an existing file of the same
                    // name in the folder is what gets opened.
                    System.IO.File.Copy(openFileDialog1.FileName, outpath);
                    MidiPath = outpath;
                }
            }

            catch { }


            // Clears tables and counters of the previous song before parsing.
            Init();
            OpenMidi(MidiPath);
            // Selects the first music track for the editing methods.
            Track = 1;
            return (1);

        }

        /// <summary>
        /// Opens a file given relative to the Keyboard\Midi folder. The display name drops the last
        /// four characters, so MidiFile is expected to end in an extension like ".mid".
        /// </summary>
        public void LoadMidi(string MidiFile)
        {
            string uePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Midi\\";
            string Midiname = System.IO.Path.Combine(uePath, MidiFile);
            MidiName = MidiFileName = System.IO.Path.GetFileName(MidiFile.Substring(0, MidiFile.Length - 4));
            Init();
            OpenMidi(Midiname);
        }

        /// <summary>
        /// Opens a file from the MusicProd\Midi folder and returns 0 without parsing when it does
        /// not exist, 1 otherwise. MidiFileName is only updated when a dot lies past index 1, and
        /// OpenMidi refuses to parse while MidiFileName is empty.
        /// </summary>
        public int LoadMidiProd(string Midiname)
        {
            string uePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusicProd\\Midi\\" + Midiname;
            string Name = Midiname;
            int t = Name.LastIndexOf('.');
            if (t > 1) MidiFileName = Name.Remove(t, 4);
            MidiPath = uePath;
            Init();
            if (!System.IO.File.Exists(MidiPath)) return (0);
            OpenMidi(MidiPath);
            Track = 1;
            return (1);
        }



        /// <summary>
        /// Parses a Standard MIDI File. The header gives format, track count (capped at 17) and
        /// ticks per quarter. Format 1 first copies every track chunk into track, then parses each
        /// one with ReadEvents into the slot of the same number. Format 0 reads its single chunk
        /// into b and ReadEvents0 spreads events over tracks 1..16 by channel. Afterwards free
        /// flags are set, track 0 becomes the keyboard input track and analysiereMidi derives range
        /// and length. Name only collects diagnostic text.
        /// </summary>
        public void OpenMidi(string FileName)
        {
            Tempo = 120;
	    Int32 t; string Name;
	    byte[] MidiHeader = new byte[100];
	    FileStream fileStream;
	    BinaryReader br;


        int j, i;
        Int32 HeaderLange;
	    int Tracklange;
	    int wt, st, d;

        try
        {
            MidiPath = FileName;
            t = 0;
            Name = "";

		    ResetMidi();
		    // Without a file name nothing is read, and the free flags and analysis below still run
		    // on the cleared counts.
		    if (MidiFileName.Length == 0) return;
		    fileStream = File.OpenRead(MidiPath);
		    br = new BinaryReader(fileStream);

		    try {
			    br.Read(buffer,0, 4);
                t = 0;

                for (i = 0; i < 4; i++) Name += Convert.ToChar(buffer[i]);

                Name += "\n";
			    br.Read(MidiHeader, 0, 4);
                // Only the low byte of the header length is kept and the next fields are read
                // right after it, so the parser relies on the usual 6-byte header.
                HeaderLange = MidiHeader[3];
                Name += "HeaderLange = " + HeaderLange;
                br.Read(buffer, 0, 2);
                Format = buffer[1];
                Name += "\nFormat = " + Format;
                br.Read(buffer, 0, 2);
                // Big-endian count: bytes 0x00 0x03 give 3.
                Tracks = buffer[1] + buffer[0] * 256;
                if (Tracks > 17) Tracks = 17;
                Name += "\nTracks = " + Tracks;
                br.Read(buffer, 0, 2);
                Ticks = 0;
                // With the top bit clear the division is ticks per quarter, e.g. 0x01 0xE0 gives
                // 480. With it set, Ticks becomes the low byte minus 32768, a negative number.
                if (buffer[0] < 128)
                    Ticks = buffer[1] + buffer[0] * 256;
                else
                    Ticks = buffer[1] - 32768;
                Name += "\nTicks = " + Ticks;
                string TrackID = "";
                if (Format == 1)
                {
                    for (Track = 0; Track < Tracks; Track++)
                    {
                        Name = "";
                        br.Read(buffer, 0, 4);
                        TrackID = "";
                        for (i = 0; i < 4; i++)
                            TrackID += Convert.ToChar(buffer[i]);
                        Name += "\nTrack = " + Track + "\t" + TrackID;

                        br.Read(buffer, 0, 4);
                        wt = buffer[0];
                        st = buffer[1];
                        d = buffer[2];
                        i = buffer[3];
                        // Chunk length from the three lower bytes of the big-endian length, the
                        // top byte in wt being dropped: 00 00 01 2C gives 300.
                        Lange[Track] = i + 256 * d + 65536 * st;
                        Name += "\nLange = " + Lange[Track] + "\n";
                        // The body goes into buffer, then into row Track of track, because buffer
                        // is reused for the next chunk.
                        br.Read(buffer, 0, Lange[Track]);
                        for (j = 0; j < Lange[Track]; j++) track[Track, j] = buffer[j];
                    }

                    // Second pass: each row is copied into b because all event handlers read from
                    // b.
                    for (Track = 0; Track < Tracks; Track++)
                    {
                        Tracklange = Lange[Track];
                        NI = 0;
                        Trackname[Track] = "No Name";
                        for (j = 0; j < Tracklange; j++)
                            b[j] = track[Track, j];
                        ReadEvents(Tracklange);
                    }
                    UpdateInfo();
                }

		         if (Format == 0)
		        {
                    Name = "Format 0\n";
			        br.Read(buffer, 0, 4);
			        TrackID = "";
			        for (i=0;i<4;i++)
			 	    TrackID = TrackID + Convert.ToChar(buffer[i]);
			        Name = Name + "\nTrack = " + Track + "\t" + TrackID;

			        br.Read(buffer, 0, 4);
			        wt = buffer[0];
			        st = buffer[1];
			        d = buffer[2];
			        i = buffer[3];
			        Lange[Track] = i+256*d+65536*st;
			        Name = Name + "\nLange = "+Lange[Track];
			        // The format 0 body goes directly into b, which ReadEvents0 reads.
			        br.Read(b, 0, Lange[Track]);
                    ReadEvents0(Lange[Track]);
			        // Tracks ends as the highest channel track that received notes.
			        for (i=0;i<=16;i++)
				    {
				        if (NumNotes[i]>0) Tracks = i;
				    }
			        for (i = 0; i <= 16; i++)
			        {
			            // For format 0 the track names become a summary of entry and note counts.
			            Trackname[i] = i + " NI = " + ni[i] + " Num " + NumNotes[i] + "\n";
			        }       
            
                }
		    } catch (Exception ex) 
		    {
			    // Parse errors are reported in a message box, and loading then continues with
			    // whatever was stored.
			    MessageBox.Show(ex.Message + "\n" + ex.ToString() +"\n");
		    }
		    Track = 1;
	  
	
		    br.Close();
        }
        catch { }
	    // Tracks 1..16 with at least one note are marked as used, all others as free.
	    for (int k=1;k <= 16; k++)
	    {
		    if(	NumNotes[k]>0 ) Frei[k] = 0;
		    else Frei[k] = 1;
	    }

	    Track = 1;
	    // Recording goes to slot 0, leaving the loaded tracks 1..16 untouched.
	    InpTrack = 0;
	    SoundName[InpTrack] = "Keyboard";
		analysiereMidi();

	}

	/// <summary>
	/// Scans note-ons of track t for lowest and highest pitch; an empty track keeps 128 and 0. When
	/// all notes share one pitch, the lowest note is set to 18: a track of only pitch 36 ends with
	/// 18 and 36.
	/// </summary>
	public void bestimmeTiefsteNote(int t)
	{
		int i;
		TiefsteNote[t] = 128;
		HochsteNote[t] = 0;
		TrackTyp[t] = 0;
		if (NumNotes[t] > 0)
		{
			TrackTyp[t] = 1;  // Melodietrack
			for (i = 0; i <= ni[t]; i++) 
			{                       
				if (Event[t , i] == 144)
				{
					if (Ton[t , i] < TiefsteNote[t])  TiefsteNote[t] = Ton[t , i];
					if (Ton[t , i] > HochsteNote[t])  HochsteNote[t]  = Ton[t , i];
				}
			}
		}
		if (TiefsteNote[t] == HochsteNote[t]) TiefsteNote[t] = 18; // Drumtrack

	}
	
	/// <summary>
	/// For tracks 0..16 computes pitch range, latest note start and total note length. A range
	/// below 10 lowers TiefsteNote by 18, so an empty track ends with 110. The latest Start over
	/// all tracks becomes MaxDauer in milliseconds and MaxTakte in bars, at least 4: at Tempo 120,
	/// a last start at 32 quarters gives 16000 ms and 8 bars.
	/// </summary>
	public void analysiereMidi()
	{
		int x;
		double MaxPos = 0;
		
		double msProViertel = 60000.0 / (double) Tempo;
		int k = 0;
		for (k = 0;k <= 16;k++) 
			{
				TiefsteNote[k] = 128;
				HochsteNote[k] = 0;
				TrackTyp[k] = 0;
				if ( NumNotes[k] > 0)
				{
					TrackTyp[k] = 1; 
					for (x=0;x<=ni[k];x++)
					{                       
						if (Event[k , x] == 144)
						{
							if (Ton[k , x] < TiefsteNote[k])  TiefsteNote[k] = Ton[k , x];
							if (Ton[k , x] > HochsteNote[k])  HochsteNote[k]  = Ton[k , x];
						}
					}
				}
				if (HochsteNote[k] - TiefsteNote[k] < 10) TiefsteNote[k] = TiefsteNote[k] - 18; 
            }
            double Posi = 0.0;
            SumDauer = 0.0;
            for (k=0;k<=16;k++) 
			{
				Posi = 0;
				if ( NumNotes[k] > 0)
				{
					for (x = 0; x <= ni[k]; x++)
					{                       
						if (Event[k, x] == 144)
						{
							if (Start[k, x] > Posi) Posi = Start[k, x];
							SumDauer += Dauer[k, x];
						}
					}
					if (Posi > MaxPos) MaxPos = Posi;
					
				}

			}
            Taktlange = 240000.0 / (double)Tempo;
            MaxDauer = (Int32)(msProViertel * MaxPos);
            MaxTakte = (int)(MaxDauer / Taktlange);
			if (MaxTakte < 4 )MaxTakte = 4; 
            // Dauer values are in quarters, so the sum is scaled to milliseconds with 60000/Tempo.
            SumDauer = msProViertel * SumDauer;
	}

	/// <summary>
	/// Single-track form: pitch range as in bestimmeTiefsteNote but starting from 127, then
	/// MaxDauer and MaxTakte from this track's latest note alone, without the lower limit of 4
	/// bars.
	/// </summary>
	public void analysiereMidi(int t)
    {
        // Bestimmt tiefste und höchste Note sowie den MaxPosition des Liedes  
        TiefsteNote[t] = 127;
        HochsteNote[t] = 0;
        TrackTyp[t] = 0;
        int x;
        if (NumNotes[t] > 0)
        {
            TrackTyp[t] = 1;  // Melodietrack
            for (x = 0; x <= ni[t]; x++)
            {
                if (Event[t, x] == 144)
                {
                    if (Ton[t, x] < TiefsteNote[t]) TiefsteNote[t] = Ton[t, x];
                    if (Ton[t, x] > HochsteNote[t]) HochsteNote[t] = Ton[t, x];
                }
            }
            
        }
        if (TiefsteNote[t] == HochsteNote[t]) TiefsteNote[t] = 18; // Drumtrack
        double Posi;
        double MaxPosition = 0.0;
        Posi = 0.0;
        if (NumNotes[t] > 0)
        {
            for (x = 0; x <= ni[t]; x++)
            {
                if (Event[t, x] == 144)
                {
                    if (Start[t, x] > Posi) Posi = Start[t, x];
                }
            }

        }
        if (Posi > MaxPosition) MaxPosition = Posi;
        double msProViertel = 60000.0 / (double)Tempo;
        Taktlange = 240000.0 / (double)Tempo;
        MaxDauer = (Int32)(msProViertel * MaxPosition);
        MaxTakte = (int)(MaxDauer / Taktlange);


        stop++;
    }


    /// <summary>
    /// Asks for a target file in the MusikLabor\Midi folder and hands it to SaveMidi. On cancel the
    /// name is empty, the FileStream constructor in SaveMidi throws, and its catch ends the call
    /// without writing.
    /// </summary>
    public void SaveMidiDlg()
    {
        SaveFileDialog saveFileDialog1 = new SaveFileDialog();

        saveFileDialog1.Filter = "MIDI (*.mid)|*.mid";
        saveFileDialog1.Title = "MIDI File speichern";
        string uePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Midi\\";
        saveFileDialog1.InitialDirectory = uePath;
        mes = "";
        NI = 0;

        saveFileDialog1.ShowDialog();
        MidiPath = saveFileDialog1.FileName;
        SaveMidi(saveFileDialog1.FileName);

    }


        /// <summary>
        /// Writes mel as a 16-bit stereo PCM WAV at 44100 Hz: a 44-byte RIFF header, then each
        /// value's low 16 bits written little-endian into both left and right channels. Each sample
        /// frame takes 4 bytes, so MaxPos 44100 gives 176400 data bytes, one second.
        /// </summary>
        public static void WaveSave(string filename, long MaxPos, Int32[] mel)
        {
            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            long Datablock = MaxPos * 4;
            // The RIFF size field counts everything after it: the 36 bytes of header that follow
            // plus the data.
            Int32 dataSize = (Int32)(Datablock + 36);
            Int16 Stereo = 2;
            Int32 Frequentz = 44100;
            Int16 Bit = 16;

            fs.Position = 0;
            // BinaryWriter's default UTF-8 encoding writes these ASCII characters as one byte
            // each.
            bw.Write(new char[] { 'R', 'I', 'F', 'F' });
            bw.Write(dataSize);
            bw.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            bw.Write(16);
            bw.Write((Int16)1);
            bw.Write(Stereo); //Stereo o. Mono
            bw.Write(Frequentz); //Abtastfrequenz
            // Byte rate 44100 × 4 = 176400, then block align 4.
            bw.Write(Frequentz * (Bit * Stereo / 8));
            bw.Write((Int16)(Bit * Stereo / 8));
            bw.Write(Bit);
            bw.Write(new char[] { 'd', 'a', 't', 'a' });
            bw.Write((Int32)Datablock);


            Int32 v1, v2;
            long k;
            byte[] b = new byte[Datablock];
            for (k = 0; k < MaxPos; k++)
            {
                // The high byte goes to v1 and the low byte to v2, and the low byte is written
                // first.
                v1 = (mel[k] >> 8) & 255;
                v2 = mel[k] & 255;
                b[4 * k] = (byte)v2;
                b[4 * k + 1] = (byte)v1;
                b[4 * k + 2] = (byte)v2;
                b[4 * k + 3] = (byte)v1;


            }
            bw.Write(b);
            bw.Close();
            fs.Close();

        }


    public void SaveMidi(string FileName)
    {
        try
        {
            FileStream StreamOut = new FileStream(FileName, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(StreamOut);

            Int32 x = 0;
            int t;

            if (FileName.Length == 0)
                return;
            UInt16 Ntracks = (UInt16)Tracks;
            Int32 Tracksumme;
            int[] TrackLangeTemp = new int[17];
            int v_sumAll = 0;

            int Delta;
            int z, y;  //Läge
            int dt;
            byte B, hb, lb, ub;
            char[] sp = new char[4];
            char[] sp2 = new char[2];
            Ntracks = 0;
            t = 0;
            TrackLangeTemp[t] = 0;
            y = 0;
            z = 0;
            int sb = 0, db = 0, ds = 0, ws4 = 0;
            for (t = 0; t <= 16; t++)
            {
                TrackLangeTemp[t] = 0;
                v_sumAll = 0;
                y = 0;
                z = 0;
                // The loop ends with Ntracks at 16, so the header always announces 17 tracks.
                if (Ntracks < t) Ntracks = (UInt16)t;
                dt = 0; ws4 = 0; sb = 0; db = 0; ds = 0; z = 0;
                for (x = 1; x <= ni[t]; x++)
                {
                    dt += DeltaZeit[t, x];
                    if (Event[t, x] == 144 || Event[t, x] == 128)
                    {
                        // Delta since the last written note event, from the running sum dt and the
                        // last written position y.
                        Delta = dt - y;
                        z = 1;
                        // Byte size of the variable-length delta: 1 up to 127, 2 up to 16383, 3 up
                        // to 2097151, otherwise 4; each note event adds 3 more bytes for status,
                        // note and velocity.
                        if (Delta > 127) { z = 2; sb++; }
                        if (Delta > 16383) { z = 3; db++; }
                        if (Delta > 2097151) { z = 4; ds++; }
                        v_sumAll = v_sumAll + z + 3;
                        y = dt;
                    }
                }
                // 3 bytes for the leading program change (delta 0, status, program) and 4 for
                // end-of-track.
                TrackLangeTemp[t] = v_sumAll + 3 + 4;
            }

            StreamOut.Position = 0;
            // Header: chunk id, length 6, format 1, track count, division. The characters below
            // 0x80 each become one byte under the writer's default encoding.
            bw.Write(new char[] { 'M', 'T', 'h', 'd' });
            StreamOut.Position = 4;
            sp[0] = '\x0'; sp[1] = '\x0'; sp[2] = '\x0'; sp[3] = '\x6';
            bw.Write(sp);
            StreamOut.Position = 8;
            sp2[0] = '\x0'; sp2[1] = '\x1';
            bw.Write(sp2);
            StreamOut.Position = 10;
            sp2[1] = (char)(Ntracks + 1);
            bw.Write(sp2);
            StreamOut.Position = 12;

            // Division written big-endian: 480 gives 0x01 then 0xE0.
            hb = (byte)(Ticks / 0x100);
            lb = (byte)(Ticks - hb * 0x100);
            bw.Write(hb);
            bw.Write(lb);
            int cpl = Copyright.Length;
            if (cpl > 127) cpl = 127;
            // Hat die Copyright-Spur Noten, kommen Tempo und Copyright in die erste leere Spur
            for (t = 0; t <= 16 && NumNotes[CopyrightTrack] > 0; t++) if (NumNotes[t] == 0) CopyrightTrack = t;
            for (t = 0; t <= Ntracks; t++)
            {
                if (t == CopyrightTrack)
                {
                    WriteCopyrightTrack(bw, t);
                }
                else
                {


                    bw.Write(new char[] { 'M', 'T', 'r', 'k' });
                    Tracksumme = TrackLangeTemp[t];
                    // Chunk length split into big-endian bytes after a leading 0: 300 gives 00 00
                    // 01 2C.
                    ub = (byte)(Tracksumme / 0x10000);
                    hb = (byte)((Tracksumme - ub * 0x10000) / 0x100);
                    lb = (byte)(Tracksumme - ub * 0x10000 - hb * 0x100);
                    StreamOut.WriteByte(0);
                    StreamOut.WriteByte(ub);
                    StreamOut.WriteByte(hb);
                    StreamOut.WriteByte(lb);
                    StreamOut.WriteByte(0);
                    // Program change on the channel of the track number, track 1 on 0xC0, carrying
                    // the track's program.
                    B = (byte)(0xc0 + ((t - 1) & 15));
                    StreamOut.WriteByte(B);
                    B = (byte)TrackSound[t];
                    StreamOut.WriteByte(B);


                    y = 0;

                    dt = 0; ws4 = 0; sb = 0; db = 0; ds = 0; z = 0;
                    for (x = 1; x <= ni[t]; x++)
                    {
                        dt += DeltaZeit[t, x];
                        if (Event[t, x] == 144 || Event[t, x] == 128)
                        {
                            Delta = dt - y;
                            y = dt;
                            // Single-byte delta for values up to 127.
                            if (Delta <= 127)
                            {
                                B = (byte)Delta;
                                StreamOut.WriteByte(B);
                                ws4++;
                            }
                            if (Delta > 127 && Delta <= 16383)
                            {
                                // Two-byte form: for 200, hb = 1 + 128 = 0x81 and the byte cast of
                                // 200 − 128 × 129 is 0x48, since 128 × 128 is a multiple of 256,
                                // giving 0x81 0x48.
                                hb = (byte)((Delta) / 0x80 + 128);
                                lb = (byte)(Delta - 128 * hb);
                                StreamOut.WriteByte(hb);
                                StreamOut.WriteByte(lb);
                                sb++;
                            }
                            if (Delta > 16383)
                            {
                                // Three-byte form: 20000 gives 0x81, 0x9C, 0x20, i.e. 1 × 16384 +
                                // 28 × 128 + 32.
                                ub = (byte)((Delta) / 0x4000 + 128);
                                hb = (byte)((Delta - Delta / 0x4000 * 0x4000) / 0x80 + 128);
                                lb = (byte)(Delta - 128 * hb - ub * 0x4000);
                                StreamOut.WriteByte(ub);
                                StreamOut.WriteByte(hb);
                                StreamOut.WriteByte(lb);
                                db++;
                            }
                            // Status byte is type plus channel: 144 + 2 gives 0x92.
                            B = (byte)(Event[t, x] + TonKanal[t, x]);
                            StreamOut.WriteByte(B);
                            B = (byte)Ton[t, x];
                            StreamOut.WriteByte(B);
                            B = (byte)Velo[t, x];
                            StreamOut.WriteByte(B);

                        }
                    }
                    // End-of-track meta event: delta 0, 0xFF, 0x2F, length 0.
                    B = 0;
                    StreamOut.WriteByte(B);
                    B = 255;
                    StreamOut.WriteByte(B);
                    B = 0x2f;
                    StreamOut.WriteByte(B);
                    B = 00;
                    StreamOut.WriteByte(B);
                }
            }
            StreamOut.Close();
        }
        catch { }
    }


    /// <summary>
    /// Copies track Quelle into Ziel, transposing every pitch by Oktave × 12 + Akkord semitones:
    /// pitch 60 with Oktave 1 and Akkord 4 becomes 76. Deltas, types, velocities, Start and Dauer
    /// are copied; TonKanal and Begin of Ziel stay as they were. The loop over the tracks in
    /// between only raises negative note counts to 0.
    /// </summary>
    public void CopyTrack(int Quelle,int Ziel,int Oktave,int Akkord)
    {
        ni[Ziel] = ni[Quelle];
        for (int k = Quelle + 1; k < Ziel; k++)
            if (NumNotes[k] <= 0) NumNotes[k] = 0;
        NumNotes[Ziel] = NumNotes[Quelle];
        TrackSound[Ziel] = TrackSound[Quelle];
        TiefsteNote[Ziel] = TiefsteNote[Quelle];
        HochsteNote[Ziel] = HochsteNote[Quelle];

        for (int x = 1; x <= ni[Quelle]; x++)
        {
            DeltaZeit[Ziel, x] = DeltaZeit[Quelle,x];
            Event[Ziel, x] = Event[Quelle, x];
            Ton[Ziel, x] = Ton[Quelle, x] + Oktave*12 + Akkord;
            Velo[Ziel, x] = Velo[Quelle, x];
            Start[Ziel, x] = Start[Quelle, x];
            Dauer[Ziel, x] = Dauer[Quelle, x];
        }
    }

    /// <summary>
    /// Shifts the pitch of every note on and off in track t by Tonschritte. Both halves of a pair
    /// move together, so they still match. Other entries keep their first data byte because it is
    /// not a pitch.
    /// </summary>
    public void TransponiereTrack(int t, int Tonschritte)
    {
        for (int x = 1; x <= ni[t]; x++)
        {
            if (Event[t, x] == 144 || Event[t, x] == 128)
            {
                Ton[t, x] = Ton[t, x] + Tonschritte;
            }
        }
    }


	public void SaveMidiDoppel()
    {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "MIDI (*.mid)|*.mid";
            saveFileDialog1.Title = "MIDI File speichern";
            string uePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Midi\\";
            saveFileDialog1.InitialDirectory = uePath;
            mes = "";
            NI = 0;


            saveFileDialog1.ShowDialog();
            string FileName = saveFileDialog1.FileName;


            try
            {
                FileStream StreamOut = new FileStream(FileName, FileMode.Create, FileAccess.Write);
                BinaryWriter bw = new BinaryWriter(StreamOut);

                Int32 x = 0;
                int t;

                if (FileName.Length == 0)
                    return;
                UInt16 Ntracks = (UInt16)Tracks;
                Int32 Tracksumme;
                int[] TrackLangeTemp = new int[17];
                int v_sumAll = 0;

                int i;
                int Delta;
                int z, y;  //Läge
                int dt;
                byte B, hb, lb, ub;
                char[] sp = new char[4];
                char[] sp2 = new char[2];
                int sb = 0, db = 0, ds = 0, ws4 = 0;


                int firstTrack, lastTrack, offTracks;

                firstTrack = 0;
                for (t = 0; t <= 16; t++)
                    if (NumNotes[t] > 0) { firstTrack = t; break; }
                lastTrack = 0;
                for (t = firstTrack; t <= 16; t++)
                    if (NumNotes[t] > 0) lastTrack = t;
                offTracks = (lastTrack - firstTrack)+1;
                // Stops at slot 16, the last slot written to the file.
                for (i = 0; i < offTracks && lastTrack + 1 + i <= 16; i++)
                {
                    ni[lastTrack + 1 + i] = ni[firstTrack+i];
                    NumNotes[lastTrack + 1 + i] = NumNotes[firstTrack+i];
                    TrackSound[lastTrack + 1 + i] = TrackSound[firstTrack+i];
                    for(x=1;x <= ni[firstTrack+i];x++)
	                {
                        if (lastTrack + 1 + i <= 16)
                        {
                            DeltaZeit[lastTrack + i + 1, x] = DeltaZeit[firstTrack + i, x];
                            Event[lastTrack + i + 1, x] = Event[firstTrack + i, x];
                            Ton[lastTrack + i + 1, x] = Ton[firstTrack + i, x];
                            Velo[lastTrack + i + 1, x] = Velo[firstTrack + i, x];
                            Start[lastTrack + i + 1, x] = Start[firstTrack + i, x];
                            Dauer[lastTrack + i + 1, x] = Dauer[firstTrack + i, x];
                        }
                    }
                }



                // Hat die Copyright-Spur Noten, kommen Tempo und Copyright in die erste leere Spur
                for (t = 0; t <= 16 && NumNotes[CopyrightTrack] > 0; t++) if (NumNotes[t] == 0) CopyrightTrack = t;
                Ntracks = 0;
                for (t = 0; t <= 16; t++)
                {
                    // An empty track consists of the end-of-track event only.
                    TrackLangeTemp[t] = 4;  // leere Spur: nur End of Track
                    v_sumAll = 0;
                    y = 0;
                    if (NumNotes[t] > 0)
                    {
                        if (Ntracks <= t) Ntracks = (UInt16)t;
                        dt = 0; ws4 = 0; sb = 0; db = 0; ds = 0;
                        z = 0;
                        for (x = 1; x <= ni[t]; x++)
                        {
                            dt += DeltaZeit[t, x];
                            if (Event[t, x] == 144 || Event[t, x] == 128)
                            {
                                Delta = dt - y;
                                z = 1;
                                if (Delta > 127) { z = 2; sb++; }
                                if (Delta > 16383) { z = 3; db++; }
                                if (Delta > 2097151) { z = 4; ds++; }
                                v_sumAll = v_sumAll + z + 3;
                                y = dt;
                            }
                        }
                        TrackLangeTemp[t] = v_sumAll + 3 + 4;
                    }
                }
                if (Ntracks < CopyrightTrack) Ntracks = (UInt16)CopyrightTrack;
                StreamOut.Position = 0;
                bw.Write(new char[] { 'M', 'T', 'h', 'd' });
                StreamOut.Position = 4;
                sp[0] = '\x0'; sp[1] = '\x0'; sp[2] = '\x0'; sp[3] = '\x6';
                bw.Write(sp);
                StreamOut.Position = 8;
                sp2[0] = '\x0'; sp2[1] = '\x1';
                bw.Write(sp2);
                StreamOut.Position = 10;
                sp2[1] = (char)(Ntracks+1);
                bw.Write(sp2);
                StreamOut.Position = 12;

                hb = (byte)(Ticks / 0x100);
                lb = (byte)(Ticks - hb * 0x100);
                bw.Write(hb);
                bw.Write(lb);

                int cpl = Copyright.Length;
                if (cpl > 127) cpl = 127;
                for (t = 0; t <= Ntracks; t++)
                {
                    if (t == CopyrightTrack)
                        WriteCopyrightTrack(bw, t);
                    else
                    {
                        bw.Write(new char[] { 'M', 'T', 'r', 'k' });
                        Tracksumme = TrackLangeTemp[t];
                        ub = (byte)(Tracksumme / 0x10000);
                        hb = (byte)((Tracksumme - ub * 0x10000) / 0x100);
                        lb = (byte)(Tracksumme - ub * 0x10000 - hb * 0x100);
                        StreamOut.WriteByte(0);
                        StreamOut.WriteByte(ub);
                        StreamOut.WriteByte(hb);
                        StreamOut.WriteByte(lb);
                        // Only tracks with notes get the leading program change, matching the
                        // length computed above.
                        if (NumNotes[t] > 0)
                        {
                            StreamOut.WriteByte(0);
                            B = (byte)(0xc0 + ((t - 1) & 15));
                            StreamOut.WriteByte(B);
                            B = (byte)TrackSound[t];
                            StreamOut.WriteByte(B);

                        }
                        y = 0;
                        dt = 0; ws4 = 0; sb = 0; db = 0; ds = 0;
                        for (x = 1; x <= ni[t]; x++)
                        {
                            dt += DeltaZeit[t, x];
                            if (Event[t, x] == 144 || Event[t, x] == 128)
                            {
                                Delta = dt - y;
                                y = dt;
                                if (Delta <= 127)
                                {
                                    B = (byte)Delta;
                                    StreamOut.WriteByte(B);
                                    ws4++;
                                }
                                if (Delta > 127 && Delta <= 16383)
                                {
                                    hb = (byte)((Delta) / 0x80 + 128);
                                    lb = (byte)(Delta - 128 * hb);
                                    StreamOut.WriteByte(hb);
                                    StreamOut.WriteByte(lb);
                                    sb++;
                                }
                                if (Delta > 16383)
                                {
                                    ub = (byte)((Delta) / 0x4000 + 128);
                                    hb = (byte)((Delta - Delta / 0x4000 * 0x4000) / 0x80 + 128);
                                    lb = (byte)(Delta - 128 * hb - ub * 0x4000);
                                    StreamOut.WriteByte(ub);
                                    StreamOut.WriteByte(hb);
                                    StreamOut.WriteByte(lb);
                                    db++;
                                }
                                // The channel comes from the track number rather than TonKanal, so
                                // each copied track plays on its own channel.
                                B = (byte)(Event[t, x] + ((t - 1) & 15));
                                StreamOut.WriteByte(B);
                                B = (byte)Ton[t, x];
                                StreamOut.WriteByte(B);
                                B = (byte)Velo[t, x];
                                StreamOut.WriteByte(B);
                            }
                        }
                        B = 0;
                        StreamOut.WriteByte(B);
                        B = 255;
                        StreamOut.WriteByte(B);
                        B = 0x2f;
                        StreamOut.WriteByte(B);
                        B = 00;
                        StreamOut.WriteByte(B);
                    }
                }
                StreamOut.Close();
            }
            catch { }
	}

    private void WriteCopyrightTrack(BinaryWriter bw, int t)
    {
        int TrackLength = Copyright.Length + 4 + 7 + 4;

        bw.Write(new char[] { 'M', 'T', 'r', 'k' });

        byte ub, hb, lb;
        byte ub2 = (byte)(TrackLength / 65536);
        lb = (byte)((TrackLength - ub2 * 0x10000) / 0x100);
        hb = (byte)(TrackLength - ub2 * 0x10000 - lb * 0x100);
        bw.Write((byte)0);
        bw.Write(ub2);
        bw.Write(lb);
        bw.Write(hb);

        // A Tempo of 0 is replaced by 100 in the field itself before dividing.
        if (Tempo == 0) 
            Tempo = 100;
        // Microseconds per quarter: 120 bpm gives 500000, written as 07 A1 20.
        long TempoPulse = 60000000 / Tempo;
        ub2 = (byte)(TempoPulse / 65536);
        lb = (byte)((TempoPulse - ub2 * 0x10000) / 0x100);
        hb = (byte)(TempoPulse - ub2 * 0x10000 - lb * 0x100);

        bw.Write((byte)0);
        ub = 0xFF; 
        bw.Write(ub);
        ub = 0x51;
        bw.Write(ub);
        ub = 0x03;
        bw.Write(ub);
        ub = ub2; 
        bw.Write(ub);
        ub = lb; 
        bw.Write(ub);
        ub = hb; 
        bw.Write(ub);

        bw.Write((byte)0);
        ub = 0xFF;
        bw.Write(ub);
        ub = 0x02;
        bw.Write(ub);
        ub = (byte)Copyright.Length;
        bw.Write(ub);
        for (int k = 0; k < Copyright.Length; k++)
        {
            ub = (byte)Copyright[k];
            bw.Write(ub);
        }

        ub = 0x00;
        bw.Write(ub);
        ub = 0xff;
        bw.Write(ub);
        ub = 0x2f;
        bw.Write(ub);
        ub = 0x00;
        bw.Write(ub);
    }

    public void ResetMidi()
	{
        Copyright = "";
		for (int t=0;t <= 16; t++)
		{
			ni[t] = 0;
			NumNotes[t] = 0;
			TrackSound[t] = 0;
		}
	}

	/// <summary>
	/// Zeroes entries 1..ni of track t and resets its counters, program and input counter, and
	/// marks it free; entry 0 is left as it is.
	/// </summary>
	public void ResetMidiTrack(int t)
	{
		for (int h=1;h <= ni[t]; h++)
		{
			Event[t,h] = 0;
			DeltaZeit[t,h] = 0;
			Start[t,h] = 0;
			Begin[t,h] = 0;
			Dauer[t,h] = 0;
			Ton[t,h] = 0;
			TonKanal[t,h] = 0;
			Velo[t,h] = 0;
		}
		ni[t] = 0;
		NumNotes[t] = 0;
		TrackSound[t] = 0;
		EventNummer[t] = 0;
        Frei[t] = 1;
	}
	/// <summary>
	/// Like ResetMidiTrack but also clears entry 0 and keeps the track's program.
	/// </summary>
	public void ResetMidiTrackContent(int t)
	{
		for (int h=0;h <= ni[t]; h++)
		{
			Event[t,h] = 0;
			DeltaZeit[t,h] = 0;
			Start[t,h] = 0;
			Begin[t,h] = 0;
			Dauer[t,h] = 0;
			Ton[t,h] = 0;
			TonKanal[t,h] = 0;
			Velo[t,h] = 0;
		}
		ni[t] = 0;
		NumNotes[t] = 0;
		EventNummer[t] = 0;
            Frei[t] = 1;
    }


    private void UpdateInfo()
    {
    }

    /// <summary>
    /// Recomputes Start of track t from the running delta sum and the track's total ticks. Each
    /// note-on's length runs to the first unused note-off of the same pitch after it; without one,
    /// it runs to the end of the track. Free tracks get Ticks/4 added: with Ticks 120 an off 120
    /// ticks later gives 150/120 = 1.25 quarters. It ends with analysiereMidi(t).
    /// </summary>
    public void BestimmeStartDauerNeu(int t)
    {
        double Position = 0;

        int x,y;
        int Zusatz = 0;
        if (Frei[t] == 1) Zusatz = Ticks / 4;

        Position = 0;
        for (x = 0; x <= ni[t]; x++)
        {
            Position += DeltaZeit[t, x];
            Start[t, x] = Position / Ticks;
        }
        NumTicks[t] = (Int32)Position;


        int ton;
        for (x = 0; x <= ni[t]; x++)
			Verwendet[x] = 0;
		for (x = 0; x <= ni[t]; x++)
		{
			if (Event[t , x] == 144)
			{
				ton = Ton[t , x];
				Position = 0;
				for (y=x+1;y<=ni[t];y++)
				{
					Position += DeltaZeit[t , y]; 
					if ((Event[t , y] == 128)&&(ton == Ton[t , y])&&(Verwendet[y]==0))
					{
						Verwendet[y] = 1;
						break;
					}
				}
                Position += Zusatz;
                Dauer[t , x] = Position / Ticks;
			}
		}

        analysiereMidi(t);

    }

    /// <summary>
    /// Same Start and Dauer computation for all tracks 0..16, without the extra length for free
    /// tracks.
    /// </summary>
    public void BestimmeStartDauerAll()
    {
        double Position = 0;
        int x, y;

        for (int t = 0; t <= 16; t++)
        {
            Position = 0;
            for (x = 0; x <= ni[t]; x++)
            {
                Position += DeltaZeit[t, x];
                Start[t, x] = Position / Ticks;
            }
            NumTicks[t] = (Int32)Position;
        }

        for (int t = 0; t <= 16; t++)
        {
            int ton;
            for (x = 0; x <= ni[t]; x++)
                Verwendet[x] = 0;
            for (x = 0; x <= ni[t]; x++)
            {
                if (Event[t, x] == 144)
                {
                    ton = Ton[t, x];
                    Position = 0;
                    for (y = x + 1; y <= ni[t]; y++)
                    {
                        Position += DeltaZeit[t, y];
                        if ((Event[t, y] == 128) && (ton == Ton[t, y]) && (Verwendet[y] == 0))
                        {
                            Verwendet[y] = 1;
                            break;
                        }
                    }
                    Dauer[t, x] = Position / Ticks;
                }
            }
        }


        stop++;
    }

    /// <summary>
    /// The parameter is overwritten by the loops, so all tracks 0..16 are recomputed whatever is
    /// passed in.
    /// </summary>
    public void BestimmeStartDauer(int t)
	{
        // ohne Test von NumNotes[t]
        double Position = 0;

        int x,y;

        for (t=0;t <= 16; t++)
		{
			Position = 0;
			for (x = 0; x <= ni[t]; x++)
			{
				Position += DeltaZeit[t , x];
				Start[t , x] = Position / Ticks;
			}
			NumTicks[t] = (Int32)Position;
		}

		for (t=0;t <= 16; t++)
		{
			int ton;
			for (x=0;x<=ni[t];x++)
				Verwendet[x] = 0;
			for (x=0;x<=ni[t];x++)
			{
				if (Event[t , x] == 144)
				{
					ton = Ton[t , x];
					Position = 0;
					for (y=x+1;y<=ni[t];y++)
					{
						Position += DeltaZeit[t , y]; 
						if ((Event[t , y] == 128)&&(ton == Ton[t , y])&&(Verwendet[y]==0))
						{
							Verwendet[y] = 1;
							break;
						}
					}
					Dauer[t , x] = Position / Ticks;
				}
			}
		}
	}

	/// <summary>
	/// Parses a format 0 chunk in b. Each entry is filed under track channel + 1, and its delta is
	/// measured from that track's previous Begin. Every step reads a variable-length delta, moves i
	/// to the status byte, calls the handler, and adds its return value so the loop's i++ lands on
	/// the next delta. A handler returns the data bytes it consumed: 2 for a note-on with its
	/// status, 1 with running status, where i already sits on the first data byte.
	/// </summary>
	private void ReadEvents0(Int32 Tracklange)
	{
		Int32 i,k;
		int Merkposition = 0;
        StatusByte = 0;
		NI = 0;
		Running = 0;
		mes = "";
		TickSumme = 0;
		for (int a=0;a <= 16;a++) 
		{
			ni[a] = 0;
			NumNotes[a] = 0;
		}
        try {
			for (i=0;i < Tracklange; i++)
			{
				k = 0;
				while (b[i + k] > 127) k++;
				Zeit = b[i + k];
				if (k >= 1) Zeit += 128 * (b[i + k - 1] & 127);
				if (k >= 2) Zeit += 16384 * (b[i + k - 2] & 127);
				if (k >= 3) Zeit += 2097152 * (b[i + k - 3] & 127);
				TickSumme = TickSumme + Zeit; 
				i     = i + k + 1;
				Eventcode = b[i];
                // Track from the low nibble of the byte: 0x93 gives 4, a 0xFF meta event 16 and
                // 0xF0 gives 1. Channel handlers recompute it from StatusByte.
                Track = Eventcode - 16 * (Eventcode / 16) + 1;
                Merkposition = 0;
				if (Eventcode >= 128)
				{
					Running = 0;
                    Run[Track, ni[Track] + 1] = Running;
                    if ((Eventcode >= 128) && (Eventcode <= 143)) Merkposition = NoteOffEvent0(i);
					if ((Eventcode >= 144) && (Eventcode <= 159)) Merkposition = NoteOnEvent0(i);
					if ((Eventcode >= 160) && (Eventcode <= 175)) Merkposition = Kanaldaten0(i);
					if ((Eventcode >= 176) && (Eventcode <= 191)) Merkposition = Controller0(i);
					if ((Eventcode >= 192) && (Eventcode <= 207)) Merkposition = Change0(i);
					if ((Eventcode >= 208) && (Eventcode <= 223)) Merkposition = Aftertouch0(i);
					if ((Eventcode >= 224) && (Eventcode <= 239)) Merkposition = Pressure0(i);
					if (Eventcode == 0xff) Merkposition = MetaEvent0(i);
					if (Eventcode == 0xf0) Merkposition = SystemExclusive0(i);
					if ((Eventcode >= 241)&&(Eventcode <= 247)) Merkposition = SysExc70(i);
					if ((Eventcode >= 248) && (Eventcode <= 254)) Merkposition  = RealTime(i);
				}
				else
				{
					Running = 1;
                    // With running status the data byte says nothing about the channel, so the
                    // flag goes to the track of the remembered status.
                    Run[StatusByte % 16 + 1, ni[StatusByte % 16 + 1] + 1] = Running;
                    if ((StatusByte >= 128) && (StatusByte <= 143)) Merkposition = NoteOffEvent0(i);
					if ((StatusByte >= 144) && (StatusByte <= 159)) Merkposition = NoteOnEvent0(i);
					if ((StatusByte >= 160) && (StatusByte <= 175)) Merkposition = Kanaldaten0(i);
					if ((StatusByte >= 176) && (StatusByte <= 191)) Merkposition = Controller0(i);
					if ((StatusByte >= 192) && (StatusByte <= 207)) Merkposition = Change0(i);
					if ((StatusByte >= 208) && (StatusByte <= 223)) Merkposition = Aftertouch0(i);
					if ((StatusByte >= 224) && (StatusByte <= 239)) Merkposition = Pressure0(i);
					if (StatusByte == 255) Merkposition = MetaEvent0(i);
					if (StatusByte == 240) Merkposition = SystemExclusive0(i);
					if ((StatusByte >= 241) && (StatusByte <= 247)) Merkposition = SysExc70(i);
					if ((StatusByte >= 248) && (StatusByte <= 254)) Merkposition = RealTime(i);
				}
				i = i + Merkposition;
                if (NI < NIDoc)
                    EText[Track, NI + 1] = i + " Next " + b[i + 1] + " " + b[i + 2] + " " + b[i + 3] + " " + b[i + 4];

			}

		} catch (Exception ex)
		{
			if (ErrorMess == 1)
			{
				MessageBox.Show (ex.Message,"ReadEvents0");
			}
		}


		// Start and Dauer are recomputed for all tracks from the per-track deltas just stored.
		BestimmeStartDauer(Track);
	}

	/// <summary>
	/// Parses one format 1 chunk in b into Track, counting entries in NI. Stored deltas are
	/// measured from the last stored entry, so events that store nothing pass their time on. A text
	/// meta event at delta 10 followed by a note at delta 20 stores the note with 30. Afterwards
	/// ni, Dauer by pitch pairing, Start and NumTicks are set; exceptions end parsing silently.
	/// </summary>
	private void ReadEvents(Int32 Tracklange)
	{
		Int32 i,j;
		int Merkposition = 0, Letzte = 0, NIalt = 0;
		StatusByte = 0;
		NI = 0;

        NumNotes[Track] = 0;
		TickSumme = 0;
		mes = "";
		int MaxPos = Tracklange;
		
		try 
		{
			for (i=0;i < MaxPos; i++)
			{ 
				int k = 0;
				while (b[i + k] > 127) k++;
				Zeit = b[i + k];
				if (k >= 1) Zeit += 128 * (b[i + k - 1] & 127);
				if (k >= 2) Zeit += 16384 * (b[i + k - 2] & 127);
				if (k >= 3) Zeit += 2097152 * (b[i + k - 3] & 127);
				TickSumme = TickSumme + Zeit; 
				// Letzte is the tick of the last stored entry, so the delta covers everything
				// skipped since then.
				Zeit = TickSumme - Letzte;   // nicht gespeicherte Events (Meta, SysEx) reichen ihre Deltazeit weiter
				i     = i + k + 1;
				Eventcode = b[i];
				Merkposition = 0;

				if (Eventcode >= 128)
				{
					Running = 0;
                    Run[Track, NI + 1] = Running;

                    if ((Eventcode >= 128) && (Eventcode <= 143)) Merkposition = NoteOffEvent(i);
					if ((Eventcode >= 144) && (Eventcode <= 159)) Merkposition = NoteOnEvent(i);
					if ((Eventcode >= 160) && (Eventcode <= 175)) Merkposition = Kanaldaten(i);
					if ((Eventcode >= 176) && (Eventcode <= 191)) Merkposition = Controller(i);
					if ((Eventcode >= 192) && (Eventcode <= 207)) Merkposition = Change(i);
					if ((Eventcode >= 208) && (Eventcode <= 223)) Merkposition = Aftertouch(i);
					if ((Eventcode >= 224) && (Eventcode <= 239)) Merkposition = Pressure(i);
					if (Eventcode == 0xff)   Merkposition = MetaEvent(i);
					if (Eventcode == 0xf0)   Merkposition = SystemExclusive(i);
					if ((Eventcode >= 241)&&(Eventcode <= 247)) Merkposition = SysExc7(i);
					if ((Eventcode >= 248) && (Eventcode <= 254)) Merkposition  = RealTime(i);
				}
				else
				{ 
					Running = 1;
                    Run[Track, NI + 1] = Running;
                    if ((StatusByte >= 128) && (StatusByte <= 143)) Merkposition = NoteOffEvent(i);
					if ((StatusByte >= 144) && (StatusByte <= 159)) Merkposition = NoteOnEvent(i);
					if ((StatusByte >= 160) && (StatusByte <= 175)) Merkposition = Kanaldaten(i);
					if ((StatusByte >= 176) && (StatusByte <= 191)) Merkposition = Controller(i);
					if ((StatusByte >= 192) && (StatusByte <= 207)) Merkposition = Change(i);
					if ((StatusByte >= 208) && (StatusByte <= 223)) Merkposition = Aftertouch(i);
					if ((StatusByte >= 224) && (StatusByte <= 239)) Merkposition = Pressure(i);
					if (StatusByte == 255) Merkposition = MetaEvent(i);
					if (StatusByte == 240) Merkposition = SystemExclusive(i);
					if ((StatusByte >= 241) && (StatusByte <= 247)) Merkposition = SysExc7(i);
					if ((StatusByte >= 248) && (StatusByte <= 254)) Merkposition = RealTime(i);
				}
				i = i + Merkposition;
				// A changed NI means the handler stored an entry, which becomes the new reference
				// point.
				if (NI != NIalt) { Letzte = TickSumme; NIalt = NI; }
			}
			
			ni[Track] = NI;
			int Pos = 0;
			int ton = 0;
			// Pairs each note-on with the first unused note-off of the same pitch after it, and
			// sums the deltas in between into Dauer.
			for (j = 0; j <= ni[Track]; j++)
				Verwendet[j] = 0;
			for (j=0;j <= ni[Track] ; j++)
			{
				if (Event[Track, j] == 144)
				{
					ton = Ton[Track, j]; 
					Pos = 0;
					for (i = j + 1; i <= ni[Track]; i++)
					{
						Pos = Pos + DeltaZeit[Track, i]; 
						if ((Event[Track, i] == 128) && (ton == Ton[Track, i]) && (Verwendet[i] == 0))
						{
							Verwendet[i] = 1;
							break;
						}
					}
					Dauer[Track, j] = (double)Pos / (double)Ticks;
				}
			}
			Pos = 0;
			for (j=0;j <= ni[Track];j++)
			{
				Pos = Pos + DeltaZeit[Track, j];
				Start[Track, j] = (double)Pos / (double)Ticks;
			}
			NumTicks[Track] = Pos;
		} 
		catch  
		{ 
		};
	}

	/// <summary>
	/// Real-time messages have no data bytes, so nothing past the status byte is consumed.
	/// </summary>
	private int RealTime(int i)
	{
		return(0);
	}

	private int NichtDef(int pos)
	{
		return(0);
	}

	/// <summary>
	/// Stores a note-on for Track at the next slot with the delta handed over in Zeit. A velocity
	/// of 0 frees the slot again and stores the event through NoteOffEvent as a note-off at the
	/// same slot. Returns 2 data bytes after a status byte, or 1 with running status.
	/// </summary>
	private int NoteOnEvent(int pos)
	{
		if (NI++ > EVENTZAHL)
		{
			return(2);
		}

   		NumNotes[Track]++;
		Event[Track , NI] = 144;
		DeltaZeit[Track , NI] = Zeit;
		Begin[Track , NI] = TickSumme;
		if (Running == 0)
		{
			// A fresh status byte is remembered for later running-status events.
			StatusByte = b[pos];
			Ton[Track, NI] = b[pos + 1];
			TonKanal[Track, NI] = StatusByte - 144;
			Velo[Track, NI] = b[pos + 2];
		}
		else    
		{
			Ton[Track, NI] = b[pos];
			TonKanal[Track, NI] = StatusByte - 144;
			Velo[Track, NI] = b[pos + 1];
		}	
		if (Velo[Track , NI] == 0)
		{ 
			NI--;
			NoteOffEvent(pos);
			if (Running == 0) return(2);
			else return(1);
		}
		if (NI<NIDoc)  EText[Track, NI] = Zeit + " Note On " + Ton[Track, NI] + " " + Velo[Track, NI]+ " ";
			
		if (Running == 0) return (2);
		else return (1);
	}

	/// <summary>
	/// Format 0 note-on: the track comes from the channel of the status, and the delta is taken
	/// from this track's previous Begin, so other channels' events in between do not count. Channel
	/// 2 events at ticks 100 and 250 give a delta of 150. A velocity of 0 turns the entry into a
	/// note-off in place.
	/// </summary>
	private int NoteOnEvent0(int pos)
	{
		if (Running == 0) StatusByte = b[pos];

		Track = StatusByte - 144 + 1;

        if (ni[Track]++ > EVENTZAHL)
		{
			return(2);
		}

		NI = ni[Track];
		NumNotes[Track]++;
		Event[Track , NI] = 144;	
		Begin[Track , NI] = TickSumme;
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1]; 

		if (Running == 0)
		{
			StatusByte = b[pos];
			Ton[Track, ni[Track]] = b[pos + 1];
			TonKanal[Track, ni[Track]] = StatusByte - 144;
			Velo[Track, ni[Track]] = b[pos + 2];
		}
		else    
		{
			Ton[Track, ni[Track]] = b[pos];
			TonKanal[Track, ni[Track]] = StatusByte - 144;
			Velo[Track, ni[Track]] = b[pos + 1];
		}

        if (NI < NIDoc)
            EText[Track, NI] = DeltaZeit[Track, NI] + " Note On " + Ton[Track, NI] + " " + Velo[Track, NI] + " ";

        if (Velo[Track,NI]== 0)
		{
			Event[Track , NI]=128;	
           if (NI < NIDoc)
            EText[Track, NI] = DeltaZeit[Track, NI] + " Note Off " + Ton[Track, NI] + " " + Velo[Track, NI] + " ";
        }

		if (Running == 0) return(2);
		else return(1);

	}

	/// <summary>
	/// Stores a note-off with the handed-over delta; the channel comes from the low nibble of the
	/// status.
	/// </summary>
	private int NoteOffEvent(int pos)
	{		
		if (NI++ > EVENTZAHL)
		{
			return(2);
		}

		Event[Track  , NI] = 128;
		DeltaZeit[Track , NI] = Zeit;	
		Begin[Track  , NI] = TickSumme;	
		if (Running == 0)
		{
			StatusByte = b[pos];
			Ton[Track, NI] = b[pos + 1];
			TonKanal[Track, NI] = StatusByte & 15;
			Velo[Track, NI] = b[pos + 2];
		}
		else    
		{
			Ton[Track, NI] = b[pos];
			TonKanal[Track, NI] = StatusByte & 15;
			Velo[Track, NI] = b[pos + 1];
		}

		if (NI<NIDoc)
            EText[Track, NI] = Zeit + " Note Off " + Ton[Track, NI] + " " + Velo[Track, NI] + " ";

		if (Running == 0) return (2);
		else return (1);
	}

	/// <summary>
	/// Format 0 note-off: track from the channel, delta from this track's previous Begin.
	/// </summary>
	private int NoteOffEvent0(int pos)
	{
		if (Running == 0) StatusByte = b[pos];
		Track = StatusByte - 128 + 1;  
        if (ni[Track]++ > EVENTZAHL)
		{
			return(2);
		}

		NI = ni[Track]; 
		Event[Track  , NI] = 128;
		Begin[Track  , NI] = TickSumme;						
		DeltaZeit[Track,NI] = TickSumme - Begin[Track  , NI - 1];
	
		if (Running == 0) 
		{
			StatusByte = b[pos];
			Ton[Track , NI] = b[pos + 1];
			TonKanal[Track , NI] = StatusByte - 128;
			Velo[Track , NI] = b[pos + 2];
		}
		else 
		{
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 128;
			Velo[Track , NI] = b[pos + 1];
		}

        if (NI < NIDoc) 
            EText[Track, NI] = DeltaZeit[Track, NI] + " Note Off " + Ton[Track, NI] + " " + Velo[Track, NI] + " ";

        if (Running == 0) return(2);
		else return(1);
	}

	/// <summary>
	/// Program change with one data byte, so it returns 1 after a status byte and 0 with running
	/// status. Only a fresh status updates the track's program. The first program change seen fills
	/// SoundName; a program above 127 is shown as program 0.
	/// </summary>
	private int Change(int pos)
	{
        //  Instrumentenwahl
        int f = 0;
		if (NI++ > EVENTZAHL)
		{
			return(2);
		}
		Event[Track , NI] = 192;	
		DeltaZeit[Track , NI] = Zeit;
		Begin[Track , NI] = TickSumme;						
		if (Running == 0)
		{					
			StatusByte = b[pos];
			TonKanal[Track , NI] = StatusByte - 192;
			Ton[Track , NI] = b[pos + 1];
			f = TrackSound[Track] = b[pos + 1];
			Velo[Track , NI] = 0;
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 192;	
			Velo[Track , NI] = 0;
		}
		if (NI < NIDoc) 
		{
			f = Ton[Track , NI];
			if (f > 127) f = 0;
			EText[Track , NI] = "Change " + Instrument[f];
		}
		if (SoundName[Track].Length < 1) SoundName[Track] = Instrument[f];
		if (Running == 0) return(1); 
		else return(0);
	}

	/// <summary>
	/// Format 0 program change: track from the channel, delta from the track's previous Begin,
	/// program stored in TrackSound when the status byte is present.
	/// </summary>
	private int Change0(int pos)
	{
		if (Running == 0) StatusByte = b[pos];
        int f;
		Track = StatusByte - 192 + 1;
		if (ni[Track]++ > EVENTZAHL)
		{
			return(2);
		}
		NI = ni[Track];
		Event[Track , NI] = 192;	
		Begin[Track , NI] = TickSumme;
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1]; 
		if (Running == 0)
		{					
			StatusByte = b[pos];
			TonKanal[Track , NI] = StatusByte - 192;
			Ton[Track , NI] = b[pos + 1];
			TrackSound[Track] = b[pos + 1];
			Velo[Track , NI] = 0;
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 192;	
			Velo[Track , NI] = 0;
		}
		if (NI < NIDoc)
		{
			f = Ton[Track , NI];
			if (f > 127) f = 0;
			EText[Track , NI] = DeltaZeit[Track , NI] + " Change " + Instrument[f];
		}

		if (Running == 0) return(1);
		else return(0);
	}

	/// <summary>
	/// Stores type 208 and returns 1 after a status byte or 0 with running status, consuming one
	/// data byte.
	/// </summary>
	private int Aftertouch(int pos)
	{
		if (NI++ > EVENTZAHL)
		{
			return(2);
		}
		Event[Track , NI] = 208;	
		DeltaZeit[Track , NI] = Zeit;
		Begin[Track , NI] = TickSumme;						
		if (Running == 0)
		{					
			StatusByte = b[pos];
			TonKanal[Track , NI] = StatusByte - 208;
			Ton[Track , NI] = b[pos + 1];
			Velo[Track , NI] = b[pos + 2];			
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 208;	
			Velo[Track , NI] = b[pos + 1];
		}
		if (NI < NIDoc)	EText[Track , NI] = "Aftertouch " + Ton[Track , NI];
		if (Running == 0) return(1); 
		else return(0);
	}

	/// <summary>
	/// Format 0 form of Aftertouch with the track taken from the channel.
	/// </summary>
	private int Aftertouch0(int pos)
	{
		if (Running == 0) StatusByte = b[pos];

        Track = StatusByte - 208 + 1;  
		if (ni[Track]++ > EVENTZAHL)
		{
			return(2);
		}
		NI = ni[Track];
		Event[Track , NI] = 208;
		Begin[Track , NI] = TickSumme;
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1]; 

		if (Running == 0)
		{					
			StatusByte = b[pos];
			TonKanal[Track , NI] = StatusByte - 208;
			Ton[Track , NI] = b[pos + 1];
			Velo[Track , NI] = b[pos + 2];			
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 208;	
			Velo[Track , NI] = b[pos + 1];
		}
		if (NI < NIDoc)	EText[Track , NI] = DeltaZeit[Track , NI] + " Aftertouch " + Ton[Track , NI];
		if (Running == 0) return(1);
		else return(0);
	}

	/// <summary>
	/// Stores type 224 as pitch bend; the two 7-bit data bytes combine low first, so 0x00 0x40
	/// gives 8192, the centre value.
	/// </summary>
	private int Pressure(int pos)
	{
		if (NI++ > EVENTZAHL)
		{
			return(2);
		}
		int P_El;
		Event[Track , NI] = 224;	
		DeltaZeit[Track , NI] = Zeit;
		Begin[Track , NI] = TickSumme;						
		if (Running == 0)
		{					
			StatusByte = b[pos];
			TonKanal[Track , NI] = StatusByte - 224;
			Ton[Track , NI] = b[pos + 1];
			Velo[Track , NI] = b[pos + 2];
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 224;	
			Velo[Track , NI] = b[pos + 1];
		}
		P_El = Ton[Track , NI] + 128 * Velo[Track , NI];
		if (NI < NIDoc) EText[Track , NI] = "Pitch Bend " + P_El;
		if (Running == 0) return(2);
		else return(1);
	}

	/// <summary>
	/// Format 0 pitch bend with the track from the channel and the delta from the track's previous
	/// Begin.
	/// </summary>
	private int Pressure0(int pos)
	{
		if (Running == 0) StatusByte = b[pos];
		int P_El;
        Track = StatusByte - 224 + 1;  
        if (ni[Track]++ > EVENTZAHL)
		{
			return(2);
		}
		NI = ni[Track];
		Event[Track , NI] = 224;
		Begin[Track , NI] = TickSumme;
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1]; 

		if (Running == 0)
		{					
			StatusByte = b[pos];
			TonKanal[Track , NI] = StatusByte - 224;
			Ton[Track , NI] = b[pos + 1];
			Velo[Track , NI] = b[pos + 2];
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 224;	
			Velo[Track , NI] = b[pos + 1];
		}
		P_El = Ton[Track , NI] + 128 * Velo[Track , NI];
		if (NI < NIDoc) EText[Track , NI] = DeltaZeit[Track , NI] + " Pitch Bend " + P_El;
		if (Running == 0) return(2);
		else return(1);
	}

	/// <summary>
	/// Type 160 with two data bytes, key in Ton and value in Velo.
	/// </summary>
	private int Kanaldaten(int pos)
	{
		if (NI++ > EVENTZAHL)
		{
			return(2);
		}
		Event[Track , NI] = 160;	
		DeltaZeit[Track , NI] = Zeit;
		Begin[Track , NI] = TickSumme;
		if (Running == 0)
		{					
			StatusByte = b[pos];
			Ton[Track , NI] = b[pos + 1];
			TonKanal[Track , NI] = StatusByte - 160;
			Velo[Track , NI] = b[pos + 2];			
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 160;	
			Velo[Track , NI] = b[pos + 1];
		}
		if (NI < NIDoc)	EText[Track , NI] = "Kanaldaten " + Ton[Track , NI];
		if (Running == 0) return(2); 
		else return(1);
	}

	/// <summary>
	/// Format 0 form of Kanaldaten with the track taken from the channel.
	/// </summary>
	private int Kanaldaten0(int pos)
	{
		if (Running == 0) StatusByte = b[pos];

        Track = StatusByte - 160 + 1;  
        if (ni[Track]++ > EVENTZAHL)
		{
			return(2);
		}
		NI = ni[Track];
		Event[Track , NI] = 160;
		Begin[Track , NI] = TickSumme;
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1]; 

		if (Running == 0)
		{					
			StatusByte = b[pos];
			Ton[Track , NI] = b[pos + 1];
			TonKanal[Track , NI] = StatusByte - 160;
			Velo[Track , NI] = b[pos + 2];			
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 160;	
			Velo[Track , NI] = b[pos + 1];
		}
		if (NI < NIDoc)	EText[Track , NI] = DeltaZeit[Track , NI] + " Kanaldaten " + Ton[Track , NI];
		if (Running == 0) return(2);
		else return(1);
	}

	/// <summary>
	/// Controller change: controller number in Ton and value in Velo; the description uses the name
	/// from Control.
	/// </summary>
	private int Controller(int pos)
	{
		if (NI++ > EVENTZAHL)
		{
			return(2);
		}
		Event[Track , NI] = 176;	
		DeltaZeit[Track , NI] = Zeit;
		Begin[Track , NI] = TickSumme;
		if (Running == 0)
		{					
			StatusByte = b[pos];
			Ton[Track , NI] = b[pos + 1];
			TonKanal[Track , NI] = StatusByte - 176;
			Velo[Track , NI] = b[pos + 2];			
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 176;	
			Velo[Track , NI] = b[pos + 1];
		}
		if (NI < NIDoc) EText[Track , NI] = "Controller : "+ Control[Ton[Track,NI]]+ " "+Velo[Track , NI];
		if (Running == 0) return(2);
		else return(1);
	}

	/// <summary>
	/// Format 0 controller change with the track from the channel.
	/// </summary>
	private int Controller0(int pos)
	{
		if (Running == 0) StatusByte = b[pos];

        Track = StatusByte - 176 + 1;  
        if (ni[Track]++ > EVENTZAHL)
		{
			return(2);
		}
		NI = ni[Track];
		Event[Track , NI] = 176;
		Begin[Track , NI] = TickSumme;
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1]; 

		if (Running == 0)
		{					
			StatusByte = b[pos];
			Ton[Track , NI] = b[pos + 1];
			TonKanal[Track , NI] = StatusByte - 176;
			Velo[Track , NI] = b[pos + 2];			
		}
		else
		{					
			Ton[Track , NI] = b[pos];
			TonKanal[Track , NI] = StatusByte - 176;	
			Velo[Track , NI] = b[pos + 1];
		}
		if (NI < NIDoc) EText[Track , NI] = DeltaZeit[Track , NI] + " Controller : "+ Control[Ton[Track,NI]]+ " "+Velo[Track , NI];
		if (Running == 0) return(2);
		else return(1);
	}

	/// <summary>
	/// Every number first gets a generic label, then known controllers get their names, so any
	/// value 0..127 has text.
	/// </summary>
	private void InitController()
	{
		for (int i=0;i<=127;i++)
			Control[i] = "Controller " + i + " ";

		Control[ 0]= "Bank Select ";
		Control[ 1]= "Modulation Wheel ";
		Control[ 2]= "Breath Controller ";
		Control[ 4]= "Foot Controller ";
		Control[ 5]= "Portamento Time ";
		Control[ 6]= "Data Entry ";
		Control[ 7]= "Channel Volume ";
		Control[ 8]= "Balance ";
		Control[10]= "Pan ";
		Control[11]= "Expression Controller ";
		Control[12]= "Effect Control 1 ";
		Control[13]= "Effect Control 2 ";
		Control[16]= "Gen Purpose Controller 1 ";
		Control[17]= "Gen Purpose Controller 2 ";
		Control[18]= "Gen Purpose Controller 3 ";
		Control[19]= "Gen Purpose Controller 4 ";
		Control[32]= "Bank Select ";
		Control[33]= "Modulation Wheel ";
		Control[34]= "Breath Controller ";
		Control[36]= "Foot Controller ";
		Control[37]= "Portamento Time ";
		Control[38]= "Data Entry ";
		Control[39]= "Channel Volume ";
		Control[40]= "Balance ";
		Control[42]= "Pan ";
		Control[43]= "Expression Controller ";
		Control[44]= "Effect Control 1 ";
		Control[45]= "Effect Control 2 ";
		Control[48]= "General Purpose Controller 1 ";
		Control[49]= "General Purpose Controller 2 ";
		Control[50]= "General Purpose Controller 3 ";
		Control[51]= "General Purpose Controller 4 ";
		Control[64]= "Sustain On/Off ";
		Control[65]= "Portamento On/Off ";
		Control[66]= "Sostenuto On/Off ";
		Control[67]= "Soft Pedal On/Off ";
		Control[68]= "Legato On/Off ";
		Control[69]= "Hold 2 On/Off ";
		Control[70]= "Sound Variation ";
		Control[71]= "Harmonic Content ";
		Control[72]= "Release Time ";
		Control[73]= "Attack Time ";
		Control[74]= "Brightness ";
		Control[75]= "Decay Time ";
		Control[76]= "Vibrato Rate ";
		Control[77]= "Vibrato Depth ";
		Control[78]= "Vibrato Delay ";
		Control[79]= "Sound Controller 10 ";
		Control[80]= "General Purpose Controller 5 ";
		Control[81]= "General Purpose Controller 6 ";
		Control[82]= "General Purpose Controller 7 ";
		Control[83]= "General Purpose Controller 8 ";
		Control[84]= "Portamento Control ";
		Control[91]= "Effects 1 (Reverb Send Level) ";
		Control[92]= "Effects 2 (Tremelo Depth) ";
		Control[93]= "Effects 3 (Chorus Send Level) ";
		Control[94]= "Effects 4 (Celeste Depth) ";
		Control[95]= "Effects 5 (Phaser Depth) ";
		Control[96]= "Data Increment ";
		Control[97]= "Data Decrement ";
		Control[98]= "Parameter Number (LSB) ";
		Control[99]= "Parameter Number (MSB) ";
		Control[100]= "Parameter Number (LSB) ";
		Control[101]= "Parameter Number (MSB) ";
		Control[120]= "All Sound Off ";
		Control[121]= "Reset All Controllers ";
		Control[122]= "Local Control On/Off ";
		Control[123]= "All Notes Off ";
		Control[124]= "Omni Mode Off ";
		Control[125]= "Omni Mode On ";
		Control[126]= "Mono Mode On ";
		Control[127]= "Poly Mode On ";
	}

	/// <summary>
	/// Skips a system exclusive event in format 1 without storing it. The length is a
	/// variable-length number after the status byte. The return value FatL + Length + 1 leaves i on
	/// the last data byte: for length byte 5, the bytes run from pos to pos + 6 and 6 is returned.
	/// </summary>
	private int SystemExclusive(int pos)
	{
		int FatL=0, Length;
		while ((b[pos + FatL + 1] & 0x80) == 0x80) FatL++;
		Length = b[pos + FatL + 1];
		if (FatL >= 1) Length += 128 * (b[pos + FatL] & 127);
		if (FatL >= 2) Length += 128 * 128 * (b[pos + FatL - 1] & 127) ;
		if (FatL >= 3) Length += 128 * 128 * 128 * (b[pos + FatL - 2] & 127);
		
		return(FatL + Length + 1);
	}
	/// <summary>
	/// Format 0 form: skips the same bytes but takes a slot in ni[Track] with Begin and DeltaZeit,
	/// leaving the event type untouched.
	/// </summary>
	private int SystemExclusive0(int pos)
	{
		if (ni[Track]++ > EVENTZAHL) 
		{
			return(1);
		}
		NI = ni[Track];
		int FatL=0,Length;
		while ((b[pos + FatL + 1] & 0x80) == 0x80) FatL++;
		Length = b[pos + FatL + 1];
		if (FatL >= 1) Length += 128 * (b[pos + FatL] & 127);
		if (FatL >= 2) Length += 128 * 128 * (b[pos + FatL - 1] & 127) ;
		if (FatL >= 3) Length += 128 * 128 * 128 * (b[pos + FatL - 2] & 127);

		int count = FatL + Length + 1;

		Begin[Track , NI] = TickSumme;
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1];
		if (NI < NIDoc) EText[Track , NI] = DeltaZeit[Track , NI] + " SysExc : " + count;

		return(count);
	}
	
	/// <summary>
	/// Takes the next slot with the handed-over delta and skips the event's bytes like
	/// SystemExclusive.
	/// </summary>
	private int SysExc7(int pos)
	{
		if (NI++ > EVENTZAHL) 
		{
			return(1);
		}
		Event[Track , NI] = 0;	// Format 1 zählt mit NI, nicht mit ni[Track]
		Begin[Track , NI] = TickSumme;						
		DeltaZeit[Track , NI] = Zeit;
		int FatL=0, Length;
		while ((b[pos + FatL + 1] & 0x80) == 0x80) FatL++;
		Length = b[pos + FatL + 1];
		if (FatL >= 1) Length += 128 * (b[pos + FatL] & 127);
		if (FatL >= 2) Length += 128 * 128 * (b[pos + FatL - 1] & 127) ;
		if (FatL >= 3) Length += 128 * 128 * 128 * (b[pos + FatL - 2] & 127);
		if (NI < NIDoc) EText[Track , NI] = DeltaZeit[Track , NI] + " SysExc7 : " + b[pos + 1];
		return(FatL + Length + 1);
	}
	/// <summary>
	/// Format 0 form: takes a slot in ni[Track] with a per-track delta and skips the event's bytes.
	/// </summary>
	private int SysExc70(int pos)
	{
		if (ni[Track]++ > EVENTZAHL) 
		{
			return(1);
		}
		NI = ni[Track];
		Begin[Track , NI] = TickSumme;						
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1];
		int FatL=0, Length;
		while ((b[pos + FatL + 1] & 0x80) == 0x80) FatL++;
		Length = b[pos + FatL + 1];
		if (FatL >= 1) Length += 128 * (b[pos + FatL] & 127);
		if (FatL >= 2) Length += 128 * 128 * (b[pos + FatL - 1] & 127) ;
		if (FatL >= 3) Length += 128 * 128 * 128 * (b[pos + FatL - 2] & 127);
		if (NI < NIDoc) EText[Track , NI] = DeltaZeit[Track , NI] + " SysExc70 : " + b[pos + 1];
		return(FatL + Length + 1);
	}

	private int MetaEvent(int pos)
	{
		int p1 = b[pos + 1];
		int FatL=0, Length;
		while ((b[pos + FatL + 2] & 0x80) == 0x80) FatL++;
		Length = b[pos + FatL + 2];
		if (FatL >= 1) Length += 128 * (b[pos + FatL + 1] & 127);
		if (FatL >= 2) Length += 128 * 128 * (b[pos + FatL] & 127) ;
		if (FatL >= 3) Length += 128 * 128 * 128 * (b[pos + FatL -1] & 127);
		int i;
		string Daten;
		switch (p1)
		{	
			case 0x00: 
				int SeqNr = b[pos + 3];
				int LSB = b[pos + 4];
				break;
			case 0x01: 
				Daten = "";
				for (i=0;i<Length; i++)
					Daten = Daten + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x02: 
				Copyright = "";
				for (i=0;i<Length; i++)
					Copyright = Copyright + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x03: 
				Daten = "";
				if (NI++ > EVENTZAHL) 
				{
					return(2);
				}
				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];
				for (i=0;i<Length; i++)
					Daten = Daten + Convert.ToChar(b[pos + FatL + 3 + i]);
				Trackname[Track] = Daten;
				if (NI < NIDoc) EText[Track , NI] = "Trackname : "+ Daten;
				break;

			case 0x04: 
				string I_N = "";
				for (i=0;i<Length; i++)
					I_N = I_N + Convert.ToChar(b[pos + FatL + 3 + i]);

				break;
			case 0x05: 
				Daten = "";
				for (i=0;i<Length; i++)
					Daten = Daten + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x06: 
				Daten = "";
				for (i=0;i<Length; i++)
					Daten = Daten + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x07: 
				Daten = "";
				for (i=0;i<Length; i++)
					Daten = Daten + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x20:
				break;
			case 0x21: 
				if (NI++ > EVENTZAHL) 
				{
					return(2);
				}
				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];
				if (NI < NIDoc) EText[Track , NI] = "MIDI Port : "+b[pos + 2];
				break;

			case 0x2f: 
				break;

			case 0x51: 
				// Microseconds per quarter from three big-endian bytes: 500000 gives 60000000 /
				// 500000 = 120 bpm.
				long TempoPulse = 65536 * b[pos + 3] + 256 * b[pos + 4] + b[pos + 5];
				if (TempoPulse > 0) Tempo = 60000000 / TempoPulse;
				if (Tempo > 300) Tempo = 120;
				break; 

			case 0x54: 
				break;

			case 0x58: 
				//time signature 
				int TaktClocks = b[pos + 5];
				int TaktAufloesung = b[pos + 6];
				break; 
			case 0x59:
				break; 
			case 0x7f: 
				break;

			default:
				break;
		}
        return (2 + FatL + Length);
	}

	/// <summary>
	/// Format 0 meta event: every one takes a slot in ni[Track], with a delta from that track's
	/// previous Begin. Several cases mark it type 597 and replace that delta with Zeit from the
	/// file. Tempo, time signature and key signature also set their fields. Returns 2 + FatL +
	/// Length like MetaEvent.
	/// </summary>
	private int MetaEvent0(int pos)
	{
		if (ni[Track]++ > EVENTZAHL) 
		{
			return(1);
		}
		NI = ni[Track];
		Begin[Track , NI] = TickSumme;						
		DeltaZeit[Track , NI] = TickSumme - Begin[Track , NI - 1];
		int p1 = b[pos + 1];
		int FatL=0, Length;
		while ((b[pos + FatL + 2] & 0x80) == 0x80) FatL++;
		Length = b[pos + FatL + 2];
		if (FatL >= 1) Length += 128 * (b[pos + FatL + 1] & 127);
		if (FatL >= 2) Length += 128 * 128 * (b[pos + FatL] & 127) ;
		if (FatL >= 3) Length += 128 * 128 * 128 * (b[pos + FatL -1] & 127);

		
		int i;
		string Text;
		switch (p1)
		{	
			case 0x00: 
				int SeqNr = b[pos + 3];
				int LSB = b[pos + 4];
				break;
			case 0x01: 
				Text = "";
				for (i=0;i<Length; i++)
					Text = Text + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x02: 
				Text = "";
				for (i=0;i<Length; i++)
					Text = Text + Convert.ToChar(b[pos + FatL + 3 + i]);

				break;
			case 0x03: 
				Text = "";
				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];
				for (i=0;i<Length; i++)
					Text = Text + Convert.ToChar(b[pos + FatL + 3 + i]);
				Trackname[Track] = Text;
				if (NI < NIDoc) EText[Track , NI] = "Trackname : "+ Text;
				break;
			case 0x04: 
				Text = "";
				for (i=0;i<Length; i++)
					Text = Text + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;

			case 0x05: 
				Text = "";
				for (i=0;i<Length; i++)
					Text = Text + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x06: 
				Text = "";
				for (i=0;i<Length; i++)
					Text = Text + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x07: 
				Text = "";
				for (i=0;i<Length; i++)
					Text = Text + Convert.ToChar(b[pos + FatL + 3 + i]);
				break;
			case 0x20:
				break;
			case 0x21: 
				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];
				if (NI < NIDoc) EText[Track , NI] = "MIDI Port : "+b[pos + 2];
				break;

			case 0x2f: 
				break;
			case 0x51: 
				long TempoPulse = 65536 * b[pos + 3] + 256 * b[pos + 4] + b[pos + 5];
				if (TempoPulse > 0) Tempo = 60000000 / TempoPulse;
				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];
				if (NI < NIDoc) EText[Track , NI] = "Tempo = " + Tempo;
				if (Tempo > 300) Tempo = 120;
				break; 
			case 0x54: 
				break;

			case 0x58: 
				// Time signature fields are read from fixed offsets after the 0xFF byte.
				Clocks = b[pos + 5];
				Aufloesung = b[pos + 6];
				TaktNom = b[pos + 4];
				TaktViertel = b[pos + 2];

				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];

				if (NI < NIDoc) EText[Track , NI] = TaktNom + "/" + TaktViertel + " Takt Clocks = "+ Clocks + " Auflösung " + Aufloesung;
				break; 

			case 0x59:
				//Key Signature
				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];
				Vorzeichen = b[pos + 4];
				if (NI < NIDoc) EText[Track , NI] = "Vorzeichen " + Vorzeichen;
				break; 
			case 0x7f: 
				break;

			default:
				Event[Track , NI] = 597;	
				DeltaZeit[Track , NI] = Zeit;
				Ton[Track , NI] = b[pos + 1];
				TonKanal[Track , NI] = 0;
				Velo[Track , NI] = b[pos + 2];
				if (NI < NIDoc) EText[Track , NI] = "Meta "+p1+b[pos+2];
				break;
		}

		// Replaces any description set in the cases with delta and meta type.
		if (NI < NIDoc) EText[Track , NI] = DeltaZeit[Track , NI] + " Meta : "+p1;
		return(2 +  FatL + Length);
	}
	private void cbTrack_SelectedIndexChanged(object sender, System.EventArgs e)
	{
	}

    /// <summary>
    /// Opens the output only when the capability query for the mapper does not return −1.
    /// </summary>
    public void StartMidi()
    {
        if (midiOutGetDevCaps(MIDI_MAPPER, ref midiOutCaps, (uint)Marshal.SizeOf(midiOutCaps)) != -1)
        {
            CreateMidi();
        }
    }

    /// <summary>
    /// n must be 0..127; the table has no other entries.
    /// </summary>
    public string GetInstrument(int n)
    {
        return (Instrument[n]);
    }

    /// <summary>
    /// Opens output device OutDevice without a callback, at most once. On failure a message box
    /// appears and MidiOffen stays false.
    /// </summary>
    public void CreateMidi()
    {
		if (MidiOffen == false)
		{
            if (midiOutOpen(ref handleMidi, OutDevice, IntPtr.Zero, IntPtr.Zero, CALLBACK_NULL) != MMSYSERR_NOERROR)
            {
                MessageBox.Show("Öffnen Fehler ","MIDI open");
                return;
            }
            else
                MidiOffen = true;

		}
    }

	/// <summary>
	/// Closes the output only if it was opened, then clears the flag so CreateMidi can open it
	/// again.
	/// </summary>
	public void CloseMidi()
	{
		if (MidiOffen == true)
		{
			midiOutClose(handleMidi);
			MidiOffen = false;
		}
	}

	/// <summary>
	/// Program change on channel KANAL: Nummer 5 gives the packed value 0x05C1.
	/// </summary>
	public void ChangeSound(int Nummer)
	{
        int MeldungSound = 0xc0 | KANAL | (Nummer << 8);
        midiOutShortMsg(handleMidi, MeldungSound);
	}

    /// <summary>
    /// Note-on on channel KANAL with velocity Starke: note 60 gives 0x783C91.
    /// </summary>
    public void NoteOn(int Note)
    {
        Int32 midiTonMelder = 0x90 | KANAL | (Note << 8) | (Starke << 16);
        midiOutShortMsg(handleMidi, midiTonMelder);
    }

    /// <summary>
    /// Plays a note unless one from this method is still sounding; the flags are static and shared
    /// by all instances. mSec is not used, and NoteStop ends the note.
    /// </summary>
    public void NoteOn(int Note,int mSec)
    {
        if (NoteLauft == 1) return;
        NoteLauft = 1;
        AktuelleNote = Note;
        Int32 midiTonMelder = 0x90 | KANAL | (Note << 8) | (Starke << 16);
        midiOutShortMsg(handleMidi, midiTonMelder);
    }

    /// <summary>
    /// True while a note started by NoteOn(int, int) has not been stopped by NoteStop.
    /// </summary>
    public bool Lauft()
    {
        if (NoteLauft == 1) return (true);
        return (false);
    }


    public static int AktuelleNote = 0;
    public static int NoteLauft = 0;
    /// <summary>
    /// Sends note-off for AktuelleNote and clears the running flag; its event-handler signature
    /// lets it be hooked to a timer or control event.
    /// </summary>
    public void NoteStop(object sender, System.EventArgs e)
    {
        Note = AktuelleNote;
        Int32 midiTonMelder = 0x80 | KANAL | (Note << 8) | (Starke << 16);
        midiOutShortMsg(handleMidi, midiTonMelder);
        NoteLauft = 0;
    }

    /// <summary>
    /// Note-off on channel KANAL with Starke as release velocity.
    /// </summary>
    public void NoteOff(int Note)
    {
        Int32 midiTonMelder = 0x80 | KANAL | (Note << 8) | (Starke << 16);
        midiOutShortMsg(handleMidi, midiTonMelder);
    }

 

    /// <summary>
    /// Loads a file, then parses b again into the current Track and sets its entry count from the
    /// result.
    /// </summary>
    private void loadToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
        int t = 0;
        LoadMidi();
        mes = "";
        ReadEvents(Lange[Track]);
        UpdateInfo();
        ni[Track] = NI;
        t = mes.Length;
        if (t > 1000) t = 1000;
    }


	private void numSound_ValueChanged(object sender, System.EventArgs e)
	{
	}

	/// <summary>
	/// Sets the program to SoundNummer and plays note 56 through the single-note path.
	/// </summary>
	private void btTest_Click(object sender, System.EventArgs e)
	{
		ChangeSound(SoundNummer);
        NoteOn(56, 500);
	}

        /// <summary>
        /// Loads a file at window start, then shows the first track below Tracks that has notes, or
        /// track 1 if none has.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadMidi();
            int t = 1;
            for (int i = 0; i < Tracks; i++)
            {
                if (NumNotes[i] > 0)
                {
                    t = i;
                    break;
                }
            }
            textTrack.Text = t.ToString();
            UpdateList(t);
        }

        /// <summary>
        /// Fills the list with entries 0..ni[t] of track t, at most 200 rows, each with its index
        /// and description.
        /// </summary>
        private void UpdateList(int t)
        {
            ListBoxItem[] item=new ListBoxItem[200];
            listBox.Items.Clear(); 
            for (int i = 0; i <= ni[t] && i < 200; i++)
            {
                
                item[i] = new ListBoxItem();
                item[i].Content = i.ToString() + " " + EText[t,i];
                listBox.Items.Add(item[i]);
            }
        }

        /// <summary>
        /// TryParse yields 0 for text that is not a number, so such input shows track 0; values
        /// outside 0..16 leave the list unchanged.
        /// </summary>
        private void textTrack_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            int t;
            Int32.TryParse(textTrack.Text,out t);
            if (t >= 0 && t <= 16)
                UpdateList(t);
        }
}
}
