/*
 * Computes a 256-point waveform table for the chosen wave type and draws it on a canvas. The combo
 * box position is mapped to a shape number, which together with the PAN slider value (0..1)
 * selects the shape in CalWelle; zeichneWelle then plots the Sample array. Choosing a wave closes
 * the window, leaving the public Wellenform and PAN for the caller to read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Synth
{
  /// <summary>
  /// Interaction logic for Wellen.xaml
  /// </summary>
  public partial class Wellen : Window
  {
	public int Wellenform;
	private int Wahl;
	/// <summary>
	/// Welle and cbItem are filled for indexes 1 to 10; slot 0 stays unused.
	/// </summary>
	public string[] Welle = new string[17];
	private ComboBoxItem[] cbItem = new ComboBoxItem[17];
	public double PAN = 1.0;
	private double[] Sample = new double[256];

	Random random = new Random();

	public Wellen()
	{
	  this.InitializeComponent();
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
	  this.comboWellen.Background = Brushes.LightBlue;
	  this.comboWellen.Visibility = Visibility.Visible;
		Welle[1] = "Sinus";
		Welle[2] = "Rechteck";
		Welle[3] = "Dreieck";
		Welle[4] = "Sinuid";
		Welle[5] = "Abs Sinus";
		Welle[6] = "Hyper";
		Welle[7] = "RingMod";
		Welle[8] = "FM Kaskade";
		Welle[9] = "FM Parallel";
		Welle[10] = "Noise";

		{
			string s;
			for (int i = 1; i <= 10; i++)
			{
				s = "   " + i.ToString("d2") + "  " + Welle[i];
				cbItem[i] = new ComboBoxItem();	// Combo box in xaml anlegen !!
				cbItem[i].Content = s;
				comboWellen.Items.Add(cbItem[i] );
			}
		}
		// Wellenform 0, the default, falls back to shape 1.
		if (Wellenform < 1) { Wellenform = 1; }
		CalWelle(Wellenform, PAN);
		zeichneWelle(canvasWelle);
	}

	private void comboWellen_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
	  Wahl = this.comboWellen.SelectedIndex + 1;                                   
	  // List positions 4, 6, 7, 8 and 9 map to other shape numbers, e.g. picking "Sinuid" at
	  // position 4 computes case 7; the drawn label still uses Welle[Wahl], the list position.
	  switch (Wahl)
	  {
		case 4:
		  Wellenform = 7;
		  break;
		case 6:
		  Wellenform = 8;
		  break;
		case 7:
		  Wellenform = 9;
		  break;
		case 8:
		  Wellenform = 6;
		  break;
		case 9:
		  Wellenform = 4;
		  break;
		default:
		  Wellenform = Wahl;
		  break;
	  }
	  CalWelle(Wellenform, PAN);
	  zeichneWelle(canvasWelle);
	  Close();
	}

	private void CalWelle(int N, double S)
	{
	  double a = Math.PI / 32.0;
	  int i, N32;
	  double o, m;
	  int Ns = 64;
	  int rep;
	  double f, f1, f2;
	  double del = 0.5;	// Dellaes
		double y1, y2;
	  // mid is taken from S before the 0.01 clamp below, so it can be 0; S = 1 gives 32, half of
	  // the 64-sample period.
	  int mid = (int)(S * Ns / 2.0); // Index teilt die Wellen

	  f = a;
	  f1 = 2 * a;
	  f2 = 3 * a;

	  // S=PAN Wert zwischen 0.00 .. 1.0	
	  // der Wert S wird als Verhältnis der halben Senkenzzeit der Sinushüllkurve genommen
	  //  Bereich mit Senkenzeit = Int(S*32)     0... Maximaler Wert=31
	  //  Bereich mit höherer Freq = Ns-mid
	  if (S < 0.01) { S = 0.01; }
	  // o splits each 64-sample period: S = 0.5 gives o = 16 and m = 48, so the square wave is
	  // high for 16 samples and low for 48, and the triangle rises over 16 and falls over 48.
	  o = S * Ns / 2;
	  m = Ns - o;
	  switch (N)
	  {
		case 1:  // 1 PERIODE Sinuswellezwischen Momentum 0.0 .......... 1.0
		  // a = π/32 makes one period 64 samples long, so 256 samples hold four periods.
		  for (i = 0; i < 32 * 8; i++)
		  {
			Sample[i] = Math.Sin(a * i); // 1 Periode 32*8=256
		  }
		  break;

		case 2:
		  for (rep = 0; rep < 4; rep++)
		  {
			for (i = 0; i < Ns; i++)
			{
			  if (i < o)
			  {
				Sample[i + 64 * rep] = 1;
			  }
			  else
			  {
				Sample[i + rep * 64] = -1;
			  }
			}
		  }
		  break;

		case 3:  // Dreieck 45 Grad
		  for (rep = 0; rep < 4; rep++)
		  {
			for (i = 0; i < Ns; i++)
			{
			  if (i < o)
			  {
				Sample[i + rep * 64] = 2 * (double)i / o - 1;
			  }
			  else
			  {
				Sample[i + rep * 64] = 1 - 2 * ((double)i - o) / m;
			  }

			}
		  }
		  break;

		case 4: //Sinuid ursprüngliche Version
		  for (i = 0; i < 256; i++) // f = a = PI/32  Nullwert bei i=64
		  {
			// The sample index itself is used in radians, not scaled by a.
			Sample[i] = Math.Sin(i + Math.Sin(i) + Math.Sin(2.0 * i) + Math.Sin(3.0 * i) + Math.Sin(4.0 * i));
		  }
		  break;

		case 5:
		  // Abs+Sinuswelle zwischen Momentum 0.0 = Sinus .......... 1.0 = Mirror
		  f = a * 32 / mid;  // mid 32 .. 31
		  f1 = a * 32 / (Ns - mid);
		  for (i = 0; i <= mid; i++)
		  {
			Sample[i] = 2 * (Math.Sin(f * i) - 0.5);
		  }
		  for (i = mid; i < Ns; i++)
		  {
			Sample[i] = 2 * (Math.Sin(f1 * (i - mid)) - 0.5);
		  }
		  // Copies the first 64 samples into the other three quarters; cases 7, 8 and 9 fill the
		  // table the same way.
		  for (rep = 1; rep <= 3; rep++)
		  {
			for (i = 0; i < Ns; i++)
			{
			  Sample[i + rep * Ns] = Sample[i];
			}
		  }
		  break;

		case 6: // HyperSine   original
		  for (i = 0; i < 256; i++)
		  {
			Sample[i] = Math.Sin(a * i + 2 * Math.Sin(a * 2 * i + Math.Sin(a * 3 * i) + 3 * Math.Sin(a * 4 * i + Math.Sin(a * 5 * i))));
		  }
		  break;

		case 7: // mit Att Dest  19.1.07   alte Werte, nicht periodisch, an 31 oder 32 aufholen und wiederholen
		  y1 = 1;
		  y2 = 1;
		  // mid is 0 whenever S is below 1/32; raising it to 1 keeps f finite.
		  if (mid == 0) { mid = 1; }
		  f = Math.PI / mid;
		  f1 = Math.PI / (Ns - mid);

		  for (i = 0; i <= mid; i++) // midmax = 32, Senkenzeit rel=0
		  {
			// The positive half-sine spans samples 0..mid and the negative one the rest of the 64,
			// e.g. S = 0.25 gives mid 8, so 8 samples up and 56 down.
			Sample[i] = (y1)*Math.Sin(f * i); // 0... 1 = (Nachschwingvol. y1)*Sinus
		  }
		  for (i = mid + 1; i <= Ns; i++) // midmax = 32, Senkenzeit rel=0
		  {
			Sample[i] = -(y2) * Math.Sin(f1 * (i - mid));
		  }

		  // 31..0 nachholen als -31..0
		  for (rep = 1; rep <= 3; rep++)
		  {
			for (i = 0; i < Ns; i++)
			{
			  Sample[i + rep * 64] = Sample[i];
			}
		  }
		  break;

		case 8: // wie 5: DreickSsinus mit Att Dest mid=0..32 (welliges Dreieck) wurde als 5 verwendet !!!!
		  if (mid == Ns) { mid = Ns-1; }
		  f = Ns - mid;
		  for (i = 0; i <= mid; i++)
		  {
			Sample[i] = 2.0 * i / (mid) - 1;
		  }
		  for (i = mid; i <= Ns; i++)
		  {
			Sample[i] = 2.0 * (i-mid) / (f) - 1;
		  }
		  for (rep = 1; rep <= 3; rep++)
		  {
			for (i = 0; i < Ns; i++)
			{
			  Sample[i + rep * 64] = Sample[i];
			}
		  }
		  break;

		case 9: // original
		  // With del = S, S = 0 gives a plain sine of amplitude 2, and S = 1 multiplies it by
		  // sines at two and three times its frequency.
		  del = S;
		  for (i = 0; i < Ns; i++)
		  { // mit automh +dellay
			Sample[i] = 2 * Math.Sin(f * i) * (1 - del + del * Math.Sin(f1 * i)) * (1 - del + del * Math.Sin(f2 * i));
		  }
		  for (rep = 1; rep <= 3; rep++)
		  {
			for (i = 0; i < Ns; i++)
			{
			  Sample[i + rep * 64] = Sample[i];
			}
		  }
		  break;

		case 10:	// Noise
		  for(i = 0; i <256 ; i++)
		  {
			// Next(100) returns 0..99, so samples range from -1 to 0.98 and change on every
			// recalculation.
			del = random.Next(100);
			Sample[i] = (del/50) - 1;
		  }
		  break;
	} // switch()
	}

	private void zeichneWelle(Canvas canvas) // mit Skalierung auf Canvas-Abmessungen
	{
	  canvas.Background = Brushes.Blue;
	  int i;
	  double Hc = canvas.ActualHeight;
	  double Wc = canvas.ActualWidth;
	  canvas.ClipToBounds = true;

	  Polyline pl1 = new Polyline();
	  PointCollection pc1 = new PointCollection();
	  Point P1 = new Point();

	  // Canvas Y grows downward, so the scale is negative: a sample of 1 lands at 0.25 of the
	  // height and -1 at 0.95.
	  double Psca = -0.35 * Hc; // Y Skalierung der Waveform
	  double Yoff = Hc * 0.6;	 // Y Offset

	  TextBlock txt = new TextBlock();
	  txt.FontSize = 12;
	  int z = 1;
	  if (Wahl > 0) { z = Wahl; }
	  txt.Text = Welle[z];
	  txt.Foreground = Brushes.Red;
	  Canvas.SetTop(txt, Hc / 40);
	  Canvas.SetLeft(txt, Wc * 0.45);

	  pl1.Stroke = Brushes.Blue;
	  pl1.StrokeThickness = 2;
	  for (i = 0; i < 256; i++)
	  {
		// X is the sample index plus 2, one pixel per sample whatever the canvas width.
		P1.X = i + 2;
		P1.Y = Yoff + Psca * Sample[i];
		pc1.Add(P1);
	  }
	  pl1.Points = pc1;

	  canvas.Background = Brushes.YellowGreen;
	  // Clearing first leaves only the newest curve and label on the canvas.
	  canvas.Children.Clear();
	  canvas.Children.Add(pl1);
	  canvas.Children.Add(txt);
	  canvas.UpdateLayout();
	}

	private void sliderPan_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
	{
	  // A slider value of 50 gives PAN 0.5; the table and picture are redone on every move.
	  PAN = sliderPan.Value / 100.0;
	  CalWelle(Wellenform, PAN);
	  zeichneWelle(canvasWelle);
	}
  }
}
