/*
 * Sets up and resets the synthesizer's shared static state and mirrors it in the window's
 * controls. LookForMouse turns each click into a note-on/note-off pair in the midi input track and
 * sounds it. InitKey, TesteTracks and InitWelle prepare the input track, the range of used tracks
 * and the DirectSound buffers; CreateDevice has to run before InitWelle, because every buffer is
 * built on dSound. InitKlang, ResetTrack and ResetEffecte fill per-track defaults, and the Alpha
 * helpers spread 21 control points into a dense alpha curve through CalAlpha. SetzeEinstellungen
 * reads one track and partial back into sliders, labels and button borders, and InitNoten fills
 * the Note table that LookForMouse indexes with AktuelleNote.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Windows.Markup;
using System.Diagnostics;
using System.Security.Permissions;


namespace Synth
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : System.Windows.Window
    {
        /// <summary>
        /// Records one key press as two events in the input track: a note-on (144) at index n with
        /// velocity 120, and a note-off (128) at n + 1 that is placed 500 ms later (TZeit2), or at
        /// the next click if that comes sooner. Times are stored in beats.
        /// </summary>
        void LookForMouse()
        {
            // Each call takes two event indices, n for the note-on and n + 1 for the note-off.
            // When the counter starts at 0, note-ons land on 1, 3, 5 and note-offs on 2, 4, 6.
            TastenEventNummer++;
            int n = TastenEventNummer;
            TimeSpan T,TZeit2 = new TimeSpan(0, 0, 0, 0, 500);
            try
            {
                // Only the first event fixes the time origin. KeyRecorded 0 uses the current time,
                // 1 uses KeyRecord and 2 uses TrackRecord. The same branch widens Bis to include
                // the input track and sets Tf to milliseconds per beat, e.g. Tempo 120 gives 60000
                // / 120 = 500 ms.
                if (n==1 )
                {
                    if (KeyRecorded==0) KeyAnfang = System.DateTime.Now;
                    if (KeyRecorded ==1) KeyAnfang = KeyRecord;
                    if (KeyRecorded ==2) KeyAnfang = TrackRecord;

                    if (midi.InpTrack > Bis) Bis = midi.InpTrack;
                    midi.Tracks = Bis;
                    Tf = 60000.0 / (double)Tempo;
                }
                // Past 200 events this branch clears the input track's counters, stops KeyTimer
                // and shows KeyDemo modally. ShowDialog blocks until that dialog closes, and the
                // method then goes on to store the event at n.
                if (Demo == 1 && n > 200) 
                { midi.EventNummer[midi.InpTrack] = 0; midi.ni[midi.InpTrack] = 0;
                    KeyTimer.Stop(); KeyDemo KD = new KeyDemo(); KD.ShowDialog();
                }
                midi.ni[midi.InpTrack] = n;
                // Integer division turns the event index into a note count: n = 1 gives 1, n = 3
                // gives 2, n = 5 gives 3.
                midi.NumNotes[midi.InpTrack] = n / 2 + 1;
                midi.Event[midi.InpTrack, n] = 144;
                midi.Ton[midi.InpTrack, n] = AktuelleNote;
                // The MIDI channel is the track number minus one, kept to 4 bits. Track 1 gives
                // channel 0, track 16 gives 15 and track 17 wraps to 0.
                midi.TonKanal[midi.InpTrack, n] = (midi.InpTrack - 1) & 15;
                midi.Velo[midi.InpTrack, n] = 120;
                T = System.DateTime.Now - KeyAnfang;
                // Only the Minutes, Seconds and Milliseconds parts of the span are used, so whole
                // hours drop out. Example: 1.5 s after the origin at Tf 500 gives 1500 / 500 = 3
                // beats.
                midi.Start[midi.InpTrack, n] = ((double)T.Milliseconds + 1000 * T.Seconds + 60000 * T.Minutes) / Tf;
                midi.Dauer[midi.InpTrack, n] = 1;
                // A previous mouse note that would end after this click ends here, so the events
                // stay in time order.
                if (n > 1 && midi.Start[midi.InpTrack, n - 1] > midi.Start[midi.InpTrack, n])
                {
                    midi.Start[midi.InpTrack, n - 1] = midi.Start[midi.InpTrack, n];
                    // Once the earlier note-off has been moved, its delta is recomputed against
                    // the event before it (n - 2), so the tick deltas stay consistent with the new
                    // start.
                    midi.DeltaZeit[midi.InpTrack, n - 1] = (int)(midi.Ticks * (midi.Start[midi.InpTrack, n - 1] - midi.Start[midi.InpTrack, n - 2]));
                }
                // The delta is in ticks: Ticks times the beat gap to the previous event. With
                // Ticks 480 and a gap of 0.5 beat it is 240. For n = 1 the gap is measured from
                // index 0 of the track.
                midi.DeltaZeit[midi.InpTrack, n] = (int)(midi.Ticks * (midi.Start[midi.InpTrack, n] - midi.Start[midi.InpTrack, n - 1]));
                n = ++TastenEventNummer;
                midi.ni[midi.InpTrack] = n;
                midi.Event[midi.InpTrack, n] = 128;
                midi.Ton[midi.InpTrack, n] = AktuelleNote;
                midi.TonKanal[midi.InpTrack, n] = (midi.InpTrack - 1) & 15;
                midi.Velo[midi.InpTrack, n] = 0;
                // Adding TZeit2 puts the note-off 500 ms after the click. At Tempo 120 (Tf 500)
                // that is exactly one beat after the note-on.
                T = System.DateTime.Now - KeyAnfang + TZeit2;
                midi.Start[midi.InpTrack, n] = ((double)T.Milliseconds + 1000 * T.Seconds + 60000 * T.Minutes) / Tf;
                midi.Dauer[midi.InpTrack, n] = 0.1;
                midi.DeltaZeit[midi.InpTrack, n] = (int)(midi.Ticks * (midi.Start[midi.InpTrack, n] - midi.Start[midi.InpTrack, n - 1]));




                // When neither Running nor RunAll is set, the clicked pitch is rendered with
                // makeKlang as a 500 ms sound at full velocity and played on the current Track.
                // During playback PolyPiano is used for the pitch instead.
                if (Running == 0 && RunAll == 0)
                {
                    Freq[1] = Note[AktuelleNote];
                    TonDauer = 500.0;
                    makeKlang(midi.InpTrack, Note[AktuelleNote], 500.0, 1.0);
                    // At 44100 samples per second this gives 500 * 44100 / 1000 = 22050 samples.
                    Polyphon(Track, 500 * SamplesSecond / 1000);
                }
                else
                {
                    PolyPiano(Note[AktuelleNote]);
                }
                // The oscilloscope view is redrawn after either path. The empty catch below drops
                // any exception from the steps above, so a failing click records and sounds
                // nothing further.
                ZeichneOsz();
            }
            catch { }

        }

        /// <summary>
        /// Starts midi, makes track 1 the input track and clears its read and event counters. It
        /// also resets the key time origin to now and pre-renders a 440 Hz, 500 ms tone at velocity
        /// 1 for that track.
        /// </summary>
        static private void InitKey()
        {

            midi.Starte();
            midi.InpTrack = 1;
            InpNote = 0;
            Eventnummer[midi.InpTrack] = 0;
            midi.EventReadPosition[midi.InpTrack] = 0;
            midi.EventNummer[midi.InpTrack] = 0;
            Adsr.Zeitfaktor[midi.InpTrack, 1] = 1;
            KeyAnfang = System.DateTime.Now;
            Freq[1] = 440.0;
            TonDauer = 500;
            Velocity = 1;
            makeKlang(midi.InpTrack, 440.0, 500.0, 1.0);
            KeyReadPosition = 0;
            LastEventNummer = 0;

        }

        /// <summary>
        /// Scans tracks 0 to 16 for the first (Von) and last (Bis) track with notes and returns the
        /// width of that span. Empty tracks in between are counted. Example: notes only in tracks 2
        /// and 5 give Von 2, Bis 5 and a result of 4. If no track has notes, both stay 0 and
        /// NumNotes[0] is 0, so the result is 0; notes only in track 0 give 1.
        /// </summary>
        public static int TesteTracks()
        {
            Von = 0; Bis = 0;
            for (int i = 0; i <= 16; i++)
            {
                if (midi.NumNotes[i] > 0) { Von = i; break; }
            }
            for (int i = Von; i <= 16; i++)
            {
                if (midi.NumNotes[i] > 0) Bis = i;
            }
            // midi.Tracks is set to Bis even when no notes are found, in which case it becomes 0.
            midi.Tracks = Bis;
            if (midi.NumNotes[Von] == 0) return 0;
            else return Bis - Von + 1;
        }

        /// <summary>
        /// Draws the three LFO curves and the ADSR envelope for track 1, and for partial 1 of that
        /// envelope.
        /// </summary>
        private void InitPic()
        {
            LFO1.Zeichne(canvasLFO1, 1);
            LFO2.Zeichne(canvasLFO2, 1);
            LFO3.Zeichne(canvasLFO3, 1);
            Adsr.Zeichne(canvasADSR, 1, 1);
        }

        /// <summary>
        /// Loads the settings of Track and partial Oberton into the controls, then rebuilds the
        /// preview and the drawings. An exception stops this silently and leaves the later controls
        /// unchanged. The static Oberton follows the partial shown, so the slider handlers fired
        /// here write each value back to that partial only.
        /// </summary>
        private void SetzeEinstellungen(int Oberton)
        {
            Window1.Oberton = Oberton;
            try
            {
                sliderVol.Value = 100.0 * Vol[Track, Oberton];
                sliderFM.Value = 100.0 * FM[Track, Oberton];
                sliderAM.Value = 100.0 * AM[Track, Oberton];
                sliderSym.Value = 100.0 * Pan[Track, Oberton];
                sliderSM.Value = 100.0 * SymMod[Track, Oberton];
                sliderSch.Value = 100.0 * Schwebung[Track, Oberton];
                // The pitch slider is inverted around 50: Pitch 0 shows 50, Pitch 1 shows 0 and
                // Pitch -1 shows 100.
                sliderPitch.Value = 50.0 * (1.0 - Pitch[Track, Oberton]);
                sliderPM.Value = (double)Quad[Track];
                // These sliders always show the volumes of partials 12 and 2 to 8, whichever
                // partial is selected.
                sliderAkkord.Value = 100.0 * Vol[Track, 12];
                sliderO2.Value = 100.0 * Vol[Track, 2];
                sliderO3.Value = 100.0 * Vol[Track, 3];
                sliderO4.Value = 100.0 * Vol[Track, 4];
                sliderO5.Value = 100.0 * Vol[Track, 5];
                sliderO6.Value = 100.0 * Vol[Track, 6];
                sliderO7.Value = 100.0 * Vol[Track, 7];
                sliderO8.Value = 100.0 * Vol[Track, 8];
                // Each label shows the frequency ratio of a partial to 3 significant digits; after
                // ResetTrack these read 2 to 8. Because InitKlang sets the thread culture to
                // de-AT, fractions print with a decimal comma, e.g. 1,5.
                labelO2.Content = Relativ[Track, 2].ToString("g3");
                labelO3.Content = Relativ[Track, 3].ToString("g3");
                labelO4.Content = Relativ[Track, 4].ToString("g3");
                labelO5.Content = Relativ[Track, 5].ToString("g3");
                labelO6.Content = Relativ[Track, 6].ToString("g3");
                labelO7.Content = Relativ[Track, 7].ToString("g3");
                labelO8.Content = Relativ[Track, 8].ToString("g3");

                // Attack is scaled by the track's Boost and divided by 3, while the other envelope
                // times are divided by 10. The Level slider is fed from Adsr.Sustain / 10, and the
                // Sustain slider from Adsr.Level without scaling.
                sliderAttack.Value = Adsr.Boost[Track] * Adsr.Attack[Track, Oberton] / 3;
                sliderHold.Value = (Adsr.Hold[Track, Oberton] / 10);
                sliderDecay.Value = (Adsr.Decay[Track, Oberton] / 10);
                sliderLevel.Value = (Adsr.Sustain[Track, Oberton] / 10);
                sliderSustain.Value = (double)Adsr.Level[Track, Oberton];
                sliderRelease.Value = (Adsr.Release[Track, Oberton] / 10);
                sliderAfter.Value = (Adsr.After[Track, Oberton] / 10);

                sliderMaster.Value = 100.0 * Adsr.Master[Track];
                sliderDelay.Value = 100.0 * DelayMod[Track];
                sliderBalance.Value = (Balance[Track]);
                sliderFilter.Value = 100.0 * Vorfilter[Track];
                sliderExciter.Value = 100.0 * Exciter[Track];
              
                sliderExMod.Value = 100.0 * PhaserMul[Track];
                sliderFilterMod.Value = 100.0 * Chor[Track];
                sliderPMod.Value =  120.0 * Resonator[Track];
               
                sliderHall.Value = 100.0 * HallZeit[Track];
                
                
                // For each LFO the order is: point it at the track, recompute it, load its
                // sliders, then draw it. The frequency slider is 5 times Frequenz, the inverse of
                // the / 5.0 that InitKlang applies.
                LFO1.Track = Track;
                LFO1.CalLFO( Track);
                sliderLFO1F.Value = 5 * LFO1.Frequenz[Track];
                sliderLFO1S.Value = 100.0 * LFO1.Pan[Track];
                LFO1.Zeichne(canvasLFO1, Track);

                LFO2.Track = Track;
                LFO2.CalLFO( Track);
                sliderLFO2F.Value = 5 * LFO2.Frequenz[Track];
                sliderLFO2S.Value = 100.0 * LFO2.Pan[Track];
                LFO2.Zeichne(canvasLFO2, Track);

                LFO3.Track = Track;
                LFO3.CalLFO( Track);
                sliderLFO3F.Value = 5.0 * LFO3.Frequenz[Track];
                sliderLFO3S.Value = 100.0 * LFO3.Pan[Track];
                LFO3.Zeichne(canvasLFO3, Track);

                txOberton.Text = Oberton.ToString();
                txOberton.UpdateLayout();
                bTrack.Content = "Track " + Track.ToString();
                bSound.Content = "Sound ";
                bSound.UpdateLayout();

                // The octave factor is turned into a label through 4 times Oktav, truncated: 0.25
                // gives 1 ("-2"), 0.5 gives 2 ("-1"), 1.0 gives 4 and 2.0 gives 8 ("+1"). Any
                // other factor leaves the previous label in place.
                int o = (int)(4.0 * Oktav[Track]);
                switch (o)
                {
                    case 1: bOktave.Content = "Octave -2"; break;
                    case 2: bOktave.Content = "Octave -1"; break;
                    case 4: bOktave.Content = "Octave"; break;
                    case 8: bOktave.Content = "Octave +1"; break;

                }

                // The partial's waveform picks which button gets a Chartreuse border. Waveforms 4
                // and 9 both mark bO7 and 6 marks bO8; values not listed set no border here.
                ResetButtons();
                int n = Wellenform[Track, Oberton];
                switch (n)
                {
                    case 1: bO1.BorderBrush = Brushes.Chartreuse; break;
                    case 2: bO2.BorderBrush = Brushes.Chartreuse; break;
                    case 3: bO3.BorderBrush = Brushes.Chartreuse; break;
                    case 4: bO7.BorderBrush = Brushes.Chartreuse; break;
                    case 5: bO5.BorderBrush = Brushes.Chartreuse; break;
                    case 6: bO8.BorderBrush = Brushes.Chartreuse; break;
                    case 9: bO7.BorderBrush = Brushes.Chartreuse; break;

                }

                // Partial 0's waveform selects the synthesis mode. 101, 102, 103 and 105 set their
                // label and colour, 401 and 402 mark bO6, and anything below 100 is shown as "Add
                // Synth". Other values of 100 or more, including 401 and 402, leave the bSynthese
                // label unchanged.
                n = Wellenform[Track, 0];
                switch (n)
                {
                    case 101: bSynthese.Content = "FM Parallel"; bSynthese.BorderBrush = Brushes.Red; break;
                    case 102: bSynthese.Content = "Ring Synth"; bSynthese.BorderBrush = Brushes.Green; break;
                    case 103: bSynthese.Content = "FM Kaskade"; bSynthese.BorderBrush = Brushes.Red; break;
                    case 105: bSynthese.Content = "RingMod"; bSynthese.BorderBrush = Brushes.Chartreuse; break;
                    case 401: bO6.BorderBrush = Brushes.Chartreuse; break;
                    case 402: bO6.BorderBrush = Brushes.Chartreuse; break;

                }
                if (Wellenform[Track, 0] < 100)
                {
                    bSynthese.Content = "Add Synth"; bSynthese.BorderBrush = Brushes.Blue;
                }

                // Each LFO's waveform 1 to 4 highlights one of its four buttons. Other values
                // leave the buttons as reset.
                ResetLFO1();
                n = LFO1.Wellenform[Track];
                switch (n)
                {
                    case 1: bLFO11.BorderBrush = Brushes.Chartreuse; break;
                    case 2: bLFO12.BorderBrush = Brushes.Chartreuse; break;
                    case 3: bLFO13.BorderBrush = Brushes.Chartreuse; break;
                    case 4: bLFO14.BorderBrush = Brushes.Chartreuse; break;

                }

                ResetLFO2();
                n = LFO2.Wellenform[Track];
                switch (n)
                {
                    case 1: bLFO21.BorderBrush = Brushes.Chartreuse; break;
                    case 2: bLFO22.BorderBrush = Brushes.Chartreuse; break;
                    case 3: bLFO23.BorderBrush = Brushes.Chartreuse; break;
                    case 4: bLFO24.BorderBrush = Brushes.Chartreuse; break;

                }

                ResetLFO3();
                n = LFO3.Wellenform[Track];
                switch (n)
                {
                    case 1: bLFO31.BorderBrush = Brushes.Chartreuse; break;
                    case 2: bLFO32.BorderBrush = Brushes.Chartreuse; break;
                    case 3: bLFO33.BorderBrush = Brushes.Chartreuse; break;
                    case 4: bLFO34.BorderBrush = Brushes.Chartreuse; break;

                }

                // Finally the track's 440 Hz, 500 ms preview is rebuilt and drawn. The envelope of
                // the shown partial is then recomputed, CalSym before Cal, and drawn.
                txTitel.Text = Soundname[Track];
                makeKlang(Track, 440.0, 500.0, 1.0);
                ZeichneOsz();
                Adsr.CalSym(Track, Oberton);
                Adsr.Cal(Track, Oberton);
                Adsr.Zeichne(canvasADSR, Track, Oberton);

            }
            catch { }

        }


        /// <summary>
        /// Creates the DirectSound device and binds it to this window with normal cooperative
        /// level. WindowInteropHelper only yields a nonzero handle once the WPF window has its
        /// Win32 window, and every buffer made in InitWelle depends on dSound.
        /// </summary>
        void CreateDevice(int Item)
        {
            dSound = new Device();
            IntPtr h = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            dSound.SetCooperativeLevel(h, CooperativeLevel.Normal);
        }




        /// <summary>
        /// Returns the "Available Bytes" counter in bytes. The caller compares it
        /// against 1000000000.
        /// </summary>
        float GetFreeMemoryInBytes()
        {
            // Memory\Available Bytes is an instantaneous counter, so the first NextValue on this
            // new counter already gives a reading.
            PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available Bytes");
            return ramCounter.NextValue();

        }
        void InitWelle()
        {
            // Passing true forces a full garbage collection before the free-memory readings that
            // follow.
            long b = System.GC.GetTotalMemory(true);
            float FreeRam = GetFreeMemoryInBytes();

            WaveFormat wf = new WaveFormat();
            wf.BitsPerSample = 16;
            wf.Channels = 2;
            // For 16-bit stereo a frame is 2 * 16 / 8 = 4 bytes. At 44100 samples per second that
            // gives 176400 bytes per second.
            wf.BlockAlign = (short)(wf.Channels * wf.BitsPerSample / 8);
            wf.FormatTag = WaveFormatTag.Pcm;
            wf.SamplesPerSecond = SamplesSecond; // 44100; 
            wf.AverageBytesPerSecond = wf.SamplesPerSecond * wf.BlockAlign;

            BufferDescription BufD = new BufferDescription(wf);
            BufD.ControlPan = true;
            BufD.ControlVolume = true;
            BufD.ControlFrequency = true;
            BufD.ControlEffects = true;
            BufD.DeferLocation = true;
            // Two seconds of audio (352800 bytes at 44100 Hz). ton and all 33 poly buffers are
            // created with this size, before BufferBytes is changed for melody below.
            BufD.BufferBytes = 2 * wf.AverageBytesPerSecond;
            BufD.GlobalFocus = true;
            ton = new SecondaryBuffer(BufD, dSound);
            for (int i = 0; i < 33; i++)
            {
                poly[i] = new SecondaryBuffer(BufD, dSound);
            }
            try
            { 
                FreeRam = GetFreeMemoryInBytes();
              
                // The melody buffer and the wav array are sized from free RAM. Above 1e9 bytes:
                // 600 s of audio, wav of 50000002 shorts and MaxDauer 25000000. Otherwise: 300 s,
                // 25000002 shorts and MaxDauer 12500000.
                if (FreeRam > 1000000000 ) 
                { 
                BufD.BufferBytes = 600 * wf.AverageBytesPerSecond;
                MaxDauer = 50000001 / 2;
                wav = new short[50000001 + 1];
                }
                else 
                { 
                BufD.BufferBytes = 300 * wf.AverageBytesPerSecond;
                MaxDauer = 50000001 / 4;
                wav = new short[50000001 / 2 + 2];
                }
            }
            catch
            {
                // If the counter or the allocation throws, a smaller fallback is used: 240 s of
                // buffer, 22000002 shorts and MaxDauer 11000001.
                BufD.BufferBytes = 240 * wf.AverageBytesPerSecond;
                MaxDauer = 11000001;
                wav = new short[22000002];
            }


            // melody is created with whichever BufferBytes the branch above left, so it has to
            // come after the sizing.
            melody = new SecondaryBuffer(BufD, dSound);




        }

        /// <summary>
        /// Fills Note with frequencies in Hz for indices 0 to 128, so the array needs at least 129
        /// entries. The values follow equal temperament with index 69 at 440 Hz, 60 at 261.626 and
        /// 81 at 880. The lowest entries are rounded to fewer digits.
        /// </summary>
        void InitNoten()
        {
            Note[0] = 8.2; Note[1] = 8.7; Note[2] = 9.2; Note[3] = 9.7; Note[4] = 10.3; Note[5] = 10.9; Note[6] = 11.6; Note[7] = 12.3; Note[8] = 13.0;
            Note[9] = 13.7; Note[10] = 14.6; Note[11] = 15.4; Note[12] = 16.35; Note[13] = 17.3; Note[14] = 18.35; Note[15] = 19.4; Note[16] = 20.6;
            Note[17] = 21.82; Note[18] = 23.12; Note[19] = 24.50; Note[20] = 25.96; Note[21] = 27.50; Note[22] = 29.10; Note[23] = 30.87; Note[24] = 32.70;
            Note[25] = 34.65; Note[26] = 36.71; Note[27] = 38.89; Note[28] = 41.20; Note[29] = 43.65; Note[30] = 46.25; Note[31] = 49.00; Note[32] = 51.91;
            Note[33] = 55.00; Note[34] = 58.27; Note[35] = 61.735; Note[36] = 65.406; Note[37] = 69.296; Note[38] = 73.416; Note[39] = 77.782; Note[40] = 82.407;
            Note[41] = 87.307; Note[42] = 92.499; Note[43] = 97.999; Note[44] = 103.826; Note[45] = 110.00; Note[46] = 116.541; Note[47] = 123.471; Note[48] = 130.813;
            Note[49] = 138.591; Note[50] = 146.832; Note[51] = 155.563; Note[52] = 164.814; Note[53] = 174.614; Note[54] = 184.997; Note[55] = 195.998; Note[56] = 207.652;
            Note[57] = 220.00; Note[58] = 233.082; Note[59] = 246.942; Note[60] = 261.626; Note[61] = 277.183; Note[62] = 293.665; Note[63] = 311.127; Note[64] = 329.628;
            Note[65] = 349.228; Note[66] = 369.994; Note[67] = 391.995; Note[68] = 415.305; Note[69] = 440.00; Note[70] = 466.164; Note[71] = 493.883; Note[72] = 523.251;
            Note[73] = 554.365; Note[74] = 587.330; Note[75] = 622.254; Note[76] = 659.255; Note[77] = 698.456; Note[78] = 739.989; Note[79] = 783.991; Note[80] = 830.609;
            Note[81] = 880.00; Note[82] = 932.328; Note[83] = 987.767; Note[84] = 1046.502; Note[85] = 1108.731; Note[86] = 1174.659; Note[87] = 1244.508; Note[88] = 1318.510;
            Note[89] = 1396.913;
            Note[90] = 1479.978; Note[91] = 1567.982; Note[92] = 1661.219; Note[93] = 1760.00; Note[94] = 1864.655; Note[95] = 1975.533; Note[96] = 2093.005; Note[97] = 2217.461;
            Note[98] = 2349.318; Note[99] = 2489.016; Note[100] = 2637.020; Note[101] = 2793.826; Note[102] = 2959.955; Note[103] = 3135.963; Note[104] = 3322.428;
            Note[105] = 3520.00; Note[106] = 3729.31; Note[107] = 3951.066; Note[108] = 4186.009; Note[109] = 4434.922; Note[110] = 4698.636; Note[111] = 4978.032;
            Note[112] = 5274.041; Note[113] = 5587.652; Note[114] = 5919.911; Note[115] = 6271.927; Note[116] = 6644.875; Note[117] = 7040.00; Note[118] = 7458.620;
            Note[119] = 7902.133; Note[120] = 8372.018; Note[121] = 8869.844; Note[122] = 9397.273; Note[123] = 9956.063; Note[124] = 10548.082;
            Note[125] = 11175.303; Note[126] = 11839.822; Note[127] = 12543.854; Note[128] = 13289.75;

        }

        void InitKlang()
        {
            // Setting de-AT on this thread changes how numbers are formatted later on it, e.g. the
            // "g3" labels in SetzeEinstellungen use a decimal comma.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-AT");
            int t = 1;
            int Count = 16;
            // All 17 tracks get LFO settings from the current slider positions (frequency slider /
            // 5, depth slider / 100), waveform 1 and octave factor 1.0.
            for (t = 0; t <= Count; t++)
            {
                LFO1.Track = t;
                LFO1.Frequenz[t] = sliderLFO1F.Value / 5.0;
                LFO1.Pan[t] = sliderLFO1S.Value / 100.0;
                LFO1.Wellenform[t] = 1;
                LFO1.CalLFO( t);
                LFO2.Track = t;
                LFO2.Frequenz[t] = sliderLFO2F.Value / 5.0;
                LFO2.Pan[t] = sliderLFO2S.Value / 100.0;
                LFO2.Wellenform[t] = 1;
                LFO2.CalLFO( t);
                LFO3.Track = t;
                LFO3.Frequenz[t] = sliderLFO3F.Value / 5.0;
                LFO3.Pan[t] = sliderLFO3S.Value / 100.0;
                LFO3.Wellenform[t] = 1;
                LFO3.CalLFO( t);
                Oktav[t] = 1.0;
            }

            Track = 1;
            // Track 1 and track 0 are reset here. Tracks 2 to 16 are handled by ResetTracks.
            ResetTrack(Track);
            ResetTrack(0);
            // DEL runs on a separate thread, and this method goes on without waiting for it.
            RESET = new Thread(DEL);
            RESET.Start();

            // On track 1, parameters 0 to 4 get a flat 0.5 curve and parameters 5 to 8 the falling
            // ramp from SetAlpha.
            for (int i = 0; i <= 4; i++)
            {
                ResetAlpha(Track, i);
            }
            for (int i = 5; i <= 8; i++)
            {
                SetAlpha(Track, i);
            }
            // Rows 1 to 12 of samples are zeroed for one second each (indices 0 to SamplesSecond -
            // 1), the same as ResetWave does for a single row.
            for (int it = 1; it <= 12; it++)
            {
                for (int i = 0; i < SamplesSecond; i++)
                {
                    samples[it, i] = 0;
                }
            }
        }

        /// <summary>
        /// Resets tracks 2 to 16, then sets InitReady to 1 once all of them are done.
        /// </summary>
        static void ResetTracks()
        {
            for (int i = 2; i <= 16; i++)
            {
                ResetTrack(i);
            }
            InitReady = 1;
        }

        /// <summary>
        /// Resets a track to a single audible partial: all 17 partials get waveform 1, volume 0,
        /// pan 1 and default envelope times, then partial 1 gets volume 1. Partial 0 gets waveform
        /// 0 (additive mode, below 100) and volume 0.5, and the track's effects are reset as well.
        /// </summary>
        static void ResetTrack(int t)
        {
            Adsr.Init(t);

            for (int i = 0; i <= 16; i++)
            {

                Wellenform[t, i] = 1;
                Vol[t, i] = 0;
                FM[t, i] = 0;
                AM[t, i] = 0;
                Pan[t, i] = 1;
                SymMod[t, i] = 0;
                Schwebung[t, i] = 0;
                Pitch[t, i] = 0;
                PM[t, i] = 0;
                Adsr.ADSRTyp[t, i] = 1; Adsr.Attack[t, i] = 10; Adsr.Hold[t, i] = 0; Adsr.Decay[t, i] = 500;
                Adsr.Sustain[t, i] = 100; Adsr.Release[t, i] = 200; Adsr.Level[t, i] = 80; Adsr.After[t, i] = 200;
                Adsr.hatSym[t, i] = 0;
                // Cal and CalSym are called for each partial after its envelope values are set, so
                // the derived curves match the new defaults.
                Adsr.Cal(t, i);
                Adsr.CalSym(t, i);

            }
            Wellenform[t, 0] = 0;
            FM1[t, 1] = 1; FM1[t, 2] = 2; FM1[t, 3] = 3; FM1[t, 4] = 4;
            FM2[t, 1] = 1; FM2[t, 2] = 0; FM2[t, 3] = 1; FM2[t, 4] = 0;
            for (int i = 0; i <= 16; i++) FM3[t, i] = 1;
            // Partials 1 to 8 get whole-number ratios 1 to 8, partials 9 to 14 get 1.2, 4/3, 1.25,
            // 1.5, 1.6 and 5/3, and partials 15 and 16 get 0.5 and 0.25.
            for (int i = 1; i < 9; i++) Relativ[t, i] = (double)i;
            Relativ[t, 0] = 1.0;
            Relativ[t, 9] = 1.2; Relativ[t, 10] = 4.0 / 3.0; Relativ[t, 11] = 1.25; Relativ[t, 12] = 1.5; Relativ[t, 13] = 1.6; Relativ[t, 14] = 5.0 / 3.0;
            Relativ[t, 15] = 0.5; Relativ[t, 16] = 0.25;
            Oktav[t] = 1.0; //Oktave aktuell
            // Freq[1] is shared by all tracks, so resetting any track sets it back to 440.
            Freq[1] = 440;
            Vol[t, 0] = .5; Wellenform[t, 0] = 0; Vol[t, 1] = 1; Auto[t] = 1.0; Auto2[t] = 1.0; Fil[t] = 0; Quad[t] = 0; PhaseAdd[t] = 0.0; Hall[t] = 0;
            Ring[t, 0] = 0; Ring[t, 1] = 0; Ring[t, 2] = 0; Ring[t, 3] = 0;
            // AlterIndex is set to -1 for all 17 partials of the track.
            for (int i = 0; i <= 16; i++) AlterIndex[t, i] = -1;
            ResetEffecte(t);
        }

        /// <summary>
        /// Zeroes the track's delay, echo, reverb, filter, exciter and pitch-effect values and sets
        /// fixed starting values for the rest. PhaseAdd, PhaserMul and Phaser1 to Phaser5 are
        /// assigned twice, and the later line sets the values that stay (0.1, 0.25, 0.35, 0.5,
        /// 0.6). Parameters 5, 7, 15 and 16 then get flat alpha curves of 0.2, 1.0, 1.0 and 1.0.
        /// </summary>
        static void ResetEffecte(int t)
        {
            Delay[t] = 0.0; DelayMod[t] = 0.0; DelayEnv[t] = 0.0; DelayBack[t] = 0.0;
            Echo[t] = 0.0; EchoAnteil[t] = 0.0;
            HallZeit[t] = 0; HallAnteil[t] = 0; HallDelay[t] = 0.0; HallExcite[t] = 0.0; HallBass[t] = 0.0; HallFeed[t] = 0.0;
            Chor[t] = 0; Limiter[t] = 0; Fuzz[t] = 0; Kompressor[t] = 0.0; Gate[t] = 0.0;
            Exciter[t] = 0; ExMod[t] = 0; PhaseAdd[t] = 0.0; PhaserMul[t] = 0; Phaser1[t] = 0.5; Phaser2[t] = 0.1; Phaser3[t] = 0.05; Phaser4[t] = 0.3; Phaser5[t] = 0.8;
            Filter[t] = 0; FiMod[t] = 0; FiEnv[t] = 1; Tiefpass[t] = 0.0; DynTiefR[t] = 0.0; TMod[t] = 0.0; TEnv[t] = 0.0;
            Hochpass[t] = 0.0; HMod[t] = 0.0; HEnv[t] = 0.0; WFrequenz[t] = 0.7; WTiefe[t] = 0.0; WPhase[t] = 0.0; WEnv[t] = 0.0; WRes[t] = 0.0; WOff[t] = 0.0;
            Vorlauf[t] = 4.0; Gain[t] = 0.0; Dampfung[t] = 0.96; Shift1[t] = 0.0; Shift2[t] = 0.0; Resonator[t] = 0;
            ExFilter[t] = 0.0; ExStufe1[t] = 0.0; ExStufe2[t] = 0.0; ExStufe3[t] = 0.0; ExWet[t] = 0.0;
            Vorfilter[t] = 0.0; VorfilterQuelle[t] = 16; VorfilterModQuelle[t] = 3; VorfilterModulation[t] = 0; VorfilterTyp[t] = 1; VorfilterEnv[t] = 1;
            Frei1[t] = 0.32; Frei2[t] = 0; Frei3[t] = 0; Frei4[t] = 0; PitchAD[t] = 0; PitchPM[t] = 0; Portamento[t] = 0; PitchDetune[t] = 0;
            PhaseAdd[t] = 0; PhaserMul[t] = 0; Phaser1[t] = .1; Phaser2[t] = .25; Phaser3[t] = .35; Phaser4[t] = .5; Phaser5[t] = .6;
            SetAlphaLevel(t, 5, 0.2);
            SetAlphaLevel(t, 7, 1.0);
            SetAlphaLevel(t, 15, 1.0);
            SetAlphaLevel(t, 16, 1.0);
        }

        public void ResetAlpha(int t, int Par)
        {
            // Sets all 22 control points to 0.5 and rebuilds the curve, giving a flat line.
            for (int i = 0; i <= 21; i++) Alpha[t, Par, i] = 0.5; CalAlpha( t, Par);
        }
        public void SetAlpha(int t, int Par)
        {
            // Builds a falling ramp from 0.9 at point 0 to 0.1 at point 20. Point 21 is set to
            // 0.06, but CalAlpha reads only points 0 to 20.
            for (int i = 0; i <= 21; i++) Alpha[t, Par, i] = 0.9 - 0.8 * (double)i / 20.0; CalAlpha( t, Par);
        }

        public static void SetAlphaLevel(int t, int Par, double Level)
        {
            // Sets all 22 control points to the same level and rebuilds alpha, so the whole curve
            // equals Level.
            for (int i = 0; i <= 21; i++) Alpha[t, Par, i] = Level; CalAlpha( t, Par);
        }

        public void Set2Alpha(int t, int Par)
        {
            // Builds a rising ramp from 0 at point 0 to 1 at point 20 (point 21 is 1.05).
            for (int i = 0; i <= 21; i++) Alpha[t, Par, i] = (double)i / 20.0; CalAlpha( t, Par);
        }
        public void Set3Alpha(int t, int Par)
        {
            // Builds a V shape: it falls from 1 to 0 over points 0 to 5, then rises back to 1 at
            // point 20. Point 5 is written by both loops with 0, and point 21 is left unchanged.
            for (int i = 0; i <= 5; i++) Alpha[t, Par, i] = 1.0 - (double)i / 5.0;
            for (int i = 5; i <= 20; i++) Alpha[t, Par, i] = (double)(i - 5) / 15.0;
            CalAlpha( t, Par);
        }

        /// <summary>
        /// Spreads points 0 to 20 into alpha at 50 steps per segment, writing indices 0 to 1000.
        /// Each segment writes 51 values, so its last value lands on the next segment's first index
        /// with the same level.
        /// </summary>
        public void CAlpha(int t, int Par)
        {
            int j;
            double differenz;
            double abstand = 50;
            for (j = 0; j <= 20; j++)
            {
                // hatAlpha becomes 1 if any point from 0 to 20 is positive; if none is, it keeps
                // its previous value.
                if (Alpha[t, Par, j] > 0) hatAlpha[t, Par] = 1;
            }

            for (j = 0; j < 20; j++)
            {

                differenz = (Alpha[t, Par, j + 1] - Alpha[t, Par, j]) / abstand; 
                for (int i = 0; i <= abstand; i++)
                {
                    alpha[t, Par, j * (int)abstand + i] = Alpha[t, Par, j] + (double)i * differenz;
                }
            }
        }

        /// <summary>
        /// Spreads control points 0 to 20 into alpha[0..99] at 5 values per segment. It then copies
        /// alpha[99] into indices 100 to 199. Example: points 0.9 and 0.86 give a step of -0.008
        /// and values 0.9, 0.892, 0.884, 0.876, 0.868. The last value, alpha[99], lies four fifths
        /// of the way from point 19 to point 20, so it is not point 20 itself.
        /// </summary>
        static public void CalAlpha(int t, int Par)
        {
            int j;
            var differenz = 0.0;
            double Level;
            const int abstand = 5;
            for (j = 0; j <= 20; j++)
            {
                if (Alpha[t, Par, j] > 0) hatAlpha[t, Par] = 1;
            }
            for (j = 0; j < 20; j++)
            {
                for (int i = 0; i < abstand; i++)
                {
                    if (j < 20)
                        differenz = (Alpha[t, Par, j + 1] - Alpha[t, Par, j]) / abstand;

                    Level = Alpha[t, Par, j] + i * differenz;

                    alpha[t, Par, j * abstand + i] = Level;
                }
            }
            for (int i = 100; i < 200; i++)
            {
                alpha[t, Par, i] = alpha[t, Par, 99];
            }
        }


        /// <summary>
        /// Writes 6 values per segment at a stride of 5, so each segment's end is overwritten by
        /// the next segment's start. For point 20 it reuses segment 19's step, which extends the
        /// line past point 20 into indices 100 to 105.
        /// </summary>
        static public void CalAlphaAlt(int t, int Par)
        {
            int j;
            var differenz = 0.0;
            double Level;
            const int abstand = 5;
            for (j = 0; j <= 20; j++)
            {
                if (Alpha[t, Par, j] > 0) hatAlpha[t, Par] = 1;
            }
            for (j = 0; j <= 20; j++)
            {
                for (int i = 0; i <= abstand; i++)
                {
                    if (j < 20)
                        differenz = (Alpha[t, Par, j + 1] - Alpha[t, Par, j]) / abstand;

                    Level = Alpha[t, Par, j] + i * differenz;

                    alpha[t, Par, j * abstand + i] = Level;
                }
            }
        }
        /// <summary>
        /// Like the partial loop in ResetTrack, but it covers partials 1 to 16 only and leaves
        /// partial 0 and the effects alone. Pan is set to 0.5 here, and only Adsr.Cal is rerun.
        /// Partial 1 is then made audible and the Ring values are cleared.
        /// </summary>
        void ResetOberton(int t)
        {

            Adsr.Init(t);
            for (int i = 1; i <= 16; i++)
            {

                Wellenform[t, i] = 1;
                Vol[t, i] = 0;
                FM[t, i] = 0;
                AM[t, i] = 0;
                Pan[t, i] = 0.5;
                SymMod[t, i] = 0;
                Schwebung[t, i] = 0;
                Pitch[t, i] = 0.0;
                PM[t, i] = 0.0;
                Adsr.Cal(t, i);
            }
            Vol[t, 1] = 1;
            Ring[t, 0] = 0; Ring[t, 1] = 0; Ring[t, 2] = 0; Ring[t, 3] = 0;
        }


        /// <summary>
        /// Zeroes one second (SamplesSecond values) of sample row n.
        /// </summary>
        static void ResetWave(int n)
        {
            for (int i = 0; i < SamplesSecond; i++)
            {
                samples[n, i] = 0;
            }
        }


        /// <summary>
        /// Plays the current Track at 440 Hz through PlayTon, after overwriting the shared Freq[1].
        /// </summary>
        void TestTon()
        {
            Freq[1] = 440.0;
            PlayTon();
        }
        /// <summary>
        /// Renders the current Track at Freq[1] for 1000 ms at full velocity. The local Velocity
        /// constant hides the class's Velocity within this method.
        /// </summary>
        void PlayTon()
        {
            double Dauer = 1000.0;
            const double Velocity = 1.0;
            try
            {
                makeKlang(Track, Freq[1], Dauer, Velocity);
                // The sound is rebuilt even when TestTonEin is not 1; only playing it and
                // redrawing the oscilloscope depend on that flag.
                if (TestTonEin != 1) return;
                // The cast applies to Dauer alone, so the rest is integer arithmetic: 1000 * 44100
                // / 1000 = 44100 samples, with the intermediate 44100000 well inside int range.
                Polyphon(Track, (int)Dauer * SamplesSecond / 1000);
                ZeichneOsz();
            }
            catch
            {

            }
        }

    }
}
