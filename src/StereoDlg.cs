/*
 * Edits one track's stereo panning and balance and draws the panning LFO on canvas1. Window_Loaded
 * copies Window1.Track into t, fills in defaults, sets the sliders and draws. After that, slider1
 * and slider2 write Window1.PanF and Window1.PanT and redraw through Window1.LFO3, while slider3
 * writes only Window1.Balance.
 */
namespace Synth
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class StereoDlg : Window
    {
        private int t;

        public StereoDlg()
        {
            this.InitializeComponent();
        }

        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider shows ten times PanF, and LFO3.Frequenz also gets ten times PanF, which
            // equals the slider value: slider 5 gives PanF 0.5 and Frequenz 5.
            Window1.PanF[this.t] = this.slider1.Value / 10;
            Window1.LFO3.Frequenz[this.t] = 10.0 * Window1.PanF[this.t];
            this.Zeichne();
        }

        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.PanT[this.t] = this.slider2.Value;
            this.Zeichne();
        }

        private void slider3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // No redraw follows a balance change.
            Window1.Balance[this.t] = this.slider3.Value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Window1.Stil == 0)
            {
                LinearGradientBrush brush = new LinearGradientBrush();
                brush.StartPoint = new Point(0.0, 0.0);
                brush.EndPoint = new Point(0.0, 1.0);
                brush.GradientStops.Add(new GradientStop(Colors.DimGray, 0.0));
                brush.GradientStops.Add(new GradientStop(Colors.Black, 0.9));
                brush.GradientStops.Add(new GradientStop(Colors.Black, 0.98));
                brush.GradientStops.Add(new GradientStop(Colors.DimGray, 1.0));
                this.canvas1.Background = brush;
            }
            else
            {
                LinearGradientBrush brush2 = new LinearGradientBrush();
                brush2.StartPoint = new Point(0.0, 0.0);
                brush2.EndPoint = new Point(0.0, 1.0);
                brush2.GradientStops.Add(new GradientStop(Colors.Chartreuse, 0.0));
                brush2.GradientStops.Add(new GradientStop(Colors.Green, 1.0));
                this.canvas1.Background = brush2;
            }
            this.t = Window1.Track;
            // Zero is treated as unset, here for DelayFreq and in SetSliders for PanF, which gets
            // the same 0.5 default, so slider1 then starts at 5.
            if (Window1.DelayFreq[this.t] == 0.0)
            {
                Window1.DelayFreq[this.t] = 0.5;
            }
            this.SetSliders();
            this.Zeichne();
        }

        private void SetSliders()
        {
            if (Window1.PanF[this.t] == 0.0)
            {
                Window1.PanF[this.t] = 0.5;
            }
            this.slider1.Value = 10.0 * Window1.PanF[this.t];
            this.slider2.Value = Window1.PanT[this.t];
            this.slider3.Value = Window1.Balance[this.t];
            // Frequenz and the drawing are refreshed directly because assigning a slider the value
            // it already holds raises no ValueChanged, so slider1's handler would not run.
            Window1.LFO3.Frequenz[this.t] = 10.0 * Window1.PanF[this.t];
            Window1.LFO3.CalLFO(this.t);
            Window1.LFO3.Zeichne(this.canvas1, this.t);
        }

        private void Zeichne()
        {
            // CalLFO for track t runs before each drawing, the same order SetSliders uses.
            Window1.LFO3.CalLFO(this.t);
            Window1.LFO3.Zeichne(this.canvas1, this.t);
        }
    }
}
