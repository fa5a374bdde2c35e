/*
 * Implements track-level actions for the synthesizer window: copying a track, rendering a track's
 * notes into a wave file, choosing an instrument preset, drawing envelope and alpha curves with
 * the mouse, and building waveforms and FM operator chains. All of it works on shared static state
 * (midi, Adsr, Track, Oberton, the Output and output sample rows, and per-curve last-index arrays)
 * rather than on parameters alone, so the current Track and Oberton decide which slot every call
 * reads and writes. The mouse handlers rely on the stored last index to join successive pointer
 * positions with straight lines and then recalculate and redraw. makeFM has to fill operator rows
 * from 4 down to 1, because each row can read the row numbered one above it.
 */
namespace Synth
{
    using Microsoft.Win32;
    using Microsoft.DirectX.DirectSound;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;

    public partial class Window1 : System.Windows.Window
    {
        /// <summary>
        /// Shows the copy-track dialog filled with the note count and instrument name of slots 1 to
        /// 16. When the dialog closes, it either duplicates the range or copies a single track, and
        /// it reloads the file after a single-track copy so the window shows the result. Any
        /// exception ends the method without a message.
        /// </summary>
        private void CopyTrack()
        {
            try
            {
                CopyTrack dlg = new CopyTrack();
                int index = 1;
                // Slots are 1-based here, so index 0 of the dialog arrays is never filled.
                while (index <= 16)
                {
                    dlg.Num[index] = midi.NumNotes[index];
                    dlg.Instrument[index] = midi.GetInstrument(midi.TrackSound[index]);
                    index++;
                }
                dlg.Visibility = Visibility.Visible;
                dlg.Quelle = Track;
                // The dialog only offers slots up to 16, so a Bis above that is lowered to 16
                // before it becomes the preselected target.
                int target = Bis;
                if (target > 16)
                {
                    target = 16;
                }
                dlg.Ziel = target;
                dlg.ShowDialog();
                if (dlg.CopyAll == 1)
                {
                    midi.SaveMidiDoppel();
                    // The range Von..Bis holds Bis-Von+1 tracks, and Bis moves forward by that
                    // same count. For example, Von=1 and Bis=4 give 4+4-1+1 = 8.
                    Bis = ((Bis + Bis) - Von) + 1;
                }
                else if (dlg.OK == 1)
                {
                    // A single-track copy also passes the octave shift and chord setting chosen in
                    // the dialog. It is saved and then reloaded from midi.MidiPath, so the rest of
                    // the window is rebuilt from the file.
                    midi.CopyTrack(dlg.Quelle, dlg.Ziel, dlg.Oktave, dlg.Akkord);
                    midi.SaveMidiDlg();
                    this.LoadMidifile(midi.MidiPath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks for a .wav name in the user's Documents\Keyboard\Out folder, creating the folder
        /// first if needed, then renders the track chosen in Trackwahl into that file. Running is 1
        /// for the whole render and is reset to 0 afterwards, together with RunAll.
        /// </summary>
        private void SaveTracks()
        {
            try
            {
                // An empty title box is replaced with "Demo" so the save dialog always opens with
                // a proposed name.
                if (txMIDI.Text.Length == 0)
                {
                    txMIDI.Text = "Demo";
                }
                string sString = txMIDI.Text;
                string sPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Out";
                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }
                System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Out\",
                    Filter = "Wave (*.wav)|*.wav",
                    FileName = sString
                };
                // A cancelled dialog or an empty name skips rendering entirely, so Running stays
                // as it was.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && dialog.FileName.Length > 0)
                {
                    sString = dialog.FileName;
                    Running = 1;
                    SaveWaveFileName = sString;
                    this.makeTrack(SaveWaveFileName, Trackwahl);
                    RunAll = 0;
                    Running = 0;
                }
            }
            catch
            {
            }
        }

        private void bSaveTrack_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Renders every note of Track into one wave file. Any exception ends it with its message,
        /// and no file is written unless WaveSave is reached.
        /// </summary>
        private void makeTrack(string SaveFileName, int Track)
        {
            try
            {
                // A track with no ticks renders nothing and writes no file.
                int numTicks = midi.NumTicks[Track];
                if (numTicks != 0)
                {
                    // beatLength is in milliseconds per beat. For example, Tempo 120 gives
                    // 60000/120 = 500 ms, and with SamplesSecond 44100 this gives 500*44100/1000 =
                    // 22050 samples for each unit of midi.Start.
                    double beatLength = 60000.0 / ((double) Tempo);
                    double samplesPerTick = beatLength * SamplesSecond;
                    samplesPerTick /= 1000.0;
                    int offset = 0;
                    long position = 1L;
                    // Scans events 1 to 199 of Trackwahl for the first 0x90 (MIDI note-on status).
                    // If none is found, position ends at 200.
                    do
                    {
                        if (midi.Event[Trackwahl, position] == 0x90)
                        {
                            break;
                        }
                        position += 1L;
                    }
                    while (position < 200L);
                    if (midi.Ticks > 0)
                    {
                        for (int i = 1; i <= position; i++)
                        {
                            offset += midi.DeltaZeit[Trackwahl, i];
                        }
                    }
                    MaxPos = 0L;
                    int halfSize;
                    short[] samples;
                    // Tries to allocate a buffer of about 100 MB. If that fails, for example with
                    // an out-of-memory error, it falls back to 13,000,002 samples, which shortens
                    // the longest track that can be rendered.
                    try
                    {
                        halfSize = 25000000;
                        samples = new short[50000002];
                    }
                    catch
                    {
                        halfSize = 6500000;
                        samples = new short[13000002];
                    }
                    position = 0L;
                    long total = halfSize * 2;
                    while (position < total)
                    {
                        samples[position] = 0;
                        position += 1L;
                    }
                    long start = 0L;
                    long length = 0L;
                    // With no notes the method returns before WaveSave, so no file is created.
                    if (midi.NumNotes[Track] == 0)
                    {
                        return;
                    }
                    int noteCount = midi.ni[Track];
                    for (int j = 1; j <= noteCount; j++)
                    {
                        // Only note-on events with a nonzero velocity produce sound. A note-on
                        // with velocity 0 is the usual MIDI form of a note-off.
                        if ((midi.Event[Track, j] == 0x90) && (midi.Velo[Track, j] != 0))
                        {
                            Freq[1] = Note[midi.Ton[Track, j]];
                            // TonDauer is the note length in ms, and it is never shorter than half
                            // of Adsr.After for overtone 1. For example, a Dauer of 0.5 at 500 ms
                            // per beat gives 250 ms, unless After[Track,1] is above 500.
                            TonDauer = beatLength * midi.Dauer[Track, j];
                            if (TonDauer < (Adsr.After[Track, 1] / 2))
                            {
                                TonDauer = Adsr.After[Track, 1] / 2;
                            }
                            // Velocity 127 maps to 1.0 and 64 maps to about 0.504.
                            Velocity = ((double) midi.Velo[Track, j]) / 127.0;
                            Klang.makeMelodyKlang(Track, Note[midi.Ton[Track, j]], TonDauer, Velocity);
                            start = (long) (samplesPerTick * midi.Start[Track, j]);
                            // The length in samples comes from milliseconds: 250 ms at 44100 gives
                            // 44100*250/1000 = 11025 samples, all read from mono starting at index
                            // 0.
                            length = ((long) (SamplesSecond * TonDauer)) / 1000L;
                            // MaxPos moves to the end of a note when that note ends past the
                            // current MaxPos. MaxPos is the sample count passed to WaveSave.
                            if (start + length > MaxPos)
                            {
                                MaxPos = start + length;
                            }
                            for (long k = 0L; k < length; k++)
                            {
                                // Notes that overlap are mixed by adding them. The sum is cast
                                // back to short, so in C#'s default unchecked context a total
                                // beyond the short range wraps around instead of clipping. A note
                                // that runs past the end of the buffer throws, and the catch then
                                // shows the message with no file written.
                                samples[start + k] = (short) (samples[start + k] + ((short) mono[k]));
                            }
                        }
                    }
                    Waves.WaveSave(SaveFileName, MaxPos, samples);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stops a running melody first, then toggles the synth: it starts when Running is 0 and
        /// stops otherwise.
        /// </summary>
        private void btStartTrack_Click(object sender, RoutedEventArgs e)
        {
            if (RunAll == 1)
            {
                StopMelody();
            }
            if (Running == 0)
            {
                this.StartSynth();
            }
            else
            {
                this.StopSynth();
            }
        }

        /// <summary>
        /// Edits one envelope curve while the left button is held. The pointer is mapped to one of
        /// the grid points 0 to 20 and to a level between bottom (0) and top (1), and all points
        /// between the last visited index and this one are set on a straight line, so a fast drag
        /// leaves no gaps.
        /// </summary>
        public static void MouseWeg(Canvas canvas, int t, int n, object sender, MouseEventArgs e)
        {
            System.Windows.Point position = e.GetPosition(canvas);
            Breite = canvas.ActualWidth;
            Hohe = canvas.ActualHeight;
            int index = 0;
            // Adding width/40, which is half of one grid cell, rounds to the nearest point. For
            // example, on a 400-pixel canvas x=0 maps to 20*10/400 = 0.5, which gives index 0, and
            // x=390 maps to index 20.
            int margin = (int) (Breite / 40.0);
            index = (int) ((20.0 * (position.X + margin)) / Breite);
            double level = 0.0;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                level = (Hohe - position.Y) / Hohe;
                // A negative stored index is treated as point 0, so the first stroke starts its
                // line from the left edge.
                if (AlterIndex[t, n] < 0)
                {
                    AlterIndex[t, n] = 0;
                }
                if (AlterIndex[t, n] < index)
                {
                    // Linear fill from the stored point to the new one. For example, with Sym 0.2
                    // at index 3, a new index of 5 and a level of 0.6, the slope is 0.2 and points
                    // 3, 4 and 5 become 0.2, 0.4 and 0.6. The start point keeps its value because
                    // its offset is 0.
                    double slope = (level - Adsr.Sym[t, AlterIndex[t, n], n]) / ((double) (index - AlterIndex[t, n]));
                    for (int i = AlterIndex[t, n]; i <= index; i++)
                    {
                        Adsr.Sym[t, i, n] = Adsr.Sym[t, AlterIndex[t, n], n] + (slope * (i - AlterIndex[t, n]));
                    }
                }
                if (AlterIndex[t, n] > index)
                {
                    // Same line fill when moving left: both the denominator and the offsets are
                    // negative, so the slope comes out the same.
                    double slope = (level - Adsr.Sym[t, AlterIndex[t, n], n]) / ((double) (index - AlterIndex[t, n]));
                    for (int j = AlterIndex[t, n]; j >= index; j--)
                    {
                        Adsr.Sym[t, j, n] = Adsr.Sym[t, AlterIndex[t, n], n] + (slope * (j - AlterIndex[t, n]));
                    }
                }
                if (AlterIndex[t, n] == index)
                {
                    Adsr.Sym[t, index, n] = level;
                }
                Adsr.hatSym[t, n] = 1;
                Adsr.CalSym(t, n);
                // Changing the curve for n == 0 also recalculates overtones 1 to 16, so that each
                // overtone's hatSym flag is set and its data is rebuilt after the edit.
                if (n == 0)
                {
                    int overtone = 1;
                    do
                    {
                        Adsr.hatSym[t, overtone] = 1;
                        Adsr.CalSym(t, overtone);
                        overtone++;
                    }
                    while (overtone <= 16);
                }
                Adsr.Zeichne(canvas, t, n);
                // The current index becomes the start of the next segment. That start is shared by
                // MouseLinie and MouseWeg for the same t and n.
                AlterIndex[t, n] = index;
            }
        }

        /// <summary>
        /// Runs the same interpolate, recalculate and redraw steps as MouseWeg. The ADSR canvas
        /// calls it on left button down and MouseWeg on mouse move, so a click joins the clicked
        /// point to the last point drawn.
        /// </summary>
        public static void MouseLinie(Canvas canvas, int t, int n, object sender, MouseEventArgs e)
        {
            System.Windows.Point position = e.GetPosition(canvas);
            Breite = canvas.ActualWidth;
            Hohe = canvas.ActualHeight;
            int index = 0;
            int margin = (int) (Breite / 40.0);
            index = (int) ((20.0 * (position.X + margin)) / Breite);
            double level = 0.0;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                level = (Hohe - position.Y) / Hohe;
                if (AlterIndex[t, n] < 0)
                {
                    AlterIndex[t, n] = 0;
                }
                if (AlterIndex[t, n] < index)
                {
                    double slope = (level - Adsr.Sym[t, AlterIndex[t, n], n]) / ((double) (index - AlterIndex[t, n]));
                    for (int i = AlterIndex[t, n]; i <= index; i++)
                    {
                        Adsr.Sym[t, i, n] = Adsr.Sym[t, AlterIndex[t, n], n] + (slope * (i - AlterIndex[t, n]));
                    }
                }
                if (AlterIndex[t, n] > index)
                {
                    double slope = (level - Adsr.Sym[t, AlterIndex[t, n], n]) / ((double) (index - AlterIndex[t, n]));
                    for (int j = AlterIndex[t, n]; j >= index; j--)
                    {
                        Adsr.Sym[t, j, n] = Adsr.Sym[t, AlterIndex[t, n], n] + (slope * (j - AlterIndex[t, n]));
                    }
                }
                if (AlterIndex[t, n] == index)
                {
                    Adsr.Sym[t, index, n] = level;
                }
                Adsr.hatSym[t, n] = 1;
                Adsr.CalSym(t, n);
                if (n == 0)
                {
                    int overtone = 1;
                    do
                    {
                        Adsr.hatSym[t, overtone] = 1;
                        Adsr.CalSym(t, overtone);
                        overtone++;
                    }
                    while (overtone <= 16);
                }
                Adsr.Zeichne(canvas, t, n);
                AlterIndex[t, n] = index;
            }
        }

        private void bHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help address with the shell's default handler.
            Process.Start("https://synth-help.example/");
        }

        /// <summary>
        /// A right click flattens all 21 points of the current overtone's curve to 0, then
        /// recalculates and redraws it.
        /// </summary>
        private void canvasADSR_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int overtone = Oberton;
            for (int i = 0; i <= 20; i++)
            {
                Adsr.Sym[Track, i, overtone] = 0.0;
            }
            Adsr.CalSym(Track, Oberton);
            Adsr.Zeichne(this.canvasADSR, Track, Oberton);
        }

        private void canvasADSR_MouseMove(object sender, MouseEventArgs e)
        {
            MouseWeg(this.canvasADSR, Track, Oberton, sender, e);
        }

        private void canvasADSR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseLinie(this.canvasADSR, Track, Oberton, sender, e);
        }

        private void canvasOsz_MouseMove(object sender, MouseEventArgs e)
        {
        }

        public void SelectSound()
        {
            int selected;
            // Lists the 128 instrument names (0 to 127) in a modal picker. A negative Sound means
            // nothing was chosen, and in that case nothing changes.
            SoundNummer dlg = new SoundNummer {
                Visibility = Visibility.Visible,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            int index = 0;
            do
            {
                dlg.Instrument[index] = midi.Instrument[index];
                index++;
            }
            while (index <= 127);
            dlg.ShowDialog();
            int sound = dlg.Sound;
            if (sound >= 0)
            {
                selected = SoundNummer[Track] = dlg.Sound;
                midi.TrackSound[Track] = SoundNummer[Track];
                txTitel.Text = midi.Instrument[SoundNummer[Track]];
                // Presets are read from the install folder, or from
                // Documents\Keyboard\Presets\MIDI2\ when that folder does not exist.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\QuasaNo\Keyboard\Presets\";
                if (!Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Presets\MIDI2\";
                }
                string fileName = "";
                string presetName = "P000";
                index = selected;
                // The file name is the instrument number padded to three digits: 5 becomes P005,
                // 42 becomes P042 and 120 becomes P120.
                if (index < 10)
                {
                    presetName = "P00" + index.ToString();
                }
                if ((index >= 10) && (index <= 99))
                {
                    presetName = "P0" + index.ToString();
                }
                if (index >= 100)
                {
                    presetName = "P" + index.ToString();
                }
                fileName = path + presetName + ".set";
                // The track is reset before the preset loads, so settings the preset file leaves
                // out do not carry over from the previous sound.
                ResetTrack(Track);
                LoadSet(fileName);
                // The chosen number is assigned again after LoadSet, so SoundNummer and TrackSound
                // both end up holding it whatever the loaded set contains.
                SoundNummer[Track] = selected;
                midi.TrackSound[Track] = SoundNummer[Track];
                this.bSound.Content = "Sound Wahl";
                this.bSound.UpdateLayout();
                txTitel.Text = midi.Instrument[SoundNummer[Track]];
                midi.SoundName[Track] = txTitel.Text;
                // Switches the display to overtone 1 and refreshes the controls from the newly
                // loaded settings.
                Oberton = 1;
                this.SetzeEinstellungen(1);
            }
        }

        /// <summary>
        /// Static variant of SelectSound. It returns -1 when nothing is chosen and otherwise
        /// returns the instrument number. It reads presets only from the install folder, does not
        /// reset the track first, and calls makePiano after loading.
        /// </summary>
        public static int SelectS()
        {
            int instrument;
            SoundNummer dlg = new SoundNummer {
                Visibility = Visibility.Visible,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            int index = 0;
            do
            {
                dlg.Instrument[index] = midi.Instrument[index];
                index++;
            }
            while (index <= 127);
            dlg.ShowDialog();
            int sound = dlg.Sound;
            if (sound < 0)
            {
                return -1;
            }
            instrument = SoundNummer[Track] = dlg.Sound;
            midi.TrackSound[Track] = SoundNummer[Track];
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\QuasaNo\Keyboard\Presets\";
            string fileName = "";
            string presetName = "P000";
            index = instrument;
            if (index < 10)
            {
                presetName = "P00" + index.ToString();
            }
            if ((index >= 10) && (index <= 99))
            {
                presetName = "P0" + index.ToString();
            }
            if (index >= 100)
            {
                presetName = "P" + index.ToString();
            }
            fileName = path + presetName + ".set";
            LoadSet(fileName);
            SoundNummer[Track] = instrument;
            midi.TrackSound[Track] = SoundNummer[Track];
            makePiano();
            return instrument;
        }

        /// <summary>
        /// Sets both tabs to white-on-black.
        /// </summary>
        private void ResetTabs()
        {
            this.tabSynth.Background = Brushes.Black;
            this.tabSynth.Foreground = Brushes.White;
            this.tabSynth.BorderBrush = Brushes.White;
            this.tabSeq.Background = Brushes.Black;
            this.tabSeq.Foreground = Brushes.White;
            this.tabSeq.BorderBrush = Brushes.White;
        }

        private void tabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Tabeinstellung = this.tabControl.SelectedIndex;
            // Tab index 2 opens the help address and then selects the synth tab again, so that tab
            // never stays selected.
            if (Tabeinstellung == 2)
            {
                Process.Start("https://synth-help.example/");
                Selector.SetIsSelected(this.tabSynth, true);
            }
            if (Tabeinstellung == 3)
            {
                // Ends the whole process with exit code 0 as soon as tab index 3 is selected.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Edits the alpha curve of track t and operator n using the same 0 to 20 grid mapping as
        /// MouseWeg. Unlike MouseWeg, it ignores positions outside the grid and clamps the level to
        /// 0 to 1, then recalculates through CalAlpha.
        /// </summary>
        public static void MouseAlpha(Canvas canvas, int t, int n, object sender, MouseEventArgs e)
        {
            int margin;
            System.Windows.Point position = e.GetPosition(canvas);
            double actualWidth = canvas.ActualWidth;
            double actualHeight = canvas.ActualHeight;
            double r = 0.0;
            int index = 0;
            margin = (int) (actualWidth / 40.0);
            index = (int) ((20.0 * (position.X + margin)) / actualWidth);
            double slope = 0.0;
            if (e.LeftButton == MouseButtonState.Pressed && index>=0 && index<=20)
            {
                r = (actualHeight - position.Y) / actualHeight;
                if (r > 1.0)
                {
                    r = 1.0;
                }
                if (r < 0.0)
                {
                    r = 0.0;
                }
                // The new point is written before the line fill. When the index has not changed,
                // this is the only write.
                Alpha[t, n, index] = r;
                if (AlphaIndex[t, n] < index)
                {
                    // Linear fill from the last alpha point to the new one. For example, 0.0 at
                    // index 2 and 0.9 at index 5 give 0.0, 0.3, 0.6 and 0.9.
                    slope = (r - Alpha[t, n, AlphaIndex[t, n]]) / ((double) (index - AlphaIndex[t, n]));
                    for (int i = AlphaIndex[t, n]; i <= index; i++)
                    {
                        Alpha[t, n, i] = Alpha[t, n, AlphaIndex[t, n]] + (slope * (i - AlphaIndex[t, n]));
                    }
                }
                if (AlphaIndex[t, n] > index)
                {
                    slope = (r - Alpha[t, n, AlphaIndex[t, n]]) / ((double) (index - AlphaIndex[t, n]));
                    for (int j = AlphaIndex[t, n]; j >= index; j--)
                    {
                        Alpha[t, n, j] = Alpha[t, n, AlphaIndex[t, n]] + (slope * (j - AlphaIndex[t, n]));
                    }
                }
                AlphaIndex[t, n] = index;
                CalAlpha(t, n);
            }
        }

        private void bRSave_Click(object sender, RoutedEventArgs e)
        {
            this.SavePresetDlg(this.txPreset.Text);
        }

        private void bRTrack_Click(object sender, RoutedEventArgs e)
        {
            if (Running == 0)
            {
                this.StartSynth();
            }
            else
            {
                this.StopSynth();
            }
        }

        /// <summary>
        /// Writes waveform shape Wf, scaled by amplitude a, into row mod of Output and returns the
        /// period length lange/n. Shapes 2 to 5 build one period and then copy it n more times. The
        /// row must therefore hold at least (n+1)*period+1 entries, because the last copy starts at
        /// n*period.
        /// </summary>
        public static int GraphWelle(int Wf, int n, double Sym, int lange, int mod, double a)
        {
            // width is the share of each period taken by the first half of the shape, and it is
            // never below 0.05. For example, with Sym 0.5, lange 1000 and n 2, width is 0.5,
            // period is 500, half is 125 and rest is 375.
            double width = 1.0 - Sym;
            double step = (P2 * Relativ[Track, n]) / ((double) lange);
            if (width < 0.05)
            {
                width = 0.05;
            }
            int halfSamples = (int) (((width * lange) / 2.0) / ((double) n));
            double half = ((width * lange) / 2.0) / ((double) n);
            int period = lange / n;
            double rest = period - half;
            int i;
            switch (Wf)
            {
                // Shape 1 is a sine across all lange samples whose step depends on Relativ for the
                // current Track. It ignores width and does not repeat a period.
                case 1:
                    i = 0;
                    while (i < lange)
                    {
                        Output[mod, i] = a * Math.Sin(step * i);
                        i++;
                    }
                    break;

                // Shape 2 is a pulse: +a for the first half samples of each period and -a for the
                // rest. With the numbers above, that is 125 samples high and 375 low.
                case 2:
                    {
                        i = 0;
                        while (i <= period)
                        {
                            if (((double) i) < half)
                            {
                                Output[mod, i] = a;
                            }
                            else
                            {
                                Output[mod, i] = -a;
                            }
                            i++;
                        }
                        for (int j = 1; j <= n; j++)
                        {
                            i = 0;
                            while (i <= period)
                            {
                                Output[mod, (j * period) + i] = Output[mod, i];
                                i++;
                            }
                        }
                        break;
                    }
                // Shape 3 rises from -a to +a over half samples, then falls back to -a over rest
                // samples. At i = half it is 2-1 = 1, and at i = period it is 1-2 = -1, both times
                // a.
                case 3:
                    {
                        i = 0;
                        while (i <= period)
                        {
                            if (((double) i) < half)
                            {
                                Output[mod, i] = a * (((2.0 * i) / half) - 1.0);
                            }
                            else
                            {
                                Output[mod, i] = a * (1.0 - ((2.0 * (i - half)) / rest));
                            }
                            i++;
                        }
                        for (int j = 1; j <= n; j++)
                        {
                            i = 0;
                            while (i <= period)
                            {
                                Output[mod, (j * period) + i] = Output[mod, i];
                                i++;
                            }
                        }
                        break;
                    }
                // Shape 4 is a positive sine hump over halfSamples, followed by a negative hump
                // stretched over the remaining period-halfSamples. Sample halfSamples is written
                // by both loops, and the second loop's value, which is 0, is the one that stays.
                case 4:
                    {
                        double riseStep = Math.PI / ((double) halfSamples);
                        double fallStep = Math.PI / ((double) (period - halfSamples));
                        i = 0;
                        while (i <= halfSamples)
                        {
                            Output[mod, i] = a * Math.Sin(riseStep * i);
                            i++;
                        }
                        for (i = halfSamples; i <= period; i++)
                        {
                            Output[mod, i] = -a * Math.Sin(fallStep * (i - halfSamples));
                        }
                        for (int j = 1; j <= n; j++)
                        {
                            i = 0;
                            while (i <= period)
                            {
                                Output[mod, (j * period) + i] = Output[mod, i];
                                i++;
                            }
                        }
                        break;
                    }

                // Shape 5 uses two positive humps shifted down by 0.5 and doubled, so each one
                // runs from -a at its edges to +a at its peak.
                case 5:
                    {
                        double riseStep = Math.PI / ((double) halfSamples);
                        double fallStep = Math.PI / ((double) (period - halfSamples));
                        double amplitude = 2.0 * a;
                        for (i = 0; i <= halfSamples; i++)
                        {
                            Output[mod, i] = amplitude * (Math.Sin(riseStep * i) - 0.5);
                        }
                        for (i = halfSamples + 1; i <= period; i++)
                        {
                            Output[mod, i] = amplitude * ((Math.Sin(fallStep * (i - halfSamples)) - 0.5));
                        }
                        for (int j = 1; j <= n; j++)
                        {
                            i = 0;
                            while (i <= period)
                            {
                                Output[mod, (j * period) + i] = Output[mod, i];
                                i++;
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
            return lange / n;
        }

        /// <summary>
        /// Fills row n of output for samples 0 to lange inclusive (lange+1 values) with
        /// Klang.GetWave of shape Wf, scaled by a. The phase argument runs from 0 to
        /// Relativ[Track,n]. The return value is lange/n.
        /// </summary>
        public static int ModWelle(int Wf, int n, int lange, double a)
        {
            double step = Relativ[Track, n] / ((double) lange);
            for (int i = 0; i <= lange; i++)
            {
                output[n, i] = a * Klang.GetWave(Wf, step * i);
            }
            return lange / n;
        }

        /// <summary>
        /// Builds one buffer of FM synthesis for track t at curve position pos. Operators 4 to 1 go
        /// into rows 4 to 1 of output, and the carrier goes into row 5. Each operator's amplitude
        /// comes from alpha, and an amplitude of 0 or less fills its row with zeros so that the
        /// rows below read silence. Every loop covers 0 to lange inclusive.
        /// </summary>
        private static void makeFM(int t, int lange, int pos)
        {
            int i;
            // The same modulation depth scales every modulator input, both between operators and
            // into the carrier.
            double modIndex = P2 * Frei1[Track];
            double amp1 = alpha[t, 1, pos];
            double amp2 = alpha[t, 2, pos];
            double amp3 = alpha[t, 3, pos];
            double am = alpha[t, 4, pos];
            // Operator 4 is never modulated itself. It is either a ModWelle wave of shape FM3[t,4]
            // or silence.
            if (am > 0.0)
            {
                ModWelle(FM3[t, 4], 4, lange, am);
            }
            else
            {
                for (i = 0; i <= lange; i++)
                {
                    output[4, i] = 0.0;
                }
            }
            if (amp3 > 0.0)
            {
                // FM2[t,k] == 0 makes operator k a free-running ModWelle wave. Any other value
                // makes it a sine whose phase is modulated by row k+1. This is why rows are filled
                // from 4 down to 1.
                if (FM2[t, 3] == 0)
                {
                    ModWelle(FM3[t, 3], 3, lange, amp3);
                }
                else
                {
                    double step = (Relativ[t, 3] * P2) / ((double) lange);
                    for (i = 0; i <= lange; i++)
                    {
                        output[3, i] = amp3 * Math.Sin((step * i) + (modIndex * output[4, i]));
                    }
                }
            }
            else
            {
                for (i = 0; i <= lange; i++)
                {
                    output[3, i] = 0.0;
                }
            }
            if (amp2 > 0.0)
            {
                if (FM2[t, 2] == 0)
                {
                    ModWelle(FM3[t, 2], 2, lange, amp2);
                }
                else
                {
                    double step = (Relativ[t, 2] * P2) / ((double) lange);
                    for (i = 0; i <= lange; i++)
                    {
                        output[2, i] = amp2 * Math.Sin((step * i) + (modIndex * output[3, i]));
                    }
                }
            }
            else
            {
                for (i = 0; i <= lange; i++)
                {
                    output[2, i] = 0.0;
                }
            }
            if (amp1 > 0.0)
            {
                if (FM2[t, 1] == 0)
                {
                    ModWelle(FM3[t, 1], 1, lange, amp1);
                }
                else
                {
                    double step = (Relativ[t, 1] * P2) / ((double) lange);
                    for (i = 0; i <= lange; i++)
                    {
                        output[1, i] = amp1 * Math.Sin((step * i) + (modIndex * output[2, i]));
                    }
                }
            }
            else
            {
                for (i = 0; i <= lange; i++)
                {
                    output[1, i] = 0.0;
                }
            }
            // The carrier always has amplitude 1. Its phase is modulated by operator 1 plus every
            // row k+1 that did not already modulate operator k. For example, with FM2[t,1]=1,
            // FM2[t,2]=0 and FM2[t,3]=0 the sum is rows 1, 3 and 4, because row 2 is already
            // inside row 1.
            double baseStep = P2 / ((double) lange);
            for (i = 0; i <= lange; i++)
            {
                double sum = output[1, i];
                if (FM2[t, 1] == 0)
                {
                    sum += output[2, i];
                }
                if (FM2[t, 2] == 0)
                {
                    sum += output[3, i];
                }
                if (FM2[t, 3] == 0)
                {
                    sum += output[4, i];
                }
                output[5, i] = Math.Sin((baseStep * i) + (modIndex * sum));
            }
        }

        /// <summary>
        /// Fills 2001 entries of an FM modulation table for the current Track with a sine of
        /// amplitude FMMAmp. The step 2π·f/1000 completes one cycle every 1000/f entries, so f = 5
        /// gives one cycle per 200 entries and 10 cycles across the table.
        /// </summary>
        private void CalFMMod(int n)
        {
            int i;
            double step = (2.0 * Math.PI * FMMFreq[Track, n]) / 1000.0;
            double amplitude = FMMAmp[Track, n];
            for (i = 0; i <= 2000; i++)
            {
                FMMod[Track, n, i] = amplitude * Math.Sin(step * i);
            }
        }

        /// <summary>
        /// Resets the track, then gives overtone 1 waveform 1 and an envelope with Attack 10, Decay
        /// 50, no Hold, Release 5 and both Sustain and Level set to 0. The controls are then
        /// refreshed for overtone 1.
        /// </summary>
        private void SetPoing()
        {
            ResetTrack(Track);
            Adsr.Attack[Track, 1] = 10;
            Adsr.Hold[Track, 1] = 0;
            Adsr.Decay[Track, 1] = 50;
            Adsr.Sustain[Track, 1] = 0;
            Adsr.Level[Track, 1] = 0;
            Adsr.Release[Track, 1] = 5;
            Wellenform[Track, 1] = 1;
            this.SetzeEinstellungen(1);
        }

        private void bAReSym_Click(object sender, RoutedEventArgs e)
        {
            // Redraws right after the change so the canvas shows the curve ResetSym produced.
            Adsr.ResetSym(Track, Oberton);
            Adsr.Zeichne(canvasADSR, Track, Oberton);
        }

        private void bASym_Click(object sender, RoutedEventArgs e)
        {
            // Redraws right after the change so the canvas shows the curve SetSym produced.
            Adsr.SetSym(Track, Oberton);
            Adsr.Zeichne(this.canvasADSR, Track, Oberton);
        }

        /// <summary>
        /// Edits the envelope of the current Track and of the given overtone, which takes
        /// precedence over the field of the same name, in a modal ADSR dialog. The values are
        /// copied into the dialog's slot [1,1] and Master[1], then copied back after it closes,
        /// after which Adsr.Cal recalculates the curve.
        /// </summary>
        private void CallADSR(int Oberton)
        {
            ADSR adsr = new ADSR {
                Track = 1,
                Oberton = 1
            };
            adsr.Vol[1, 1] = Vol[Track, Oberton];
            adsr.ADSRTyp[1, 1] = Adsr.ADSRTyp[Track, Oberton];
            adsr.Attack[1, 1] = Adsr.Attack[Track, Oberton];
            adsr.Hold[1, 1] = Adsr.Hold[Track, Oberton];
            adsr.Decay[1, 1] = Adsr.Decay[Track, Oberton];
            adsr.Sustain[1, 1] = Adsr.Sustain[Track, Oberton];
            adsr.Release[1, 1] = Adsr.Release[Track, Oberton];
            adsr.Level[1, 1] = Adsr.Level[Track, Oberton];
            adsr.After[1, 1] = Adsr.After[Track, Oberton];
            adsr.Master[1] = Adsr.Master[Track];
            adsr.ShowDialog();
            // Vol is taken from this window's Vol array, not read back from the dialog.
            Adsr.Vol[Track, Oberton] = Vol[Track, Oberton];
            Adsr.ADSRTyp[Track, Oberton] = adsr.ADSRTyp[1, 1];
            Adsr.Attack[Track, Oberton] = adsr.Attack[1, 1];
            Adsr.Hold[Track, Oberton] = adsr.Hold[1, 1];
            Adsr.Decay[Track, Oberton] = adsr.Decay[1, 1];
            Adsr.Sustain[Track, Oberton] = adsr.Sustain[1, 1];
            Adsr.Release[Track, Oberton] = adsr.Release[1, 1];
            Adsr.Level[Track, Oberton] = adsr.Level[1, 1];
            Adsr.After[Track, Oberton] = adsr.After[1, 1];
            Adsr.Master[Track] = adsr.Master[1];
            adsr.Close();
            Adsr.Cal(Track, Oberton);
            GC.Collect();
        }

        private void bERPlus_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bERMinus_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bERelPlus_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bERelMinus_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bRPlus_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bRMinus_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bEAttInc_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bEAttDec_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bEDecINC_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bEDecDec_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bELevelInc_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bELevDec_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bEVolInc_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bEVolDec_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bESusINC_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bESusDec_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bERelInc_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bERelDec_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Replaces the background, removes every child and forces a layout pass, so the canvas is
        /// empty before the next drawing.
        /// </summary>
        private void ClearCanvas(Canvas canvas, System.Windows.Media.Brush Farbe)
        {
            canvas.Background = Farbe;
            canvas.Children.Clear();
            canvas.UpdateLayout();
        }

        /// <summary>
        /// Plays Note entries 36 to 75 (40 notes), each for 300 ms at velocity 1.0, with a 100 ms
        /// pause after each one. The pauses block the calling thread for 4 seconds in total.
        /// </summary>
        private void Tonleiter()
        {
            TonDauer = 300.0;
            // The sample count for 300 ms is computed in integers, multiplying before dividing:
            // 300*44100/1000 = 13230.
            int sampleCount = (300 * SamplesSecond) / 1000;
            for (int note = 36; note <= 75; note++)
            {
                Freq[1] = Note[note];
                makeKlang(Track, Note[note], 300.0, 1.0);
                Polyphon(Track, sampleCount);
                Thread.Sleep(100);
            }
        }

        private void bAReset_Click(object sender, RoutedEventArgs e)
        {
            // Opens the settings dialog with the current Stil and TitelDisplay, reads both back
            // after it closes, then calls SetFarbschema and UpdateOsz so the display uses the new
            // values.
            EinstellungDlg dlg = new EinstellungDlg {
                Visibility = Visibility.Visible,
                Stil = Stil,
                TitelDisplay = TitelDisplay
            };
            dlg.ShowDialog();
            Stil = dlg.Stil;
            TitelDisplay = dlg.TitelDisplay;
            SetFarbschema();
            UpdateOsz();
        }
    }
}
