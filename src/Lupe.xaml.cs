/*
 * Plots Window1's shared sample buffers in three canvases: an envelope of the first 88200
 * right-channel samples with a marker at Start, an 800-point view of both output channels, and an
 * 800-point view of Window1.oszillator and Window1.effect. Start is the first sample shown, Mas is
 * the number of samples per plotted point, and YScala sets the vertical zoom. Each slider or click
 * handler updates these fields and then redraws. Every draw method rebuilds its canvas from
 * scratch, clearing the old children first. NumSamples, Amplitude and Frequenz are read at every
 * draw, so values set before the window loads appear in the first plot.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Synth
{
    /// <summary>
    /// Interaction logic for Lupe.xaml
    /// </summary>
    public partial class Lupe : Window
    {
        /// <summary>
        /// Index of the first sample shown. The handlers that set it from the position slider clamp
        /// it at 0.
        /// </summary>
        int Start;
        /// <summary>
        /// Samples skipped per plotted point, at least 1, so 800 points span 800 * Mas samples.
        /// </summary>
        int Mas = 1;

        /// <summary>
        /// Upper bound for the scan in zeichneLupe that finds the peak of Window1.ReRaw.
        /// </summary>
        public int NumSamples;

        /// <summary>
        /// A sample of this value is drawn 40% of canvasWave's height from its base line at YScala
        /// 1.
        /// </summary>
        public int Amplitude = 10000;
        /// <summary>
        /// Shown in canvasLupe with two decimals followed by Hz.
        /// </summary>
        public double Frequenz = 440;
        public string Info = "";

        /// <summary>
        /// Fraction of the width at the last click in canvasWave, 0 at the left edge. It picks the
        /// sample number shown in the labels.
        /// </summary>
        double Position;
        /// <summary>
        /// Vertical zoom, kept at 0.1 or above once sliderYScale moves.
        /// </summary>
        double YScala = 1;

        public Lupe()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after layout, so ActualWidth and ActualHeight hold real sizes. Before layout
            // they are 0, and every point would land at x 0.
            zeichneEnv();
            zeichneLupe();
            zeichneWave();
        }

        /// <summary>
        /// Draws the right (red) and left output channels over 800 points. Here hohe holds the
        /// canvas height and breite its width.
        /// </summary>
        private void zeichneWave()
        {
            canvasWave.Background = Brushes.DarkGreen;
            double hohe, breite;
            double factor_w;
            double factor_h;
            Polyline l = new Polyline();
            Polyline r = new Polyline();
            PointCollection pc_l = new PointCollection();
            PointCollection pc_r = new PointCollection();
            Point p = new Point();
            int i;
            float offset_l, offset_r;
            hohe = canvasWave.ActualHeight;
            breite = canvasWave.ActualWidth;
            canvasWave.ClipToBounds = true;
            // Spreads 800 points across the width, so an 800-pixel canvas gets 1 pixel per point.
            factor_w = breite / 800;
            // With height 300, Amplitude 10000 and YScala 2, this gives 300 * 0.4 * 2 / 10000 =
            // 0.024 pixels per sample unit.
            factor_h = hohe * 0.4 * YScala / (double) Amplitude;
            // The left channel's base line is at 60% of the height and the right's at 40%, so the
            // two traces overlap around the middle.
            offset_l = (float)(0.6 * hohe);
            offset_r = (float)(0.4 * hohe);
            int faktor = 1;
            // Sample number under the last click. With Start 5000, Mas 2 and Position 0.5 it is
            // 5000 + 1600 * 0.5 = 5800.
            int SampPos = (int)(Start + (Mas * 800) * Position);

            TextBlock SampleInfo = new TextBlock();
            SampleInfo.FontSize = 12;
            SampleInfo.Text = "Sample = " + SampPos;
            SampleInfo.Foreground = Brushes.Gold;
            Canvas.SetTop(SampleInfo, 0);
            Canvas.SetLeft(SampleInfo, breite * 0.8);

            faktor = (int)sliderScale.Value;
            if (faktor < 1) faktor = 1;

            r.Stroke = Brushes.Red;
            r.StrokeThickness = 1;
            // Plotting begins 1640 samples before Start, clamped at 0. The last index read is s +
            // 799 * Mas, so Start 5000 with Mas 2 reads 3360 to 4958.
            int s = Start - 1640;
            if (s < 0) s = 0;
            for (i = 0; i < 800; i++)
            {
                p.X = (double)i * factor_w;
                // Subtracting makes positive samples rise, because canvas Y grows downward.
                p.Y = (double)offset_r - (float)factor_h * (float)Window1.ReRaw[s + Mas*i];
                pc_r.Add(p);
            }
            r.Points = pc_r;


            l.Stroke = Brushes.GreenYellow;
            l.StrokeThickness = 1;
            for (i = 0; i < 800; i++)
            {
                p.X = (double)i * factor_w;
                p.Y = (double)offset_l - (float)factor_h * (float)Window1.LiRaw[s + Mas*i];
                pc_l.Add(p);
            }
            l.Points = pc_l;

            // Removing the old children makes each call replace the plot instead of stacking a new
            // one on top.
            canvasWave.Children.Clear();
            canvasWave.Children.Add(r);
            canvasWave.Children.Add(l);
            canvasWave.Children.Add(SampleInfo);
            canvasWave.UpdateLayout();
        }


        /// <summary>
        /// Reduces Window1.ReRaw[0..88000) to 400 blocks of 220 samples each, keeps each block's
        /// largest positive value, and draws it with a blue marker at Start.
        /// </summary>
        private void zeichneEnv()
        {
            // Any exception ends the method before Clear, so canvasEnv keeps its previous drawing.
            try
            {
                canvasEnv.Background = Brushes.DarkGreen;
                double hohe, breite;
                double factor_w;
                double factor_h;
                Polyline p = new Polyline();
                Polyline e = new Polyline();
                Line l = new Line();
                PointCollection pc_e = new PointCollection();
                Point pe = new Point();
                float offset_e;
                int i;
                hohe = canvasEnv.ActualHeight;
                breite = canvasEnv.ActualWidth;
                canvasEnv.ClipToBounds = true;
                factor_w = breite / 200;
                factor_h = -1;
                offset_e = (float)(0.5 * hohe);

                TextBlock SampleInfo = new TextBlock();
                SampleInfo.FontSize = 12;
                SampleInfo.Text = "Sample = " + Start;
                SampleInfo.Foreground = Brushes.Gold;
                Canvas.SetTop(SampleInfo, 0);
                Canvas.SetLeft(SampleInfo, breite * 0.8);

                l.Stroke = Brushes.Blue;
                l.StrokeThickness = 2;

                // The marker scales Start against 88200 samples, so Start 44100 on an 800-pixel
                // canvas sits at x 400.
                l.X1 = ((double) Start * breite) / 88200;
                l.X2 = l.X1;
                l.Y1 = 0;
                l.Y2 = hohe;

                int[] ENV = new int[401];
                int ei;
                float amax, eMax = 0f;
                factor_w = breite / 400.0;

                for (ei = 0; ei < 400; ei++)
                {
                    // Starting at 0 makes a block whose samples are all zero or negative record 0.
                    amax = 0f;
                    for (i = 0; i < 220; i++)
                    {
                        if (Window1.ReRaw[ei * 220 + i] > amax)
                            amax = Window1.ReRaw[ei * 220 + i];
                    }
                    ENV[ei] = (int) amax;
                    if (amax > eMax) eMax = amax;
                }

                p.Stroke = Brushes.Red;
                p.StrokeThickness = 2;
                // Scales the loudest block to 98% of the height. An all-silent buffer keeps factor
                // 0 and draws a flat line along the bottom.
                if (eMax > 0)
                {
                    factor_h = hohe * 0.98 / eMax;
                } else factor_h = 0;

                factor_w = breite / 400;
                // Begins at block 1, so block 0 is not drawn.
                for (i = 1; i < 400; i++)
                {
                    pe.X = (double)i * factor_w;
                    pe.Y = hohe - (float)factor_h * ENV[i];
                    pc_e.Add(pe);
                }
                p.Points = pc_e;

                e.Stroke = Brushes.GreenYellow;
                e.StrokeThickness = 1;
                PointCollection pc_2 = new PointCollection();
                int wert = 1;
                double faktor = factor_h * 0.45;
                for (i = 1; i < 400; i++)
                {
                    pe.X = (double)i * factor_w;
                    // The sign flips at every point, so the green line zigzags between mirror
                    // images of the envelope above and below the middle, reaching at most 45% of
                    // the peak scale.
                    if (wert == 1) wert = -1; else wert = 1;
                    pe.Y = (double)offset_e - faktor * wert * (double)ENV[i];
                    pc_2.Add(pe);
                }
                e.Points = pc_2;

                canvasEnv.Children.Clear();
                canvasEnv.Children.Add(p);
                canvasEnv.Children.Add(e);
                canvasEnv.Children.Add(l);
                canvasEnv.Children.Add(SampleInfo);
                canvasEnv.UpdateLayout();
            }
            catch { }
        }

        private void sliderPos_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value times 882 picks a sample, and the start then backs off by 1640 *
            // Mas. A value of 50 with Mas 1 gives 44100 - 1640 = 42460.
            Start = (int) ((sliderPos.Value*882) - Mas*1640);
            if (Start < 0) Start = 0;
            zeichneWave();
            zeichneEnv();
            zeichneLupe();
        }

        private void sliderScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A slider value of 25 gives Mas = 25 * 32 / 50 = 16 after truncation. Values below
            // 1.5625 clamp to 1.
            Mas = (int)(sliderScale.Value * 32.0 / 50.0);
            if (Mas < 1) Mas = 1;
            // Pulls Start back so that Start + 800 * Mas stays at or below the last sample index,
            // Samples - 1.
            if (Start > Window1.Samples - 1 - Mas * 800) Start = Window1.Samples - 1 - Mas * 800;
            zeichneWave();
            zeichneEnv();
            zeichneLupe();
        }

        /// <summary>
        /// Draws Window1.oszillator in red around a black base line at 25% of the height, and
        /// Window1.effect in green around 70% of the height. Both use points 1 to 800 from Start,
        /// in steps of Mas.
        /// </summary>
        private void zeichneLupe()
        {
            canvasLupe.Background = Brushes.DarkGreen;
            int i;
            double hohe, breite;
            double factor_w;
            double factor_h;
            hohe = canvasLupe.ActualHeight;
            breite = canvasLupe.ActualWidth;
            canvasLupe.ClipToBounds = true;
            Polyline signal = new Polyline();
            Polyline effect = new Polyline();
            Line l = new Line();
            PointCollection pc_o = new PointCollection();
            Point p = new Point();
            float offset_o, offset_e;

            factor_w = breite / 800;
            factor_h = -hohe * 0.4 / Amplitude;
            offset_e = (float)(0.7 * hohe);
            offset_o = (float)(0.25 * hohe);

            // Peak of the first NumSamples right-channel samples. Only values above 0 count, and
            // when there are none the peak is set to 1, so the division further down never divides
            // by 0.
            double max = 0;
            for (i = 0; i < NumSamples; i++)
            {
                if (Window1.ReRaw[i] > max) max = Window1.ReRaw[i];
            }
            if (max == 0) max = 1;

            int sampPos = (int)(Start + (Mas * 800) *Position);

            TextBlock Message = new TextBlock();
            Message.FontSize = 14;
            Message.Text = Frequenz.ToString("f2") + " Hz";
            Message.Foreground = Brushes.Gold;
            Canvas.SetTop(Message, hohe / 40);
            Canvas.SetLeft(Message, breite * 0.45);

            TextBlock SampleInfo = new TextBlock();
            SampleInfo.FontSize = 12;
            SampleInfo.Text = "Sample = " + sampPos;
            SampleInfo.Foreground = Brushes.Gold;
            Canvas.SetTop(SampleInfo, 0);
            Canvas.SetLeft(SampleInfo, breite * 0.8);

            signal.Stroke = Brushes.Red;
            signal.StrokeThickness = 2;
            // At YScala 1 an oscillator value of 1 lies 24% of the height from its base line.
            // Because the factor is negative, positive values move down.
            factor_h = -hohe * 0.24 * YScala;
            if (Start < 0) Start = 0;
            // Reads indices Start + Mas through Start + 800 * Mas.
            for (i = 1; i <= 800; i++)
            {
                p.X = i * factor_w;
                p.Y = offset_o - (float)(factor_h * Window1.oszillator[Start + Mas * i]);
                pc_o.Add(p);
            }
            signal.Points = pc_o;

            l.X1 = 0;
            l.X2 = 800 * factor_w;
            l.Y1 = offset_o;
            l.Y2 = offset_o;
            l.StrokeThickness = 1;
            l.Stroke = Brushes.Black;

            effect.Stroke = Brushes.GreenYellow;
            effect.StrokeThickness = 2;
            PointCollection pc_e = new PointCollection();
            // Effect values are divided by the ReRaw peak, so an effect value equal to that peak
            // gets the same 24% excursion.
            factor_h = -hohe * 0.24 * YScala / max;
            for (i = 1; i <= 800; i++)
            {
                p.X = i * factor_w;
                p.Y = offset_e - (float)(factor_h * Window1.effect[Start + Mas * i]);
                pc_e.Add(p);
            }
            effect.Points = pc_e;

            // Children are drawn in the order they are added, so the labels and the base line lie
            // over the curves.
            canvasLupe.Children.Clear();
            canvasLupe.Children.Add(signal);
            canvasLupe.Children.Add(effect);
            canvasLupe.Children.Add(Message);
            canvasLupe.Children.Add(SampleInfo);
            canvasLupe.Children.Add(l);
            canvasLupe.UpdateLayout();
        }

        private void sliderYScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A slider value of 25 gives YScala 2.5, and any value below 1 clamps to 0.1.
            YScala = sliderYScale.Value / 10;
            if (YScala < 0.1) YScala = 0.1;
            zeichneWave();
            zeichneEnv();
            zeichneLupe();
        }

        private void canvasEnv_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double breite = canvasEnv.ActualWidth;
            Point p = e.GetPosition(canvasEnv);
            double faktor = p.X / breite;
            // Maps the click onto the 88200-sample overview, so x 200 on an 800-wide canvas gives
            // 22050, then applies the same clamp as sliderScale_ValueChanged. Only the envelope is
            // redrawn.
            Start = (int) (faktor * 88200);
            if (Start > Window1.Samples - 1 - Mas * 800) Start = Window1.Samples - 1 - Mas * 800;
            zeichneEnv();
        }

        private void canvasWave_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double breite = canvasEnv.ActualWidth;
            Point p = e.GetPosition(canvasEnv);
            // Only canvasWave is redrawn. canvasLupe shows the new sample number at its next
            // redraw.
            Position = p.X / breite;
            zeichneWave();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Window1.LupenDauer = 1000;
        }
    }
}
