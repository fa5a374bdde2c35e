/*
 * Edits six per-track resonator settings stored in static arrays on Window1 and shows a preview
 * plot. Loading sets the background by style, takes the track index from Window1.Track, fills the
 * sliders and draws once. Moving any slider stores its value for that track and redraws. The plot
 * is built from Window1.oszillator and Window1.ReRaw right after a call to Window1.makeKlang, so
 * it reflects what that call writes there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;

namespace Synth
{
    /// <summary>
    /// Interaction logic for ResonDlg.xaml
    /// </summary>

    public partial class ResonDlg : Window
    {
        public ResonDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set once in Window_Loaded; all reads and writes in this window use this track, whatever
        /// Window1.Track becomes later.
        /// </summary>
        int t;

        /// <summary>
        /// Stil 0 selects the dark gradient and any other value the red one. t is assigned before
        /// SetSliders because slider handlers raised by the new values index the arrays with it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Window1.Stil == 0)
            {
                LinearGradientBrush myBrush = new LinearGradientBrush();
                myBrush.StartPoint = new Point(0, 0);
                myBrush.EndPoint = new Point(0, 1);
                myBrush.GradientStops.Add(new GradientStop(Colors.DimGray, 0.0));
                myBrush.GradientStops.Add(new GradientStop(Colors.Black, 0.9));
                myBrush.GradientStops.Add(new GradientStop(Colors.Black, 0.98));
                myBrush.GradientStops.Add(new GradientStop(Colors.DimGray, 1));
                canvas1.Background = myBrush;
            }
            else
            {
                LinearGradientBrush myBrush = new LinearGradientBrush();
                myBrush.StartPoint = new Point(0, 0);
                myBrush.EndPoint = new Point(0, 1);
                myBrush.GradientStops.Add(new GradientStop(Colors.Red, 0.0));
                myBrush.GradientStops.Add(new GradientStop(Colors.DarkRed, 1));
                canvas1.Background = myBrush;
            }

            t = Window1.Track;

            SetSliders();
            Zeichne();

        }

        /// <summary>
        /// Sliders 1 to 6 map in order to Resonator and Resonator2 to Resonator6; any value that
        /// differs from the slider's current one fires its handler, which writes it back and
        /// redraws.
        /// </summary>
        private void SetSliders()
        {
            slider1.Value = Window1.Resonator[t];
            slider2.Value = Window1.Resonator2[t];
            slider3.Value = Window1.Resonator3[t];

            slider4.Value = Window1.Resonator4[t];
            slider5.Value = Window1.Resonator5[t];
            slider6.Value = Window1.Resonator6[t];
        }

        /// <summary>
        /// Builds two curves of 201 points each across the canvas width: oszillator around 30 % of
        /// the height, ReRaw around 70 %. Each reads every second sample from 1000 to 1400 and is
        /// scaled so its peak is 30 % of the height from its centre line.
        /// </summary>
        private void Zeichne()
        {
            int i;
            System.Windows.Shapes.Polyline polyTon = new System.Windows.Shapes.Polyline();
            System.Windows.Shapes.Polyline polySignal = new System.Windows.Shapes.Polyline();
            System.Windows.Shapes.Line my_line = new System.Windows.Shapes.Line();
            System.Windows.Media.PointCollection my_collection = new PointCollection();
            Point my_point = new Point();

            double h = canvas1.ActualHeight;
            double w = canvas1.ActualWidth;

            canvas1.ClipToBounds = true;
            int i0;
            double dy;
            double dx;
            double mid;
            double mid2;

            dx = (w / 200);
            dy = -0.4 * h;
            mid = h * 0.3;
            mid2 = h * 0.7;
            // The makeKlang call runs with LupenDauer equal to SamplesSecond; it is reset to 1000
            // immediately afterwards.
            Window1.LupenDauer = Window1.SamplesSecond;
            Window1.makeKlang(t, 260, 1000, 1);
            Window1.LupenDauer = 1000;
            float max = 0;
            i0 = 1000;
            max = 0;
            // Covers exactly the samples plotted below: index 1000 + 2i for i from 0 to 200 spans
            // 1000 to 1400.
            for (i = i0; i <= i0 + 400; i++)

            {
                if (Window1.oszillator[i] > max)
                {
                    max = Window1.oszillator[i];
                }
            }
            if (Window1.Stil == 1) polyTon.Stroke = System.Windows.Media.Brushes.Blue;
            else polyTon.Stroke = System.Windows.Media.Brushes.Silver;
            polyTon.StrokeThickness = 1;

            PointCollection myPointCollection = new PointCollection();
            // Without a positive maximum the fixed scale avoids a division by zero. Example with
            // height 300: centre 90, dy is -90/max, so a sample equal to max is drawn at y 0, the
            // top edge, because canvas y increases downward.
            if (max > 0)
            {
                dy = -h * 0.3 / max;
            }
            else
            {
                dy = -h * 0.3;
            }
            dx = w / 200;

            for (i = 0; i <= 200; i++)
            {
                my_point.X = i * dx;
                my_point.Y = mid + dy * Window1.oszillator[i0 + i * 2];

                myPointCollection.Add(my_point);
            }

            polyTon.Points = myPointCollection;
            max = 0;
            i0 = 1000;
            for (i = i0; i <= i0 + 400; i++)

            {
                // Peak magnitude; with height 300 and centre 210, samples of plus or minus the
                // peak reach y 120 and 300.
                if (Math.Abs(Window1.ReRaw[i]) > max)
                {
                    max = Math.Abs(Window1.ReRaw[i]);
                }
            }
            if (Window1.Stil == 1) { polySignal.Stroke = System.Windows.Media.Brushes.Chartreuse; polySignal.StrokeThickness = 2; }
            else { polySignal.Stroke = System.Windows.Media.Brushes.White; polySignal.StrokeThickness = 1; }
            polySignal.StrokeThickness = 1;

            PointCollection myPointCollection2 = new PointCollection();
            if (max > 0)
            {
                dy = -h * 0.3 / max;
            }
            else
            {
                dy = -h * 0.3;
            }
            dx = w / 200;

            for (i = 0; i <= 200; i++)
            {
                my_point.X = i * dx;
                my_point.Y = mid2 + dy * Window1.ReRaw[i0 + i * 2];

                myPointCollection2.Add(my_point);
            }

            polySignal.Points = myPointCollection2;

            // Removing the old children keeps one pair of curves on the canvas per redraw.
            canvas1.Children.Clear();
            canvas1.Children.Add(polyTon);
            canvas1.Children.Add(polySignal);

            canvas1.UpdateLayout();


        }

        /// <summary>
        /// All six handlers store the slider value for track t and redraw, so the preview updates
        /// continuously while dragging.
        /// </summary>
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Resonator[t] = slider1.Value;
            Zeichne();

        }

        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Resonator2[t] = slider2.Value;
            Zeichne();

        }
        private void slider3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Resonator3[t] = slider3.Value;
            Zeichne();

        }

        private void slider4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Resonator4[t] = slider4.Value;
            Zeichne();

        }

        private void slider5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Resonator5[t] = slider5.Value;
            Zeichne();

        }
        private void slider6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Resonator6[t] = slider6.Value;
            Zeichne();

        }

    }
}
