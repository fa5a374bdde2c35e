/*
 * Loads and saves the synthesizer's data: MIDI songs, per-track sound presets (.set), projects
 * (.pro) and rendered wave files. Loading a MIDI file gives each used track a preset chosen by its
 * program number and finds the first and last used tracks (Von, Bis). It then puts the live input
 * track after them, gives tracks that hold only short notes a percussive envelope, switches
 * drum-channel tracks to a drum sample and redraws the view. A project file is a header followed
 * by SaveSound blocks and, in format 2, the raw event lists, and LoadProjekt reads them back in
 * that order, so both sides must change together. Wave export renders on a separate thread behind
 * a modal dialog and then plays the file. These methods share and overwrite the window's Track,
 * Von, Bis, Running and midi state.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.DirectX.DirectSound;
using System.Windows.Interop;

namespace Synth
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Loads a .set preset into the track held in the Track field and recomputes the envelope
        /// of each operator 1..16 whose volume is positive. It then renders a 440 Hz test tone.
        /// Returns 1 on success and 0 if any step throws, for example when the file is missing. The
        /// callers in this file ignore the result.
        /// </summary>
        public int LoadSetting(string filename)
        {
            int ok = 0;
            try
            {
                StreamReader sr = new StreamReader(filename);
                // Track is read once, so the whole preset lands on one track even if Track changes
                // later.
                int t = Track;
                LoadSound(sr, t);
                sr.Close();
                for (int ADSR = 1; ADSR <= 16; ADSR++)
                    if (Vol[t, ADSR] > 0)
                    {
                        // The loaded volume is copied into Adsr before CalSym and Cal run for that
                        // operator; operator 0 is not recalculated.
                        Adsr.Vol[t, ADSR] = Vol[t, ADSR];
                        Adsr.CalSym(t, ADSR);
                        Adsr.Cal(t, ADSR);
                    }
                Freq[1] = 440;
                // Renders a test tone for the track just loaded, with Freq[1] set to the same 440
                // Hz first.
                makeKlang(t, 440, 1000, 1);
                ok = 1;
            }
            catch { }
            return ok;
        }

        /// <summary>
        /// Loads a project chosen in a dialog and sets TastenEventNummer back to 0.
        /// </summary>
        private void bLoadProject_Click(object sender, RoutedEventArgs e)
        {
            LadeProjekt();
            TastenEventNummer = 0;
        }

        /// <summary>
        /// Loads a MIDI file chosen in a dialog, sets TastenEventNummer back to 0 and starts
        /// playback.
        /// </summary>
        private void bLoadMidi_Click(object sender, RoutedEventArgs e)
        {
            LoadMidi();
            TastenEventNummer = 0;
            StartMelody();
        }

        /// <summary>
        /// Refuses to run until InitReady is set. Otherwise it stops the synth and lets midi pick
        /// and load a file. It then sets up every track from the file and redraws the display for
        /// the first used track.
        /// </summary>
        private void LoadMidi()
        {

            if (InitReady == 0)
            {
                MessageBox.Show("Die Initialisierung läuft noch", "Sie haben einen sehr langsamen Rechner");
                return;
            }
            StopSynth();
            midi.LoadMidi();
            Song = txMIDI.Text = midi.MidiFileName;
            string nummer = "", Pfad2;
            int i, t;
            string Dokumente = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Presets\\MIDI2\\";
            string Program = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\QuasaNo\\Keyboard\\Presets\\";

            Pfad2 = "";
            // The loop variable is the Track field itself, because LoadSetting loads into Track.
            // After the loop Track is 17 until it is set again below.
            for (Track = 0; Track <= 16; Track++)
                if (midi.NumNotes[Track] > 0)
                {
                    SoundNummer[Track] = midi.TrackSound[Track];

                    try
                    {
                        nummer = SoundNummer[Track].ToString();
                        // Pads the program number to three digits: 5 gives "P005", 42 gives "P042"
                        // and 127 gives "P127".
                        if (SoundNummer[Track] < 10) PresetName[Track] = "P00" + SoundNummer[Track].ToString();
                        if (SoundNummer[Track] >= 10 && SoundNummer[Track] <= 99) PresetName[Track] = "P0" + SoundNummer[Track].ToString();
                        if (SoundNummer[Track] >= 100) PresetName[Track] = "P" + SoundNummer[Track].ToString();
                        // The program-files preset folder is tried first, then
                        // Documents\Keyboard\Presets\MIDI2. If neither file exists, continue skips
                        // the sound-name update below.
                        Pfad2 = Program + PresetName[Track] + ".set";
                        if (File.Exists(Pfad2))
                            LoadSetting(Pfad2);
                        else
                        {
                            Pfad2 = Dokumente + PresetName[Track] + ".set";
                            if (File.Exists(Pfad2))
                                LoadSetting(Pfad2);
                            else
                                continue;
                        }
                        // The display name comes from midi.Instrument, indexed by program number.
                        // Any exception in this block shows a "not found" message and the loop
                        // goes on with the next track.
                        midi.SoundName[Track] = midi.Instrument[midi.TrackSound[Track]];
                    }
                    catch
                    {
                        MessageBox.Show("Preset " + nummer + " not found");
                    }
                }
                else
                {
                    SoundNummer[Track] = 0;
                    midi.SoundName[Track] = "";
                }

            try
            {

                // Von is the first track from 0 to 16 that has notes, or 1 if none has. Bis is the
                // last used track from Von on, or 1. Example: notes on tracks 2, 5 and 9 give Von
                // 2 and Bis 9, and a Trackwahl of 12 is moved to 2.
                for (i = 0; i <= 16; i++)
                    if (midi.NumNotes[i] > 0) break;
                Von = i;
                if (Von > 16) Von = 1;

                Bis = 1;
                for (i = Von; i <= 16; i++)
                    if (midi.NumNotes[i] > 0) Bis = i;
                if (Trackwahl < Von || Trackwahl > Bis) Trackwahl = Von;
                Track = Trackwahl;
                bTrack.Content = Track.ToString();

                // The song tempo is cut to an int, and a value below 40 is replaced by 80.
                Tempo = (int)midi.Tempo;
                if (Tempo < 40) Tempo = 80;
                txTempo.Text = Tempo.ToString();
                // Sets the master level of every track from Von to 16 to 1.
                for (i = Von; i <= 16; i++)
                    Adsr.Master[i] = 1;
            }
            catch { }

            // The live input track is the first track after the last used one, e.g. Bis 5 gives
            // InpTrack 6. With Bis 16 it shares track 16 and keeps its notes.
            if (Bis <= 15)
                midi.InpTrack = Bis + 1;
            else
                midi.InpTrack = 16;

            // The input track is reset only when it is empty, so existing notes survive. The
            // default preset P000 then loads into it because Track is set to it first.
            if (midi.NumNotes[midi.InpTrack] == 0) midi.ResetMidiTrack(midi.InpTrack);
            Pfad2 = Program + "P000.set";
            Track = midi.InpTrack;
            LoadSetting(Pfad2);

            // A tick value outside 50..400 falls back to 180: 480 gives 180, 96 is kept.
            Ticks = midi.Ticks;
            if (Ticks < 50) Ticks = 180;
            if (Ticks > 400) Ticks = 180;

            // DMax is the longest note duration among events 1..ni[t] of each used track.
            double DMax = 0;
            for (t = 1; t <= 16; t++)
            {
                if (midi.NumNotes[t] > 0)
                {
                    DMax = 0;

                    for (i = 1; i <= midi.ni[t]; i++)
                    {
                        if (midi.Dauer[t, i] > DMax) DMax = midi.Dauer[t, i];
                    }
                    // Tracks 9 and 15 whose longest note is under 1.5 get their effects reset,
                    // After 0 and the WRes/WOff values below.
                    if (t == 9 || t == 15)
                        if (DMax < 1.5)
                        {
                            ResetEffecte(t);
                            Adsr.After[t, 1] = 0;
                            WRes[t] = 0.5;
                            WOff[t] = 0.3;
                        }
                    // Any track whose notes all stay under 0.3 gets a percussive envelope: short
                    // attack and hold, a long decay, no sustain. On track 9 or 15 this runs after
                    // the block above, so After ends at 10.
                    if (DMax < 0.3)
                    {
                        ResetEffecte(t);
                        Adsr.Attack[t, 1] = 10;
                        Adsr.Hold[t, 1] = 10;
                        Adsr.Decay[t, 1] = 900;
                        Adsr.Sustain[t, 1] = 0;
                        Adsr.Release[t, 1] = 50;
                        Adsr.Level[t, 1] = 10;
                        Adsr.After[t, 1] = 10;
                        Adsr.Master[t] = 1;
                        WRes[t] = 0.5;
                        WOff[t] = 0.3;
                    }
                }
            }

            // Looks for the first note-on event (status 144) on MIDI channel 9, the General MIDI
            // percussion channel. Only that first event picks the track's drum sample, because of
            // the break.
            for (t = 1; t <= 16; t++)
                for (i = 1; i < midi.ni[t]; i++)
                    if (midi.Event[t, i] == 144 && midi.TonKanal[t, i] == 9)
                    {
                        Wellenform[t, 1] = 701;
                        Wave.Track = t;
                        int sample = midi.Ton[t, i];
                        String waveFileName = "035 Acoustic Kick";
                        // Notes 35..81, the General MIDI percussion range, take their name from
                        // Drum.Drumname. Any other note keeps the acoustic kick.
                        if (sample >= 35 && sample <= 81)
                            waveFileName = Drum.Drumname[sample];

                        Wave.Bank[1,t] = "Drums";
                        Wave.Wavefile[1,t] = waveFileName;
                        midi.SoundName[t] = waveFileName;
                        WaveName[t, 1] = waveFileName;
                        ResetEffecte(t);
                        break;
                    }

            // Playback flags are cleared and the view moves to the first used track before
            // anything is drawn.
            Running = 0;
            RunAll = 0;
            Track = Von;
            NeuerTrack(Track);

            if (midi.Copyright.Length > 0)
            {
                Copyright = midi.Copyright;
                txAutor.Text = Copyright;
                txAutor.UpdateLayout();
            }

            Freq[1] = 440;
            Amplitude = AmplitudenEinstellung;
            // After the test tone is built, its 1001 samples mono[0..1000] are copied into
            // oszillator[500..1500] for the oscilloscope. This happens only when the current track
            // has a waveform.
            makeKlang(Von, 440, 1000, 1);
            if (Wellenform[Track, 1] > 0)
            {
                for (i = 0; i <= 1000; i++)
                    oszillator[500 + i] = mono[i];
            }
            SetzeEinstellungen(1);
            ZeichneOsz();
            Adsr.Zeichne(canvasADSR, Von, 1);
        }

        /// <summary>
        /// Passes the request straight to midi.DeviceDetails.
        /// </summary>
        private void MidiEinstellung()
        {
            midi.DeviceDetails();
        }

        /// <summary>
        /// Same setup as LoadMidi, but for a given path and without the InitReady check. For drum
        /// tracks it also loads the sample and falls back to the acoustic kick when loading fails.
        /// </summary>
        private void LoadMidifile(string Midifile)
        {
            StopSynth();
            midi.LoadMidi(Midifile);
            Song = txMIDI.Text = midi.MidiFileName;
            string nummer = "", Pfad2;
            String Dokumente = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Presets\\MIDI2\\";
            string Program = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\QuasaNo\\Keyboard\\Presets\\";

            Pfad2 = "";
            // As in LoadMidi, Track serves as the loop variable so that LoadSetting fills each
            // track in turn.
            for (Track = 0; Track <= 16; Track++)
                if (midi.NumNotes[Track] > 0)
                {
                    SoundNummer[Track] = midi.TrackSound[Track];

                    try
                    {
                        nummer = SoundNummer[Track].ToString();
                        if (SoundNummer[Track] < 10) PresetName[Track] = "P00" + SoundNummer[Track].ToString();
                        if (SoundNummer[Track] >= 10 && SoundNummer[Track] <= 99) PresetName[Track] = "P0" + SoundNummer[Track].ToString();
                        if (SoundNummer[Track] >= 100) PresetName[Track] = "P" + SoundNummer[Track].ToString();

                        Pfad2 = Program + PresetName[Track] + ".set";
                        if (File.Exists(Pfad2))
                            LoadSetting(Pfad2);
                        else
                        {
                            Pfad2 = Dokumente + PresetName[Track] + ".set"; //Preset/MIDI2
                            if (File.Exists(Pfad2))
                                LoadSetting(Pfad2);
                            else
                                continue;
                        }
                        midi.SoundName[Track] = midi.Instrument[midi.TrackSound[Track]];
                        stop = 2;
                        stop++;
                    }
                    catch
                    {
                        MessageBox.Show("Preset " + nummer + " not found");
                    }
                }
                else
                {
                    SoundNummer[Track] = 0;
                    midi.SoundName[Track] = "";
                }

            try
            {
                i = 0;
                while (i <= 16)
                {
                    if (midi.NumNotes[i] > 0) break;
                    i++;
                }
                // Von and Bis are found as in LoadMidi: first used track or 1, and last used track
                // from Von or 1.
                Von = i;
                if (Von > 16) Von = 1;

                Bis = 1;
                i = Von;
                while (i <= 16)
                {
                    if (midi.NumNotes[i] > 0) Bis = i;
                    i++;
                }
                if (Trackwahl < Von || Trackwahl > Bis) Trackwahl = Von;
                Track = Trackwahl;
                bTrack.Content = Track.ToString();

                Tempo = (int)midi.Tempo;
                if (Tempo < 40) Tempo = 80;
                txTempo.Text = Tempo.ToString();
                i = Von;
                while (i <= 16)
                {
                    Adsr.Master[i] = 1;
                    i++;
                }
            }
            catch { }

            // The live input track goes right after the last used track, and at most to 16.
            if (Bis <= 15)
                midi.InpTrack = Bis + 1;
            else
                midi.InpTrack = 16;

            if (midi.NumNotes[midi.InpTrack] == 0) midi.ResetMidiTrack(midi.InpTrack);
            Pfad2 = Program + "P000.set";
            Track = midi.InpTrack;
            LoadSetting(Pfad2);

            // A tick value outside 50..400 falls back to 180.
            Ticks = midi.Ticks;
            if (Ticks < 50) Ticks = 180;
            if (Ticks > 400) Ticks = 180;

            double DMax = 0;
            int t;
            for (t = 1; t <= 16; t++)
            {
                if (midi.NumNotes[t] > 0)
                {
                    DMax = 0;
                    i = 1;
                    // Finds the longest note duration of the track, which chooses the envelope
                    // changes below.
                    while (i <= midi.ni[t])
                    {
                        if (midi.Dauer[t, i] > DMax) DMax = midi.Dauer[t, i];
                        i++;
                    }
                    if (t == 9 || t == 15)
                        if (DMax < 1.5)
                        {
                            ResetEffecte(t);
                            Adsr.After[t, 1] = 0;
                            WRes[t] = 0.5;
                            WOff[t] = 0.3;
                        }
                    if (DMax < 0.3)
                    {
                        ResetEffecte(t);
                        Adsr.Attack[t, 1] = 10;
                        Adsr.Hold[t, 1] = 10;
                        Adsr.Decay[t, 1] = 900;
                        Adsr.Sustain[t, 1] = 0;
                        Adsr.Release[t, 1] = 50;
                        Adsr.Level[t, 1] = 10;
                        Adsr.After[t, 1] = 10;
                        Adsr.Master[t] = 1;
                        WRes[t] = 0.5;
                        WOff[t] = 0.3;
                    }
                }
            }

            for (t = 1; t <= 16; t++)
            {
                i = 1;
                // Finds the track's first note-on on channel 9 and takes its note number as the
                // drum sample.
                while (i < midi.ni[t])
                {
                    if (midi.Event[t, i] == 144 && midi.TonKanal[t, i] == 9)
                    {
                        Wellenform[t, 1] = 701;
                        Wave.Track = t;
                        int sample = midi.Ton[t, i];
                        String waveFileName = "035 Acoustic Kick";
                        if (sample >= 35 && sample <= 81)
                            waveFileName = Drum.Drumname[sample] ;

                        if (Wellenform[t, 1] == 701)
                        {
                            int wStart = 0;
                            Wave.Track = t;
                            Wave.Wavefile[0,t] = waveFileName;
                            // The sample is looked up through Wavefile[0,t]. Any result other than
                            // 1 loads the acoustic kick instead, and that name is the one stored
                            // below.
                            wStart = Wave.GetSample("Drums", Wave.Wavefile[0, t]);
                            if (wStart != 1)
                            {
                                wStart = Wave.GetSample("Drums", "035 Acoustic Kick");
                                waveFileName = "035 Acoustic Kick";
                            }
                        }
                        // Bank and file name go into slot 1 and into both name tables, so the
                        // display and later saves use the same sample.
                        Wave.Bank[1,t] = "Drums";
                        Wave.Wavefile[1,t] = waveFileName;
                        midi.SoundName[t] = waveFileName;
                        WaveName[t, 1] = waveFileName;
                        ResetEffecte(t);
                        break;
                    }
                    i++;
                }
            }

            Running = 0;
            RunAll = 0;
            Track = Von;
            // Playback flags are cleared and the view moves to Von before the test tone and
            // redraw.
            NeuerTrack(Track);

            if (midi.Copyright.Length > 0)
            {
                Copyright = midi.Copyright;
                txAutor.Text = Copyright;
                txAutor.UpdateLayout();
            }

            Freq[1] = 440;
            Amplitude = AmplitudenEinstellung;
            makeKlang(Von, 440, 1000, 1);
            // Copies the 1001 test-tone samples into the oscilloscope buffer from index 500 on.
            if (Wellenform[Track, 1] > 0)
            {
                i = 0;
                while (i <= 1000)
                {
                    oszillator[500 + i] = mono[i];
                    i++;
                }
            }
            SetzeEinstellungen(1);
            ZeichneOsz();
            Adsr.Zeichne(canvasADSR, Von, 1);
        }

        /// <summary>
        /// Saves the current track's sound, with the preset box text as the suggested name.
        /// </summary>
        private void bSavePreset_Click(object sender, RoutedEventArgs e)
        {
            SavePresetDlg(txPreset.Text);
        }

        /// <summary>
        /// Asks where to save the current track's sound, starting in Documents\Keyboard\Presets.
        /// The folder is created first so that the dialog can open there. Cancel returns without
        /// writing. Any exception is caught and ends the save silently.
        /// </summary>
        private void SavePresetDlg(string Vorschlag)
        {
            try
            {
                if (txPreset.Text.Length == 0) txPreset.Text = Vorschlag;
                string filename = Vorschlag;

                String foldername = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Presets";
                if (!Directory.Exists(foldername)) Directory.CreateDirectory(foldername);

                string Pfad = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Presets\\" + filename + ".set";

                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Presets\\";
                saveFileDialog.Filter = "Presets (*.set) |*.set";
                saveFileDialog.FileName = filename;
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                    return;
                if (saveFileDialog.FileName.Length > 0)
                {
                    Pfad = saveFileDialog.FileName;

                    p = 0;
                    string zeile = saveFileDialog.FileName;
                    p = zeile.IndexOf('.');
                    zeile = zeile.Remove(p);
                    //sechsmal den ersten Backslash suchen und abschneiden
                    for (int i = 1; i <= 6; i++)
                    {
                        p = zeile.IndexOf('\\');
                        zeile = zeile.Substring(p + 1);
                    }
                    SavePreset(Pfad);
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the sound of the track in Track as one SaveSound block. StreamWriter replaces an
        /// existing file. Errors inside SaveSound are swallowed there, so a failed block can leave
        /// a short file.
        /// </summary>
        private void SavePreset(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            SaveSound(sw, Track);
            sw.Close();
        }



        /// <summary>
        /// An empty project name becomes "DemoProjekt" before the save dialog opens.
        /// </summary>
        private void bSaveProject_Click(object sender, RoutedEventArgs e)
        {
            if (txProject.Text.Length == 0)
                txProject.Text = "DemoProjekt";
            string p = txProject.Text;
            SaveProjektDaten(p);
        }

        /// <summary>
        /// Creates Documents\Keyboard\Projects if needed, asks for a .pro path and writes the
        /// project. Cancel or an empty name writes nothing.
        /// </summary>
        private void SaveProjektDaten(string filename)
        {
            String foldername = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Projects";
            if (!Directory.Exists(foldername)) Directory.CreateDirectory(foldername);

            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Projects\\";
            saveFileDialog.Filter = "Projects (*.pro) |*.pro";
            saveFileDialog.FileName = filename;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;
            if (saveFileDialog.FileName.Length > 0)
            {
                filename = saveFileDialog.FileName;
                SaveProjekt(filename);
            }
        }

        /// <summary>
        /// A right click on the save-wave button plays an existing wave file instead of rendering
        /// one. The chosen name without ".wav" goes into the project box, so "take.wav" shows as
        /// "take".
        /// </summary>
        private void bSaveWave_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog waveDialog = new System.Windows.Forms.OpenFileDialog();
            waveDialog.Filter = "Wave (*.wav)|*.wav";
            waveDialog.Title = "Wavefile laden";

            String ordner = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Out\\";
            waveDialog.InitialDirectory = ordner;
            int p2 = 0;
            string name = "";

            waveDialog.ShowDialog();
            if (waveDialog.FileName.Length > 0)
            {
                name = waveDialog.SafeFileName;
                p2 = name.LastIndexOf('.');
                if (p2 > 1) txProject.Text = name.Remove(p2, 4);
                // The chosen file is played, whatever folder it is in.
                ordner = waveDialog.FileName;
            }
            else
                return;
            PlayWave(ordner);
        }
        /// <summary>
        /// Stops the shared static player before pointing it at the new file. Any error on stop or
        /// play is ignored.
        /// </summary>
        static private void PlayWave(string Filepath)
        { 
            try
            {
                myPlayer.Stop();
            }
            catch { }
            try
            {
                myPlayer.SoundLocation = Filepath;
                myPlayer.Play();
            }
            catch { }
        }

        /// <summary>
        /// In demo mode the Demo dialog must be confirmed first. If Frei is 0, or the dialog's OK
        /// is not 1, nothing is saved. The project name is preferred over the MIDI name, and "Demo"
        /// is the last fallback.
        /// </summary>
        private void bSaveWave_Click(object sender, RoutedEventArgs e)
        {
            if (Demo == 1)
            {
                Demo d = new Demo();
                d.Visibility = System.Windows.Visibility.Visible;
                d.ShowDialog();
                if (Frei == 0) return;
                if (d.OK == 1) Demo = 0;
                else return;
            }
            if (txMIDI.Text.Length == 0) txMIDI.Text = "Demo";
            string filename = txMIDI.Text;
            if (txProject.Text.Length > 0)
                filename = txProject.Text;
            // A playing song shares the render buffers, so it is stopped first.
            StopMelody();
            SaveWaveClick(filename);
        }

        /// <summary>
        /// Does nothing while Running is 1. Otherwise it asks for a path under
        /// Documents\Keyboard\Out and sets Running to 1, so a second request is refused. It then
        /// starts SaveWaveFile on its own thread, with the target in SaveWaveFileName.
        /// </summary>
        public static void SaveWaveClick(string filename)
        {
            if (Running == 1) return;
            String foldername = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Out";
            if (!Directory.Exists(foldername)) Directory.CreateDirectory(foldername);

            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Out\\";
            saveFileDialog.Filter = "Wave (*.wav)|*.wav";
            saveFileDialog.FileName = filename;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;
            if (saveFileDialog.FileName.Length > 0)
            {
                filename = saveFileDialog.FileName;
                Running = 1;
                SpeicherTrack = 0;
                SaveWaveFileName = filename;
                SaveWave = new Thread(SaveWaveFile);
                SaveWave.Start();
            }
            // The Speichern dialog is modal, so the rendered file plays only after the dialog
            // closes.
            Speichern speicher = new Speichern();

            speicher.Visibility = System.Windows.Visibility.Visible;
            speicher.ShowDialog();
            PlayWave(SaveWaveFileName);
        }

        /// <summary>
        /// KeyTimer is stopped while makeStream runs and started again afterwards. The playback
        /// flags are cleared, MelodyReady is set to 1 and SpeicherTrack is set to 17.
        /// </summary>
        private static void Speichern()
        {
            KeyTimer.Stop();
            makeStream();
            RunAll = 0;
            Running = 0;
            MelodyReady = 1;
            SpeicherTrack = 17;
            KeyTimer.Start();
        }

        /// <summary>
        /// Stops sound and playback, then opens a project from Documents\Keyboard\Projects. Running
        /// and RunAll are cleared even when the dialog is cancelled.
        /// </summary>
        private void LadeProjekt()
        {

            StopSynth();
            StopMelody();
            System.Windows.Forms.OpenFileDialog projektDialog = new System.Windows.Forms.OpenFileDialog();

            projektDialog.Filter = "Projekt (*.pro)|*.pro";
            projektDialog.Title = "Projekt laden";
            String ordner = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Projects\\";
            projektDialog.InitialDirectory = ordner;
            int p2 = 0;
            string name = "";

            projektDialog.ShowDialog();
            if (projektDialog.FileName.Length > 0)
            {
                name = projektDialog.SafeFileName;
                // Only a dot after index 1 updates the project box: "song.pro" gives "song", while
                // "a.pro" leaves the box unchanged.
                p2 = name.LastIndexOf('.');
                if (p2 > 1)
                    txProject.Text = name.Remove(p2, 4);
                Song = txProject.Text;
                ordner += projektDialog.SafeFileName;
                // The wave sample of the current track is reset before the load replaces the
                // tracks.
                WaveSample[Track] = 0;
                LoadProjekt(projektDialog.FileName);
                Oberton = 1;
                txOberton.Text = "1";
            }
            Running = 0;
            RunAll = 0;
        }

        /// <summary>
        /// Writes the header, one sound block per used track and, for format 2, the events. Any
        /// error stops the save and is shown in a message box.
        /// </summary>
        private void SaveProjekt(string filename)
        {
            try
            {
                String foldername = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Projects";
                if (!Directory.Exists(foldername)) Directory.CreateDirectory(foldername);

                StreamWriter sw = new StreamWriter(filename);

                // Format 2, which also stores the events, is kept once chosen or forced by Demo 2.
                // Every other case writes format 1, which only names the MIDI file.
                if (FormatTyp == 2 || Demo == 2)
                    FormatTyp = 2;
                else
                    FormatTyp = 1;

                // Header order: format, MIDI name, track count, tempo, author. LoadProjekt reads
                // these same five lines in this order.
                sw.WriteLine(FormatTyp.ToString());
                sw.WriteLine(midi.MidiFileName);

                TesteTracks();
                // LoadProjekt reads this count to know how many sound blocks follow, so it must
                // match the SaveSound loop below; a count of 0 (no notes) stands for 16 blocks.
                sw.WriteLine(Bis);
                sw.WriteLine(Tempo);

                sw.WriteLine(txAutor.Text);

                for (int i = 1; i <= (Bis == 0 ? 16 : Bis); i++)
                    SaveSound(sw, i);

                // Format 2 stores ticks and the track count, then for each track ni, NumNotes and
                // TrackSound. After that come four lines per event: Event, DeltaZeit, Ton, Velo. A
                // track with 3 events takes 3 + 12 = 15 lines.
                if (FormatTyp == 2)
                {
                    sw.WriteLine(midi.Ticks);
                    sw.WriteLine(midi.Tracks);
                    for (int t = 1; t <= midi.Tracks; t++)
                    {
                        sw.WriteLine(midi.ni[t]);
                        sw.WriteLine(midi.NumNotes[t]);
                        sw.WriteLine(midi.TrackSound[t]);
                        for (int n = 1; n <= midi.ni[t]; n++)
                        {
                            sw.WriteLine(midi.Event[t, n]);
                            sw.WriteLine(midi.DeltaZeit[t, n]);
                            sw.WriteLine(midi.Ton[t, n]);
                            sw.WriteLine(midi.Velo[t, n]);
                        }
                    }
                }
                sw.Close();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Projekt speichern"); }
        }

        /// <summary>
        /// Reads a project written by SaveProjekt. Format 1 reopens the named MIDI file from
        /// Documents\Keyboard\Midi. Format 2 rebuilds the events from the file itself. Both then
        /// set up the input track, restore the sound names, redraw the view and start playback.
        /// </summary>
        private void LoadProjekt(string filename)
        {
            int i;
            String pfad;
            string zeile = "";
            int Trackzahl = 0;

            StreamReader sr = new StreamReader(filename);
            try
            {
                // This local FormatTyp hides the field, so loading a project does not change the
                // format the next save uses.
                int FormatTyp = Convert.ToInt32(sr.ReadLine());
                zeile = sr.ReadLine();
                // Cuts ".mid". For example, "song.mid" becomes "song"; "my.song", as SaveProjekt
                // writes it, and a name with ".mid" at index 0 or 1 are kept as they are.
                p = zeile.LastIndexOf(".mid");
                if (p > 1)
                    midi.MidiFileName = zeile.Remove(p, 4);
                else
                    midi.MidiFileName = zeile;

                zeile = sr.ReadLine();
                // A count that does not parse gives 0 and then 16, which matches SaveProjekt
                // writing 16 blocks for a Bis of 0.
                int.TryParse(zeile, out Trackzahl);
                if (Trackzahl == 0) Trackzahl = 16;
                Tempo = Convert.ToInt32(sr.ReadLine());
                txTempo.Text = Tempo.ToString();
                midi.Tempo = Tempo;
                Copyright = sr.ReadLine();
                txAutor.Text = Copyright;
                for (i = 1; i <= Trackzahl; i++)
                    LoadSound(sr, i);

                // Tracks past the stored count are reset, so no sound from the previous project
                // stays on them.
                for (i = Trackzahl + 1; i <= 16; i++)
                    ResetTrack(i);

                if (FormatTyp == 1)
                {
                    pfad = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Midi\\" + midi.MidiFileName + ".mid";
                    midi.OpenMidi(pfad);

                    Ticks = midi.Ticks;
                    if (Ticks < 50) Ticks = 180;
                    if (Ticks > 400) Ticks = 180;

                    TesteTracks();
                    // In format 1 the input track is 0. It is reset, given the P000 preset and
                    // named "Keyboard" before makePiano runs.
                    midi.InpTrack = 0;
                    midi.ResetMidiTrack(midi.InpTrack);
                    pfad = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\QuasaNo\\Keyboard\\Presets\\" + "P000.set";
                    Track = midi.InpTrack;
                    LoadSetting(pfad);
                    midi.SoundName[Track] = Soundname[Track] = "Keyboard";
                    makePiano();
                    midi.Tempo = Tempo;
                    Track = Von;
                }
                else
                {
                    // The MIDI data is cleared first so that no events from the old song remain
                    // past the tracks read here.
                    midi.ResetMidi();
                    midi.Ticks = Convert.ToInt32(sr.ReadLine());
                    midi.Tracks = Convert.ToInt32(sr.ReadLine());
                    for (Track = 1; Track <= midi.Tracks; Track++)
                    {
                        midi.ni[Track] = Convert.ToInt32(sr.ReadLine());
                        midi.NumNotes[Track] = Convert.ToInt32(sr.ReadLine());
                        midi.TrackSound[Track] = Convert.ToInt32(sr.ReadLine());
                        for (int n = 1; n <= midi.ni[Track]; n++)
                        {
                            midi.Event[Track, n] = Convert.ToInt32(sr.ReadLine());
                            midi.DeltaZeit[Track, n] = Convert.ToInt32(sr.ReadLine());
                            midi.Ton[Track, n] = Convert.ToInt32(sr.ReadLine());
                            // The channel is not stored in the project, so each event's channel is set
                            // from its track number: track 1..16 gives channel 0..15.
                            midi.TonKanal[Track, n] = Track - 1;
                            midi.Velo[Track, n] = Convert.ToInt32(sr.ReadLine());
                        }
                        // BestimmeStartDauerAll is called after each track's events have been
                        // read.
                        midi.BestimmeStartDauerAll();
                    }

                    Ticks = midi.Ticks;
                    if (Ticks < 50) Ticks = 180;
                    if (Ticks > 400) Ticks = 180;

                    TesteTracks();
                    // The input track follows the last used track as in LoadMidi, and its old
                    // notes are kept if it already has some.
                    if (Bis <= 15)
                        midi.InpTrack = Bis + 1;
                    else
                        midi.InpTrack = 16;

                    if (midi.NumNotes[midi.InpTrack] == 0) midi.ResetMidiTrack(midi.InpTrack);
                    pfad = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\QuasaNo\\Keyboard\\Presets\\" + "P000.set";
                    Track = midi.InpTrack;
                    LoadSetting(pfad);
                    midi.Tempo = Tempo;
                }
                sr.Close();
            }
            catch (Exception ex)
            {
                // A line that does not convert ends the load here, with the reader closed.
                sr.Close();
                MessageBox.Show(ex.Message, "Projekt laden");
                return;
            }

            // A track without notes loses its name unless it is named "Keyboard". Every other
            // track shows the name loaded by LoadSound.
            for (i = 1; i <= 16; i++)
                if (midi.NumNotes[i] < 1 && midi.SoundName[i] != "Keyboard")
                    midi.SoundName[i] = "";
                else
                    midi.SoundName[i] = Soundname[i];

            // The view moves to the first used track. CalLFO runs before LFO1 is drawn, and
            // playback starts once all settings are applied.
            TesteTracks();
            Trackwahl = Track = Von;
            txTitel.Text = midi.SoundName[Track];
            txMIDI.Text = midi.MidiFileName;
            Freq[1] = 440;
            Amplitude = AmplitudenEinstellung;
            Adsr.Zeichne(canvasADSR, Track, 1);
            LFO1.CalLFO(Track);
            LFO1.Zeichne(canvasLFO1, Track);
            LFO2.Zeichne(canvasLFO2, Track);
            LFO3.Zeichne(canvasLFO3, Track);
            SetzeEinstellungen(1);
            StartMelody();
        }

        // Track als Formel-Sound abspeichern
        private void SaveSound(StreamWriter sw, int t)
        {
            try
            {
                int i, o;
                int FormatTyp = 2;
                // Format 3 is used when operator 1 has one of the waveforms 501, 502, 505, 520 or
                // 406; it adds that waveform's wavetables after the effects.
                if (Wellenform[t, 1] == 501 || Wellenform[t, 1] == 502 || Wellenform[t, 1] == 505 || Wellenform[t, 1] == 520 || Wellenform[t, 1] == 406)
                    FormatTyp = 3;

                sw.WriteLine(FormatTyp.ToString());
                sw.WriteLine(SoundNummer[t].ToString());
                sw.WriteLine(Soundname[t]);
                sw.WriteLine(Copyright);
                // Nine wave names and nine banks, indices 0..8, follow the header lines.
                for (o = 0; o <= 8; o++)
                    sw.WriteLine(WaveName[t, o]);
                for (o = 0; o <= 8; o++)
                    sw.WriteLine(Bank[t, o]);

                LFO1.Save(sw, t);
                LFO2.Save(sw, t);
                LFO3.Save(sw, t);

                // Each of the 17 operators 0..16 writes 46 lines: 21 single values, 21 Sym points,
                // FM3, Tune and two Platzhalter values. That makes 782 lines in all.
                for (i = 0; i <= 16; i++)
                {
                    sw.WriteLine(Wellenform[t, i]);
                    sw.WriteLine(Relativ[t, i]);
                    sw.WriteLine(Vol[t, i]);
                    sw.WriteLine(FM[t, i]);
                    sw.WriteLine(AM[t, i]);
                    sw.WriteLine(Pan[t, i]);
                    sw.WriteLine(SymMod[t, i]);
                    sw.WriteLine(FM1[t, i]);
                    sw.WriteLine(FM2[t, i]);
                    sw.WriteLine(Schwebung[t, i]);
                    sw.WriteLine(Pitch[t, i]);
                    sw.WriteLine(PM[t, i]);
                    sw.WriteLine(Adsr.ADSRTyp[t, i]);
                    sw.WriteLine(Adsr.Attack[t, i]);
                    sw.WriteLine(Adsr.Level[t, i]);
                    sw.WriteLine(Adsr.Decay[t, i]);
                    sw.WriteLine(Adsr.Sustain[t, i]);
                    sw.WriteLine(Adsr.Release[t, i]);
                    sw.WriteLine(Adsr.After[t, i]);
                    sw.WriteLine(Adsr.Hold[t, i]);
                    sw.WriteLine(Adsr.hatSym[t, i]);
                    for (o = 0; o <= 20; o++)
                        sw.WriteLine(Adsr.Sym[t, o, i]);
                    sw.WriteLine(FM3[t, i]);
                    sw.WriteLine(Tune[t, i]);
                    for (o = 0; o <= 1; o++)
                        sw.WriteLine(Platzhalter[t, i, o]);
                }
                SaveEffekte(sw, t);

                // Each wavetable is 402 lines. Waveforms 501 and 406 write 1 table, 502 writes 2,
                // 505 writes 5 and 520 writes 20, which is 8040 lines.
                if (FormatTyp == 3)
                {
                    if (Wellenform[t, 1] == 501 || Wellenform[t, 1] == 406)
                    {
                        for (i = 0; i < 402; i++)
                            sw.WriteLine((double)Wavetable[t, 1, i]);
                    }
                    if (Wellenform[t, 1] == 502)
                    {
                        for (i = 0; i < 402; i++)
                            sw.WriteLine(Wavetable[t, 1, i]);
                        for (i = 0; i < 402; i++)
                            sw.WriteLine(Wavetable[t, 2, i]);
                    }
                    if (Wellenform[t, 1] == 505)
                    {
                        for (int p2 = 1; p2 <= 5; p2++)
                            for (i = 0; i < 402; i++)
                                sw.WriteLine(Wavetable[t, p2, i]);
                    }
                    if (Wellenform[t, 1] == 520)
                    {
                        for (int p3 = 1; p3 <= 20; p3++)
                            for (i = 0; i < 402; i++)
                                sw.WriteLine(Wavetable[t, p3, i]);
                    }
                }
            }
            catch { }
        }
    }
}
