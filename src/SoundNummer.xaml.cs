/*
 * Lets the user pick one of 128 numbered sounds from a combo box and returns the choice in Sound.
 * The caller fills Instrument with names before the window loads. The list gets an empty first
 * item, followed by entries numbered 00 to 127 and labelled with those names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Synth
{
    /// <summary>
    /// Interaction logic for SoundNummer.xaml
    /// </summary>
    public partial class SoundNummer : Window
    {
        public int Sound;

        public string[] Instrument = new string[130];
        ComboBoxItem[] cbItem = new ComboBoxItem[130];

        private int merk;

        public SoundNummer()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            comboSound.Background = Brushes.LightBlue;
            comboSound.Visibility = Visibility.Visible;

            cbItem[0] = new ComboBoxItem();
            cbItem[0].Content = "";
            cbItem[0].Background = Brushes.SkyBlue;
            comboSound.Items.Add(cbItem[0]);

            string str = null;
            for (int ii = 1; ii <= 128; ii++)
            {
                int i = ii - 1;
                str = "   " + (i).ToString("d2") + "  " + Instrument[ii-1];
                cbItem[ii] = new ComboBoxItem();
                cbItem[ii].Content = str;
                cbItem[ii].Background = Brushes.SkyBlue;
                comboSound.Items.Add(cbItem[ii]);
            }
        }

        private void comboSound_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The empty first item shifts indices by one: selecting it gives -1, and selecting the
            // entry labelled 05 gives 5.
            Sound = comboSound.SelectedIndex - 1;

            // merk skips closing on the first selection change, so only a later change closes the
            // window.
            if (merk > 0)
            {
                this.Close();
            }
            merk = 1;
        }

        private void comboSound_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void comboSound_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

       

    }
}
