/*
 * Plain window whose only behaviour beyond loading its markup is closing itself when button1 is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Synth
{
    /// <summary>
    /// Interaction logic for NichtFrei.xaml
    /// </summary>
    public partial class NichtFrei : Window
    {
        public NichtFrei()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes only this window; the handler changes no other state.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
