/*
 * Shows the Autor and Song values in two labels once the window loads, and shrinks the song
 * label's font for long titles.
 */
using System.Windows;
using System.Windows.Controls;

namespace Synth
{
    /// <summary>
    /// Interaction logic for EndeDlg.xaml
    /// </summary>
    public partial class EndeDlg : Window
    {
        public string Autor;
        /// <summary>
        /// Starts empty, so the length checks below also work when no title is assigned.
        /// </summary>
        public string Song = "";

        public EndeDlg()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbAutor.Content = Autor;
            lbAutor.UpdateLayout();
            // A 25-character title gets size 20, and a 35-character one passes both checks and
            // ends at 16. Shorter titles keep the size set in XAML.
            if (Song.Length > 20)
            {
                lbSong.FontSize = 20;
            }
            if (Song.Length > 30)
            {
                lbSong.FontSize = 16;
            }
            lbSong.Content = Song;
            lbSong.UpdateLayout();
        }
    }
}
