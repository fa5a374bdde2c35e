/*
 * Previews a modulation curve: two sliders set a frequency and an amplitude, and each change
 * stores the value and redraws a sine wave with a frequency label on canvasFMM. Window_Loaded sets
 * defaults of 0.5 and 7 Hz when no amplitude is set yet, then draws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Synth
{
    public partial class LFM : Window
    {
        public double Frequenz;
        public double Amplitude;
        /// <summary>
        /// Counts calls to zeichneFMM; the first two return without drawing, and only the third and
        /// later ones plot.
        /// </summary>
        private int merk;
        public LFM()
        {
            InitializeComponent();
        }

        private void sliderFrequenz_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Frequenz = sliderFrequenz.Value;
            zeichneFMM();
           
        }
        private void zeichneFMM()
        {
            if (merk < 2)
            {
                merk++;
            }
            else
            {
                double höhe = canvasFMM.ActualHeight;
                double breit = canvasFMM.ActualWidth;

                Polyline wellenlinie = new Polyline();
                 PointCollection punkte = new PointCollection();
                Point p;
                p = new Point();

                TextBlock tb = new TextBlock();
                tb.FontSize = 14;
                tb.Text = Frequenz.ToString("f2") + " Hz";
                Canvas.SetTop(tb, höhe / 40);
                Canvas.SetLeft(tb, breit * 0.4);
              

                double stepX = breit / 200;
                // The curve is centred at 60% of the height and swings by up to 0.35 of the height
                // times Amplitude; with Amplitude 0.5 that is ±17.5%.
                double amp = -höhe * 0.35;
                double a0 = 0.6 * höhe;
                int i;

                // Scales the 200 steps so the width shows Frequenz full periods, e.g. 7 cycles at
                // 7 Hz.
                double norm = 2 * Math.PI * Frequenz / 200;
                for (i = 0; i <= 200; i++)          // i *** wird die x - Variable!
                {
                    p.X = i * stepX;
                    p.Y = a0 - amp * Amplitude * Math.Sin(norm * i);
                    punkte.Add(p);
                }
                wellenlinie.Points = punkte;

                wellenlinie.Stroke = Brushes.Red;
                wellenlinie.StrokeThickness = 2;

                canvasFMM.Background = Brushes.Chartreuse;
                // Clearing first makes each redraw replace the old curve and label instead of
                // stacking them.
                canvasFMM.Children.Clear();
                canvasFMM.Children.Add(wellenlinie);

                canvasFMM.Children.Add(tb);
                canvasFMM.UpdateLayout();
            }
        }

        private void sliderAmplitude_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Divides by 16, so a slider value of 8 gives the default amplitude 0.5.
            Amplitude = sliderAmplitude.Value/16;
            zeichneFMM();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Amplitude == 0)
            {
                Amplitude = 0.5;
                Frequenz = 7;
            }
          zeichneFMM();
        }
    }
}
