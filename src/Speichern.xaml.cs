/*
 * Shows progress while tracks are being saved by polling static state on Window1 about once a
 * second. Each tick shows the current track, its note count and sound name, and the elapsed
 * seconds. Once Window1.SpeicherTrack passes 16 the window closes itself, and closing stops the
 * timer and detaches the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Synth;
using System.Windows.Threading;

namespace Synth
{
    /// <summary>
    /// Interaction logic for Speichern.xaml
    /// </summary>
    public partial class Speichern : Window
    {
        /// <summary>
        /// The timer is static and shared by all instances. Each constructor adds its Tick handler,
        /// and closing removes it.
        /// </summary>
        private static  DispatcherTimer SpeicherTimer = new DispatcherTimer();

        /// <summary>
        /// Counts ticks; with the 999 ms interval this approximates elapsed seconds.
        /// </summary>
        int Sekunden;

        public Speichern()
        {
            InitializeComponent();

            SpeicherTimer.Interval = new TimeSpan(0, 0, 0, 0, 999);
            SpeicherTimer.Tick += new EventHandler(UpdateScreen);

            SpeicherTimer.Start();
           
        }

        private void UpdateScreen(object sender, EventArgs e)
        {
           
            // Values of 17 or more end the display; below that, SpeicherTrack also serves as the
            // index into NumNotes and SoundName.
            if (Window1.SpeicherTrack < 17)
            {
                lbTrack.Content = "Track " + Window1.SpeicherTrack.ToString() + " of " + Window1.midi.Tracks.ToString() ;
                lbNoten.Content = Window1.midi.NumNotes[Window1.SpeicherTrack].ToString() + " Notes " + Window1.midi.SoundName[Window1.SpeicherTrack];
                Sekunden++;
                lbZeit.Content = Sekunden.ToString() + " Seconds";

                lbTrack.UpdateLayout();
                lbNoten.UpdateLayout();
                lbZeit.UpdateLayout();
            }
            else
            {
                this.Close();
            }

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Because the timer is static, stopping it here halts it for every instance.
            SpeicherTimer.Stop();
            SpeicherTimer.Tick -= new EventHandler(UpdateScreen);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

  
    }
}
