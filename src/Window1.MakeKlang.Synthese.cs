/*
 * Generates one note's samples into shared Window1 arrays, mostly the sample rows, using FM
 * operator chains, resampling of stored recordings, drum copies, plucked-string feedback loops and
 * wavetable periods. Most methods first derive an integer period length lange from the sample rate
 * and pitch. They store it with FDigital and SampleLange in shared fields, then compute one period
 * and repeat it or feed it back until SampleLange samples are filled, and finally zero the tail.
 * Envelopes come from the Window1.alpha or Window1.Adsr arrays, found by scaling the output
 * position into the envelope index range. Results and working values such as Window1.p, lange and
 * x live in shared fields that each call overwrites, so a caller that needs FDigital or lange must
 * read it before the next call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using System.Windows.Threading;

namespace Synth {
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window {

		#region FM-Synthese

		public partial class MakeKlang {

			/// <summary>
			/// Builds an FM note in sample row 0 from four operators, where operator 4 feeds down
			/// toward 1. Each step computes one period of lange samples and writes it x times, so
			/// the envelope values change only once every x periods.
			/// </summary>
			private void FMKlang(int t, double F1, int n, int SampleDauer) {
				int i;

				// M2 is the modulation depth: in this method every modulator value is multiplied
				// by 2π·Frei1[t] before it is added to a phase.
				float M2 = (float)(PI2 * Window1.Frei1[t]);

				Window1.p = 0;

				// Truncating the period to whole samples shifts the pitch slightly, so FDigital is
				// the frequency actually produced, and SampleLange scales the duration by FDigital
				// / F1. Example: if SamplesSecound / F1 were 100.9, lange is 100 and FDigital is
				// SamplesSecound / 100.
				Window1.lange = (int)(SamplesSecound / F1);
				wf = PI2 / Window1.lange;
				FDigital = (double)SamplesSecound / Window1.lange;
				SampleLange = (int)(SampleDauer * FDigital / F1);
				if (SampleLange > Window1.Samples) SampleLange = Window1.Samples;

				
				// x is the number of copies of each computed period written per step, aiming at
				// about 500 samples: lange 100 gives x = 5, and any lange above 500 gives x = 1.
				Window1.x = 500 / Window1.lange;
				if (Window1.x < 1)
					Window1.x = 1;

				int a;

				float M;
				double md;
				float V;
				int h;
				float A;

				// alphastep maps the output position p to the envelope index, so p = SampleLange
				// would reach index Alphafaktor.
				float alphastep = (float)(Window1.Alphafaktor / SampleLange);

				do {
					
					// Operator 4 is never modulated; at zero or negative envelope its row is
					// cleared so operator 3 receives no modulation. Each loop writes lange + 1
					// values, and the extra one is overwritten by the start of the next period.
					A = (float)Window1.alpha[t, 4, (int)(alphastep * Window1.p)];
					if (A > 0) {
						h = Window1.FM3[t, 4];
						M = (float)(Window1.Relativ[t, 4] / Window1.lange);
						for (a = 0; a <= Window1.lange; a++) {
							fm[4, a] = A * GetWave(h, M * a);
						}
					} else {
						for (a = 0; a <= Window1.lange; a++) {
							fm[4, a] = 0f;
						}
					}

					A = (float)Window1.alpha[t, 3, (int)(alphastep * Window1.p)];
					if (A > 0) {
						h = Window1.FM3[t, 3];
						M = (float)(Window1.Relativ[t, 3] / Window1.lange);
						md = Window1.Relativ[t, 3] * wf;
						// With FM2[t,3] at 0, operator 3 plays its own waveform h and is later
						// summed into the carrier. Otherwise it is a sine at Relativ times the
						// note frequency, with its phase shifted by operator 4.
						if (Window1.FM2[t, 3] == 0) {
							for (a = 0; a <= Window1.lange; a++) {
								fm[3, a] = A * GetWave(h, M * a);
							}
						} else {
							for (a = 0; a <= Window1.lange; a++) {
								fm[3, a] = (float)(A * Math.Sin(md * a + M2 * fm[4, a]));
							}
						}
					} else {
						for (a = 0; a <= Window1.lange; a++) {
							fm[3, a] = 0f;
						}
					}
					
					// Operator 2 follows the same rule and takes operator 3 as its modulator.
					A = (float)Window1.alpha[t, 2, (int)(alphastep * Window1.p)];
					if (A > 0) {
						h = Window1.FM3[t, 2];
						M = (float)(Window1.Relativ[t, 2] / Window1.lange);
						md = Window1.Relativ[t, 2] * wf;
						if (Window1.FM2[t, 2] == 0) {
							for (a = 0; a <= Window1.lange; a++) {
								fm[2, a] = A * GetWave(h, M * a);
							}
						} else {
							for (a = 0; a <= Window1.lange; a++) {
								fm[2, a] = (float)(A * Math.Sin(md * a + M2 * fm[3, a]));
							}
						}
					} else {
						for (a = 0; a <= Window1.lange; a++) {
							fm[2, a] = 0f;
						}
					}

					// Operator 1 uses V as its level, and its FM2 flag decides whether operator 2
					// modulates it or is summed beside it.
					V = (float)Window1.alpha[t, 1, (int)(alphastep * Window1.p)];
					if (V > 0) {
						h = Window1.FM3[t, 1];
						M = (float)(Window1.Relativ[t, 1] / Window1.lange);
						md = wf * Window1.Relativ[t, 1];
						if (Window1.FM2[t, 1] == 0) {
							for (a = 0; a <= Window1.lange; a++) {
								fm[1, a] = V * GetWave(h, M * a);
							}
						} else {
							for (a = 0; a <= Window1.lange; a++) {
								fm[1, a] = (float)(V * Math.Sin(md * a + M2 * fm[2, a]));
							}
						}
					} else {
						for (a = 0; a <= Window1.lange; a++) {
							fm[1, a] = 0f;
						}
					}
					// fm[0] gathers the carrier's phase modulation: operator 1 always, plus each
					// operator k+1 whose receiver k has FM2 0. Example: FM2 flags 1, 0, 1 for
					// operators 1 to 3 give the pairs 2 into 1 and 4 into 3, so fm[0] = fm[1] +
					// fm[3].
					for (a = 0; a <= Window1.lange; a++) {
						fm[0, a] = fm[1, a];
					}
					if (Window1.FM2[t, 1] == 0) {
						for (a = 0; a <= Window1.lange; a++) {
							fm[0, a] += fm[2, a];
						}
					}

					if (Window1.FM2[t, 2] == 0) {
						for (a = 0; a <= Window1.lange; a++) {
							fm[0, a] += fm[3, a];
						}
					}
					if (Window1.FM2[t, 3] == 0) {
						for (a = 0; a <= Window1.lange; a++) {
							fm[0, a] += fm[4, a];
						}
					}
					// The carrier runs at exactly one cycle per lange samples, with its phase
					// shifted by M2 times fm[0].
					for (a = 0; a <= Window1.lange; a++) {
						Window1.sample[0, Window1.p + a] = (float)Math.Sin(wf * a + M2 * fm[0, a]);
					}
					// The copies fill the rest of the step, so each step writes a block of lange *
					// x samples.
					for (i = 1; i < Window1.x; i++) {
						for (a = 0; a <= Window1.lange; a++) {
							Window1.sample[0, Window1.p + i * Window1.lange + a] = Window1.sample[0, Window1.p + a];
						}
					}
					// The do-while always runs at least once, and it stops as soon as less than
					// one full step fits before SampleLange.
					Window1.p += Window1.lange * Window1.x;
				} while (Window1.p < SampleLange - Window1.x * Window1.lange);

				// The remainder from p through SampleLange inclusive is set to silence.
				for (a = Window1.p; a <= SampleLange; a++) {
					Window1.sample[0, a] = 0f;
				}
			}

			/// <summary>
			/// This uses the same operator layout as FMKlang, with these differences: every
			/// operator is computed even at zero envelope, and loops stop before lange. Modulators
			/// enter the phase without the M2 depth factor.
			/// </summary>
			private void FMSample(int t, int SampleDauer, double F1, int n, int Position) {
				Window1.p = 0;

				Window1.lange = (int)(SamplesSecound / F1);
				wf = PI2 / Window1.lange;
				FDigital = (double)SamplesSecound / Window1.lange;
				SampleLange = (int)(SampleDauer * FDigital / F1);
				if (SampleLange > Window1.Samples) SampleLange = Window1.Samples;

				
				Window1.x = 500 / Window1.lange;
				if (Window1.x < 1)
					Window1.x = 1;

				int a, i;

				float M;
				double md;
				float V;
				float A, A2, A3;
				int h;

				float alphastep = (float)(Window1.Alphafaktor / SampleLange);

				// Operator 4's GetWave argument runs from 0 to Relativ over one period. Operators
				// 3 to 1 keep M as the raw ratio and divide by lange inside the call, which gives
				// the same argument.
				do {

					// There is no envelope test here, so a zero envelope still fills the row, with
					// zeros times the wave.
					h = Window1.FM3[t, 4];
					M = (float)(Window1.Relativ[t, 4] / Window1.lange);
					A3 = (float)Window1.alpha[t, 4, (int)(alphastep * Window1.p)];
					for (a = 0; a < Window1.lange; a++) {
						fm[4, a] = A3 * GetWave(h, M * a);
					}
					h = Window1.FM3[t, 3];
					M = (float)(Window1.Relativ[t, 3]);
					md = M * wf;
					A2 = (float)Window1.alpha[t, 3, (int)(alphastep * Window1.p)];
					if (Window1.FM2[t, 3] == 0) {
						for (a = 0; a < Window1.lange; a++) {
							fm[3, a] = A2 * GetWave(h, M * a / Window1.lange);
						}
					} else {
						for (a = 0; a < Window1.lange; a++) {
							fm[3, a] = (float)(A2 * Math.Sin(md * a + fm[4, a]));
						}
					}
					h = Window1.FM3[t, 2];
					M = (float)(Window1.Relativ[t, 2]);
					md = M * wf;
					A = (float)Window1.alpha[t, 2, (int)(alphastep * Window1.p)];
					if (Window1.FM2[t, 2] == 0) {
						for (a = 0; a < Window1.lange; a++) {
							fm[2, a] = A * GetWave(h, M * a / Window1.lange);
						}
					} else {
						for (a = 0; a < Window1.lange; a++) {
							fm[2, a] = (float)(A * Math.Sin(md * a + fm[3, a]));
						}
					}
					h = Window1.FM3[t, 1];
					M = (float)(Window1.Relativ[t, 1]);
					md = M * wf;
					V = (float)Window1.alpha[t, 1, (int)(alphastep * Window1.p)];
					if (Window1.FM2[t, 1] == 0) {
						for (a = 0; a < Window1.lange; a++) {
							fm[1, a] = V * GetWave(h, M * a / Window1.lange);
						}
					} else {
						for (a = 0; a < Window1.lange; a++) {
							fm[1, a] = (float)(V * Math.Sin(md * a + fm[2, a]));
						}
					}
					for (a = 0; a < Window1.lange; a++) {
						fm[0, a] = fm[1, a];
					}
					if (Window1.FM2[t, 1] == 0) {
						for (a = 0; a < Window1.lange; a++) {
							fm[0, a] += fm[2, a];
						}
					}

					if (Window1.FM2[t, 2] == 0) {
						for (a = 0; a < Window1.lange; a++) {
							fm[0, a] += fm[3, a];
						}
					}
					if (Window1.FM2[t, 3] == 0) {
						for (a = 0; a < Window1.lange; a++) {
							fm[0, a] += fm[4, a];
						}
					}
					for (a = 0; a < Window1.lange; a++) {
						// The carrier phase is shifted by fm[0] as it stands, and each loop writes
						// exactly lange values.
						Window1.sample[0, Window1.p + a] = (float)Math.Sin(wf * a + fm[0, a]);
					}
					for (i = 1; i < Window1.x; i++) {
						for (a = 0; a < Window1.lange; a++) {
							Window1.sample[0, Window1.p + i * Window1.lange + a] = Window1.sample[0, Window1.p + a];
						}
					}
					Window1.p += Window1.lange * Window1.x;
				} while (Window1.p < SampleLange - Window1.x * Window1.lange);

				for (a = Window1.p; a <= SampleLange; a++) {
					Window1.sample[0, a] = 0f;
				}
			}
		#endregion

		#region Wellenform-Synthese

			/// <summary>
			/// Resamples instrument t's stored wave to the pitch F1 times Relativ[t,n] and writes
			/// it into row n. It fills SampleDauer + 1 samples, each scaled by 1 / Amplitude.
			/// </summary>
			private void makeWave(int t, double F1, int n, int SampleDauer) {

				FDigital = F1 * Window1.Relativ[t, n];

				int a;

				double xx = 1d;
				int index = 0;

				float amp = (float)(1d / Window1.Amplitude);
				// A Frequenz of 0 leaves row n untouched, although FDigital has already been set.
				if (Window1.Wave.Frequenz[t] == 0d)
					return;

				// xx is the read step through the recording: the target pitch divided by the
				// recorded pitch FSample[t]. Example: xx = 0.5 and a = 3 give position 1.5, which
				// is index 1, halfway between entries 1 and 2.
				xx = F1 * Window1.Relativ[t, n] / Window1.FSample[t];
				for (a = 0; a <= SampleDauer; a++) {
					index = (int)(xx * a);
					// From position 88200 on, the row is filled with silence. Interpolation reads
					// entry index + 1, one beyond index.
					if (index < 88200)
						Window1.sample[n, a] = (float)(amp * (Window1.Wave.Sample[t, index] + ((Window1.Wave.Sample[t, index + 1] - Window1.Wave.Sample[t, index]) * ((xx * a) - index))));
					else
						Window1.sample[n, a] = 0f;
				}
			}

			/// <summary>
			/// Copies 44100 samples of the drum chosen by F1 into ReRaw and LiRaw, scaled by the
			/// master level squared times velocity. Example: Master 0.5 and Velocity 1 give a gain
			/// of 0.25. F1 selects the drum rather than a pitch, and FDigital simply receives it.
			/// </summary>
			public void makeDrumStereo(int t, int SampleDauer, double F1) {
				int a;
				float amp = (float)(Window1.Adsr.Master[t] * Window1.Adsr.Master[t] * Window1.Velocity);
				int DrumIndex = Window1.Drum.GetIndex(F1);
				for (a = 0; a < 44100; a++) {
					Window1.ReRaw[a] = amp * Window1.Drum.ReDrum[DrumIndex, a];
					Window1.LiRaw[a] = amp * Window1.Drum.LiDrum[DrumIndex, a];
				}
				a++;
				FDigital = F1;
			}

			/// <summary>
			/// Same as makeDrumStereo, but it writes only the ReDrum channel into sample row 1.
			/// </summary>
			public void makeDrum(int t, int SampleDauer, double F1) {
				int a;
				float amp = (float)(Window1.Adsr.Master[t] * Window1.Adsr.Master[t] * Window1.Velocity);
				int DrumIndex = Window1.Drum.GetIndex(F1);
				for (a = 0; a < 44100; a++) {
						Window1.sample[1, a] = amp * Window1.Drum.ReDrum[DrumIndex, a];
				}
				a++;
				FDigital = F1;
			}

			/// <summary>
			/// Works like makeWave, but it chooses one of several recordings of instrument t by
			/// pitch and reads from Window1.spk.
			/// </summary>
			private void makeSPK(int t, double F1, int n, int SampleDauer) {
				FDigital = F1 * Window1.Relativ[t, n];

				int a;

				double xx = 1d;
				int index = 0;

				float amp = (float)(1d / Window1.Amplitude);

				// This picks the recording nearest to F1, skipping entries at 30 Hz or below.
				// nearest starts at 10000 and is truncated to whole hertz, so on equal truncated
				// distance the earlier entry wins. If nothing qualifies, nearestIndex stays 0, and the
				// note is skipped only when entry 0 is below 20 Hz.
				int nearest = 10000;
				int nearestIndex = 0;
				for (a = 0; a < Window1.NumSam[t]; a++) {
					if (Math.Abs(F1 - Window1.FSam[t, a]) < nearest && (Window1.FSam[t, a] > 30d)) {
						nearest = (int)Math.Abs(F1 - Window1.FSam[t, a]);
						nearestIndex = a;
						index++;
					}
				}
				if (Window1.FSam[t, nearestIndex] < 20) {
					return;
				}
				// The read step is taken relative to the chosen recording's pitch, and here
				// silence starts at position 88000.
				xx = F1 * Window1.Relativ[t, n] / Window1.FSam[t, nearestIndex];
				for (a = 0; a <= SampleDauer; a++) {
					index = (int)(xx * a);
					if (index < 88000)
						Window1.sample[n, a] = (float)(amp * (Window1.spk[t, nearestIndex, index] + ((Window1.spk[t, nearestIndex, index + 1] - Window1.spk[t, nearestIndex, index]) * ((xx * a) - index))));
					else
						Window1.sample[n, a] = 0f;
				}
			}

		#endregion

		#region Karplus-Algorithmus

			/// <summary>
			/// Plucked-string synthesis: Wellenform shapes a one-period excitation pm of lange + 1
			/// values, which is smoothed Vorlauf[t] + 1 times. It is then smoothed again and
			/// written out into row n one period at a time, so each pass makes the tone duller.
			/// </summary>
			private void KarplusAktuell(int t, double F1, int n, int SampleDauer) {
				// Window1.lange, FDigital and SampleLange are set before the early return below,
				// so they change even when no sound is made.
				Window1.lange = (int)(SamplesSecound / (F1 * Window1.Relativ[t, n]));
				FDigital = (double)SamplesSecound / Window1.lange;
				SampleLange = (int)(SampleDauer * FDigital / (F1 * Window1.Relativ[t, n]));
				if (SampleLange > Window1.Samples)
					SampleLange = Window1.Samples;

				int a, k;

				float faktor = 0.85f;
				float gam = 0.95f;
				float A;

				float amp2;

				int j;

				int lange = (int)(44100f / 5f);


				int Perioden = (int)Window1.Freq[1];
				float alphastep = (float)(Window1.Alphafaktor / SampleDauer);


				// A partial above 20000 leaves row n unchanged.
				if (Window1.Freq[n] > 20000) return;

				// The local lange shadows Window1.lange with the same value, and Perioden is the
				// number of whole periods in SampleLange.
				lange = (int)(SamplesSecound / (F1 * Window1.Relativ[t, n]));
				Perioden = (SampleLange / lange);

				int halb = lange / 4;
				int halb2 = lange - halb;

				float al;
				float w = 6.28f;

				float HM2 = 1f;

				// HM1 scales the damping by period length: it is 1 at lange 200, and longer
				// periods (lower notes) damp faster.
				float HM1 = lange / 200f;
				float diff;

				// um steps through the wavetable for case 406 so that one period covers
				// SamplesSecond / 110 entries.
				float um = (float)(Window1.SamplesSecond / 110f / lange);



				// Cases 401 to 408 choose the excitation, with Pan[t,1] as the shape parameter in
				// 402 to 405, 407 and 408. Any other value leaves pm as it was.
				switch (Window1.Wellenform[t, n]) {
				case 401:
					for (a = 0; a <= lange; a++) {
						// Noise uniformly spread from -1 to 0.999.
						pm[a] = ((float)Window1.random.Next(-1000, 1000)) / 1000;
					}
					break;
				case 402:
					// A pulse: +1 for the first A·lange/2 samples, -1 up to A·lange, then 0.
					A = (float)Window1.Pan[t, 1];
					for (a = 0; a <= (int)(A * lange / 2); a++) {
						pm[a] = 1;
					}
					for (a = (int)(A * lange / 2); a <= (int)(A * lange); a++) {
						pm[a] = -1;
					}
					for (a = (int)(A * lange); a <= lange; a++) {
						pm[a] = 0;
					}
					break;
				case 403:
					// Cases 403 to 405 clamp Pan[t,1] to 0.95 in the shared array itself, and halb
					// becomes the split point of the period.
					if (Window1.Pan[t, 1] > .95)
						Window1.Pan[t, 1] = .95;
					halb = (int)(lange * Window1.Pan[t, 1]);
					halb2 = (int)(lange * (1 - Window1.Pan[t, 1]));
					// Rises from -1 to 1 over halb samples and falls back toward -1 over the rest,
					// a triangle whose peak moves with Pan.
					for (a = 0; a <= halb; a++) {
						pm[a] = (float)(2d * a / halb - 1d);
					}
					for (a = halb; a <= lange; a++) {
						pm[a] = (float)(1d - 2d * (a - halb) / halb2);
					}
					break;
				case 404:
					if (Window1.Pan[t, 1] > .95)
						Window1.Pan[t, 1] = .95;
					halb = (int)(lange * Window1.Pan[t, 1]);
					halb2 = (int)(lange * (1 - Window1.Pan[t, 1]));
					al = (float)(PI2 / halb / 2);
					// A positive half sine over halb samples, then a negative half sine over the
					// rest of the period.
					for (a = 0; a <= halb; a++) {
						pm[a] = (float)Math.Sin(al * a);
					}
					al = (float)(PI2 / (lange - halb) / 2);
					for (a = halb; a <= lange; a++) {
						pm[a] = (float)-Math.Sin(al * (a - halb));
					}
					break;
				case 405:
					if (Window1.Pan[t, 1] > .95)
						Window1.Pan[t, 1] = .95;
					halb = (int)(lange * Window1.Pan[t, 1]);
					halb2 = (int)(lange * (1 - Window1.Pan[t, 1]));
					al = (float)(PI2 / halb / 2);
					for (a = 0; a <= halb; a++) {
						pm[a] = (float)(2 * Math.Sin(al * a) - 1);
					}
					al = (float)(Window1.P2 / (lange - halb) / 2);
					for (a = halb; a <= lange; a++) {
						pm[a] = (float)(2 * Math.Sin(al * (a - halb)) - 1);
					}
					break;
				case 406:
					for (a = 0; a <= lange; a++) {
						j = (int)(um * a);
						if (j < 398) {
							diff = Window1.Wavetable[t, 1, j + 1] - Window1.Wavetable[t, 1, j];
							pm[a] = Window1.Wavetable[t, 1, j] + diff * (um * a - j);
						}
						else
							pm[a] = 0f;
					}
					break;
				case 407:
					w = (float)(PI2 / lange);
					A = (float)(Window1.Pan[t, 1]);
					for (a = 0; a <= lange; a++) {
						// A sine shaped by factors at the third and fifth harmonics; at A = 0 it
						// is a pure sine.
						pm[a] = (float)(Math.Sin(w * a) * (1f - A + A * Math.Sin(3 * w * a)) * (1f - A + A * Math.Sin(5 * w * a)));
					}
					break;
				case 408:
					w = (float)(PI2 / lange);
					A = (float)(Window1.P2 * Window1.Pan[t, 1] / 2);
					for (a = 0; a <= lange; a++) {
						// A nested phase modulation at the third and fifth harmonics, with its
						// depth set by P2 and Pan.
						pm[a] = (float)Math.Sin(w * a + A * Math.Sin(3 * w * a + A * Math.Sin(5 * w * a)));
					}
					break;
				}
				// HM2 is a per-sample gain of 1 + Gain[t] / 100, applied on every main pass, so a
				// positive Gain makes the level grow period by period.
				HM2 = (float)(1d + .01 * Window1.Gain[t]);


				// Each pre-roll pass wraps the end of the buffer into pm[0], then lets each value
				// move only faktor of the way from its smoothed predecessor, a one-pole low-pass
				// over the period. Nothing is written to sample here.
				for (int ym = 0; ym <= Window1.Vorlauf[t]; ym++) {
					pm[0] = pm[lange] + gam * (pm[lange] - pm[0]);
					for (a = 1; a <= lange; a++) {
						pm[a] = pm[a - 1] + faktor * (pm[a] - pm[a - 1]);
					}
				}

				for (k = 0; k <= Perioden; k++) {
					// Each period's damping comes from the sym envelope at that period's start.
					// Example: sym 0.9 at lange 400 gives amp2 = 0.1 × 2 = 0.2, so gam is 0.8, and
					// the 0.99 cap keeps gam at 0.01 or more.
					gam = (float)Window1.Adsr.sym[t, 1, (int)(alphastep * (k * lange))];
					amp2 = 1f - gam;
					amp2 = amp2 * HM1;
					if (amp2 > .99) {
						amp2 = .99f;
					}
					gam = 1f - amp2;
					pm[0] = pm[lange] + gam * (pm[lange] - pm[0]);
					for (a = 1; a <= lange; a++) {
						pm[a] = (float)(HM2 * (pm[a - 1] + gam * (pm[a] - pm[a - 1])));
						// Period k fills positions k·lange + 1 through k·lange + lange.
						Window1.sample[n, k * lange + a] = pm[a];
					}
				}
				// Everything after the last written period, up to Samples, is cleared.
				for (a = Perioden * lange + lange; a < Window1.Samples; a++) {
					Window1.sample[n, a] = 0f;
				}
			}

			/// <summary>
			/// Works like KarplusAktuell, but it also rescales by faktdas so each pass's peak
			/// follows the adsr envelope. It clears row n first, and it returns silently for
			/// periods of 2000 samples or more.
			/// </summary>
			private void Karplus(int t, double F1, int n, int SampleDauer) {
				Window1.lange = (int)(SamplesSecound / (F1 * Window1.Relativ[t, n]));
				FDigital = (double)SamplesSecound / Window1.lange;
				SampleLange = (int)(SampleDauer * FDigital / (F1 * Window1.Relativ[t, n]));
				if (SampleLange > Window1.Samples)
					SampleLange = Window1.Samples;

				int a, k;

				float faktor = 0.95f;
				float A;

				float amp2;

				int j;

				int lange = (int)(44100f / 5f);


				int Perioden = (int)Window1.Freq[1];
				float alphastep = (float)(Window1.Alphafaktor / SampleDauer);


				if (Window1.Freq[n] > 20000) return;

				lange = (int)(SamplesSecound / (F1 * Window1.Relativ[t, n]));
				Perioden = (SampleLange / lange);

				int halb = lange / 4;
				int halb2 = lange - halb;

				float al;
				float w = 6.28f;

				// Here HM2 scales the damping and grows with the square root of the period: lange
				// 800 gives 2.
				float HM2 = (float)Math.Sqrt(lange / 200d);
				float diff;

				float um = (float)(Window1.SamplesSecond / 110f / lange);

				float spitz = 0f;
				float faktdas = 1f;
				float rel;
				// dx maps the output position onto the adsr index range 0 to 9999 across
				// SampleDauer samples.
				double dx = 9999d / SampleDauer;

				// A period of 2000 samples or more leaves row n as it was.
				if (lange >= 2000)
					return;

				switch (Window1.Wellenform[t, n]) {
				case 401:
					for (a = 0; a <= lange; a++) {
						pm[a] = ((float)Window1.random.Next(-1000, 1000)) / 1000;
					}
					break;
				case 402:
					A = (float)Window1.Pan[t, 1];
					for (a = 0; a <= (int)(A * lange / 2); a++) {
						pm[a] = 1;
					}
					for (a = (int)(A * lange / 2); a <= (int)(A * lange); a++) {
						pm[a] = -1;
					}
					for (a = (int)(A * lange); a <= lange; a++) {
						pm[a] = 0;
					}
					break;
				case 403:
					if (Window1.Pan[t, 1] > .95)
						Window1.Pan[t, 1] = .95;
					halb = (int)(lange * Window1.Pan[t, 1]);
					halb2 = (int)(lange * (1 - Window1.Pan[t, 1]));
					for (a = 0; a <= halb; a++) {
						pm[a] = (float)(2d * a / halb - 1d);
					}
					for (a = halb; a <= lange; a++) {
						pm[a] = (float)(1d - 2d * (a - halb) / halb2);
					}
					break;
				case 404:
					if (Window1.Pan[t, 1] > .95)
						Window1.Pan[t, 1] = .95;
					halb = (int)(lange * Window1.Pan[t, 1]);
					halb2 = (int)(lange * (1 - Window1.Pan[t, 1]));
					al = (float)(PI2 / halb / 2);
					for (a = 0; a <= halb; a++) {
						pm[a] = (float)Math.Sin(al * a);
					}
					al = (float)(PI2 / (lange - halb) / 2);
					for (a = halb; a <= lange; a++) {
						pm[a] = (float)-Math.Sin(al * (a - halb));
					}
					break;
				case 405:
					if (Window1.Pan[t, 1] > .95)
						Window1.Pan[t, 1] = .95;
					halb = (int)(lange * Window1.Pan[t, 1]);
					halb2 = (int)(lange * (1 - Window1.Pan[t, 1]));
					al = (float)(PI2 / halb / 2);
					for (a = 0; a <= halb; a++) {
						pm[a] = (float)(2 * Math.Sin(al * a) - 1);
					}
					al = (float)(Window1.P2 / (lange - halb) / 2);
					for (a = halb; a <= lange; a++) {
						pm[a] = (float)(2 * Math.Sin(al * (a - halb)) - 1);
					}
					break;
				case 406:
					for (a = 0; a <= lange; a++) {
						j = (int)(um * a);
						if (j < 398) {
							diff = Window1.Wavetable[t, 1, j + 1] - Window1.Wavetable[t, 1, j];
							pm[a] = Window1.Wavetable[t, 1, j] + diff * (um * a - j);
						} else
							pm[a] = 0f;
					}
					break;
				case 407:
					w = (float)(PI2 / lange);
					A = (float)(Window1.Pan[t, 1]);
					for (a = 0; a <= lange; a++) {
						pm[a] = (float)(Math.Sin(w * a) * (1f - A + A * Math.Sin(3 * w * a)) * (1f - A + A * Math.Sin(5 * w * a)));
					}
					break;
				case 408:
					w = (float)(PI2 / lange);
					A = (float)(Window1.P2 * Window1.Pan[t, 1] / 2);
					for (a = 0; a <= lange; a++) {
						pm[a] = (float)Math.Sin(w * a + A * Math.Sin(3 * w * a + A * Math.Sin(5 * w * a)));
					}
					break;
				}
				// Row n is cleared across all Samples before anything is written.
				for (a = 0; a < Window1.Samples; a++) {
					Window1.sample[n, a] = 0f;
				}
				// faktdas is the gain applied on each pass. After a pass, spitz holds that pass's
				// peak, and faktdas moves toward rel / spitz so the peak follows the adsr value.
				// The pre-roll weights the old gain 3 to 1; the main loop weights it 2 to 1. On
				// the first pass spitz is 0, so the gain stays 1; an rel of 0 or less also keeps
				// the gain.
				spitz = 0f;
				faktdas = 1f;
				for (k = 0; k <= Window1.Vorlauf[t]; k++) {
					rel = (float)Window1.Adsr.adsr[t, 1, (int)(dx * k * lange)];

					pm[0] = pm[lange] + faktor * (pm[lange] - pm[0]);
					if ((rel > 0) && (spitz > 0)) {
						faktdas = (3 * faktdas + rel / spitz) / 4;
					}
					spitz = 0;
					for (a = 1; a <= lange; a++) {
						pm[a] = faktdas * (pm[a - 1] + faktor * (pm[a] - pm[a - 1]));
						if (Math.Abs(pm[a]) > spitz) spitz = Math.Abs(pm[a]);
					}
				}
				// Any exception in the main loop, such as a position past the end of sample or an
				// envelope array, ends the loop with no error, and the tail is still cleared.
				try {
					for (k = 0; k <= Perioden; k++) {
						// The damping is derived as in KarplusAktuell, with HM2 in place of HM1.
						// Example: sym 0.9 at lange 800 gives amp2 = 0.2, so faktor is 0.8.
						faktor = (float)Window1.Adsr.sym[t, 1, (int)(alphastep * (k * lange))];
						amp2 = 1f - faktor;
						amp2 = amp2 * HM2;
						if (amp2 > .99) {
							amp2 = .99f;
						}
						faktor = 1f - amp2;
						pm[0] = pm[lange] + faktor * (pm[lange] - pm[0]);
						rel = (float)Window1.Adsr.adsr[t, 1, (int)(dx * k * lange)];
						pm[0] = pm[lange] + faktor * (pm[lange] - pm[0]);
						if ((rel > 0) && (spitz > 0)) {
							faktdas = (2 * faktdas + rel / spitz) / 3;
						}
						spitz = 0;
						for (a = 1; a <= lange; a++) {
							pm[a] = faktdas * (pm[a - 1] + faktor * (pm[a] - pm[a - 1]));
							if (Math.Abs(pm[a]) > spitz) spitz = Math.Abs(pm[a]);
							Window1.sample[n, k * lange + a] = pm[a];
						}
					}
				} catch {
				}
				for (a = Perioden * lange + lange; a < Window1.Samples; a++) {
					Window1.sample[n, a] = 0f;
				}
			}

			/// <summary>
			/// Flattens the decay of Window1.mono. It compares the highest positive values in the
			/// windows 4000 to 5000 and 8000 to 9000, then applies a linear gain ramp over
			/// SampleDauer samples. The ramp rises when the later peak is lower. mono needs at
			/// least 9001 entries and lange + 1 at the start.
			/// </summary>
			private void AutoShape(int t, double F, int SampleDauer) {
				int i;
				int lange = (int)(Window1.SamplesSecond / F);
				int Perioden = (SampleDauer / lange);

				float spitz = 0f;

				float gam;

				float HM2 = 1f;

				float alphastep = 9999f / SampleDauer;

				spitz = 0;
				for (i = 0; i <= lange; i++) {
					if (Math.Abs(Window1.mono[i]) > spitz) spitz = Math.Abs(Window1.mono[i]);
				}
				gam = (float)Window1.Adsr.adsr[t, 1, (int)(alphastep * lange)];
				if (spitz > 0){
					HM2 = gam / spitz;
				}

				// The peak scans start at 0, so a window with only negative values counts as 0.
				spitz = 0;
				for (i = 4000; i <= 5000; i++) {
					if ((Window1.mono[i]) > spitz) 
						spitz = Window1.mono[i];
				}
				float mitte = spitz;

				spitz = 0;
				for (i = 8000; i <= 9000; i++) {
					if ((Window1.mono[i]) > spitz) 
						spitz = Window1.mono[i];
				}
				float ende = spitz;

				// Example: mitte 0.5 and ende 0.3 give flarechts 0.00005, so the gain is 1.2 at
				// sample 4000 and 1.4 at 8000. If the later peak is higher, the ramp falls and can
				// cross zero for large i.
				float flalinks = (ende - mitte) / 4000;
				float flarechts = -flalinks;

				for (i = 0; i < SampleDauer; i++) {
					Window1.mono[i] = (1 + i * flarechts) * Window1.mono[i];
				}
			}

		#endregion

		#region Wavetable-Klang

			/// <summary>
			/// Builds one period from wavetable 1 of instrument t by linear interpolation and
			/// repeats it for the whole periods in SampleLange in row n. The rest is set to
			/// silence.
			/// </summary>
			private void makeWavetableKlang(int t, double F1, int n, int SampleDauer) {
				Window1.lange = (int)(SamplesSecound / (F1 * Window1.Relativ[t, n]));
				FDigital = (double)SamplesSecound / Window1.lange;
				SampleLange = (int)(SampleDauer * FDigital / (F1 * Window1.Relativ[t, n]));
				if (SampleLange > Window1.Samples)
					SampleLange = Window1.Samples;


				int i, a;
				int index;
				float diff;


				// hilf is the table step per output sample, so over one period the index runs up
				// to SamplesSecound / 110, the length of one cycle at 110 Hz.
				float hilf = (float)(FDigital / 110d);

				int Perioden = SampleLange / Window1.lange;
				for (a = 0; a <= Window1.lange; a++) {
					index = (int)(hilf * a);
					// index may reach 401, so entries up to 402 are read; past that, the rest of
					// the period is zero.
					if (index <= 401) {
						diff = Window1.Wavetable[t, 1, index + 1] - Window1.Wavetable[t, 1, index];
						Window1.sample[n, a] = Window1.Wavetable[t, 1, index] + diff * (hilf * a - index);
					} else
						Window1.sample[n, a] = 0f;
				}

				// This copies the first period Perioden - 1 times, and each copy overwrites the extra
				// value at a = lange.
				for (i = 1; i < Perioden; i++) {
					for (a = 0; a <= Window1.lange; a++) {
						Window1.sample[n, i * Window1.lange + a] = Window1.sample[n, a];
					}
				}

				// Clears from the end of the last whole period through SampleLange inclusive.
				for (a = Window1.lange * Perioden; a <= SampleLange; a++) {
					Window1.sample[n, a] = 0f;
				}
			}

			/// <summary>
			/// Like makeWavetableKlang, but it crossfades linearly from wavetable 1 to wavetable 2
			/// across the whole note.
			/// </summary>
			private void makeWavetableKlang2(int t, double F1, int n, int SampleDauer) {
				Window1.lange = (int)(SamplesSecound / (F1 * Window1.Relativ[t, n]));
				FDigital = (double)SamplesSecound / Window1.lange;
				SampleLange = (int)(SampleDauer * FDigital / (F1 * Window1.Relativ[t, n]));
				if (SampleLange > Window1.Samples)
					SampleLange = Window1.Samples;


				int a, j;
				int index;
				float x, diff;

				int x2;

				float hilf = (float)(FDigital / 110d);

				int Perioden = SampleLange / Window1.lange;

				// The Wtb rows hold one period from each table. index stays below SamplesSecound /
				// 110 and entry index + 1 is read, so each table row needs that many entries plus
				// one, since nothing checks the bound here.
				for (a = 0; a < Window1.lange; a++) {
					index = (int)(hilf * a);

					diff = Window1.Wavetable[t, 1, index + 1] - Window1.Wavetable[t, 1, index];
					Window1.Wtb[1, a] = Window1.Wavetable[t, 1, index] + diff * (hilf * a - index);

					diff = Window1.Wavetable[t, 2, index + 1] - Window1.Wavetable[t, 2, index];
					Window1.Wtb[2, a] = Window1.Wavetable[t, 2, index] + diff * (hilf * a - index);
				}

				for (j = 0; j < Perioden; j++) {
					for (a = 0; a < Window1.lange; a++) {
						x2 = j * Window1.lange + a;
						// x falls from 1 at the start toward 0 at SampleLange. Example: a quarter
						// of the way in, x is 0.75, giving 75% table 1 and 25% table 2.
						x = 1f- (float)x2 / (float)SampleLange;
						Window1.sample[n, x2] = x * Window1.Wtb[1, a] + (1f - x) * Window1.Wtb[2, a];
					}
				}

				// Samples after the last whole period, through SampleLange, are cleared.
				for (a = Window1.lange * Perioden; a <= SampleLange; a++) {
					Window1.sample[n, a] = 0f;
				}
			}
		#endregion

	}
}
}
