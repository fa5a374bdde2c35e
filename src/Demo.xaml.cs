/*
 * A window whose button opens a modal RegisterDlg and, if that dialog ends with OK equal to 1,
 * closes itself with OK set to 1.
 */
using System.Windows;
using System.Windows.Controls;
namespace Synth
{
    /// <summary>
    /// Interaction logic for Demo.xaml
    /// </summary>
    public partial class Demo : Window
    {
        /// <summary>
        /// Stays 0 unless registration succeeded.
        /// </summary>
        public int OK;
        public Demo()
        {
            InitializeComponent();
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            RegisterDlg Register = new RegisterDlg();
            Register.Visibility = Visibility.Visible;
            Register.ShowDialog();
            if(Register.OK == 1)
            {
                this.OK = 1;
                this.Close();
            }
        }
    }
}
