/*
 * Lists up to 16 MIDI input devices from arrays the caller fills before the window loads, and
 * closes as soon as one is picked, leaving its list index in SelDev.
 */
using System.Windows;
using System.Windows.Controls;

namespace Synth
{
    /// <summary>
    /// Interaction logic for MidiInDevices.xaml
    /// </summary>
    public partial class MidiInDevices : Window
    {
        /// <summary>
        /// Set by the caller before the window loads; values above 16 are cut to 16 there, matching
        /// the array sizes.
        /// </summary>
        public int NumDevices = 0;
        public int[] ID = new int[16];
        public string[] Produkt = new string[16];
        ListBoxItem[] list = new ListBoxItem[16];
        public int SelDev = 0;

        public MidiInDevices()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (NumDevices > 16)
                { NumDevices = 16; }

            int i;
            string name = "";
            listMidiIn.Items.Clear();
            for (i=0; i<NumDevices; i++)
            {
                // Each row shows the list index, ID and product, separated by two spaces.
                name = i.ToString() + "  " + ID[i] + "  " + Produkt[i];
                list[i] = new ListBoxItem();
                list[i].Content = name;
                listMidiIn.Items.Add(list[i]);
            }
        }

        private void listMidiIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelDev keeps its initial 0 if the window closes without a selection.
            SelDev = listMidiIn.SelectedIndex;
            this.Close();
        }
    }
}
