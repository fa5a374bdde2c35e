/*
 * Handles preset files and ensemble audio for the synthesizer window. Preset settings move between
 * files and track 1 through LoadSound, LoadSetting and SaveSound, and batch routines carry the 128
 * numbered presets from the Program Files folder to the Documents Keyboard\Presets folder. Live
 * playback renders each MIDI note-on into the shared interleaved stereo buffer wav on a background
 * thread. It streams that buffer into the DirectSound buffer melody while rendering goes on, and
 * PlayUpdate stops it once the rendered length has passed. makeStream and SaveMisch render the
 * whole piece offline, normalise it and write a wave file, and SaveMisch also mixes in captured
 * microphone data. The methods coordinate through static state such as RunAll, Running, Track,
 * Amplitude, MaxPos and wav.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;


namespace Synth
{
    public partial class Window1 : System.Windows.Window
    {

        /// <summary>
        /// Reads one effect setting per line into track t, in a fixed order that the file must
        /// match: five Ring ints, Fil and Quad, a run of doubles, three Reserve values, then nine
        /// banks of 21 Alpha values. At end of stream, ReadLine returns null and Convert turns null
        /// into 0, so a short file sets the remaining fields to zero. A line that is not a number
        /// throws FormatException, which the empty catch absorbs, so fields already read keep their
        /// new values and the rest stay unchanged. Doubles are parsed with the current culture's
        /// decimal separator.
        /// </summary>
        public static void LoadEffect1(StreamReader sr, int t)
        { 
            try
                {
                    int i;

                    for (i = 0; i <= 4; i++)
                    {
                        Ring[t, i] = Convert.ToInt32(sr.ReadLine());
                    }
                    Fil[t] = Convert.ToInt32(sr.ReadLine());
                    Quad[t] = Convert.ToInt32(sr.ReadLine());
                    Adsr.Master[t] = Convert.ToDouble(sr.ReadLine());
                    Oktav[t] = Convert.ToDouble(sr.ReadLine());
                    Delay[t] = Convert.ToDouble(sr.ReadLine());
                    DelayMod[t] = Convert.ToDouble(sr.ReadLine());
                    DelayEnv[t] = Convert.ToDouble(sr.ReadLine());
                    DelayBack[t] = Convert.ToDouble(sr.ReadLine());
                    HallZeit[t] = Convert.ToDouble(sr.ReadLine());
                    HallAnteil[t] = Convert.ToDouble(sr.ReadLine());
                    Limiter[t] = Convert.ToDouble(sr.ReadLine());
                    Fuzz[t] = Convert.ToDouble(sr.ReadLine());
                    Kompressor[t] = Convert.ToDouble(sr.ReadLine());
                    Gate[t] = Convert.ToDouble(sr.ReadLine());
                    Exciter[t] = Convert.ToDouble(sr.ReadLine());
                    ExMod[t] = Convert.ToDouble(sr.ReadLine());
                    PhaseAdd[t] = Convert.ToDouble(sr.ReadLine());
                    Phaser1[t] = Convert.ToDouble(sr.ReadLine());
                    Phaser2[t] = Convert.ToDouble(sr.ReadLine());
                    Filter[t] = Convert.ToDouble(sr.ReadLine());
                    FiMod[t] = Convert.ToDouble(sr.ReadLine());
                    FiEnv[t] = Convert.ToDouble(sr.ReadLine());
                    Auto[t] = Convert.ToDouble(sr.ReadLine());
                    // Auto is a gain factor that AutoGain only multiplies, so a zero read from a
                    // missing line would stay zero. Anything below 0.01 is reset to 1.
                    if (Auto[t] < 0.01) Auto[t] = 1;
                    HallDelay[t] = Convert.ToDouble(sr.ReadLine());
                    HallExcite[t] = Convert.ToDouble(sr.ReadLine());
                    HallBass[t] = Convert.ToDouble(sr.ReadLine());
                    HallFeed[t] = Convert.ToDouble(sr.ReadLine());
                    Echo[t] = Convert.ToDouble(sr.ReadLine());
                    EchoAnteil[t] = Convert.ToDouble(sr.ReadLine());
                    Phaser3[t] = Convert.ToDouble(sr.ReadLine());
                    Phaser4[t] = Convert.ToDouble(sr.ReadLine());
                    Phaser5[t] = Convert.ToDouble(sr.ReadLine());
                    Tiefpass[t] = Convert.ToDouble(sr.ReadLine());
                    TMod[t] = Convert.ToDouble(sr.ReadLine());
                    TEnv[t] = Convert.ToDouble(sr.ReadLine());
                    Hochpass[t] = Convert.ToDouble(sr.ReadLine());
                    HMod[t] = Convert.ToDouble(sr.ReadLine());
                    HEnv[t] = Convert.ToDouble(sr.ReadLine());
                    WFrequenz[t] = Convert.ToDouble(sr.ReadLine());
                    WTiefe[t] = Convert.ToDouble(sr.ReadLine());
                    WPhase[t] = Convert.ToDouble(sr.ReadLine());
                    WEnv[t] = Convert.ToDouble(sr.ReadLine());
                    WRes[t] = Convert.ToDouble(sr.ReadLine());
                    WOff[t] = Convert.ToDouble(sr.ReadLine());
                    Morphing[t] = Convert.ToDouble(sr.ReadLine());
                    Shift1[t] = Convert.ToDouble(sr.ReadLine());
                    Shift2[t] = Convert.ToDouble(sr.ReadLine());
                    Resonator[t] = Convert.ToDouble(sr.ReadLine());
                    Vorlauf[t] = Convert.ToDouble(sr.ReadLine());
                    Gain[t] = Convert.ToDouble(sr.ReadLine());
                    Dampfung[t] = Convert.ToDouble(sr.ReadLine());
                    // A zero damping value, which is also what a missing line gives, becomes 0.9.
                    if(Dampfung[t] == 0) Dampfung[t] = 0.9;
                    DynTiefR[t] = Convert.ToDouble(sr.ReadLine());
                    PitchAD[t] = Convert.ToDouble(sr.ReadLine());
                    PitchPM[t] = Convert.ToDouble(sr.ReadLine());
                    Portamento[t] = Convert.ToDouble(sr.ReadLine());
                    PitchDetune[t] = Convert.ToDouble(sr.ReadLine());
                    Chor[t] = Convert.ToDouble(sr.ReadLine());
                    Frei1[t] = Convert.ToDouble(sr.ReadLine());
                    Frei2[t] = Convert.ToDouble(sr.ReadLine());
                    Frei3[t] = Convert.ToDouble(sr.ReadLine());
                    Frei4[t] = Convert.ToDouble(sr.ReadLine());
                    PhaserMul[t] = Convert.ToDouble(sr.ReadLine());
                    for (i = 0; i < 3; i++)
                    {
                        Reserve[t, i] = Convert.ToDouble(sr.ReadLine());

                    }
                    // The bank index k runs 0..8 and the value index runs 0..20. CalAlpha runs
                    // only after all 21 values of a bank are in, so derived data is built from a
                    // complete bank.
                    for (int k = 0; k <= 8; k++)
                    {
                        for (i = 0; i <= 20; i++)
                        {
                            Alpha[t, k, i] = Convert.ToDouble(sr.ReadLine());
                        }
                        CalAlpha(t, k);
                    }
                }
                catch (Exception)
                {
                }

        
        }

        /// <summary>
        /// Converts every file in Documents\Keyboard\Presets by loading it into track 1 with
        /// LoadSound and writing it back with SaveSound to Documents\Keyboard\Target under the same
        /// base name plus ".set". Track 1's settings are overwritten as a side effect.
        /// </summary>
        private void TransformPresets()
        
        {
            string MidiPreset = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets";
            string Dirname = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Target\";
            string[] Filenamen = Directory.GetFiles(MidiPreset);
            int i = 0;
            try
            {
                // The loop has no count check. It ends when indexing past the last file name
                // throws, and the outer catch absorbs that. An empty folder therefore does
                // nothing.
                while (Filenamen[i].Length > 0)
                {
                    string Filename;
                    string Name = Filenamen[i];
                    int u;
                    do
                    {
                        // Cuts everything up to each backslash in turn, so "...\Presets\Piano.set"
                        // is reduced to "Piano.set".
                        u = Name.IndexOf('\\');
                        if (u >= 0)
                        {
                            Name = Name.Substring(u + 1);
                        }
                    } while (u >= 0);
                    u = Name.LastIndexOf('.');
                    // Removes the last dot and the three characters after it, so "Piano.set"
                    // becomes "Piano". A dot at position 0 or 1 is kept. Fewer than three
                    // characters after the dot throws, which ends the run.
                    if (u > 1)
                    {
                        string u1 = Name.Substring(u + 1, 3);
                        Name = Name.Remove(u, 4);
                       
                    }
              
                    Filename = Filenamen[i];
                    StreamReader sr = new StreamReader(Filename);
                    // A file LoadSound cannot read is closed and skipped, and the run goes on with
                    // the next file.
                    try
                    {
                        LoadSound(sr, 1);
                        sr.Close();
                    }
                    catch
                    {
                        sr.Close();
                        i++;
                        continue;
                    }


                    Filename = Dirname + Name + ".set";
                    // This write is outside the inner try. A missing Target folder or any write
                    // error falls through to the outer catch and ends the whole run.
                    StreamWriter sw = new StreamWriter(Filename);
                    SaveSound(sw, 1);
                    sw.Close();
                    i++;
                }
            }
            catch
            {
            }
        } 

        /// <summary>
        /// Saves track 1's current settings to Filepath with SaveSound. It first creates
        /// Documents\Keyboard\Presets if it is missing, whatever folder Filepath points to. Any
        /// failure is ignored and leaves no file.
        /// </summary>
        private void UpdateSet(string Filepath)
        {
            try
            {
 
               string MidiPreset = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets"; 
                
                if(!Directory.Exists(MidiPreset))
            {
                Directory.CreateDirectory(MidiPreset);
            }

            


            StreamWriter sw = new StreamWriter(Filepath);
            int t = 1;
            SaveSound(sw, t);
            sw.Close();
        }

        catch
        { }

        }

        /// <summary>
        /// Asks for a file name in a save dialog that opens in the Documents presets folder with a
        /// .set filter and name as the default. It then hands the path to SavePreset. Cancel, or
        /// any exception, does nothing.
        /// </summary>
        private void SaveKlang(string name)
    
        {
            try
            {
                string Filepath = "";

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets\";
                dlg.Filter = "Preset (*.set)|*.set";
                dlg.FileName = name;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
                if (dlg.FileName.Length > 0)
                {
                    // The dialog returns a full path. Path.Combine returns its second argument
                    // unchanged when that argument is rooted, so Filepath is the path the user
                    // chose.
                    Filepath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets\", dlg.FileName);
                    SavePreset(Filepath);
                }
            }
            catch { }
        } 
    

        /// <summary>
        /// Copies the 128 program presets from Program Files\Keyboard\Presets to
        /// Documents\Keyboard\Presets, passing each one through track 1 with LoadSetting and
        /// UpdateSet. The first exception ends the loop, and presets after it are left uncopied.
        /// </summary>
        private void UpdatePresets()

        {
            int i;
            string name = "";

            try
            {
               
            string MidiPresets = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets\";
            string MidiPreset = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Keyboard\Presets\";

            string Filepath = "";

  
            for (i = 0; i <= 127; i++)
            {
                
 
                        // Pads the program number to three digits: 5 gives "P005", 42 gives "P042"
                        // and 100 gives "P100".
                        if (i < 10) name = "P00" + i.ToString();
                        if (i >= 10 && i <= 99) name = "P0" + i.ToString();
                        if (i >= 100) name = "P" + i.ToString();
                        Filepath = MidiPreset + name + ".set";
                        // Track is set to 1 before each load, which is the track UpdateSet then
                        // writes.
                        Track = 1;
                        LoadSetting(Filepath);
 
                        Filepath = MidiPresets + name + ".set";
                         UpdateSet(Filepath);

            }
        }
            catch
            {
            }
        }

            /// <summary>
            /// Same pass as UpdatePresets, but each copy is named after midi.Instrument[i] for
            /// program i instead of "Pnnn". Two programs with the same instrument text end up in
            /// the same file, and the later one overwrites the earlier.
            /// </summary>
            private void UpdatePresetsName()

        {
            int i;
            string name = "";

            try
            {
               
            string MidiPresets = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets\";
            string MidiPreset = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Keyboard\Presets\";

            string Filepath = "";

  
            for (i = 0; i <= 127; i++)
            {
                
 
                        if (i < 10) name = "P00" + i.ToString();
                        if (i >= 10 && i <= 99) name = "P0" + i.ToString();
                        if (i >= 100) name = "P" + i.ToString();
                        Filepath = MidiPreset + name + ".set";
                       Track = 1;
                        LoadSetting(Filepath);

                        Filepath = MidiPresets + midi.Instrument[i] + ".set";
                        UpdateSet(Filepath);
                     }
        }

            catch
            {
            }
        }

            /// <summary>
            /// For each of the 128 program presets, loads it into track 1, renders a 440 Hz note
            /// lasting 500 ms at full velocity, and records the peak and trough of the start of the
            /// mono result. It saves the preset to Documents as UpdatePresets does. The collected
            /// report is shown in one message box, and only if no exception ends the loop first.
            /// </summary>
            private void ZeigPresets()

            {
                int i;
                string name = "";
                double mi, ma;
                int j;
                string names = "";

                try
                {

                    string MidiPresets = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets\";
                    string MidiPreset = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Keyboard\Presets\";

                    string Filepath = "";
                    for (i = 0; i <= 127; i++)
                    {


                        if (i < 10) name = "P00" + i.ToString();
                        if (i >= 10 && i <= 99) name = "P0" + i.ToString();
                        if (i >= 100) name = "P" + i.ToString();
                        Filepath = MidiPreset + name + ".set";
                        Track = 1; 
                        LoadSetting(Filepath);
                        Freq[1] = 440;
                        TonDauer = 500;
                        makeKlang(Track, 440, 500, 1);
                       
                        mi = 0;
                        ma = 0;
                        // The bound is 500*SamplesSecond/10000, which is a twentieth of a second.
                        // At 44100 it comes to 2205, so samples 0..2205 of the note's start are
                        // scanned.
                        for (j = 0; j <= 500 * SamplesSecond / 10000; j++)
                        {
                            if (mono[j] > ma) ma = mono[j];
                            if (mono[j] < mi) mi = mono[j];
                        }
                        names = names + name + " ma = " + ma.ToString("f1") + "   mi = " + mi.ToString("f1") + "\n";

                        Filepath = MidiPresets + name + ".set";
                        UpdateSet(Filepath);
                    }
                    System.Windows.MessageBox.Show(names);
                }
                catch
                {
                }
            }


        /// <summary>
        /// Calibrates Auto[Track] so the current sound peaks near Amplitude. It renders a
        /// one-second note on Track and finds the largest positive sample in the first
        /// SamplesSecond samples of mono. It then multiplies Auto by Amplitude/peak: with Auto 1,
        /// Amplitude 10000 and a peak of 20000, Auto becomes 0.5. The result assumes the output
        /// scales linearly with Auto.
        /// </summary>
        private static void AutoGain()
        {
            Freq[1] = 600;
            TonDauer = 1000;
            int n = SamplesSecond;
            int j;
            float Ampl = 0;
            double AutoGain = Auto[Track];
            makeKlang(Track, 660, 1000, 1);
            Ampl = 0;
            for (j = 0; j < n; j++)
            {
                if (mono[j] > Ampl) Ampl = mono[j];
            }
            // Only positive samples raise the peak. A silent render, or one that never goes above
            // zero, leaves Auto unchanged rather than dividing by zero.
            if (Ampl == 0) return;

            Auto[Track] = (Auto[Track] * Amplitude) / Ampl;


        }

        private void bPlayTrack_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bPlayAll_Click(object sender, RoutedEventArgs e)
        {
        }

  

        /// <summary>
        /// Halts all the timers before work that must not be interrupted by their ticks.
        /// </summary>
        private static void StopAllTimers() 
        {
       
            DemoTimer.Stop();
            MelodyTimer.Stop();
            DemoTimer.Stop();
            MidiTimer.Stop();
            FMTimer.Stop();
            RingTimer.Stop();
            KeyTimer.Stop();
        
        }

        /// <summary>
        /// Only KeyTimer is restarted here. The other timers stay stopped until their own start
        /// code runs.
        /// </summary>
        private static void ReStartTimer() 
        {
            KeyTimer.Start();
      }

        /// <summary>
        /// Toggles ensemble playback. A second press while RunAll is 1 stops the melody and
        /// restores the play button. Otherwise a running synth is stopped first, so the two never
        /// sound together, and then the ensemble starts.
        /// </summary>
        private void PlayAll()
        {
            if (RunAll == 1)
            {
                StopMelody();
                RunAll = 0;
                PlayAllButton();
                return;
            }
            if (Running == 1)
            {
                StopSynth();
                Running = 0;
            }

            StopAllButton();

            PlayEnsemble();
        }
        /// <summary>
        /// Starts a fresh playback thread. The DirectSound buffer is stopped and rewound, and any
        /// previous thread still alive is aborted so only one thread writes wav at a time.
        /// PlayStart is recorded because PlayUpdate measures elapsed time from it. PlayTimer is
        /// started so PlayUpdate can end playback, and in demo mode DemoTimer also runs.
        /// </summary>
        public static void PlayEnsemble()
        {
            melody.Stop();
            melody.SetCurrentPosition(0);
            try
            {
                if (ply.IsAlive)
                    ply.Abort();
            }
            catch { }

            RunAll = 1;
            PlayStart = DateTime.Now;
            ply = new Thread(del);
            ply.Start();
            PlayTimer.Start();
            if (Demo == 1)
            {
                DemoTimer.Start();
            }
        }
        
        /// <summary>
        /// Renders all MIDI tracks into wav in 41 passes and starts playback after the first, so
        /// sound begins while later notes are still being rendered. It sets Track to 0 and lowers
        /// Amplitude for the duration. Those are restored only after RunAll drops to 0.
        /// </summary>
        public static void PlayMelody()
        {
            int Fehler=0;
            try
            {
                RunAll = 1;
                OldTrack = Track;
                Track = 0;
                LupenDauer = 0;
                PlayReady = 0;
                MelodyReady = 0;
                int i;
                
                int u = 0;
                long k;

                // Von becomes the first track in 1..16 that has notes, and Bis the last one. With
                // no notes anywhere, Von ends at 17 and Bis keeps its earlier value.
                for (k = 1; k <= 16; k++)
                    if (midi.NumNotes[k] > 0) break;
                Von = (int)k;
                for (k = Von; k <= 16; k++)
                    if (midi.NumNotes[k] > 0) Bis = (int)k;

                int t = 0;

                for (k = Von; k <= Bis; k++)
                    if (Wellenform[k,1] < 800) t++;

                // Tf is milliseconds per beat, and th is samples per beat. At Tempo 120 and 44100
                // samples per second, Tf is 500 and th is 22050, so a note starting at beat 2
                // begins at sample frame 44100.
                Tf = 60000 / Tempo;
                double th = Tf * SamplesSecond / 1000;


                long q = 0;
                if (midi.Ticks > 0)
                    q = u / midi.Ticks;
                int ff = (int)(2 * SamplesSecond * q * Tf)/1000;

                int j;
                long z, ww;
                int[] von = new int[33];
                int[] bis = new int[33];
                int n = 0;
                long hh;
                int t0 = 0;


                MaxPos = 0;
                LastPos = 0;
                int anz = 0;
                int dif = 0;
                for (i = Von; i <= Bis; i++)
                {
                    if (midi.NumNotes[i] > 0) anz++;
                    if (midi.ni[i] > dif) dif = midi.ni[i];
                }
                // dif sets the chunk size from the longest track. With 400 events, dif is 10 and
                // each pass takes 12 events per track: pass 0 covers events 1..12, pass 1 covers
                // 13..24, and so on. Shorter tracks simply run out sooner.
                dif = dif / 40;
                if (anz == 0) { RunAll = 0; Track = OldTrack; return; }

                // Each track's level is scaled by 1/sqrt(track count) to leave headroom when
                // tracks are summed. With 4 tracks the level is halved.
                Amplitude = (short)(AmplitudenEinstellung / Math.Sqrt(anz));


                // wav holds interleaved stereo frames, two shorts per frame, so 2*MaxDauer shorts
                // cover the whole buffer.
                for (k = 0; k < 2 * MaxDauer; k++)
                {
                    wav[k] = 0;
                }
                for (n = 0; n <= 40; n++)
                {
                    DateTime Start = DateTime.Now;
                    for (i = Von; i <= Bis; i++)
                    
                        if (midi.NumNotes[i] != 0)
                        {
                            // Each pass continues from where the track's previous pass stopped.
                            // Because the arrays start at 0, the first pass begins at event 1.
                            von[i] = bis[i] + 1;
                            bis[i] = von[i] + 1 + dif;
                            if (bis[i] >= midi.ni[i]) bis[i] = midi.ni[i];

                            // The last pass takes every remaining event, so no note is lost to
                            // rounding in dif.
                            if (n == 40) bis[i] = midi.ni[i];

                            for (j = von[i]; j <= bis[i]; j++)
                            {
                                // 144 is the MIDI note-on status byte for channel 1. Other events
                                // are skipped.
                                if (midi.Event[i, j] == 144)
                                {

                                    try
                                    {
                                        Freq[1] = Note[midi.Ton[i, j]];
                                        // Duration in milliseconds is the beat length times the
                                        // note's length in beats, plus the track's Adsr.After
                                        // value for partial 1. It is capped at 2000 ms. For
                                        // example, Tf 500, Dauer 1 and After 100 give 600 ms. The
                                        // 44.1 factor then converts that to 26460 samples.
                                        TonDauer = Tf * midi.Dauer[i, j] + Adsr.After[i, 1];
                                        if (TonDauer > 2000) 
                                            TonDauer = 2000;
                                        t0 = (int)(TonDauer * 44.1);
                                        if (t0 > Samples) t0 = Samples;
                                        Velocity = (double)midi.Velo[i, j] / 127;

                                        // makeKlang leaves the note in ReRaw and LiRaw, which are
                                        // added at the note's start frame z. In the default
                                        // unchecked context, a sum beyond the short range wraps
                                        // rather than clipping. A note reaching past the end of
                                        // wav throws, and the per-note catch drops only that note.
                                        Klang.makeKlang(i, Note[midi.Ton[i, j]], TonDauer, Velocity);
                                        z = (long)(th * midi.Start[i, j]);
                                        if ((z + t0) > MaxPos) MaxPos = z + t0;
                                        for (ww = 0; ww < t0; ww++)
                                        {
                                            wav[2 * (z + ww)] += (short)ReRaw[ww];
                                            wav[2 * (z + ww) + 1] += (short)LiRaw[ww];
                                        }


                                    }
                                    catch (Exception) { }
                                }
                            }
                        }

                    PlayReady = n + 1;
                    try
                    {
                        // The whole buffer is copied to the DirectSound buffer after every pass,
                        // so notes rendered later become audible in place. Once MaxPos reaches
                        // MaxDauer, later copies are skipped.
                        if (MaxPos < MaxDauer)
                            melody.Write(0, wav, LockFlag.EntireBuffer);

                    }
                    catch (Exception) { }
                    // Only after the first pass does playback start. MIDI-in recording is armed
                    // here too, so recorded events line up with the playback start.
                    if (PlayReady == 1) 
                    {
            
                        try
                        {
                           
                                if (KeyRecorded == 1)
                                {
                                    midi.Record = 1;
                                    midi.EventNummer[midi.InpTrack] = 0; 
                                    midi.MidiInRestart();
                                    midi.MidiInStarte = 2;
                                    // Mouse notes (LookForMouse) count from here, where playback starts at 0.
                                    KeyRecord = TrackRecord = DateTime.Now;
                                    TastenEventNummer = 0;
                                    KeyRecorded = 2;
                                }
                        }

                        catch (Exception exmidi)
                        {
                            System.Windows.MessageBox.Show(exmidi.Message, "Keyboard");
                            Fehler++;
                        }
                        try
                        {
                            melody.SetCurrentPosition(0);
                            melody.Play(0, BufferPlayFlags.Default);
                        }

                       catch (Exception e2){}
                        try
                        {
                            if (MicEin == 1) StartMicro();
                        }
                        catch (Exception exmik)
                        {
                            System.Windows.MessageBox.Show(exmik.Message, "Mikrofon");
                                
                        }
                       

                    }
                    

                }

                LupenDauer = 1000;
                // The rendering temporaries are large, so memory is collected once rendering ends.
                GC.Collect();
            }
            catch (ThreadAbortException) { Thread.ResetAbort(); }
            catch (Exception) { }
            EndeDialog = 1;
            // The thread stays here until playback ends, which is when PlayUpdate or PlayAll
            // clears RunAll. Only then are the amplitude and the track it changed at the start
            // restored, also when StopMelody aborts the thread while it renders or waits here.
            try
            {
                while (RunAll == 1)
                {
                    Thread.Sleep(500);
                }
            }
            catch (ThreadAbortException) { Thread.ResetAbort(); }
            Amplitude = AmplitudenEinstellung;

            Track = OldTrack;
          
        }

        /// <summary>
        /// PlayTimer tick. Ends playback once the elapsed whole minutes and seconds exceed the
        /// rendered length plus a margin.
        /// </summary>
        private void PlayUpdate(object sender, EventArgs e)
        {
            try
            {
                TimeSpan trun = DateTime.Now - PlayStart;
                long erun = trun.Minutes * 60 +
                             trun.Seconds;
                // MaxPos counts stereo frames, and 4410*20 adds two seconds at 44100. With MaxPos
                // 441000, the right side is 529200/44100 = 12, so playback stops once more than 14
                // seconds have elapsed. MaxPos may still be growing while rendering is in
                // progress.
                if ((erun - 2) > (MaxPos + 4410 * 20) / SamplesSecond)
                {
                    PlayTimer.Stop();
                    RunAll = 0;
                    StopMelody();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mixes microphone capture into the rendered music in place and plays the result from the
        /// start. With Musik 0.5 and Mic 1, each short becomes half the music plus the captured
        /// sample. wav itself is overwritten, so calling this again scales the already mixed data
        /// again. If CapData is shorter than the music, mixing stops where the index fails, but
        /// playback still starts.
        /// </summary>
        public static void Horch(double Mic, double Musik)
        {
            try
            {
                for (int k = 0; k < 2 * MaxPos; k++)
                {
                    wav[k] = (short)(Musik * wav[k] + Mic * Wave.CapData[k]);
                }
            }
            catch (Exception) { }
            melody.Write(0, wav, LockFlag.EntireBuffer);
            melody.SetCurrentPosition(0);
            melody.Play(0, BufferPlayFlags.Default);

        }

        public static void StopMisch()
        {
            melody.Stop();
        }

        public static void StartMicro()
        {
            try
            {
                Wave.StartMicro();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops capture and keeps the value Wave.StopMicro returns in MicMax. SaveMisch mixes
        /// microphone data only into the first MicMax shorts.
        /// </summary>
        public static int StopMicro()
        {
            MicMax = Wave.StopMicro();
            return MicMax;
        }

        /// <summary>
        /// Renders the whole piece offline with makeMelodyKlang, without the chunking or the 2000
        /// ms cap used for live play, into a large private buffer. It normalises the peak and
        /// writes it to SaveWaveFileName with Waves.WaveSaveSt. Running and RunAll are held at 1
        /// while it works.
        /// </summary>
        private static void makeStream()
        {

            int dim;
            short[] AW;
            // The program first tries 50,000,002 shorts. If that allocation throws, it falls back
            // to 13,000,002.
            try
            {
                 dim = 25000000;
                AW = new short[50000002];
            }
            catch
            {
                dim= 6500000;
                AW = new short[13000002];
            }


            Running = 1;
            RunAll = 1;
            int i;
           
            int u = 0;
            string midiInfo = "";

            MelodyReady = 0;
            int t = 0;

            TesteTracks();

                for(i = 1; i <= midi.Tracks; i++)
            {
                if (midi.NumTicks[i] > u) u = midi.NumTicks[i];

                midiInfo = midiInfo + "Track " + i.ToString() + "\tTicks " + midi.NumTicks[i].ToString() + "\n";
            }
                 double t0 = 60000 / Tempo;
                double th = t0 * SamplesSecond / 1000;


                long q = 0;
                if (midi.Ticks > 0)
                    q = u / midi.Ticks;
                int ff = (int)(2 * SamplesSecond * q * t0/1000);
                
   
                    int j;
                long k;
                long z, ww;
                int n = 0;
                long hh;
                int t00 = 0;

                  try
                  {
                      for (k = 0; k < dim; k++)
                      {
                          AW[k] = 0;
                      }

                      midiInfo = "";


                      MaxPos = 0;
                      LastPos = 0;
                      int anz = 0;
               
                      for (i = 1; i <= midi.Tracks; i++)
                      {
                          if (midi.NumNotes[i] > 0) anz++;
                      }
                      // With no notes in any track, the method returns here without writing a
                      // file.
                      if (anz == 0) return;

                      Amplitude = (short) (AmplitudenEinstellung / Math.Sqrt(anz));
                      for (i = 0; i <= midi.Tracks; i++)
                          if (midi.NumNotes[i] != 0)
                          {
                              // SpeicherTrack is set to the track being rendered before its notes
                              // are generated.
                              SpeicherTrack = i;
                              for (j = 0; j <= midi.ni[i]; j++)
                              {
                                  if (midi.Event[i, j] == 144)
                                  {
                                      try
                                      {
                                          Freq[1] = Note[midi.Ton[i, j]];


                                         TonDauer = t0 * midi.Dauer[i, j] + Adsr.After[i,1];


                                          t00 = (int)(TonDauer * 44.1);
                                          if (t00 > Samples)
                                              t00 = Samples;
                                          Velocity = (double)midi.Velo[i, j] / 127;
                                      
                                               Klang.makeMelodyKlang(i, Freq[1], TonDauer, Velocity);
                                          z = (long)(th * midi.Start[i, j]);
                                          if ((z + t00) > MaxPos) MaxPos = z + t00;

                                          for (ww = 0; ww < t00; ww++)
                                          {
                                              AW[2 * (z + ww)] += (short)ReRaw[ww];
                                              AW[2 * (z + ww) + 1] += (short)LiRaw[ww];
                                          }
                                      }
                                      catch { }

                                  }

                              }
                          }
                  

                    // Peak normalisation scales the mix so its largest absolute sample becomes
                    // 28000, which leaves some room below the short limit of 32767. A peak of
                    // 14000 gives B = 2. Silence keeps B at 1.
                    float amp = 0;
                    for (k = 0; k <= 2 * MaxPos; k++)
                    {
                        if(AW[k] > amp) amp = AW[k];

                        if(-AW[k] > amp) amp = -AW[k];   

                    }
                    float B = 1;
                    if(amp != 0)
                        B = 28000 / amp;

                    for (k = 0; k <= 2 * MaxPos; k++)
                    {
                        AW[k] = (short)(B * AW[k]);
                    }

                    }

                 catch { }

                  // In demo mode the saved length is cut to 30 seconds of frames at 44100.
                  if (MaxPos > 30 * 44100 && Demo == 1)
                      MaxPos = 30 * 44100;

                
                  Running = 0;
                  RunAll = 0;
                  MelodyReady = 1;

                  Amplitude = AmplitudenEinstellung;
                  Waves.WaveSaveSt(SaveWaveFileName, MaxPos, AW);
    }

        /// <summary>
        /// Stores the output name and the microphone and music weights in static fields, then mixes
        /// and saves on a new thread. The caller does not wait for that thread.
        /// </summary>
        public static void SaveMic(string SaveFileName, double Mi, double Mu)
        {

            SaveMicFileName = SaveFileName;
            Mikro = Mi;
            Musik = Mu;
            Thread Save = new Thread(SaveMisch);
            Save.Start();
        }

        /// <summary>
        /// Works like makeStream, but renders into the shared wav buffer. Before normalising, it
        /// blends in Wave.CapData with the Mikro and Musik weights, and it writes to
        /// SaveMicFileName. It overwrites whatever wav held for playback.
        /// </summary>
        public static void SaveMisch()
        {


            Running = 1;
            RunAll = 1;
            int i;

            int u = 0;
            string midiInfo = "";

            MelodyReady = 0;
            int t = 0;

            TesteTracks();

            for (i = 1; i <= midi.Tracks; i++)
            {
                if (midi.NumTicks[i] > u) u = midi.NumTicks[i];

                midiInfo = midiInfo + "Track " + i.ToString() + "\tTicks " + midi.NumTicks[i].ToString() + "\n";
            }
            double t0 = 60000 / Tempo;
            double th = t0 * SamplesSecond / 1000;


            long q = 0;
            if (midi.Ticks > 0)
                q = u / midi.Ticks;
            int ff = (int)(2 * SamplesSecond * q * t0 / 1000);


            int j;
            long k;
            long z, ww;
            int n = 0;
            long hh;
            int t00 = 0;

            try
            {
                for (k = 0; k < 2 * MaxDauer; k++)
                {
                    wav[k] = 0;
                }

                midiInfo = "";


                MaxPos = 0;
                LastPos = 0;
                int anz = 0;

                for (i = 1; i <= midi.Tracks; i++)
                {
                    if (midi.NumNotes[i] > 0) anz++;
                }
                if (anz == 0) return;

                Amplitude = (short)(AmplitudenEinstellung / Math.Sqrt(anz));
                for (i = 0; i <= midi.Tracks; i++)
                    if (midi.NumNotes[i] != 0)
                    {
                        SpeicherTrack = i;
                        for (j = 0; j <= midi.ni[i]; j++)
                        {
                            if (midi.Event[i, j] == 144)
                            {
                                try
                                {
                                    Freq[1] = Note[midi.Ton[i, j]];


                                    TonDauer = t0 * midi.Dauer[i, j] + Adsr.After[i, 1];


                                    t00 = (int)(TonDauer * 44.1);
                                    if (t00 > Samples)
                                        t00 = Samples;
                                    Velocity = (double)midi.Velo[i, j] / 127;

                                    Klang.makeMelodyKlang(i, Freq[1], TonDauer, Velocity);
                                    z = (long)(th * midi.Start[i, j]);
                                    if ((z + t00) > MaxPos) MaxPos = z + t00;

                                    for (ww = 0; ww < t00; ww++)
                                    {
                                        wav[2 * (z + ww)] += (short)ReRaw[ww];
                                        wav[2 * (z + ww) + 1] += (short)LiRaw[ww];
                                    }
                                }
                                catch { }

                            }

                        }
                    }

                // Only the first MicMax shorts get microphone data. Beyond that, the music stays
                // unweighted by Musik.
                for (k = 0; k < 2 * MaxPos; k++)
                {
                    if (k < MicMax)
                        wav[k] = (short)(Musik * wav[k] + Mikro * Wave.CapData[k]);
                }


                float amp = 0;
                for (k = 0; k <= 2 * MaxPos; k++)
                {
                    if (wav[k] > amp) amp = wav[k];

                    if (-wav[k] > amp) amp = -wav[k];

                }
                float B = 1;
                if (amp != 0)
                    B = 28000 / amp;

                for (k = 0; k <= 2 * MaxPos; k++)
                {
                    wav[k] = (short)(B * wav[k]);
                }

            }

            catch { }

            if (MaxPos > 30 * 44100 && Demo == 1)
                MaxPos = 30 * 44100;


            Running = 0;
            RunAll = 0;
            MelodyReady = 1;

            Amplitude = AmplitudenEinstellung;
            Waves.WaveSaveSt(SaveMicFileName, MaxPos, wav);
        }

        /// <summary>
        /// Steps to the next track, wrapping from Bis back to Von: with Von 2 and Bis 5, track 5
        /// goes to 2. It is ignored while playing or rendering so Track is not changed under a
        /// render.
        /// </summary>
        private void bTrack_Click(object sender, RoutedEventArgs e)
        {
            if (RunAll == 1 || Running == 1) return;
            StopSynth();
            if (Track < Bis)
                Track++;
            else
                Track = Von;
           
            Info = Track.ToString();
            NeuerTrack(Track);
        }

        /// <summary>
        /// Steps back one track and stops at 0, without wrapping. Unlike a left click, it is not
        /// blocked during playback.
        /// </summary>
        private void bTrack_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            StopSynth();
            if (Track > 0) Track--;
       
            Info = Track.ToString();
            NeuerTrack(Track);
        }

        /// <summary>
        /// Opens the track dialog and selects the chosen track.
        /// </summary>
        private void bTrack_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int i;
             Track t = new Track();
             t.Visibility = Visibility.Visible;
             t.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The dialog lists tracks 1..16.
            for (i = 1; i <= 16; i++)
            {
                t.Num[i] = midi.NumNotes[i];
                t.Instrument[i] = midi.SoundName[i];

            }
            t.ShowDialog(); 
            int r = t.t;
            // A chosen track beyond the last used one that has no notes becomes the keyboard input
            // track. It is reset, given the P000 preset from the Program Files folder and a piano
            // layout.
            if (r > Bis && midi.NumNotes[r] == 0)
            {
                    midi.InpTrack = r;
                    Soundname[r] = "Keyboard";
                    midi.SoundName[r] = Soundname[r];

 

                    midi.ResetMidiTrack(midi.InpTrack);
                    string Filepath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\QuasaNo\Keyboard\Presets\P000.set";
                    Track = midi.InpTrack;
                    LoadSetting(Filepath);
                    midi.SoundName[Track] = Soundname[Track] = "Keyboard";
                    makePiano();
                }
            Trackwahl = r;
            Info = r.ToString();
            NeuerTrack(r);
           
        }

        private void bResetAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bAuto_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Copies partial 1's waveform, modulation, pitch and full envelope settings to partials
        /// 2..16 of the current track. Vol and FM2 are not copied, so each partial keeps its own
        /// level. Adsr.Cal runs after the envelope values are in, and CalSym after all 21 symmetry
        /// values, so derived data comes from the copied set.
        /// </summary>
        private void bCopyOber_Click(object sender, RoutedEventArgs e)
        {
            int i;
            int s = 1;
            for (int k = 2; k <= 16; k++)
            {
                Wellenform[Track, k] = Wellenform[Track, 1];
                FM[Track, k] = FM[Track, 1];
                AM[Track, k] = AM[Track, 1];
                Pan[Track, k] = Pan[Track, 1];
                SymMod[Track, k] = SymMod[Track, 1];
                Schwebung[Track, k] = Schwebung[Track, 1];

                Pitch[Track, k] = Pitch[Track, 1];
                PM[Track, k] = PM[Track, 1];

                Adsr.Attack[Track, k] = Adsr.Attack[Track, 1];
                Adsr.Decay[Track, k] = Adsr.Decay[Track, 1];
                Adsr.Sustain[Track, k] = Adsr.Sustain[Track, 1];
                Adsr.Release[Track, k] = Adsr.Release[Track, 1];
                Adsr.After[Track, k] = Adsr.After[Track, 1];
                Adsr.Level[Track, k] = Adsr.Level[Track, 1];
                Adsr.Hold[Track, k] = Adsr.Hold[Track, 1];
                Adsr.ADSRTyp[Track, k] = Adsr.ADSRTyp[Track, 1];
                Adsr.TauFaktor[Track, k] = Adsr.TauFaktor[Track, 1];
                Adsr.Zeitfaktor[Track, k] = Adsr.Zeitfaktor[Track, 1];
                Adsr.Cal(Track, k);
                Adsr.hatSym[Track, k] = Adsr.hatSym[Track, 1];

                for (i = 0; i <= 20; i++)
                {
                    Adsr.Sym[Track, i, k] = Adsr.Sym[Track, i, 1];
                }
                Adsr.CalSym(Track, k);
                Adsr.hatSym[Track, k] = Adsr.hatSym[Track, 1];
                s++;

            }

        }
    

        /// <summary>
        /// Resets the current track's partials, sets Oberton to 0, and calls SetzeEinstellungen(1).
        /// </summary>
        private void bResetOber_Click(object sender, RoutedEventArgs e)
        {
            ResetObert(Track);
            Oberton = 0;
            SetzeEinstellungen(1);

        }

        /// <summary>
        /// Reinitialises track t's envelopes with Adsr.Init, then sets partials 2..16 to waveform
        /// 1, volume 0, centre pan 0.5 and no modulation, so only partial 1 can sound. Partial 1's
        /// own settings other than its envelope are left as they were.
        /// </summary>
        private void ResetObert(int t)
        {
            Adsr.Init(t);   

            for (int s = 2; s <= 16; s++)
            {
                Wellenform[t, s] = 1;
                Vol[t, s] = 0;
                FM[t, s] = 0;
                AM[t, s] = 0;
                Pan[t, s] = 0.5;
                SymMod[t, s] = 0;
                Pitch[t, s] = 0;
                PM[t, s] = 0;
                FM2[t, s] = 0;
                Schwebung[t, s] = 0;
            

                Adsr.Cal(t, s);
            }
         
        }


    }
}
