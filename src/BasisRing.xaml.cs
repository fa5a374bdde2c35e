/*
 * A WPF window that builds its layout from XAML and holds six public double fields, three Mod and
 * three Ratio values, each starting at zero.
 */
using System.Windows;
using System.Windows.Controls;

namespace Synth
{
    /// <summary>
    /// Interaction logic for BasisRing.xaml
    /// </summary>
    public partial class BasisRing : Window
    {
        public double Mod1 = 0.0;
        public double Mod2 = 0.0;
        public double Mod3 = 0.0;
        public double Ratio1 = 0.0;
        public double Ratio2 = 0.0;
        public double Ratio3 = 0.0;

        public BasisRing()
        {
            // Builds the controls declared in the XAML, so any named element is only usable after
            // this call.
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

    }
}
