/*
 * A WPF window for choosing one of 16 tracks, giving it a sound, recording into it, playing,
 * resetting and exporting. All of this is passed on to static members of Window1. The per-track
 * arrays are indexed 1 to 16 and index 0 is unused. Tr is the current track. Changing the list
 * selection or pressing the track button updates Tr and copies it to Window1.midi.InpTrack and
 * Window1.Trackwahl, and raises Window1.Bis if Bis is lower. The caller must fill Trackvorgabe,
 * Num and Instrument before the window loads, because Window_Loaded reads them.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Synth
{
    /// <summary>
    /// Interaktionslogik für Keyboard.xaml
    /// </summary>
    public partial class Keyboard : Window
    {
        public int Trackvorgabe,SoundNummer;
        /// <summary>
        /// Arrays are sized 17 so a track number can be used directly as the index.
        /// </summary>
        public Int32[] Num = new Int32[17];
        private ListBoxItem[] LTrack = new ListBoxItem[17];
        public String[] Instrument = new String[17];
        /// <summary>
        /// Tr is replaced by Trackvorgabe in Window_Loaded. St holds the 1-based list position from
        /// the last selection change.
        /// </summary>
        public int Tr = 5,St=4;

        public Keyboard()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String S;
            int i;
            listTrack.Items.Clear();
            for(i=1;i<=16;i++)
            {
                // For example, i = 3 with Num[3] = 42 gives "   03    0042    " followed by the
                // instrument name; a null name adds nothing.
                S = "   " + i.ToString("d2") + "    " + Num[i].ToString("d4") + "    " + Instrument[i];
                LTrack[i] = new ListBoxItem();
                LTrack[i].Content = S;
                listTrack.Items.Add(LTrack[i]);
            }
            Tr = Trackvorgabe;
            bTrack.Content = "Track " + Tr.ToString();
            // Setting the index raises SelectionChanged, which pushes Tr to Window1. A
            // Trackvorgabe of 0 gives index -1, which clears the selection.
            listTrack.SelectedIndex = Tr - 1;
        }

        private void UpdateList()
        {
            String S;
            int i;
            // Clearing the items can leave SelectedIndex at -1, so St becomes 0 and the guard in
            // the selection handler returns before Tr changes.
            listTrack.Items.Clear();
            for (i = 1; i <= 16; i++)
            {
                S = "   " + i.ToString("d2") + "    " + Num[i].ToString("d4") + "    " + Instrument[i];
                LTrack[i] = new ListBoxItem();
                LTrack[i].Content = S;
                listTrack.Items.Add(LTrack[i]);
            }
            listTrack.SelectedIndex = Tr - 1;
        }

        private void listTrack_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            St = listTrack.SelectedIndex + 1;
            if (St >= 1) Tr = St;
            else return;
            bTrack.Content = "Track " + Tr.ToString();
            Window1.midi.InpTrack = Tr;
            Window1.Trackwahl = Tr;
            // Bis is only ever raised here, never lowered.
            if (Window1.Bis < Tr) Window1.Bis = Tr;
        }

        private void bTrack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void bTrack_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-click stops at track 1 and does not wrap. Unlike a left click, it does not
            // move the list selection.
            if (Tr > 1) Tr--;
            bTrack.Content = "Track " + Tr.ToString();
            Window1.midi.InpTrack = Tr;
            Window1.Trackwahl = Tr;
            if (Window1.Bis < Tr) Window1.Bis = Tr;
        }

        private void bTrack_Click(object sender, RoutedEventArgs e)
        {
            // Track 16 wraps to 1. Setting SelectedIndex below also raises SelectionChanged, which
            // repeats the Window1 updates.
            if (Tr < 16) Tr++;
            else Tr = 1;
            bTrack.Content = "Track " + Tr.ToString();
            listTrack.SelectedIndex = Tr - 1;
            listTrack.UpdateLayout();
            Window1.midi.InpTrack = Tr;
            Window1.Trackwahl = Tr;
            if (Window1.Bis < Tr) Window1.Bis = Tr;
        }

        private void bSound_Click(object sender, RoutedEventArgs e)
        {
            Window1.Track = Tr;
            Window1.Trackwahl = Tr;
            SoundNummer = Window1.SelectS();
            // A negative result returns early, but Window1.Track and Trackwahl have already been
            // set.
            if(SoundNummer<0) return;
            bSound.Content = "Sound " + SoundNummer.ToString();
            Instrument[Tr] = Window1.midi.Instrument[SoundNummer];
            UpdateList();
        }

        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens if RunAll is already 1 or TestMidi returns 0.
            if (Window1.RunAll == 1) return;
            if (Window1.TestMidi() == 0) return;
            Window1.StopMelody();
            Window1.StopTrack();
            Window1.RunAll = 1;
            Window1.KeyRecorded = 1;
            Window1.Track = Tr;
            Window1.midi.InpTrack = Tr;
            Window1.Trackwahl = Tr;
            // The chosen track is emptied before the ensemble plays with KeyRecorded set.
            Window1.midi.ResetMidiTrackContent(Tr);
            Window1.PlayEnsemble();
        }

       private void bStop_Click(object sender, RoutedEventArgs e)
        {
            StopAll();
        }

        void StopAll()
        {
            Window1.KeyRecorded = 0;
            Window1.StopMelody();
            Window1.StopTrack();
        }

        private void bHear_Click(object sender, RoutedEventArgs e)
        {
            if (Window1.TestMidi() == 0) return;
            StopAll();
            // The playback range and the track count are raised so they include Tr before playing.
            if (Window1.Bis < Tr)  Window1.Bis = Tr;
            if (Window1.midi.Tracks < Tr) Window1.midi.Tracks = Tr;
            Window1.PlayEnsemble();
        }

        private void bReset_Click(object sender, RoutedEventArgs e)
        {
            StopAll();
            Window1.midi.ResetMidiTrack(Tr);
            // A reset track goes back to the name "Acoustic Piano" and number 0, and the list is
            // rebuilt to show this.
            Instrument[Tr] = "Acoustic Piano";
            Num[Tr] = 0;
            UpdateList();
        }

        private void bSaveWave_Click(object sender, RoutedEventArgs e)
        {
            StopAll();
            // MelodyReady is cleared and all playback is stopped before the wave is saved under
            // the name "Demo".
            Window1.MelodyReady = 0;
            Window1.StoppAll();
            Window1.SaveWaveClick("Demo");
        }

        private void bMIDI_Click(object sender, RoutedEventArgs e)
        {
            StopAll();
            Window1.midi.SaveMidiDlg();
        }

       private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing stops playback and then calls KillWave.
            StopAll();
            Window1.KillWave();
        }

    }
}
