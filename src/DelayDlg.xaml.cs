/*
 * Dialog window that edits six per-track delay values held in static arrays on Window1 and shows
 * their effect as curves on canvas1. On load it picks a background gradient by Window1.Stil,
 * copies Window1.Track into t, fills the sliders from the arrays and draws. Every slider change
 * writes its value back into the array slot for t and redraws at once, so the arrays, not the
 * sliders, hold the state shared with Window1. Drawing calls Window1.makeKlang, then plots samples
 * from Window1.oszillator and Window1.ReRaw plus a path from Window1.zeichneAlpha; mouse input on
 * the canvas goes to Window1.MouseAlpha and redraws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Synth
{
    /// <summary>
    /// Interaktionslogik für DelayDlg.xaml
    /// </summary>

    public partial class DelayDlg : Window
    {
        /// <summary>
        /// Track index copied from Window1.Track on load; every array read and write in this window
        /// uses it, so it must be set before the sliders are filled.
        /// </summary>
        private int t;

        public DelayDlg()
        {
            InitializeComponent();
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Window1.Stil == 0)
            {
                LinearGradientBrush Brush1 = new LinearGradientBrush();
                Brush1.StartPoint = new Point(0, 0);
                Brush1.EndPoint = new Point(0, 1);
                Brush1.GradientStops.Add(new GradientStop(Colors.DimGray, 0.0));
                Brush1.GradientStops.Add(new GradientStop(Colors.Black, 0.9));
                Brush1.GradientStops.Add(new GradientStop(Colors.Black, 0.98));
                Brush1.GradientStops.Add(new GradientStop(Colors.DimGray, 1.0));
                canvas1.Background = Brush1;
            }
            else
            {
                LinearGradientBrush Brush1 = new LinearGradientBrush();
                Brush1.StartPoint = new Point(0, 0);
                Brush1.EndPoint = new Point(0, 1);
                Brush1.GradientStops.Add(new GradientStop(Colors.Orange, 0.0));
                Brush1.GradientStops.Add(new GradientStop(Colors.OrangeRed, 1.0));
                canvas1.Background = Brush1;
            }


            t = Window1.Track;
            // A stored zero for DelayFreq is replaced by 0.5 before the sliders are filled, so
            // slider3 opens at 0.5 instead of zero.
            if (Window1.DelayFreq[t] == 0) Window1.DelayFreq[t] = 0.5;
            SetSliders();
            Zeichne();
        }

        /// <summary>
        /// Setting a slider's Value raises its ValueChanged handler when the value differs, which
        /// writes the same number back and redraws, so filling the sliders can redraw several
        /// times.
        /// </summary>
        private void SetSliders()
        {
            slider1.Value = Window1.Delay[t];
            slider2.Value = Window1.DelayBack[t];
            slider3.Value = Window1.DelayFreq[t];
            slider4.Value = Window1.DelayMod[t];
            slider5.Value = Window1.DelayEnv[t];
            slider6.Value = Window1.DelayWet[t];
        }

        private void Zeichne()
        {
            double cH = canvas1.ActualHeight;
            double cW = canvas1.ActualWidth;
            // Clipping hides any curve points that a large sample pushes outside the canvas.
            canvas1.ClipToBounds = true;
            Polyline Kurve1 = new Polyline();
            Polyline Kurve2 = new Polyline();
            Point p = new Point();
            double w = cW / 200;
            double abstand1 = -0.4 * cH;
            double f0_1 = cH * 0.3;
            double f0_2 = cH * 0.7;

            int N0 = 200;

            // LupenDauer is set to Window1.SamplesSecond only around the makeKlang call and is
            // then set to 1000, not to whatever it held before.
            Window1.LupenDauer = Window1.SamplesSecond;
            Window1.makeKlang(t, 260, 1000, 1);
            Window1.LupenDauer = 1000;

            float ym = 0;
            int i0;

            // Both peak scans read indices 1000 to 1400, 401 samples, the same range the plot
            // loops cover by sampling every second index (1000 + 2·200 = 1400).
            i0 = 1000;
            ym = 0;
            for (int i = i0; i <= (i0 + 400); ++i)
            {
                if (Window1.oszillator[i] > ym) ym = Window1.oszillator[i];
            }


            if (Window1.Stil == 1)      //Sinus-Funktion Farbe ändert sich je nach Stil
            {
                Kurve1.Stroke = System.Windows.Media.Brushes.Blue;
            }
            else
            {
                Kurve1.Stroke = System.Windows.Media.Brushes.Silver;
            }

            Kurve1.StrokeThickness = 1;
            PointCollection points;
            points = new PointCollection();
            // Scale so the peak sits 0.3 of the canvas height above the baseline; the factor is
            // negative because WPF y grows downward. Example: cH 200 and ym 0.5 give -120, so a
            // sample of 0.5 at baseline 60 lands at y 0. A zero peak falls back to an unscaled
            // factor to avoid dividing by zero.
            if (ym > 0)
            {
                abstand1 = -cH * 0.3 / ym;
            }
            else
            {
                abstand1 = -cH * 0.3;
            }

            w = cW / N0;
            for (int i = 0; i <= N0; ++i)
            {
                p.X = i * w;
                p.Y = f0_1 + abstand1 * Window1.oszillator[i0 + i * 2];
                points.Add(p);
            }
            Kurve1.Points = points;


            ym = 0;
            // Uses the absolute value, so the larger of the positive and negative peaks sets the
            // scale and the curve stays between 0.4 and 1.0 of the height around its 0.7 baseline.
            for (int i = i0; i <= (i0 + 400); ++i)
            {
                if (Math.Abs(Window1.ReRaw[i]) > ym) ym = Math.Abs(Window1.ReRaw[i]);
            }

            if (Window1.Stil == 1)      //Sinus-Funktion Farbe ändert sich je nach Stil
            {
                Kurve2.Stroke = System.Windows.Media.Brushes.Chartreuse;
                Kurve2.StrokeThickness = 2;
            }
            else
            {
                Kurve2.Stroke = System.Windows.Media.Brushes.White;
                Kurve2.StrokeThickness = 1;
            }
            Kurve2.StrokeThickness = 1;
            PointCollection points2;
            points2 = new PointCollection();

            if (ym > 0)
            {
                abstand1 = -cH * 0.3 / ym;
            }
            else
            {
                abstand1 = -cH * 0.3;
            }

            w = cW / N0;
            for (int i = 0; i <= N0; ++i)
            {
                p.X = i * w;
                p.Y = f0_2 + abstand1 * Window1.ReRaw[i0 + i * 2];
                points2.Add(p);
            }
            Kurve2.Points = points2;

            Path Pfad1 = new Path();
            // The out parameter replaces the Path created on the line above; the 5 here matches
            // the one passed to MouseAlpha and SetAlphaLevel.
            Window1.zeichneAlpha(t, 5, cW, cH, out Pfad1);

            // Clearing first makes each redraw replace the previous curves instead of stacking
            // them.
            canvas1.Children.Clear();
            canvas1.Children.Add(Kurve1);
            canvas1.Children.Add(Kurve2);
            canvas1.Children.Add(Pfad1);
            canvas1.UpdateLayout();
        }

        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Delay[t] = slider1.Value;
            Zeichne();
        }

        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.DelayBack[t] = slider2.Value;
            Zeichne();
        }

        private void slider3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.DelayFreq[t] = slider3.Value;
            Zeichne();
        }

        private void slider4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.DelayMod[t] = slider4.Value;
            Zeichne();
        }

        private void slider5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.DelayEnv[t] = slider5.Value;
            Zeichne();
        }

        private void slider6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.DelayWet[t] = slider6.Value;
            Zeichne();
        }

        private void canvas1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // MouseMove acts only while the left button is held, so dragging keeps feeding
            // positions to MouseAlpha.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Window1.MouseAlpha(canvas1, t, 5, sender, e);
                Zeichne();
            }
        }

        private void canvas1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Window1.MouseAlpha(canvas1, t, 5, sender, e);
                Zeichne();
            }
        }

        private void canvas1_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Right click resets DelayEnv to zero; setting slider5 to it fires slider5's handler
            // if the value changed, which stores the same zero and redraws before the explicit
            // redraw below.
            Window1.DelayEnv[t] = 0;
            slider5.Value = Window1.DelayEnv[t];
            Window1.SetAlphaLevel(t, 5, 0.2);
            Zeichne();

        }
    }
}
