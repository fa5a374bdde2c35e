namespace Synth
{
    using Microsoft.DirectX.DirectSound;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    public partial class HallDlg : Window
    {
        /// <summary>
        /// Track index, read once in Window_Loaded. Every slider handler reads and writes the
        /// Window1 arrays at this index, so it must be set before SetSliders runs.
        /// </summary>
        private int t;

        public HallDlg()
        {
            this.InitializeComponent();
        }

        private void sliderHallAnteil_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.HallAnteil[this.t] = this.sliderAnteil.Value;
            this.zeichneHall();
        }

        private void sliderDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.HallDelay[this.t] = this.sliderDelay.Value;
            this.zeichneHall();
        }

        private void sliderEcho_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Echo[this.t] = this.sliderEcho.Value;
            this.zeichneHall();
        }

        private void sliderEchoA_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.EchoAnteil[this.t] = this.sliderEchoA.Value;
            this.zeichneHall();
        }

        private void sliderFeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.HallFeed[this.t] = this.sliderFeed.Value;
            this.zeichneHall();
        }

        private void sliderZeit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.HallZeit[this.t] = this.sliderZeit.Value;
            this.zeichneHall();
        }

        /// <summary>
        /// Each assignment fires its ValueChanged handler, which writes the value back and redraws.
        /// A Slider coerces Value into its Minimum..Maximum range, so a stored value outside it is
        /// replaced by the clamped one.
        /// </summary>
        private void SetSliders()
        {
            this.sliderZeit.Value = Window1.HallZeit[this.t];
            this.sliderAnteil.Value = Window1.HallAnteil[this.t];
            this.sliderDelay.Value = Window1.HallDelay[this.t];
            this.sliderFeed.Value = Window1.HallFeed[this.t];
            this.sliderEcho.Value = Window1.Echo[this.t];
            this.sliderEchoA.Value = Window1.EchoAnteil[this.t];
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
                this.canvasHall.Background = brush;
            }
            else
            {
                LinearGradientBrush brush2 = new LinearGradientBrush();
                brush2.StartPoint = new Point(0.0, 0.0);
                brush2.EndPoint = new Point(0.0, 1.0);
                brush2.GradientStops.Add(new GradientStop(Colors.SteelBlue, 0.0));
                brush2.GradientStops.Add(new GradientStop(Colors.Blue, 1.0));
                this.canvasHall.Background = brush2;
            }
            this.t = Window1.Track;
            this.SetSliders();
            this.zeichneHall();
        }

        /// <summary>
        /// Draws the oszillator envelope on a baseline at 30% of the height and the ReRaw envelope
        /// at 70%. Each is reduced to one positive peak per 440-sample block.
        /// </summary>
        private void zeichneHall()
        {
            int num;
            Canvas canvasHall = this.canvasHall;
            double actualHeight = canvasHall.ActualHeight;
            double actualWidth = canvasHall.ActualWidth;
            // ReRaw peaks are scaled by the oszillator maximum and can exceed the canvas, so
            // clipping keeps them inside.
            canvasHall.ClipToBounds = true;
            Polyline polyline = new Polyline();
            Polyline polyline2 = new Polyline();
            Point point = new Point(0.0, 0.0);
            double num2 = actualWidth / 200.0;
            double num3 = -0.4 * actualHeight;
            double num4 = actualHeight * 0.3;
            double num5 = actualHeight * 0.7;
            // LupenDauer is 0xac44 (44100) only for this makeKlang call, then restored to 0x3e8
            // (1000).
            Window1.LupenDauer = 0xac44;
            Window1.makeKlang(this.t, 260.0, 1000.0, 1.0);
            Window1.LupenDauer = 0x3e8;
            float num6 = 0f;
            float num7 = 0f;
            float[] numArray = new float[0xc9];
            float[] numArray2 = new float[0xc9];
            float num8 = 0f;
            num6 = 0f;
            num7 = 0f;
            // 101 blocks read indices 0..44439 of oszillator. A block with no positive sample
            // yields 0.
            for (int i = 0; i <= 100; i++)
            {
                num6 = 0f;
                for (num = 0; num < 440; num++)
                {
                    if (Window1.oszillator[(i * 440) + num] > num6)
                    {
                        num6 = Window1.oszillator[(i * 440) + num];
                    }
                }
                numArray2[i] = num6;
                if (num6 > num7)
                {
                    num7 = num6;
                }
            }
            num8 = num7;
            if (Window1.Stil == 1)
            {
                polyline.Stroke = Brushes.OrangeRed;
            }
            else
            {
                polyline.Stroke = Brushes.Silver;
            }
            polyline.StrokeThickness = 1.0;
            PointCollection points2 = new PointCollection();
            // The largest peak spans 0.3 of the height. Without a positive peak the scale stays
            // unnormalised.
            if (num8 > 0f)
            {
                num3 = (-actualHeight * 0.3) / num8;
            }
            else
            {
                num3 = -actualHeight * 0.3;
            }
            int num10 = 0;
            // Both curves use width/160 per block, so the 101 points end at 62.5% of the width.
            // Width 480 gives 3 px per block, ending at 300 px.
            num2 = actualWidth / 160.0;
            for (num = 0; num <= 100; num++)
            {
                double num9 = numArray2[num];
                // The alternating sign zigzags between +peak and -peak, drawing a mirrored
                // envelope. The first point lies above the baseline.
                if (num10 == 1)
                {
                    num10 = -1;
                }
                else
                {
                    num10 = 1;
                }
                point.X = num * num2;
                point.Y = num4 + ((num3 * num9) * num10);
                points2.Add(point);
            }
            polyline.Points = points2;
            num6 = 0f;
            num7 = 0f;
            // 161 blocks, indices 0..70839 of ReRaw.
            for (int j = 0; j <= 160; j++)
            {
                num6 = 0f;
                for (num = 0; num < 440; num++)
                {
                    if (Window1.ReRaw[(j * 440) + num] > num6)
                    {
                        num6 = Window1.ReRaw[(j * 440) + num];
                    }
                }
                numArray[j] = num6;
                if (num6 > num7)
                {
                    num7 = num6;
                }
            }
            if (Window1.Stil == 1)
            {
                polyline2.Stroke = Brushes.Chartreuse;
                polyline2.StrokeThickness = 2.0;
            }
            else
            {
                polyline2.Stroke = Brushes.White;
                polyline2.StrokeThickness = 1.0;
            }
            polyline2.StrokeThickness = 1.0;
            PointCollection points3 = new PointCollection();
            // Reuses the oszillator normalisation divided by Amplitude, so this curve shows its
            // level relative to that peak.
            num3 /= Window1.Amplitude;
            num10 = 0;
            num2 = actualWidth / 160.0;
            for (num = 0; num <= 160; num++)
            {
                double num11 = numArray[num];
                if (num10 == 1)
                {
                    num10 = -1;
                }
                else
                {
                    num10 = 1;
                }
                point.X = num * num2;
                point.Y = num5 + ((num3 * num11) * num10);
                points3.Add(point);
            }
            polyline2.Points = points3;
            // Clearing first makes each redraw replace both curves instead of stacking them.
            canvasHall.Children.Clear();
            canvasHall.Children.Add(polyline);
            canvasHall.Children.Add(polyline2);
            canvasHall.UpdateLayout();
        }
    }
}
