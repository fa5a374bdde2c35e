/*
 * Shows a WPF dialog that edits the exciter settings of the current track, which live in static
 * arrays on Window1 indexed by the track number t. Each slider change stores its value scaled from
 * 0–100 to 0–1, renders a 220 Hz, 500 ms test tone with Window1.makeKlang, copies it into
 * Window1.Wave for a short Fourier analysis, and redraws the canvas. The canvas layers three
 * shapes: the editable curve from row 15 of Window1.Alpha, a waveform excerpt and the spectrum.
 * Left mouse drags edit that curve, and a right click resets it to 1.0. On load the dialog resets
 * the curve, applies the theme background, pushes the stored values into the sliders and draws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using Microsoft.DirectX.DirectSound;

using System.Windows.Controls.Primitives;




namespace Synth
{
    /// <summary>
    /// Interaktionslogik für ExciterDlg.xaml
    /// </summary>
    public partial class ExciterDlg : Window
    {
        /// <summary>
        /// Track index used for every Window1 array access; the constructor replaces the default 1
        /// with Window1.Track.
        /// </summary>
        int t = 1;

        public ExciterDlg()
        {
            InitializeComponent();
            t = Window1.Track;
        }


        private void UpdateScreen()
        {
            // Fixes the test tone at 220 Hz and 500 ms so that each parameter change is heard and
            // analysed on the same note.
            Window1.Freq[1] = 220;
            Window1.Dauer = 500;
            Window1.makeKlang(t, 220, 500, 1);
            // The bound is inclusive, so 22051 samples are copied; both Window1.mono and
            // Wave.fourier must hold at least that many. Each float sample is scaled by 5000 and
            // truncated to int.
            for (int i = 0; i <= 22050; i++)
            {
                Window1.Wave.fourier[i] = (int)(5000f * Window1.mono[i]);
            }
            Window1.Wave.ShortFourieranalyse();
            ZeichneExciter();
        }

        private void sliderFilter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider range 0–100 maps to 0.0–1.0, so 35 is stored as 0.35. The other five handlers
            // follow the same pattern and all re-render the tone.
            Window1.ExFilter[t] = sliderFilter.Value / 100.0;
            UpdateScreen();
        }

        private void sliderStufe1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.ExStufe1[t] = sliderStufe1.Value / 100.0;
            UpdateScreen();
        }

        private void sliderStufe2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.ExStufe2[t] = sliderStufe2.Value / 100.0;
            UpdateScreen();
        }

        private void sliderStufe3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.ExStufe3[t] = sliderStufe3.Value / 100.0;
            UpdateScreen();
        }

        private void sliderMod_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.ExMod[t] = sliderMod.Value / 100.0;
            UpdateScreen();
        }

        private void sliderWet_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.ExWet[t] = sliderWet.Value / 100.0;
            UpdateScreen();
        }

        /// <summary>
        /// Inverse of the handlers' scaling. In WPF, assigning a value that differs from the
        /// current one raises ValueChanged, which writes the same value back and calls
        /// UpdateScreen.
        /// </summary>
        private void SetSliders()
        {
            sliderFilter.Value = 100.0 * Window1.ExFilter[t];
            sliderStufe1.Value = 100.0 * Window1.ExStufe1[t];
            sliderStufe2.Value = 100.0 * Window1.ExStufe2[t];
            sliderStufe3.Value = 100.0 * Window1.ExStufe3[t];
            sliderMod.Value = 100.0 * Window1.ExMod[t];
            sliderWet.Value = 100.0 * Window1.ExWet[t];
        }



        private void canvasExciter_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseMove fires without buttons too, so only drags with the left button edit the
            // curve.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MouseAlpha(canvasExciter, sender, e);
                ZeichneExciter();
            }

        }

        private void canvasExciter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            MouseAlpha(canvasExciter, sender, e);
            ZeichneExciter();
        }
        public void MouseAlpha(Canvas canvas, object sender, MouseEventArgs e)
        {
            Point mausPos = e.GetPosition(canvas);
            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;
            double value = 0;
            int x;
            // Half a column width is added before scaling, so x rounds to the nearest of the 21
            // columns. Example: width 400 gives dx 10, and mouse X 195 gives (int)(20·205/400) =
            // (int)10.25 = 10.
            int dx = (int)(width / 40);
            x = (int)(20.0 * (mausPos.X + dx) / width);
           if (e.LeftButton==MouseButtonState.Pressed)
           if (x >= 0 && x <= 20)
            {
                // Height is inverted so the top of the canvas is 1.0 and the bottom 0.0. Example:
                // height 300 and Y 75 give 0.75; points dragged outside the canvas are clamped to
                // the range.
                value = (height - mausPos.Y) / height;
                if (value > 1.0)
                    value = 1.0;
                if (value < 0.0)
                    value = 0.0;
                Window1.Alpha[t, 15, x] = value;
                // zeichneAlpha reads index 21 as the control point of its last segment, so the
                // rightmost column also sets that entry.
                if (x == 20)
                    Window1.Alpha[t, 15, x + 1] = value;
                // Recomputes the derived curve data for track t, row 15, after every edit.
                Window1.CalAlpha(t, 15);
            }
        }

        private void canvasExciter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();

        }
        private void Reset()
        {
            // Covers indices 0–21, the 22 entries zeichneAlpha reads, and sets them to full level
            // before recomputing.
            for (int i = 0; i <= 21; i++)
                Window1.Alpha[t, 15, i] = 1.0;
            Window1.CalAlpha(t, 15);

        }


        private void ZeichneExciter()
        {
            Canvas canvas = canvasExciter;

            // Any exception while drawing is swallowed. If it happens before Children.Clear, the
            // previous drawing stays on the canvas.
            try
            {
                double Hohe = canvas.ActualHeight;
                double Breite = canvas.ActualWidth;
                double Basis = Hohe / 3;
                // -------------------------------------Clipping aktivieren------------------------------------
                canvas.ClipToBounds = true;

                Path Alpha = new Path();
                zeichneAlpha(Breite, Hohe, out Alpha);
                // The waveform is centred at half height; the spectrum's baseline sits near the
                // bottom at 95 %.
                Basis = 0.5 * Hohe;
                Polyline Linie = new Polyline();
                // Style 1 draws the waveform red; any other style uses silver (code 7).
                if (Window1.Stil==1)
                   zeichneLinie(Breite, Hohe, Basis, Window1.mono, 1, out Linie);
                else
                   zeichneLinie(Breite, Hohe, Basis, Window1.mono, 7, out Linie);
                Basis = 0.95 * Hohe;
                Polyline Spectrum = new Polyline();
                zeichneSpectrum(Breite, Hohe, Basis, out Spectrum);
                // Existing shapes are removed only after all three new ones are built; the add
                // order puts the spectrum on top.
                canvas.Children.Clear();

                canvas.Children.Add(Alpha);
                canvas.Children.Add(Linie);
                canvas.Children.Add(Spectrum);

                canvas.UpdateLayout();
            }
            catch { }
        }
        private void zeichneSpectrum(double Breite, double Hohe, double Basis, out Polyline spec)
        {
            Point punkt = new Point();
            PointCollection punktMenge = new PointCollection();
            double dx = Breite / 200;
            int i;
            double k;
            // Scales the largest peak to 90 % of the canvas height; with no peak a tiny factor
            // keeps the line almost flat at the baseline.
            if (Window1.Wave.MaxPeak != 0.0)
                k = (float)(Hohe * 0.9 / Window1.Wave.MaxPeak);
            else
                k = Hohe * 0.0001;
            spec = new Polyline();
            spec.StrokeThickness = 2;
            if (Window1.Stil==0)
               spec.Stroke = System.Windows.Media.Brushes.Gold;
            else
               spec.Stroke = System.Windows.Media.Brushes.Black;
            double q = 2.7863945578231295;
            // The earlier Breite/200 value is replaced, so the 799 points span the width.
            dx = Breite / 800;
            int col=1;
            // Bin index (int)(q·i) grows to (int)(q·799) = 2226 for i = 799, so the first
            // dimension of Wave.Spec must exceed that; column 1 is always used.
            for (i = 1; i < 800; i++)
            {
                punkt.X = i * dx;
                punkt.Y = Basis - (float)(k * Window1.Wave.Spec[(int)(q * i), col]);
                punktMenge.Add(punkt);
            }
            spec.Points = punktMenge;
        }
        private void zeichneLinie(double Breite, double Hohe, double Mitte, float[] Fkt, int Farbe, out Polyline lin)
        {
            Point punkt = new Point();
            PointCollection punktMenge = new PointCollection();
            double dx = Breite / 200;
            int i;
            // A value equal to Window1.Amplitude is drawn 30 % of the canvas height from the
            // centre line.
            double k = Hohe * 0.3 / Window1.Amplitude;
            lin = new Polyline();

            // Only codes 1–7 set a brush; with any other code Stroke stays null and WPF draws
            // nothing.
            switch (Farbe)
            {
                case 1: lin.Stroke = System.Windows.Media.Brushes.Red; break;
                case 2: lin.Stroke = System.Windows.Media.Brushes.Green; break;
                case 3: lin.Stroke = System.Windows.Media.Brushes.Blue; break;
                case 4: lin.Stroke = System.Windows.Media.Brushes.Gold; break;
                case 5: lin.Stroke = System.Windows.Media.Brushes.Chartreuse; break;
                case 6: lin.Stroke = System.Windows.Media.Brushes.Black; break;
                case 7: lin.Stroke = System.Windows.Media.Brushes.Silver; break;
            }
            lin.StrokeThickness = 2;

                // Plots every second sample from index 592 to 990, 200 points; Fkt must hold at
                // least 991 values.
                for (i = 1; i <= 200; i++)
                {
                    punkt.X = i * dx;
                    punkt.Y = Mitte - (float)(k * Fkt[590 + 2 * i]);
                    punktMenge.Add(punkt);
                }
            lin.Points = punktMenge;
        }
        private void zeichneAlpha(double Breite, double Hohe, out Path path)
        {
            int i;
            Point punkt=new Point();
            double dx = Breite / 20;

            QuadraticBezierSegment qb = new QuadraticBezierSegment();
            PathSegmentCollection pathSegments = new PathSegmentCollection();

            // Each of the 11 quadratic segments uses the even entry as control point and the
            // following odd entry as end point. Index 21 lands at 21·dx, beyond the right edge,
            // where the canvas clipping cuts it off.
            for (i = 0; i <= 20; i += 2)
            {
                qb = new QuadraticBezierSegment(new Point(dx * i, Hohe - Hohe * Window1.Alpha[t, 15, i]),
                             new Point(dx * (i + 1), Hohe - Hohe * Window1.Alpha[t, 15, i + 1]), true);
                pathSegments.Add(qb);
            }

            PathFigure pathFigure = new PathFigure();
            pathFigure.Segments = pathSegments;
            punkt.X=0;
            // The figure starts at entry 0, which is also the first segment's control point.
            punkt.Y = Hohe - Hohe * Window1.Alpha[t, 15, 0];
            pathFigure.StartPoint = new Point(punkt.X,punkt.Y);

            PathFigureCollection pathFigures = new PathFigureCollection();
            pathFigures.Add(pathFigure);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigures;

            path = new Path();
            path.Data = pathGeometry;

            path.Stroke = System.Windows.Media.Brushes.DarkBlue;
            path.StrokeThickness = 2;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Resets the curve to 1.0 whenever the dialog opens, so earlier mouse edits of row 15
            // are replaced.
            Reset();
            t = Window1.Track;
            // Style 0 gets a dark vertical gradient, matching the gold spectrum; any other style
            // gets green.
            if (Window1.Stil == 0)
            {
                LinearGradientBrush customLinearBrush = new LinearGradientBrush();
                customLinearBrush.StartPoint = new Point(0, 0);
                customLinearBrush.EndPoint = new Point(0, 1);
                customLinearBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.DimGray, 0.0));
                customLinearBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.Black, 0.9));
                customLinearBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.Black, 0.98));
                customLinearBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.DimGray, 1.0));
                canvasExciter.Background = customLinearBrush;

            }
            else
            {
                LinearGradientBrush customLinearBrush = new LinearGradientBrush();
                customLinearBrush.StartPoint = new Point(0, 0);
                customLinearBrush.EndPoint = new Point(0, 1);
                customLinearBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.YellowGreen, 0.0));
                customLinearBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.Chartreuse, 1.0));
                canvasExciter.Background = customLinearBrush;
            }
            // Sliders are set before the first draw; handlers fired here already run UpdateScreen,
            // and the call below still draws when no slider value changed.
            SetSliders();
            ZeichneExciter();
        }

    }

}
