/*
 * Shows two pairs of radio buttons for the Stil and TitelDisplay values, which the caller sets
 * before the window loads and reads back after it closes. Window_Loaded copies the fields into the
 * buttons. Any button click closes the window, and Window_Closing then writes the checked state
 * back into the fields, so a single click both chooses and confirms.
 */
using System.Windows;
using System.Windows.Controls;

namespace Synth
{
    /// <summary>
    /// Interaction logic for EinstellungDlg.xaml
    /// </summary>
    public partial class EinstellungDlg : Window
    {
        /// <summary>
        /// A value of 1 checks radioStyle, and any other value checks radioSilver. Closing stores 0
        /// when radioSilver is the checked one.
        /// </summary>
        public int Stil = 1;
        public int TitelDisplay = 1; // 1 = ja, 0 = nein
        

        public EinstellungDlg()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Stil == 1)
            {
                radioStyle.IsChecked = true;
                radioSilver.IsChecked = false;
            }
            else
            {
                radioStyle.IsChecked = false;
                radioSilver.IsChecked = true;
            }

            if (TitelDisplay == 1)
            {
                radioTitelJa.IsChecked = true;
                radioTitelNein.IsChecked = false;
            }
            else
            {
                radioTitelJa.IsChecked = false;
                radioTitelNein.IsChecked = true;
            }
        }

        /// <summary>
        /// Runs on every close, including those from the click handlers, so the fields match the
        /// buttons whenever the caller reads them after the window has closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (radioStyle.IsChecked == true)
            {
                Stil = 1;
            }
            else
            {
                Stil = 0;
            }

            if (radioTitelJa.IsChecked == true)
            {
                TitelDisplay = 1;
            }
            else
            {
                TitelDisplay = 0;
            }

        }

        private void radioStyle_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void radioSilver_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void radioTitelJa_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void radioTitelNein_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
