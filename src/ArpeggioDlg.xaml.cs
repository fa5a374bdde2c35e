/*
 * Plays a four-step arpeggio by calling the synthesizer on Window1 from a timer. The dialog's
 * controls fill shared fields: Reihe picks the chord tone for each step, Relativ holds the
 * frequency ratios of the chosen chord, and Takt, Nachklang and Decay set step spacing, note
 * length and loudness falloff. The timer runs from construction on, but each tick does nothing
 * while Grundton is 0. Start and Stop toggle the timer together with Window1.RunAll. Closing only
 * hides the window, so the instance and its settings persist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using System.Timers;

namespace Synth
{
	/// <summary>
	/// Interaction logic for ArpeggioDlg.xaml
	/// </summary>
	public partial class ArpeggioDlg : Window
	{
		public int ON = 0;
		/// <summary>
		/// Neu is only read and cleared here; setting it to 1 from outside restarts a chord-mode
		/// pass at step 1 with the current Grundton.
		/// </summary>
		public int Neu = 0;
		public int Loop = 1;
		public int Spielart = 1;
		public int Takt = 8;
		/// <summary>
		/// Index 0 of these arrays is never read; steps and chord tones are numbered 1..4, and a
		/// Reihe entry of 0 makes that step silent.
		/// </summary>
		public int[] Reihe = new int[5];
		private int Test = 1;
		public double[] Relativ = new double[5];
		public double[] FRel = new double[5];
		public double[] Vol = new double[5];

		public double Nachklang;
		public double Decay;
		private double Velocity;
		/// <summary>
		/// Grundton is the requested base frequency; Basiston is the one played, taken over from
		/// Grundton only at the start of a cycle.
		/// </summary>
		public double Grundton;
		public double Basiston;

		/// <summary>
		/// Elapsed is raised on a thread-pool thread; OnTimedEvent touches no controls, only fields
		/// and Window1.
		/// </summary>
		private System.Timers.Timer LoopTimer = new System.Timers.Timer(250);
		private double Timeinterval = 250;
		private double RF = 1;
		private int Zufall = 1;
		private double Dauer = 250;

		private Random rand = new Random();
		private int AkkNr = 1;

		public ArpeggioDlg()
		{
			this.InitializeComponent();
			this.radioLoop.IsChecked = true;
			this.radioSpiel1.IsChecked = true;
			this.radioT8.IsChecked = true;
			Reihe[1] = 1;
			Reihe[2] = 2;
			Reihe[3] = 3;
			Reihe[4] = 4;
			Nachklang = 0.5;
			Decay = 0.0;
			Grundton = 0.0;
			SetAkkord(2);
			Timeinterval = 250;
			LoopTimer.Interval = Timeinterval;
			LoopTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
			LoopTimer.Enabled = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.textR1.Text = Reihe[1].ToString();
			this.textR2.Text = Reihe[2].ToString();
			this.textR3.Text = Reihe[3].ToString();
			this.textR4.Text = Reihe[4].ToString();
			if ((Nachklang < 0) | (Nachklang > 1)) { Nachklang = 0.5; }
			this.sliderDelay.Value = Nachklang;
			if ((Decay < 0) | (Decay > 1)) { Decay = 0.0; }
			this.sliderDecay.Value = Decay;
			if (Window1.Tempo > 60)
			{
				// At Tempo 120 and Takt 8 this gives 240000 / 120 / 8 = 250 ms per step, the same
				// as the radioT handlers' 60000 / Tempo * 4 / Takt; at Tempo 60 or below the
				// interval stays as it was.
				Timeinterval = 240000.0 / Window1.Tempo / Takt;
			}
			LoopTimer.Interval = Timeinterval;
			SetDauer();
		}

		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			// Base frequency 0 makes the tick a no-op, which keeps the always-running timer silent
			// after construction.
			if (Grundton == 0) { return; }
			AkkNr = AkkNr + 1; // Akkorddurchlauf
			if ((Loop == 1) && (AkkNr > 4))
			{
				AkkNr = 1;
			}
			// In chord mode AkkNr keeps growing past 4 and every later tick returns below, until
			// Neu restarts the pass.
			if ((Loop == 0) && (Neu == 1))
			{
				Neu = 0;
				AkkNr = 1;
				Basiston = Grundton;
			}
			if (AkkNr > 4) { return; } // Ende, Akkorddurchlauf
									   // neuer Grundton
			if ((Grundton != Basiston) && (AkkNr == 1))
			{
				// neuer Grundton: beim nächen Spielen übernehmen
				Basiston = Grundton;
			}
			if (Reihe[AkkNr] == 0) { return; } // auslassen
			if (Spielart == 3)
			{
				Zufall = rand.Next(1, 4); // Werte 1,2,3 !!!
				if (Zufall == 0) { return; }
				// Random mode uses Reihe only for the skip check above and picks one of
				// Relativ[1..3].
				RF = Relativ[Zufall]; // Zufall
			}
			else
			{
				// Reihe maps the step to a chord tone; with pattern 2, step 1 plays Relativ[4].
				RF = Relativ[Reihe[AkkNr]]; // berechnen
			}
			// Loudness falls linearly over the four steps and is then squared: Decay 0.5 at step 3
			// gives 1 - 0.5*2/4 = 0.75, squared 0.5625. Decay 0 keeps every step at 1.
			Velocity = 1.0 - Decay * (AkkNr - 1) / 4.0;
			Velocity *= Velocity;
			// zur Tonerzeugung auf Window1 zugreifen
			Window1.makeKlang(Window1.Track, Basiston * RF, Dauer, Velocity);
			// Dauer is in milliseconds like the timer interval; times 44.1 it becomes a count at
			// 44.1 per millisecond, e.g. 625 ms gives 27562.
			Window1.Polyphon(Window1.Track, (int)(Dauer * 44.1));
		}

		public void Start()
		{
			ON = 1;
			Window1.RunAll = 1;
			AkkNr = 0;
			SetDauer();
			LoopTimer.Start();
		}
		public void Stop()
		{
			ON = 0;
			Window1.RunAll = 0;
			LoopTimer.Stop();
		}


		#region controls

		private void sliderDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			Nachklang = sliderDelay.Value;
			SetDauer();
		}

		/// <summary>
		/// Note length is one beat (60000 / Tempo ms, or 500 ms at Tempo 60 or below), stretched by
		/// 1 + 3*Nachklang and scaled by 4/Takt. Tempo 120, Nachklang 0.5, Takt 8: 500 * 2.5 * 4 /
		/// 8 = 625 ms, longer than the 250 ms step interval.
		/// </summary>
		private void SetDauer()
		{
			if (Window1.Tempo > 60)
			{
				Dauer = 60000.0 / Window1.Tempo; //   60 Sek / Tempo
			}
			else
			{
				Dauer = 500;
			}
			Dauer = (1 + 3 * Nachklang) * Dauer * 4 / Takt;
		}

		private void bTest_Click(object sender, RoutedEventArgs e)
		{
			// Grundton 0 counts as not playing, so the button starts even if ON is 1; a base
			// frequency below 50 is replaced with 262 first.
			if ((ON == 0) || (Grundton == 0))
			{
				bTest.Content = "Stop";
				if (Grundton < 50) { Grundton = 262; }
				Start();
			}
			else
			{
				bTest.Content = "Start";
				Stop();
			}
		}

		private void bOK_Click(object sender, RoutedEventArgs e)
		{
			this.Hide();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close and hiding keeps the instance usable for a later Show.
			e.Cancel = true;
			this.Hide();
		}

		/// <summary>
		/// Each pattern button rewrites Reihe and its four text boxes; patterns 1 and 3 share the
		/// order 1,2,3,4 and differ only in Spielart.
		/// </summary>
		private void radioSpiel1_Checked(object sender, RoutedEventArgs e)
		{
			Spielart = 1;
			Reihe[1] = 1;
			Reihe[2] = 2;
			Reihe[3] = 3;
			Reihe[4] = 4;
			UpdateReihe();
		}
		private void radioSpiel2_Checked(object sender, RoutedEventArgs e)
		{
			Spielart = 2;
			Reihe[1] = 4;
			Reihe[2] = 3;
			Reihe[3] = 2;
			Reihe[4] = 1;
			UpdateReihe();
		}
		private void radioSpiel3_Checked(object sender, RoutedEventArgs e)
		{
			Spielart = 3;
			Reihe[1] = 1;
			Reihe[2] = 2;
			Reihe[3] = 3;
			Reihe[4] = 4;
			UpdateReihe();
		}
		private void radioSpiel4_Checked(object sender, RoutedEventArgs e)
		{
			Spielart = 4;
			Reihe[1] = 1;
			Reihe[2] = 2;
			Reihe[3] = 3;
			Reihe[4] = 2;
			UpdateReihe();
		}

		private void UpdateReihe()
		{
			this.textR1.Text = Reihe[1].ToString();
			this.textR2.Text = Reihe[2].ToString();
			this.textR3.Text = Reihe[3].ToString();
			this.textR4.Text = Reihe[4].ToString();
		}

		private void radioLoop_Checked(object sender, RoutedEventArgs e)
		{
			Loop = 1;
		}

		private void radioAkkord_Checked(object sender, RoutedEventArgs e)
		{
			Loop = 0;
		}

		/// <summary>
		/// The four Takt handlers differ only in the Takt value; each recomputes the step interval
		/// and note length immediately.
		/// </summary>
		private void radioT4_Checked(object sender, RoutedEventArgs e)
		{
			Takt = 4;
			if (Window1.Tempo > 60)
			{
				Timeinterval = 60000.0 / Window1.Tempo; //   60 Sek / Tempo
			}
			else
			{
				Timeinterval = 500;
			}
			Timeinterval = Timeinterval * 4 / Takt;
			LoopTimer.Interval = Timeinterval;
			SetDauer();
		}

		private void radioT8_Checked(object sender, RoutedEventArgs e)
		{
			Takt = 8;
			if (Window1.Tempo > 60)
			{
				Timeinterval = 60000.0 / Window1.Tempo; //   60 Sek / Tempo
			}
			else
			{
				Timeinterval = 500;
			}
			Timeinterval = Timeinterval * 4 / Takt;
			LoopTimer.Interval = Timeinterval;
			SetDauer();
		}

		private void radioT16_Checked(object sender, RoutedEventArgs e)
		{
			Takt = 16;
			if (Window1.Tempo > 60)
			{
				Timeinterval = 60000.0 / Window1.Tempo; //   60 Sek / Tempo
			}
			else
			{
				Timeinterval = 500;
			}
			Timeinterval = Timeinterval * 4 / Takt;
			LoopTimer.Interval = Timeinterval;
			SetDauer();
		}

		private void radioT32_Checked(object sender, RoutedEventArgs e)
		{
			Takt = 32;
			if (Window1.Tempo > 60)
			{
				Timeinterval = 60000.0 / Window1.Tempo; //   60 Sek / Tempo
			}
			else
			{
				Timeinterval = 500;
			}
			Timeinterval = Timeinterval * 4 / Takt;
			LoopTimer.Interval = Timeinterval;
			SetDauer();
		}

		/// <summary>
		/// Accepts only whole numbers 0..4; out-of-range input clears the box, and text int.Parse
		/// rejects, including the empty box, throws and leaves Reihe unchanged.
		/// </summary>
		private void textR1_TextChanged(object sender, TextChangedEventArgs e)
		{
			int a = Reihe[1];

			try
			{
				a = int.Parse(this.textR1.Text);
				if ((a >= 0) & (a <= 4))
				{
					Reihe[1] = a;
					this.textR1.Text = Reihe[1].ToString();
				}
				else
				{
					this.textR1.Text = "";
				}
			}
			catch
			{
			}
		}

		private void textR2_TextChanged(object sender, TextChangedEventArgs e)
		{
			int a = Reihe[2];

			try
			{
				a = int.Parse(this.textR2.Text);
				if ((a >= 0) & (a <= 4))
				{
					Reihe[2] = a;
					this.textR2.Text = Reihe[2].ToString();
				}
				else
				{
					this.textR2.Text = "";
				}
			}
			catch
			{
			}
		}

		private void textR3_TextChanged(object sender, TextChangedEventArgs e)
		{
			int a = Reihe[3];

			try
			{
				a = int.Parse(this.textR3.Text);
				if ((a >= 0) & (a <= 4))
				{
					Reihe[3] = a;
					this.textR3.Text = Reihe[3].ToString();
				}
				else
				{
					this.textR3.Text = "";
				}
			}
			catch
			{
			}
		}

		private void textR4_TextChanged(object sender, TextChangedEventArgs e)
		{
			int a = Reihe[4];

			try
			{
				a = int.Parse(this.textR4.Text);
				if ((a >= 0) & (a <= 4))
				{
					Reihe[4] = a;
					this.textR4.Text = Reihe[4].ToString();
				}
				else
				{
					this.textR4.Text = "";
				}
			}
			catch
			{
			}
		}

		private void sliderDecay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			Decay = sliderDecay.Value;
		}

		private void listAkkord_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int n;
			// With no selection SelectedIndex is -1, so n is 0 and SetAkkord only resets
			// Relativ[1].
			n = this.listAkkord.SelectedIndex + 1;
			//4er Akkorde
			SetAkkord(n);
		}

		#endregion controls

		#region Akkorde

		/// <summary>
		/// Relativ holds ratios against Basiston, tone 1 always at 1; in case 2 a base of 262 gives
		/// 262, 327.5, 393 and 524. Case 11 and any unlisted n keep tones 2..4 from the previous
		/// chord.
		/// </summary>
		public void SetAkkord(int n)
		{
			Relativ[1] = 1;
			switch(n)
			{
				case 1: // alle gleich
					Relativ[2] = 1.0;
					Relativ[3] = 1.0;
					Relativ[4] = 1.0;
					break;

				case 2: // z.B. C durm7b a c e g
					Relativ[2] = 5 / 4.0;
					Relativ[3] = 6 / 4.0;
					Relativ[4] = 8 / 4.0;
					break;

				case 3:// sus4 a d e g
					Relativ[2] = 5.0 / 4.0;
					Relativ[3] = 4.0 / 3.0;
					Relativ[4] = 5.0 / 3.0;
					break;

				case 4: // a c d g
					Relativ[2] = 5.0 / 4.0;
					Relativ[3] = 6.0 / 4.0;
					Relativ[4] = 7.0 / 4.0;
					break;

				case 5: // 5 Oktave + dur
					Relativ[2] = 12.0 / 10.0;
					Relativ[3] = 14.0 / 10.0;
					Relativ[4] = 22.0 / 14.0;
					break;

				case 6: // 5 Oktave + sus
					Relativ[2] = 12.0 / 10.0;
					Relativ[3] = 4.0 / 3.0;
					Relativ[4] = 5.0 / 3.0;
					break;

				case 7: // 5 Kanon gis e fis cis
					Relativ[2] = 9.0 / 8.0;
					Relativ[3] = 14.0 / 10.0;
					Relativ[4] = 5.0 / 3.0;
					break;

				case 8: // a c fis e
					Relativ[2] = 12.0 / 10.0;
					Relativ[3] = 6.0 / 4.0;
					Relativ[4] = 7.0 / 4.0;
					break;

				case 9: // dur sext f4
					Relativ[2] = 4.0 / 3.0;
					Relativ[3] = 22.0 / 14.0;
					Relativ[4] = 8.0 / 4.0;
					break;

				case 10: // 5 Oktav + sus2
					Relativ[2] = 12.0 / 10.0;
					Relativ[3] = 4.0 / 3.0;
					Relativ[4] = 5.0 / 3.0;
					break;

				case 11:
					break;

				case 12: // 5,Oktav
					Relativ[2] = 2.0;
					Relativ[3] = 4.0;
					Relativ[4] = 8.0;
					break;

				case 13: // 5,8
					Relativ[2] = 2.0;
					Relativ[3] = 3.0;
					Relativ[4] = 4.0;
					break;

				case 14: // 5,Oktav,10
					Relativ[2] = 3.0;
					Relativ[3] = 5.0;
					Relativ[4] = 7.0;
					break;

				case 15:
					Relativ[2] = 2.0;
					Relativ[3] = 4.0;
					Relativ[4] = 6.0;
					break;

				default:
					break;
			} // switch
		}
		#endregion Akkorde

	}
}
