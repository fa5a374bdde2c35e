/*
 * Edits and renders one low-frequency oscillator per track, for tracks 1 to 16, in a WPF window.
 * Each track has a waveform choice, a frequency, a shape value in Pan and a 21-point breakpoint
 * envelope. CalLFO runs CalEnvelope, CalBasis and CalSamples in that order, filling that track's
 * envelope, wave and sample buffers, and Zeichne plots sample and envelope onto a canvas. Buttons,
 * sliders and mouse drags change the current Track's parameters and then recompute and redraw.
 * Save and Lade write and read one track's settings as lines of text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;

namespace Synth
{
    /// <summary>
    /// Interaktionslogik für LFO.xaml
    /// </summary>
    public partial class LFO : Window
    {
        /// <summary>
        /// Envelope breakpoint under the mouse; only values 0 to 20 are acted on.
        /// </summary>
        private int Index;
        /// <summary>
        /// Canvas size, refreshed by Zeichne and MouseWeg before use.
        /// </summary>
        private double Breite;
        private double Hohe;

        /// <summary>
        /// Waveform per track: 1 sine, 2 rectangle, 3 triangle, 4 noise; the constructor
        /// initializes only indices 1 to 16.
        /// </summary>
        public int[] Wellenform = new int[33];
        public double[] Frequenz = new double[33];
        /// <summary>
        /// Fraction 0 to 1: the high part of the period for the rectangle and the peak position for
        /// the triangle.
        /// </summary>
        public double[] Pan = new double[33];
        /// <summary>
        /// 21 breakpoints per track, spaced SampleRate / 20 = 2205 samples apart, spanning the
        /// first second.
        /// </summary>
        public double[,] Envelope = new double[33,21];
        /// <summary>
        /// Product of envelope and wave, filled by CalSamples or CalWave.
        /// </summary>
        public double[,] sample = new double[33, 88201];   // 2 * 44100 + 1 = 88201
        public double[,] wave = new double[33, 88201];   // 2 * 44100 + 1 = 88201
        public double[,] envelope = new double[33, 88201];   // 2 * 44100 + 1 = 88201
        public int SampleRate = 44100;
        public int Samples = 2 * 44100 + 1;
        public int Track = 1;
        /// <summary>
        /// Last breakpoint set while dragging, per track; -1 means none yet.
        /// </summary>
        public int[] AlterIndex = new int[33];


        private int Dauer = 5000;

        public string mes = "";

        private Point Pos = new Point();

        /// <summary>
        /// Reset runs CalLFO, which sets Track, so Track is 16 when the constructor finishes.
        /// </summary>
        public LFO()
        {
            InitializeComponent();
            for (int n=1; n<=16; n++)
            {
                Reset(n);
                Wellenform[n] = 1;
                Frequenz[n] = 7.0;
                Pan[n] = 0.5;
                for (int i=0; i<9; i++)
                {
                    Envelope[n,i] = 1.0;
                }
                AlterIndex[n] = -1;
            }

            // Stil 0 gets a dark gradient; any other value gets a green one.
            if (Window1.Stil == 0)
            {
                LinearGradientBrush LFOBrush = new LinearGradientBrush();
                LFOBrush.StartPoint = new Point(0, 0);
                LFOBrush.EndPoint = new Point(0, 1);
                LFOBrush.GradientStops.Add(new GradientStop(Colors.DimGray, 0));
                LFOBrush.GradientStops.Add(new GradientStop(Colors.Black, 0.9));
                LFOBrush.GradientStops.Add(new GradientStop(Colors.Black, 0.98));
                LFOBrush.GradientStops.Add(new GradientStop(Colors.DimGray, 1));
                canvasLFO.Background = LFOBrush;
            }
            else
            {
                LinearGradientBrush LFOBrush = new LinearGradientBrush();
                LFOBrush.StartPoint = new Point(0, 0);
                LFOBrush.EndPoint = new Point(0, 1);
                LFOBrush.GradientStops.Add(new GradientStop(Colors.YellowGreen, 0));
                LFOBrush.GradientStops.Add(new GradientStop(Colors.Chartreuse, 1));
                canvasLFO.Background = LFOBrush;
            }

        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Clears every waveform highlight so that only the clicked button stays LightBlue.
        /// </summary>
        private void ResetBottons()
        {
            bSinus.Background = Brushes.Gainsboro;
            bRechteck.Background = Brushes.Gainsboro;
            bDreieck.Background = Brushes.Gainsboro;
            bNoise.Background = Brushes.Gainsboro;
        }

        private void LFOUpdate()
        {
            CalLFO(Track);
            Zeichne(canvasLFO,Track);
        }


        private void bSinus_Click(object sender, RoutedEventArgs e)
        {
            Wellenform[Track] = 1;
            ResetBottons();
            bSinus.Background = Brushes.LightBlue;
            LFOUpdate();
        }

        private void bRechteck_Click(object sender, RoutedEventArgs e)
        {
            Wellenform[Track] = 2;
            ResetBottons();
            bRechteck.Background = Brushes.LightBlue;
            LFOUpdate();
        }

        private void bDreieck_Click(object sender, RoutedEventArgs e)
        {
            Wellenform[Track] = 3;
            ResetBottons();
            bDreieck.Background = Brushes.LightBlue;
            LFOUpdate();
        }


        private void bNoise_Click(object sender, RoutedEventArgs e)
        {
            Wellenform[Track] = 4;
            ResetBottons();
            bNoise.Background = Brushes.LightBlue;
            LFOUpdate();
        }

        /// <summary>
        /// Slider value 35 gives 7 Hz; Window_Loaded multiplies by 5 to go back.
        /// </summary>
        private void sliderFM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Frequenz[Track] = sliderFM.Value / 5;
            LFOUpdate();
        }

        private void sliderSym_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider value 50 gives Pan 0.5.
            Pan[Track] = sliderSym.Value / 100;
            LFOUpdate();
        }



        /// <summary>
        /// Order matters: CalSamples multiplies the envelope and wave buffers, so both must be
        /// computed first. Also makes t the current Track.
        /// </summary>
        public void CalLFO(int t)
        {
           
            Track = t;
            CalEnvelope(Track);
            CalBasis(Track);
            CalSamples(Track);
        }


        public void CalSamples(int t)
        {
            for (int i = 0; i < Samples; i++)
            {
                 sample[t, i] = envelope[t, i] * wave[t, i];
            }
        }

        /// <summary>
        /// Fits the one-second envelope to NumSamples samples: skal = 44100 / NumSamples, so with
        /// NumSamples 22050 sample n reads envelope index 2n, and the whole envelope plays in half
        /// a second. Later samples hold the envelope level at index SampleRate - 10.
        /// </summary>
        public void CalWave(int NumSamples,int t)
        {
            int n;
            Dauer = NumSamples;
            double skal = (double)SampleRate / Dauer;
            double EnvEnd = envelope[t, SampleRate - 10];             // Amplitude bei Envelope =10
            for (n = 0; n < Dauer; n++)
            {
                 sample[t, n] = envelope[t, (int)(n*skal)] * wave[t, n];
            }
            for (n = Dauer; n < Samples; n++)
            {
                sample[t, n] = EnvEnd * wave[t, n];
            }
            
        }

        public void CalBasis(int t)
        {
            int n;
            int p = 1;
            // Phase step in radians per sample.
            double omega = 2.0 * Math.PI / SampleRate * Frequenz[t];
            // Period in samples, truncated: 7 Hz gives 44100 / 7 = 6300. A zero frequency uses a
            // period of 10.
            if (Frequenz[t] != 0) p = (int)( SampleRate / Frequenz[t]);
            else p = 10;
            double y = 0.0;
            double r = 0.0;
            double m=0.0;
            switch (Wellenform[t])
            {
                case 1:
                    for (n = 0; n < Samples; n++)
                    {
                        wave[t, n] = (float)Math.Sin(omega * n);
                    }
                    break;

                case 2:
                    for (n = 0; n < Samples; n++)
                    {
                        // Position within the period from 0 to just under 1. With p 6300 and Pan
                        // 0.25, n % p from 0 to 1575 is high, which is 1576 samples.
                        r = (double)((n % p )) / p;
                        if (r <= Pan[t])
                        {
                            wave[t, n] = 1.0;
                        }
                        else
                        {
                            wave[t, n] = -1.0;
                        }
                        
                    }
                    break;

                case 3:
                    // Rises from -1 to 1 over the first m samples of each period, then falls back
                    // over the remaining p - m. With p 6300 and Pan 0.5, m is 3150 and k1 is 2 /
                    // 3150.
                    m = p * Pan[t];
                    double k1 = 2.0 / m;
                    double k2 = 2.0 / ((double)p - m);
                    for (n = 0; n < Samples; n++)
                    {
                        r = (double)((n % p));
                        if (r < m) y = -1.0 + r * k1;
                        else y = 1.0 - (r - m) * k2;

                        wave[t, n] = (float)y;
                    }
                    break;

                case 4:
                    // A new Random on each call gives fresh noise, in steps of 0.001 from -1.0 to
                    // 0.999.
                    Random rand = new Random();
                    for (n = 0; n < Samples; n++)
                    {
                        wave[t,n] = rand.Next(2000) / 1000.0f - 1.0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Linear interpolation between consecutive breakpoints. Each of the 20 segments fills 2205
        /// samples, which covers indices 0 to 44099. Indices from 44100 on copy the value at 44090.
        /// Tracks above 16 are left untouched.
        /// </summary>
        private void CalEnvelope(int t)
        {
            if (t > 16) return;
 
            int c;
            int differenz;
            for (c = 0; c < 20; c++)
            {
                differenz = SampleRate / 20;
                for (int n = 0; n < differenz; n++)
                {
                    // Segment c at step n = 1102 lies about halfway from breakpoint c to c + 1.
                    envelope[t, c * differenz + n] = Envelope[t, c] + n * (Envelope[t, c + 1] - Envelope[t, c]) / differenz;
                }
            }
            for (c = SampleRate; c < Samples; c++)
            {
                envelope[t, c] = envelope[t, SampleRate-10];
            }
        }




        /// <summary>
        /// Plots 200 points from the first second of track t. Samples are centred at 0.6 of the
        /// height with an amplitude of 0.35 of the height; the envelope runs from 0 at the bottom
        /// edge to 1 at the top. The frequency label shows Frequenz[Track], not Frequenz[t].
        /// </summary>
        public void Zeichne(Canvas canvas,int t)
        {
            Hohe = canvas.ActualHeight;
            Breite = canvas.ActualWidth;
            canvas.ClipToBounds = true;
  
            Polyline sampleLinie = new Polyline();
            Polyline envelopeLinie = new Polyline();

            PointCollection Pc = new PointCollection();
            Point Q = new Point();
            Q.X = 0;Q.Y = 0;

            double xSkal = Breite / 200.0;
            double ySkalBas = -0.35 * Hohe;
            double yOffBas = 0.6 * Hohe;

            TextBlock FrequenzText = new TextBlock();
            FrequenzText.FontSize = Window1.Size12;
            FrequenzText.Text = Frequenz[Track].ToString("f2") + " Hz";
            if (Window1.Stil == 1) FrequenzText.Foreground = Brushes.Red;
            else FrequenzText.Foreground = Brushes.White;
            Canvas.SetTop(FrequenzText, Hohe/40);
            Canvas.SetLeft(FrequenzText, 0.45*Breite);

            double skal = SampleRate / Breite;


            if(Window1.Stil==1) sampleLinie.Stroke = Brushes.Blue;            
            else sampleLinie.Stroke = Brushes.Silver;            
            sampleLinie.StrokeThickness = 2.0;

            // Integer division: 44100 / 200 is 220, so point 200 reads index 44000. This replaces
            // the value set from the width above.
            skal = SampleRate / 200;
            for (int n = 1; n <= 200; n++)
            {
                Q.X = n * xSkal;
                Q.Y = yOffBas + ySkalBas * sample[t,(int) (n * skal)];
                // Point is a struct, so Add stores a copy and Q can be reused.
                Pc.Add(Q);
            }
            sampleLinie.Points = Pc;

            if (Window1.Stil == 1) envelopeLinie.Stroke = Brushes.Red;
            else envelopeLinie.Stroke = Brushes.White;
            envelopeLinie.StrokeThickness = 2.0;

            PointCollection Pc2 = new PointCollection();
            ySkalBas = -1.0 * Hohe - 2.0;

            for (int n = 1; n <= 200; n++)
            {
                Q.X = n * xSkal;
                Q.Y = Hohe + ySkalBas*envelope[t, (int)(n * skal)];
                Pc2.Add(Q);
            }
            envelopeLinie.Points = Pc2;

            // Replaces whatever was drawn before instead of adding to it.
            canvas.Children.Clear();
            canvas.Children.Add(sampleLinie);
            canvas.Children.Add(envelopeLinie);
            canvas.Children.Add(FrequenzText);
            canvas.UpdateLayout();
        }

        private void sliderSym_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Setting the slider values raises their ValueChanged handlers when the values change.
        /// These write back into Frequenz and Pan, so Pan ends up truncated to whole percent.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            sliderFM.Value = 5 * Frequenz[Track];
            sliderSym.Value = (double) (int)(Pan[Track] * 100.0);
            CalLFO(Track);
        }

        /// <summary>
        /// Flattens all 21 breakpoints to full level and recomputes the track.
        /// </summary>
        public void Reset(int t)
        {
            for (int i = 0; i <= 20; i++)
            {
                Envelope[t, i] = 1.0;
            }
            CalLFO(t);
        }

        /// <summary>
        /// Writes 26 lines: the "LFO" header, the format number 1, waveform, frequency, Pan, then
        /// 21 envelope values. The numbers use the current culture's formatting.
        /// </summary>
        public void Save(StreamWriter sw,int t)
        {
                sw.WriteLine("LFO");
                sw.WriteLine(1);
                sw.WriteLine(Wellenform[t].ToString());
                sw.WriteLine(Frequenz[t].ToString());
                sw.WriteLine(Pan[t].ToString());
                for (int n = 0; n <= 20; n++) sw.WriteLine(Envelope[t,n].ToString());
        }

        /// <summary>
        /// Reads the header line without checking it. If the format number is not 1, it stops after
        /// two lines. Parse errors are swallowed, so the fields read before the error keep their
        /// new values. The buffers are not recomputed here; CalLFO must follow.
        /// </summary>
        public void Lade(StreamReader sr, int t)
        {

            int v;
            string text;
            text = sr.ReadLine();
            try
            {
                v = Convert.ToInt32(sr.ReadLine());
                if (v != 1) return;

                Wellenform[t] = Convert.ToInt32(sr.ReadLine());
                Frequenz[t] = Convert.ToDouble(sr.ReadLine());
                Pan[t] = Convert.ToDouble(sr.ReadLine());
  
                for (int n = 0; n <= 20; n++)
                {
                    Envelope[t, n] = Convert.ToDouble(sr.ReadLine());
                }
            }
            catch { }
        }

        private void canvasLFO_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseWeg(canvasLFO,Track, sender, e);
            Zeichne(canvasLFO, Track);
        }

        /// <summary>
        /// Acts only while the left button is down. Index rounds x to the nearest breakpoint: the
        /// width / 40 offset is half a segment. For a width of 400 and x = 95, bo is 10 and 20 *
        /// 105 / 400 = 5.25, which gives 5. yval is 0 at the bottom and 1 at the top.
        /// </summary>
        public void MouseWeg(Canvas canvas, int t, object sender, System.Windows.Input.MouseEventArgs e)
        {
            double yval=0;
            Pos = e.GetPosition(canvas);
            Breite = canvas.ActualWidth;
            Hohe = canvas.ActualHeight;

            double bo = Breite / 40.0;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Index = (int)(20.0 * (Pos.X + bo) / Breite);
                if (Index >= 0 && Index <= 20)
                {
                    yval = (Hohe - Pos.Y) / Hohe;
                    // AlterIndex is not reset when the button is released, so a new click draws a
                    // line from the last point of the previous drag.
                    if (AlterIndex[t] < 0) AlterIndex[t] = 0;
                    // Fills a straight line from the old breakpoint to the new one, so a fast drag
                    // leaves no breakpoints skipped. For example, AlterIndex 2 at 1.0 and Index 5
                    // with yval 0.4 give a slope of -0.2, so points 3, 4 and 5 become 0.8, 0.6 and
                    // 0.4.
                    if (AlterIndex[t] < Index)
                    {
                        double steigung = (yval - Envelope[t,AlterIndex[t]]) / (Index - AlterIndex[t]);
                        for (int j = AlterIndex[t]; j <= Index; j++)
                        {
                            Envelope[t, j] = Envelope[t, AlterIndex[t]] + steigung * (j - AlterIndex[t]);
                        }
                    }
 
                    // Same interpolation for a leftward drag. The slope formula works in both
                    // directions because the index difference is negative here.
                    if (AlterIndex[t] > Index)
                    {
                        double steigung = (yval - Envelope[t,AlterIndex[t]]) / (Index - AlterIndex[t]);
                        for (int j = AlterIndex[t]; j >= Index; j--)
                        {
                            Envelope[t, j] = Envelope[t, AlterIndex[t]] + steigung * (j - AlterIndex[t]);
                        }
                    }
                    if (AlterIndex[t] == Index)
                    {
                        Envelope[t, Index] = yval;
                    }
                    CalLFO(t);
                    AlterIndex[t] = Index;
                }
            }
        }

        /// <summary>
        /// A single click takes the same path as a drag, so it sets one breakpoint and redraws.
        /// </summary>
        private void canvasLFO_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           MouseWeg(canvasLFO, Track, sender, e);
           Zeichne(canvasLFO, Track);
        }
    }

}
