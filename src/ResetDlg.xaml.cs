/*
 * A confirmation dialog in which button2 closes it with OK set to 1 and button1 closes it with OK
 * set to 0, so the caller reads OK after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
namespace Synth
{
    /// <summary>
    /// Interaction logic for ResetDlg.xaml
    /// </summary>
    public partial class ResetDlg : Window
    {
        /// <summary>
        /// Also 0 if the window is closed any other way.
        /// </summary>
        public int OK;
        public ResetDlg()
        {
            InitializeComponent();
        }
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.OK = 1;
            this.Close();
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.OK = 0;
            this.Close();
        }
    }
}
