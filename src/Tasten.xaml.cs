/*
 * WPF window that, once loaded, fills canvasTasten with the ImageBrush stored under the window
 * resource key "back".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Synth
{
    public partial class Tasten : Window
    {
        double Tastaturbreite;
        double Tastaturhohe;

        public Tasten()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ZeichneTasten(canvasTasten);
        }

        public void ZeichneTasten(Canvas canvas)
        {
            // The cast throws if the "back" resource is not an ImageBrush.
            ImageBrush brush = (ImageBrush)Resources["back"];
            canvas.Background = brush;
            // Forces an immediate layout pass instead of waiting for the next one.
            canvas.UpdateLayout();
        }
    }
}
