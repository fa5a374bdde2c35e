/*
 * Edits one track's reverb and echo settings and draws a preview of their effect. The track index
 * is copied from Window1.Track when the window loads. Every slider handler writes its value into
 * the matching static per-track array on Window1 and then calls zeichneHall. zeichneHall renders a
 * sound for that track through Window1.makeKlang, reduces Window1.oszillator and Window1.ReRaw to
 * per-block peaks, and draws them as two zig-zag envelopes, the first in the upper part of the
 * canvas and the second below it.
 */
namespace Synth
{
    using Microsoft.DirectX.DirectSound;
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
        /// Track index into Window1's per-track arrays; it stays 0 until Window_Loaded copies
        /// Window1.Track, so any handler that fires earlier writes to track 0.
        /// </summary>
        private int t;

        public HallDlg()
        {
            this.InitializeComponent();
        }

        private void sliderHallAnteil_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each handler stores the slider value for track t and then redraws, so the preview is
            // rebuilt on every slider move.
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
        /// A WPF slider coerces Value into its Minimum to Maximum range and raises ValueChanged
        /// only when the value changes. Each assignment that changes a slider therefore also runs
        /// the matching handler, which writes the possibly coerced value back and redraws.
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
            // Stil 0 gives a grey-to-black gradient with a grey strip at the bottom; any other
            // value gives a steel-blue to blue gradient.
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
            // t must be set before SetSliders, because the handlers it triggers index the arrays
            // with t; the final zeichneHall draws the preview even when no slider value changed.
            this.t = Window1.Track;
            this.SetSliders();
            this.zeichneHall();
        }

        /// <summary>
        /// Builds the preview from freshly rendered samples and replaces all canvas children on
        /// each call. Both arrays are cut into blocks of 440 samples, and only the largest positive
        /// sample of each block is kept, so a block with no positive sample counts as 0.
        /// </summary>
        private void zeichneHall()
        {
            int k;
            Canvas canvasHall = this.canvasHall;
            double actualHeight = canvasHall.ActualHeight;
            double actualWidth = canvasHall.ActualWidth;
            canvasHall.ClipToBounds = true;
            Polyline polyline = new Polyline();
            Polyline polyline2 = new Polyline();
            Point point = new Point(0.0, 0.0);
            double dx = actualWidth / 200.0;
            double skal = -0.4 * actualHeight;
            double mitte1 = actualHeight * 0.3;
            double mitte2 = actualHeight * 0.7;
            // LupenDauer is SamplesSecond (44100) only for this makeKlang call, then restored to
            // 1000.
            Window1.LupenDauer = Window1.SamplesSecond;
            // The loops below read Window1.oszillator and Window1.ReRaw after this call.
            Window1.makeKlang(this.t, 260.0, 1000.0, 1.0);
            Window1.LupenDauer = 1000;
            float blockMax = 0f;
            float maxWert = 0f;
            float[] spitzenReRaw = new float[201];
            float[] spitzenOsz = new float[201];
            float maxOsz = 0f;
            blockMax = 0f;
            maxWert = 0f;
            // Upper trace input is 101 blocks (0 to 100) of Window1.oszillator, so that array must
            // hold at least 101 × 440 = 44,440 samples, or indexing throws
            // IndexOutOfRangeException; maxWert ends as the largest block peak.
            for (int i = 0; i <= 100; i++)
            {
                blockMax = 0f;
                for (k = 0; k < 440; k++)
                {
                    if (Window1.oszillator[(i * 440) + k] > blockMax)
                    {
                        blockMax = Window1.oszillator[(i * 440) + k];
                    }
                }
                spitzenOsz[i] = blockMax;
                if (blockMax > maxWert)
                {
                    maxWert = blockMax;
                }
            }
            maxOsz = maxWert;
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
            // Scale so the highest oszillator peak spans 30% of the canvas height; it is negative
            // because WPF's Y axis points down, so positive peaks go upward. Example: height 200
            // and maxOsz 0.5 give skal = -60 / 0.5 = -120, so that peak lands 60 pixels from its
            // centre line. With no positive peak the fallback avoids dividing by zero.
            if (maxOsz > 0f)
            {
                skal = (-actualHeight * 0.3) / maxOsz;
            }
            else
            {
                skal = -actualHeight * 0.3;
            }
            int vorzeichen = 0;
            // Both traces step width/160 per block, so the 101-point upper trace stops at 100/160
            // = 62.5% of the width while the 161-point lower trace spans all of it; at width 320,
            // dx is 2 and the upper trace ends at x = 200.
            dx = actualWidth / 160.0;
            for (k = 0; k <= 100; k++)
            {
                double spitze = spitzenOsz[k];
                // vorzeichen starts at 0, so the first point gets +1 and is drawn above mitte1
                // (30% of the height); the sign then alternates, mirroring every other peak to
                // form a zig-zag envelope.
                if (vorzeichen == 1)
                {
                    vorzeichen = -1;
                }
                else
                {
                    vorzeichen = 1;
                }
                point.X = k * dx;
                point.Y = mitte1 + ((skal * spitze) * vorzeichen);
                points2.Add(point);
            }
            polyline.Points = points2;
            blockMax = 0f;
            maxWert = 0f;
            // Lower trace input is 161 blocks of Window1.ReRaw, which requires at least 161 × 440
            // = 70,840 samples.
            for (int j = 0; j <= 160; j++)
            {
                blockMax = 0f;
                for (k = 0; k < 440; k++)
                {
                    if (Window1.ReRaw[(j * 440) + k] > blockMax)
                    {
                        blockMax = Window1.ReRaw[(j * 440) + k];
                    }
                }
                spitzenReRaw[j] = blockMax;
                if (blockMax > maxWert)
                {
                    maxWert = blockMax;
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
            // The lower trace reuses the upper trace's scale divided by Window1.Amplitude, so it
            // is measured against the oszillator peak rather than the ReRaw peak. ReRaw peaks
            // above maxOsz × Amplitude reach past the 30% band around mitte2 (70% of the height),
            // and ClipToBounds cuts them off at the canvas edge.
            skal /= Window1.Amplitude;
            vorzeichen = 0;
            dx = actualWidth / 160.0;
            for (k = 0; k <= 160; k++)
            {
                double spitze = spitzenReRaw[k];
                if (vorzeichen == 1)
                {
                    vorzeichen = -1;
                }
                else
                {
                    vorzeichen = 1;
                }
                point.X = k * dx;
                point.Y = mitte2 + ((skal * spitze) * vorzeichen);
                points3.Add(point);
            }
            polyline2.Points = points3;
            // Clearing first leaves only the two new polylines, and UpdateLayout then forces the
            // canvas to lay them out immediately.
            canvasHall.Children.Clear();
            canvasHall.Children.Add(polyline);
            canvasHall.Children.Add(polyline2);
            canvasHall.UpdateLayout();
        }
    }
}
