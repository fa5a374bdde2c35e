/*
 * Applies sound effects in place to the shared sample buffer Window1.mono for index t over the
 * first SampleDauer samples, with most parameters taken from static per-index arrays on Window1.
 * The recursive filters first copy mono into Window1.kopie, so their feed-forward taps read the
 * unchanged input while the outputs are written back into mono. The modulated filters recompute
 * their coefficients every 256 or 512 samples from LFO samples and envelope tables, mapping the
 * sample position into a table index. StereoBassBoost works on ReRaw and LiRaw instead of mono. In
 * every routine, any exception is caught and the routine returns, leaving the buffer processed
 * only up to that point.
 */
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace Synth {
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window {
		public partial class MakeKlang {
			#region ** Effects **
			/// <summary>
			/// Kompressoreffekt
			/// </summary>
			private static void KompEffectLog(int t, int SampleDauer) {
				try {
					int n;
					// With Kompressor[t] in 0..1, k runs from 1 down to 0, so the curve factor f
					// runs from 11 down to 1. For example, Kompressor 0 gives f = 11, and
					// Kompressor 1 gives f = 1.
					float k = (float)(1d - Window1.Kompressor[t]);
					float f = 10f * k + 1f;
					// g scales the curve so that an input of 1 maps back to 1, because g * ln(1 +
					// f) = 1. For example, f = 11 gives g = 1/ln 12 ≈ 0.402.
					double g = 1d / Math.Log(1f + f);
					for (n = 0; n < SampleDauer; n++) {
						// Positive samples go through the log curve, which raises quiet parts more
						// than loud ones. For example, with f = 11, an input of 0.1 becomes 0.402
						// * ln 2.1 ≈ 0.30. A mapped positive value stays positive, so the negative
						// branch below never fires on the same sample.
						if (Window1.mono[n] > 0f) {
							Window1.mono[n] = (float)(g * Math.Log(1f + f * Window1.mono[n]));
						}
						// Negative samples are mirrored through the same curve, which keeps the
						// shaping odd-symmetric. Samples that are exactly zero match neither
						// branch and stay zero.
						if (Window1.mono[n] < 0f) {
							Window1.mono[n] = (float)(-g * Math.Log(1f - f * Window1.mono[n]));
						}
					}
				} catch {
					// If an exception occurs, the routine returns, and the samples before the
					// failing index keep their new values.
					return;
				}
			}

			/// <summary>
			///  Kompressoreffekt
			/// </summary>
			private static void KompEffect(int t, int SampleDauer) {
				try {
					int n;
					// The threshold is 1 - Kompressor[t]. For example, Kompressor 0.75 gives g =
					// 0.25.
					float g = (float)(1d - Window1.Kompressor[t]);
					for (n = 0; n < SampleDauer; n++) {
						// Samples above the threshold are replaced by the geometric mean of
						// threshold and sample. For example, g = 0.25 and x = 0.64 give sqrt(0.16)
						// = 0.4. The curve meets the straight line at x = g, because sqrt(g * g) =
						// g. If g is 0, every positive sample becomes 0.
						if (Window1.mono[n] > g) {
							Window1.mono[n] = (float)Math.Sqrt(g * (double)Window1.mono[n]);
						}
						// This is the mirror case for negative samples. Since x is negative, -g *
						// x is positive, so the square root is real, and the result is negated
						// again.
						if (Window1.mono[n] < -g) {
							Window1.mono[n] = (float)-Math.Sqrt(-g * (double)Window1.mono[n]);
						}
					}
				} catch {
					return;
				}
			}

			/// <summary>
			/// GateEffekt
			/// </summary>
			private static void GateEffect(int t, int SampleDauer) {
				try {
					int n;
					// Gate[t] is the magnitude below which samples are silenced.
					float g = (float)Window1.Gate[t];
					for (n = 0; n < SampleDauer; n++) {
						// Positive samples under g are zeroed. The else branch takes zero and
						// negative samples and zeroes those above -g. For example, with g = 0.05,
						// the values 0.03 and -0.04 become 0, while 0.06 and -0.07 pass.
						if (Window1.mono[n] > 0f) {
							if (Window1.mono[n] < g) {
								Window1.mono[n] = 0f;
							}
						} else {
							if (Window1.mono[n] > -g) {
								Window1.mono[n] = 0f;
							}
						}
					}
				} catch {
					return;
				}
			}

			/// <summary>
			/// Filtereffekt
			/// </summary>
			private static void FilEffect(int t, int SampleDauer) {
				try {
					int n;
					// k is the integer weight given to the previous output. k = 0 leaves the
					// signal unchanged, and larger k smooths more.
					int k = Window1.Fil[t];
					// The loop starts at 1 because each step reads the previous sample, so mono[0]
					// passes unchanged.
					for (n = 1; n < SampleDauer; n++) {
						// mono[n - 1] has already been overwritten, so this is a recursive
						// one-pole low-pass: y[n] = (x[n] + k * y[n-1]) / (k + 1). For example, k
						// = 3 gives y = (x + 3 * y_prev) / 4.
						Window1.mono[n] = (Window1.mono[n] + k * Window1.mono[n - 1]) / (k + 1);
					}
				} catch {
					return;
				}
			}

			/// <summary>
			/// Filtereffekt
			/// </summary>
			private static void FilterEffect(int t, int SampleDauer) {
				try {
					float a = 0f;
					float b = a + 1f;
					float xh = (float)Window1.fi;
					int n = 1;
					// mul spreads a ramp over the buffer, so the feedback weight a grows linearly
					// from 0 to 10 * Filter[t] at the last sample.
					float mul = (float)(10d * Window1.Filter[t] / SampleDauer);
					for (n = 1; n < SampleDauer; n++) {
						// The smoothing therefore gets stronger toward the end of the sound. For
						// example, Filter[t] = 1 and SampleDauer = 1000 give a = 5 at n = 500, so
						// y = (x + 5 * y_prev) / 6.
						a = mul * n;
						b = a + 1f;
						Window1.mono[n] = (Window1.mono[n] + a * Window1.mono[n - 1]) / b;
					}
				} catch {
					return;
				}
			}

			/// <summary>
			/// DC Blocker Filter
			/// </summary>
			private static void DCStop(int t, int SampleDauer) {
				try {
					// Parametrisches Filter 2 Pol
					// http://de.wikipedia.org/wiki/Butterworth-Filter
					float xs = 2f;
					// The corner frequency is fixed at 20 Hz, independent of t.
					double fo = 20.0;
					double fm = fo;
					// pw is the corner frequency scaled by P2 and divided by the sample rate. Its
					// cosine and sine feed the coefficient formulas below.
					double pw = Window1.P2 * fm / Window1.SamplesSecond;
					float cos1 = (float)Math.Cos(pw);
					// The sine of pw is divided by xs. A smaller result gives a narrower, more
					// resonant response near the corner.
					float a2 = (float)((Math.Sin(pw)) / xs);
					// These are high-pass biquad coefficients, each divided by 1 + a2. After that,
					// a1 and a0 hold the normalized feedback weights for the outputs one and two
					// samples back.
					float b0 = (1f + cos1) / 2f / (1f + a2);
					float b1 = -(1f + cos1) / (1f + a2);
					float b2 = (1f + cos1) / 2f / (1f + a2);
					float a1 = -2f * cos1 / (1f + a2);
					float a0 = (1f - a2) / (1f + a2);
					float alphafaktor = (float)Window1.Alphafaktor;
					double alphafaktor2 = alphafaktor / SampleDauer;
					// The copy keeps the raw input in kopie, because mono is overwritten with
					// output while later samples still need the input two steps back.
					for (int n = 0; n < SampleDauer; n++) {
						Window1.kopie[n] = Window1.mono[n];
					}
					// The loop starts at 2 because each step reads two samples back. mono[0] and
					// mono[1] are left as they are and serve as the first output history.
					for (int n = 2; n < SampleDauer; n++) {
						Window1.mono[n] = b0 * Window1.kopie[n] + b1 * Window1.kopie[n - 1] + b2 * Window1.kopie[n - 2] - a1 * Window1.mono[n - 1] - a0 * Window1.mono[n - 2];
					}
				} catch {
					return;
				}
			}

			// Hochpass Effekt
			private static void HochpassFilter(int t, int SampleDauer) {
				try {
					// Values below 5 mean the high-pass is off, and the buffer is left untouched.
					if (Window1.Hochpass[t] < 5d) {
						return;
					}

					double xs = 2d;
					double fo = Window1.HMod[t] * 200.0;
					double fenv = Window1.HEnv[t] * 400.0;
					// The base corner is 20 * Hochpass[t]. For example, Hochpass 10 gives 200 Hz.
					double fp = 20.0 * Window1.Hochpass[t];
					double fm = fp;
					// These are the modulation depths used in the loop: 0.9 * fp * HMod[t] for the
					// LFO and fp * HEnv[t] for the envelope.
					fo = fp * 0.9 * Window1.HMod[t];
					fenv = fp * Window1.HEnv[t];

					// These starting coefficients use the unmodulated corner fp.
					double pw = Window1.P2 * fm / Window1.SamplesSecond;
					float cos1 = (float)Math.Cos(pw);
					float a2 = (float)((Math.Sin(pw)) / xs);
					float b0 = (1f + cos1) / 2f / (1f + a2);
					float b1 = -(1f + cos1) / (1f + a2);
					float b2 = (1f + cos1) / 2f / (1f + a2);
					float a1 = -2f * cos1 / (1f + a2);
					float a0 = (1f - a2) / (1f + a2);
					double alphafaktor = Window1.Alphafaktor;
					// alphafaktor2 maps a sample index to an envelope-table index, so the envelope
					// slot 6 of alpha is read from 0 up to Alphafaktor across the buffer.
					double alphafaktor2 = alphafaktor / SampleDauer;
					for (int n = 0; n < SampleDauer; n++) {
						Window1.kopie[n] = Window1.mono[n];
					}
					for (int n = 2; n < SampleDauer; n++) {
						// Coefficients change only every 512 samples and hold between updates.
						// Since n starts at 2, the first update happens at n = 512, and the
						// samples before that use fp.
						if (n % 512 == 0) {
							// For example, fp = 200 and HMod = 0.5 give fo = 90. An LFO sample of
							// 1 with an envelope of 0 then moves the corner to 290 Hz.
							fm = fp + fo * Window1.LFO3.sample[t, n] + fenv * Window1.alpha[t, 6, (int)(alphafaktor2 * n)];
							pw = Window1.P2 * fm / Window1.SamplesSecond;
							cos1 = (float)Math.Cos(pw);
							a2 = (float)((Math.Sin(pw)) / xs);
							b0 = (1f + cos1) / 2f / (1f + a2);
							b1 = -(1f + cos1) / (1f + a2);
							b2 = (1f + cos1) / 2f / (1f + a2);
							a1 = -2f * cos1 / (1f + a2);
							a0 = (1f - a2) / (1f + a2);
						}
						// This is a direct-form biquad. Raw inputs come from kopie, and past
						// outputs come from mono.
						Window1.mono[n] = b0 * Window1.kopie[n] + b1 * Window1.kopie[n - 1] + b2 * Window1.kopie[n - 2] - a1 * Window1.mono[n - 1] - a0 * Window1.mono[n - 2];
					}
				} catch {
					return;
				}
			}

			// Tiefpass Effekt, einfache Version ohne Hold und Attack Parameter
			private static void DynTiefpassFilter(int t, int SampleDauer) {
				try {
					// xs divides the sine of pw to give the bandwidth term. The larger value here,
					// compared with the other filters, gives a sharper peak at the cutoff.
					double xs = 4d;
					double fo = Window1.TMod[t];
					double fenv = Window1.TEnv[t];
					double fp = 20.0 * Window1.TEnv[t];
					if (fp < 2.0) {
						fp = 2;
					}

					// The cutoff follows the note: Freq[1] * 64^(DynTiefR[t] * envelope). For
					// example, Freq[1] = 440, DynTiefR = 0.5 and an envelope of 1 give 440 * 8 =
					// 3520 Hz. An envelope of 0 gives 440 Hz.
					double fm = Window1.Freq[1] * Math.Exp(Math.Log(64.0) * Window1.DynTiefR[t] * Window1.Adsr.Sym[t, 1, 0]);
					// The cutoff is capped at 18000 Hz.
					if (fm > 18000) {
						fm = 18000;
					}

					fo = Window1.TMod[t];
					fenv = Window1.TEnv[t];

					double pw = Window1.P2 * fm / Window1.SamplesSecond;
					float cos1 = (float)Math.Cos(pw);
					float a2 = (float)(Math.Sin(pw) / xs);
					float b0;
					float b1;
					float b2;
					float a1;
					float a0;
					// The envelope index runs from 0 to about 999 across the buffer, truncated to
					// an integer.
					double alphafaktor2 = 999.0 / SampleDauer;
					for (int n = 0; n < SampleDauer; n++) {
						Window1.kopie[n] = Window1.mono[n];
					}
					// The starting cutoff comes from the first envelope entry of Adsr.sym.
					fm = Window1.Freq[1] * Math.Exp(Math.Log(64.0) * Window1.DynTiefR[t] * Window1.Adsr.sym[t, 1, 0]);
					if (fm > 18000) {
						fm = 18000;
					}
					pw = Window1.P2 * fm / Window1.SamplesSecond;
					cos1 = (float)Math.Cos(pw);
					a2 = (float)((Math.Sin(pw)) / xs);
					// Here a0 holds the unnormalized 1 + alpha, which is used as the divisor. a2
					// first holds alpha and must be overwritten last, because the lines before it
					// still read alpha.
					a0 = 1f + a2;
					// These are low-pass biquad coefficients. Both feed-forward ends are (1 - cos)
					// / 2, and the middle tap is twice that.
					b0 = (1f - cos1) / 2f / a0;
					b1 = (1f - cos1) / a0;
					b2 = (1f - cos1) / 2f / a0;
					a1 = -2f * cos1 / a0;
					a2 = (1f - a2) / a0;
					for (int n = 2; n < SampleDauer; n++) {
						// The cutoff follows the envelope, with new coefficients every 256
						// samples.
						if (n % 256 == 0) {
							fm = Window1.Freq[1] * Math.Exp(Math.Log(64.0) * Window1.DynTiefR[t] * Window1.Adsr.sym[t, 1, (int)(alphafaktor2 * n)]);
							if (fm > 18000) {
								fm = 18000;
							}
							pw = Window1.P2 * fm / Window1.SamplesSecond;
							cos1 = (float)Math.Cos(pw);
							a2 = (float)((Math.Sin(pw)) / xs);
							a0 = 1f + a2;
							b0 = (1f - cos1) / 2f / a0;
							b1 = (1f - cos1) / a0;
							b2 = (1f - cos1) / 2f / a0;
							a1 = -2f * cos1 / a0;
							a2 = (1f - a2) / a0;
						}
						// The two-back feedback weight is a2 here, because a0 holds the divisor in
						// this routine.
						Window1.mono[n] = b0 * Window1.kopie[n] + b1 * Window1.kopie[n - 1] + b2 * Window1.kopie[n - 2] - a1 * Window1.mono[n - 1] - a2 * Window1.mono[n - 2];
					}
				} catch {
					return;
				}
			}

			// Tiefpass Effekt, einfache Version ohne Hold und Attack Parameter
			private static void TiefpassFilter(int t, int SampleDauer) {
				try {
					double xs = 2d;
					double fm = Window1.TMod[t];
					double fenv = Window1.TEnv[t];
					double fp = 20.0 * Window1.TEnv[t];
					if (fp < 2.0) {
						fp = 2;
					}
					// The base cutoff is 40 * Tiefpass[t]. For example, Tiefpass 50 gives 2000 Hz.
					double fo = 40 * Window1.Tiefpass[t];
					fm = fo * 0.9 * Window1.TMod[t];
					// The envelope depth scales with the base cutoff.
					fenv = fo * Window1.TEnv[t];

					fm = fo;
					// These starting low-pass coefficients use the unmodulated base cutoff fo.
					double pw = Window1.P2 * fo / Window1.SamplesSecond;
					float cos1 = (float)Math.Cos(pw);
					float a2 = (float)(Math.Sin(pw) / xs);
					float b0 = (1f - cos1) / 2f / (1f + a2);
					float b1 = (1f - cos1) / (1f + a2);
					float b2 = (1f - cos1) / 2f / (1f + a2);
					float a1 = -2f * cos1 / (1f + a2);
					float a0 = (1f - a2) / (1f + a2);
					double alphafaktor = Window1.Alphafaktor;
					double alphafaktor2 = alphafaktor / SampleDauer;
					for (int n = 0; n < SampleDauer; n++) {
						Window1.kopie[n] = Window1.mono[n];
					}
					for (int n = 2; n < SampleDauer; n++) {
						if (n % 256 == 0) {
							// For example, fo = 2000, TMod = 0.5, an LFO sample of 1 and an
							// envelope of 0 give 2000 + 900 = 2900 Hz.
							fm = fo + fo * 0.9 * Window1.TMod[t] * Window1.LFO3.sample[t, n] + fenv * Window1.alpha[t, 6, (int)(alphafaktor2 * n)];
							pw = Window1.P2 * fm / Window1.SamplesSecond;
							cos1 = (float)Math.Cos(pw);
							a2 = (float)((Math.Sin(pw)) / xs);
							b0 = (1f - cos1) / 2f / (1f + a2);
							b1 = (1f - cos1) / (1f + a2);
							b2 = (1f - cos1) / 2f / (1f + a2);
							a1 = -2f * cos1 / (1f + a2);
							a0 = (1f - a2) / (1f + a2);
						}
						// This is the same direct-form biquad as above, with raw input from kopie
						// and past outputs from mono.
						Window1.mono[n] = b0 * Window1.kopie[n] + b1 * Window1.kopie[n - 1] + b2 * Window1.kopie[n - 2] - a1 * Window1.mono[n - 1] - a0 * Window1.mono[n - 2];
					}
				} catch {
					return;
				}
			}

			//=========================================================================================================================================================
			// Wah-Wah Effekt
			private static void WahWah(int t, int SampleDauer) {
				try {
					// Q is fixed at 5, and alpha is sin(pw) / Q.
					float Q = 5;
					// The sweep centre is 4000 * WFrequenz[t]. For example, 0.5 gives 2000 Hz.
					double fMitte = 4000 * Window1.WFrequenz[t];
					double pw = Window1.P2 * fMitte / Window1.SamplesSecond;

					float cos1 = (float)Math.Cos(pw);
					float sin1 = (float)Math.Sin(pw);
					float alpha = sin1 / Q;

					double tiefe = 1d;
					double wven = 1d;

					// The sweep depth is 0.9 of the centre frequency scaled by WTiefe[t].
					tiefe = fMitte * 0.9 * Window1.WTiefe[t];
					// wven is the per-sample phase step of the sweep sine. It scales with WEnv[t]
					// and uses the fixed divisor 44100.
					wven = 62.83185307179586 * Window1.WEnv[t] / 44100;

					double fm = 1d;

					// Frequenz verändern, dann Filter neu berechnen ==============================
					float a0 = 1f + alpha;
					// These are band-pass coefficients. The one-sample-back input tap is zero,
					// which is why the sum at the end has no b1 term.
					float b0 = alpha / a0;
					float b2 = -alpha / a0;
					float a1 = -2f * cos1 / a0;
					float a2 = (1f - alpha) / a0;
					// =============================================================================
					double alphafaktor2 = Window1.Alphafaktor / SampleDauer;

					for (int n = 0; n < SampleDauer; n++) {
						Window1.kopie[n] = Window1.mono[n];
					}
					for (int n = 2; n < SampleDauer; n++) {
						if (n % 512 == 0) {
							// WPhase[t] sets the starting phase of the sweep, scaled by P2.
							fm = Math.Sin(wven * n + Window1.P2 * Window1.WPhase[t]);
							// The result is stored in the shared field Window1.Frequenz. For
							// example, a centre of 2000 Hz with WTiefe 0.5 gives tiefe = 900. A
							// sine of 1 and an envelope of 1 then give 2000 + 1 + 900 = 2901 Hz.
							Window1.Frequenz = fMitte + (1.0 + tiefe * fm * Window1.alpha[t, 8, (int)(alphafaktor2 * n)]);
							pw = Window1.P2 * Window1.Frequenz / Window1.SamplesSecond;
							cos1 = (float)Math.Cos(pw);
							sin1 = (float)Math.Sin(pw);
							alpha = sin1 / Q;
							a0 = 1f + alpha;
							// The updated feed-forward gains use sin / 2 rather than alpha.
							b0 = sin1 / 2f / a0;
							b2 = -sin1 / 2f / a0;
							a1 = -2f * cos1 / a0;
							a2 = (1f - alpha) / a0;
						}
						// The input is read from kopie, and the feedback is taken from the already
						// filtered mono.
						Window1.mono[n] = b0 * Window1.kopie[n] + b2 * Window1.kopie[n - 2] - a1 * Window1.mono[n - 1] - a2 * Window1.mono[n - 2];
					}
				} catch {
					return;
				}
			}

			//=========================================================================================================================================================
			// Bass Boost Effekt2
			// Low-Shelf Filter
			private static void BassBoost(int t, int SampleDauer) {
				try {
					// Parametrisches Filter
					double R = 150 * (1 + Window1.WRes[t]);
					// G is the shelf gain, and A = 10^(G/40) turns it into the amplitude factor.
					// For example, G = 8 gives A ≈ 1.585.
					double G = 8 * (1 + Window1.WOff[t]);
					// The filter history is kept in these locals and starts at zero. Unlike the
					// kopie-based filters, every sample is filtered, including the first two.
					float x1 = 0, x2 = 0, y1 = 0, y2 = 0;
					double P1 = (Window1.P2 * R) / Window1.SamplesSecond;
					double SinS = Math.Sin(P1);
					double CosS = Math.Cos(P1);
					double A = Math.Exp(Math.Log(10.0) * G / 40.0);
					double Q = 1.0;
					// With Q = 1, this reduces to sqrt(2A). For example, A = 1.585 gives beta ≈
					// 1.78.
					float beta = (float)Math.Sqrt((A * A + 1.0) / Q - Math.Pow(A - 1.0, 2.0));
					// a0 is the divisor, so all of the low-shelf coefficients below are normalized
					// by it.
					float a0 = (float)(A + 1.0 + (A - 1.0) * CosS + beta * SinS);
					float b0 = (float)(A * (A + 1.0 - (A - 1.0) * CosS + beta * SinS) / a0);
					float b1 = (float)(2.0 * A * (A - 1.0 - (A + 1.0) * CosS) / a0);
					float b2 = (float)(A * (A + 1 - (A - 1) * CosS - beta * SinS) / a0);
					float a1 = (float)(-2.0 * (A - 1.0 + (A + 1.0) * CosS) / a0);
					float a2 = (float)((A + 1 + (A - 1) * CosS - beta * SinS) / a0);
					float y0;
					float sample;

					for (int i = 0; i < SampleDauer; i++) {
						sample = Window1.mono[i];
						y0 = b0 * sample + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;
						// The history is shifted oldest-first, so the one- and two-sample delays
						// receive the right values.
						x2 = x1;
						x1 = sample;
						y2 = y1;
						y1 = y0;

						Window1.mono[i] = y0;
					}
				} catch {
					return;
				}
			}

			//=========================================================================================================================================================
			// Bass Boost Effekt2
			// Low-Shelf Filter
			// Stereo
			private static void StereoBassBoost(int t, int SampleDauer) {
				try {
					// These are the same low-shelf coefficients as BassBoost. They are applied to
					// the right and left buffers, and mono is not touched.
					double R = 150 * (1 + Window1.WRes[t]);
					double G = 8 * (1 + Window1.WOff[t]);
					float x1 = 0, x2 = 0, y1 = 0, y2 = 0;
					double P1 = (Window1.P2 * R) / Window1.SamplesSecond;
					double SinS = Math.Sin(P1);
					double CosS = Math.Cos(P1);
					double A = Math.Exp(Math.Log(10.0) * G / 40.0);
					double Q = 1.0;
					float beta = (float)Math.Sqrt((A * A + 1.0) / Q - Math.Pow(A - 1.0, 2.0));
					float a0 = (float)(A + 1.0 + (A - 1.0) * CosS + beta * SinS);
					float b0 = (float)(A * (A + 1.0 - (A - 1.0) * CosS + beta * SinS) / a0);
					float b1 = (float)(2.0 * A * (A - 1.0 - (A + 1.0) * CosS) / a0);
					float b2 = (float)(A * (A + 1 - (A - 1) * CosS - beta * SinS) / a0);
					float a1 = (float)(-2.0 * (A - 1.0 + (A + 1.0) * CosS) / a0);
					float a2 = (float)((A + 1 + (A - 1) * CosS - beta * SinS) / a0);
					float y0;
					float sample;

					for (int i = 0; i < SampleDauer; i++) {
						sample = Window1.ReRaw[i];
						y0 = b0 * sample + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;
						x2 = x1;
						x1 = sample;
						y2 = y1;
						y1 = y0;
						Window1.ReRaw[i] = y0;
					}
					// The history is reset so that the end of the right channel does not carry
					// over into the start of the left channel.
					x1 = x2 = y1 = y2 = 0;
					for (int i = 0; i < SampleDauer; i++) {
						sample = Window1.LiRaw[i];
						y0 = b0 * sample + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;
						x2 = x1;
						x1 = sample;
						y2 = y1;
						y1 = y0;
						Window1.LiRaw[i] = y0;
					}
				} catch {
					return;
				}
			}

			//=========================================================================================================================================================
			// PhaserFM Effekt
			private static void PhaserFM(int t, int SampleDauer) {
				try {
					int n;
					float mlt = 1f;
					int low;
					int i = 0;
					float h = 0f;
					float Freq1 = (float)Window1.Freq[1];
					// Only indices 1 to 5 are filled, one for each phaser layer parameter.
					double[] d = new double[6];
					// This maps the sample index into the envelope table, the same way the
					// modulated filters do.
					float alphafaktor2 = (float)(Window1.Alphafaktor / SampleDauer);

					d[1] = Window1.Phaser1[t];
					d[2] = Window1.Phaser2[t];
					d[3] = Window1.Phaser3[t];
					d[4] = Window1.Phaser4[t];
					d[5] = Window1.Phaser5[t];

					// The inclusive bound means kopie and mono need at least SampleDauer + 1
					// entries. Otherwise the catch ends the effect.
					for (n = 0; n <= SampleDauer; n++) {
						Window1.kopie[n] = Window1.mono[n];
					}

					// threshold for the AMP Env
					int thresh = (int)(SampleDauer * 1.05);
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}
					for (n = SampleDauer; n <= thresh; n++) {
						Window1.kopie[n] = 0f;
					}

					// mono is cleared so that the layers can be summed into it.
					for (n = 0; n <= SampleDauer; n++) {
						Window1.mono[n] = 0f;
					}

					// Sign1 flips for each nonzero layer. The first active layer pair is therefore
					// subtracted, the second added, and so on.
					int Sign1 = 1;
					for (i = 1; i <= 5; i++) {
						if (d[i] != 0) {
							if (Sign1 == 1) {
								Sign1 = -1;
							} else {
								Sign1 = 1;
							}

							if (Sign1 == 1) {
								// Freq1 cancels, so the read rate is 1 + 0.03 * d. For example, d
								// = 1 reads kopie 3% faster, which gives a copy shifted up in
								// pitch.
								mlt = (float)(Freq1 * (1.0 + 0.03 * d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									// h advances before each read, so the first output sample
									// reads kopie at position mlt rather than 0.
									h = h + mlt;
									low = (int)h;
									// low and fract linearly interpolate between kopie[low] and
									// kopie[low + 1].
									float fract = h - low;
									// A read position of 88000 or more sets that output sample to
									// zero, which discards the layers already summed there.
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] + Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract;
									} else {
										Window1.mono[n] = 0f;
									}
								}

								// The second pass reads at 1 - 0.03 * d. For example, d = 1 gives
								// 0.97, a copy shifted down in pitch.
								mlt = (float)(Freq1 * (1.0 - 0.03 * d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									h = h + mlt;
									low = (int)h;
									float fract = h - low;
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] + Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract;
									} else {
										Window1.mono[n] = 0f;
									}
								}

							} else {
								// This is the subtracting branch. It reads at the same two rates,
								// but takes the layers away from the sum.
								mlt = (float)(Freq1 * (1.0 + 0.03 * d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									h = h + mlt;
									low = (int)h;
									float fract = h - low;
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] - (Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract);
									} else {
										Window1.mono[n] = 0f;
									}
								}

								mlt = (float)(Freq1 * (1.0 - 0.03 * d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									h = h + mlt;
									low = (int)h;
									float fract = h - low;
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] - (Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract);
									} else {
										Window1.mono[n] = 0f;
									}
								}

							}
						}
					}

					// The starting mix weight comes from PhaserMul[t] and the first entry of
					// envelope slot 7.
					mlt = (float)(Window1.PhaserMul[t] * Window1.alpha[t, 7, 0]);
					float a0 = (1f - mlt) * 2f;
					for (n = 0; n <= SampleDauer; n++) {
						if (n % 100 == 0) {
							// Every 100 samples, mlt moves halfway toward the current envelope
							// target. For example, from 0.2 toward 0.6 it becomes 0.4, then 0.5.
							mlt = (mlt + (float)(Window1.PhaserMul[t] * Window1.alpha[t, 7, (int)(alphafaktor2 * n)])) / 2f;
							a0 = (1f - mlt) * 2f;
						}
						// The layer sum is weighted by mlt, the dry copy by a0 = 2(1 - mlt), and
						// the constant 1 - mlt is added.
						Window1.mono[n] = mlt * Window1.mono[n] + (1f - mlt) + a0 * Window1.kopie[n];
					}

					// The last 5% is faded out. For example, SampleDauer 10000 gives a 500-sample
					// ramp from 9500, with half gain at 9750.
					int thresh1 = (int)(SampleDauer * 0.05);
					int waveStart = SampleDauer - thresh1;
					if (thresh1 > 0) {
						// Removes unwanted clicks on Sample end
						for (n = waveStart; n < SampleDauer; n++) {
							mlt = (float)(1d - (double)(n - waveStart) / thresh1);	// fade-out
							Window1.mono[n] = mlt * Window1.mono[n];
						}
					}
					// Removes unwanted clicks on start of the Sample
					for (n = 0; n <= 1000; n++) {
						// This is a linear ramp over the first 1001 samples. For example, n = 250
						// keeps a quarter of the level. It requires mono to hold at least 1001
						// entries.
						Window1.mono[n] = Window1.mono[n] * n / 1000f;
					}
				} catch {


					return;
				}
			}

			//=========================================================================================================================================================
			// Phaser Effekt
			private static void Phaser(int t, int SampleDauer) {
				//
				// Ein Phaser, basiert auf harmonischen Schichten
				//
				try {
					int n;
					float mlt = 1f;
					int low;
					int i = 0;
					float h = 0f;
					float Freq1 = (float)Window1.Freq[1];
					double[] d = new double[6];
					float alphafaktor2 = (float)(Window1.Alphafaktor / SampleDauer);

					// Phaser offsets are 10 times the parameter and are added in Hz. So, unlike
					// PhaserFM, the detune does not scale with the note.
					d[1] = 10 * Window1.Phaser1[t];
					d[2] = 10 * Window1.Phaser2[t];
					d[3] = 10 * Window1.Phaser3[t];
					d[4] = 10 * Window1.Phaser4[t];
					d[5] = 10 * Window1.Phaser5[t];

					for (n = 0; n <= SampleDauer; n++) {
						Window1.kopie[n] = Window1.mono[n];
					}

					// threshold for the AMP Env
					int thresh = (int)(SampleDauer * 1.05);
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}
					for (n = SampleDauer; n <= thresh; n++) {
						Window1.kopie[n] = 0f;
					}

					for (n = 0; n <= SampleDauer; n++) {
						Window1.mono[n] = 0f;

					}

					int Sign1 = 1;
					for (i = 1; i <= 5; i++) {
						if (d[i] != 0) {
							if (Sign1 == 1) {
								Sign1 = -1;
							} else {
								Sign1 = 1;
							}
							if (Sign1 == 1) {
								// For example, Freq1 = 440 and d = 5 give a rate of 445/440 ≈
								// 1.011. Resampling a 440 Hz tone at this rate yields 445 Hz.
								mlt = (float)((Freq1 + d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									h = h + mlt;
									low = (int)h;
									float fract = h - low;
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] + Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract;
									} else {
										Window1.mono[n] = 0f;
									}
								}

								// The matching lower copy reads at 435/440 ≈ 0.989, which is 5 Hz
								// below the note.
								mlt = (float)((Freq1 - d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									h += mlt;
									low = (int)h;
									float fract = h - low;
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] + Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract;
									} else {
										Window1.mono[n] = 0f;
									}
								}

							} else {
								// This is the subtracting branch for every other active layer. It
								// uses the same ±d rates.
								mlt = (float)((Freq1 + d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									h = h + mlt;
									low = (int)h;
									float fract = h - low;
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] - (Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract);
									} else {
										Window1.mono[n] = 0f;
									}
								}

								mlt = (float)((Freq1 - d[i]) / Freq1);
								h = 0f;
								for (n = 0; n <= SampleDauer; n++) {
									h = h + mlt;
									low = (int)h;
									float fract = h - low;
									if (low < 88000) {
										Window1.mono[n] = Window1.mono[n] - (Window1.kopie[low] + (Window1.kopie[low + 1] - Window1.kopie[low]) * fract);
									} else {
										Window1.mono[n] = 0f;
									}
								}

							}
						}
					}

					// The mix weight here is driven by PhaseAdd[t] instead of PhaserMul[t]. The
					// rest of the mix and the fades match PhaserFM.
					mlt = (float)(Window1.PhaseAdd[t] * Window1.alpha[t, 7, 0]);
					float a0 = 2f * (1f - mlt);
					for (n = 0; n <= SampleDauer; n++) {
						if (n % 100 == 0) {
							mlt = (mlt + (float)(Window1.PhaseAdd[t] * Window1.alpha[t, 7, (int)(alphafaktor2 * n)])) / 2f;
							a0 = (1f - mlt) * 2f;
						}
						Window1.mono[n] = mlt * Window1.mono[n] + (1f - mlt) + a0 * Window1.kopie[n];
					}

					int thresh1 = (int)(SampleDauer * 0.05);
					int waveStart = SampleDauer - thresh1;
					if (thresh1 > 0) {
						// Removes unwanted clicks on Sample end
						for (n = waveStart; n < SampleDauer; n++) {
							mlt = (float)(1d - (double)(n - waveStart) / thresh1);	// fade-out
							Window1.mono[n] = mlt * Window1.mono[n];
						}
					}
					// Removes unwanted clicks on start of the Sample
					for (n = 0; n <= 1000; n++) {
						Window1.mono[n] = Window1.mono[n] * n / 1000f;
					}
				} catch {

					return;
				}
			}

			//=========================================================================================================================================================
			// Exciter Effekt (Expand odd harmonics in Signal)
			private static void ExciterEffect(int t, int SampleDauer) {
				try {
					int i;

					// The excitation gain is larger for low notes. Freq[1] = 440 gives xfq1 = 0.7
					// and b = 28. Freq[1] = 220 would give 1.2, which is capped to 1, so b = 40.
					float xfq1 = (float)(0.2 + 220.0 / Window1.Freq[1]);
					if (xfq1 > 1f) {
						xfq1 = 1f;
					}
					float b = 40f * xfq1;

					Window1.y[0] = Window1.mono[0];				// unfiltered signal
					for (i = 1; i < SampleDauer; i++) {
						// A two-point average first takes off the very top of the spectrum.
						Window1.y[i] = (Window1.mono[i] + Window1.mono[i - 1]) / 2f;	// Filter
					}

					Window1.y[0] = 0f;
					for (i = 1; i < SampleDauer; i++) {
						// The scaled difference of successive values emphasizes high frequencies.
						// y1[0] is not written here.
						Window1.y1[i] = b * (Window1.y[i] - Window1.y[i - 1]);
					}

					Window1.y[0] = 0f;
					for (i = 1; i < SampleDauer; i++) {
						// The differentiated signal is averaged again, which overwrites y from
						// index 1 on. y[0] stays 0.
						Window1.y[i] = (Window1.y1[i] + Window1.y1[i - 1]) / 2f;
					}

					Window1.y[0] = 0f;
					// The loop runs in place, so y[i - 1] is already smoothed and the step is
					// recursive.
					for (i = 1; i < SampleDauer; i++) {
						Window1.y[i] = (Window1.y[i] + Window1.y[i - 1]) / 2f;	// two point moving smooth
					}

					float c;
					float d;
					c = 1f;
					d = 1f - c;
					for (i = 0; i < SampleDauer; i++) {
						if (i % 100 == 0) {
							// The mix is updated every 100 samples and includes i = 0. For
							// example, Exciter 0.4, ExMod 0.5 and an LFO sample of 1 give c = 0.3
							// and d = 0.7.
							c = (float) (Window1.Exciter[t] * (1.0 + Window1.ExMod[t] * Window1.LFO2.sample[t, i]) / 2.0d);
							d = 1f - c;
						}
						Window1.mono[i] = d * Window1.mono[i] + c * Window1.y[i];	// final signal interpolation
					}
				} catch {
					return;
				}
			}

			//=========================================================================================================================================================
			// Resonator Effekt 1
			private static void ResonatorEffect(int t, int SampleDauer) {
				// Einzelecho nach Samplegröße von Mix
				try {
					int i;
					float resonanceVol = (float)(1.0 * Window1.Resonator[t]);
					// The echo delay is one period of the note in samples. For example, 44100 /
					// 441 = 100.
					int feedbackTime = (int)(Window1.SamplesSecond / Window1.Freq[1]);

					// Up to 20% past the end, capped at Samples, is cleared, so the resonance can
					// ring into silence after the sound.
					int thresh = (int)(SampleDauer * 1.2);
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}
					for (i = SampleDauer; i < thresh; i++) {
						Window1.mono[i] = 0f;
					}

					// Each sample adds resonanceVol times the sample one delay back. That earlier
					// sample already contains its own feedback, so the echoes recur like a comb
					// filter. The bound is inclusive.
					for (i = feedbackTime; i <= thresh; i++) {
						Window1.mono[i] = Window1.mono[i] + resonanceVol * Window1.mono[i - feedbackTime];
					}

					// The last 3000 samples before thresh are faded out linearly. If thresh is
					// under 3000, start is negative, the first index fails, and the catch ends the
					// routine.
					int start = thresh - 3000;
					for (i = start; i < thresh; i++) {
						Window1.mono[i] = (1f - (i - start) / (3000f)) * Window1.mono[i];	// fade-out
					}
				} catch {
					return;
				}
			}

			// Resonator Effekt 2
			private static void ResonatorEffect2(int t, int SampleDauer) {
				try {
					int i;
					float resonanceVol = (float)(1.0 * Window1.Resonator2[t]);
					// The delay is half a period, truncated. For example, SamplesSecond 44100 and
					// Freq[1] 440 give 50.
					int feedbackTime = (int)(Window1.SamplesSecond / Window1.Freq[1] / 2);
					// thresh is never above SampleDauer here, so no tail is added, and the fade
					// covers the final 3000 samples of the sound itself.
					int thresh = SampleDauer;
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}
					for (i = SampleDauer; i < thresh; i++) {
						Window1.mono[i] = 0f;
					}
					// Like Resonator 1, this recursive comb writes up to and including index
					// thresh.
					for (i = feedbackTime; i <= thresh; i++) {
						Window1.mono[i] = Window1.mono[i] + resonanceVol * Window1.mono[i - feedbackTime];
					}

					int start = thresh - 3000;
					for (i = start; i < thresh; i++) {
						Window1.mono[i] = (1f - (i - start) / (3000f)) * Window1.mono[i];	// fade-out
					}
				} catch {
					return;
				}
			}

			// Resonator Effekt 3
			private static void ResonatorEffect3(int t, int SampleDauer) {
				try {
					int i;
					float resonanceVol = (float)(1.0 * Window1.Resonator3[t]);
					// The delay is a third of a period. For example, 44100 / 440 / 3 ≈ 33 samples.
					int feedbackTime = (int)(Window1.SamplesSecond / Window1.Freq[1] / 3);
					int thresh = SampleDauer;
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}

					for (i = SampleDauer; i < thresh; i++) {
						Window1.mono[i] = 0f;
					}

					for (i = feedbackTime; i <= thresh; i++) {
						Window1.mono[i] = Window1.mono[i] + resonanceVol * Window1.mono[i - feedbackTime];
					}

					int start = thresh - 3000;
					for (i = start; i < thresh; i++) {
						Window1.mono[i] = (1f - (i - start) / (3000f)) * Window1.mono[i];	// fade-out
					}
				} catch {
					return;
				}
			}

			// Resonator Effekt 4
			private static void ResonatorEffect4(int t, int SampleDauer) {
				try {
					int i;
					float resonanceVol = (float)(1.0 * Window1.Resonator4[t]);
					// The delay is a quarter of a period, about 25 samples at 440 Hz.
					int feedbackTime = (int)(Window1.SamplesSecond / Window1.Freq[1] / 4);
					int thresh = SampleDauer;
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}

					for (i = SampleDauer; i < thresh; i++) {
						Window1.mono[i] = 0f;
					}

					for (i = feedbackTime; i <= thresh; i++) {
						Window1.mono[i] = Window1.mono[i] + resonanceVol * Window1.mono[i - feedbackTime];
					}

					int start = thresh - 3000;
					for (i = start; i < thresh; i++) {
						Window1.mono[i] = (1f - (i - start) / (3000f)) * Window1.mono[i];	// fade-out
					}
				} catch {
					return;
				}
			}

			// Resonator Effekt 5
			private static void ResonatorEffect5(int t, int SampleDauer) {
				try {
					int i;
					float resonanceVol = (float)(1.0 * Window1.Resonator5[t]);
					// The delay is a fifth of a period, about 20 samples at 440 Hz.
					int feedbackTime = (int)(Window1.SamplesSecond / Window1.Freq[1] / 5);
					int thresh = SampleDauer;
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}

					for (i = SampleDauer; i < thresh; i++) {
						Window1.mono[i] = 0f;
					}

					for (i = feedbackTime; i <= thresh; i++) {
						Window1.mono[i] = Window1.mono[i] + resonanceVol * Window1.mono[i - feedbackTime];
					}

					int start = thresh - 3000;
					for (i = start; i < thresh; i++) {
						Window1.mono[i] = (1f - (i - start) / (3000f)) * Window1.mono[i];	// fade-out
					}
				} catch {
					return;
				}
			}

			// Resonator Effekt 6
			private static void ResonatorEffect6(int t, int SampleDauer) {
				try {
					int i;
					// The delay is a time rather than a pitch: 0.15 s times Resonator6[t]. For
					// example, 44100 * 0.15 * 1 = 6615 samples. A value of 0 gives a delay of 0,
					// and every sample is simply doubled.
					int feedbackTime = (int)(Window1.SamplesSecond * 0.15 * Window1.Resonator6[t]);
					int thresh = SampleDauer;
					if (thresh > Window1.Samples) {
						thresh = Window1.Samples;
					}

					for (i = SampleDauer; i < thresh; i++) {
						Window1.mono[i] = 0f;
					}

					for (i = feedbackTime; i <= thresh; i++) {
						// The feedback gain is 1, so each repeat adds the full, already echoed
						// signal.
						Window1.mono[i] = Window1.mono[i] + (Window1.mono[i - feedbackTime]);
					}

					int start = thresh - 3000;
					for (i = start; i < thresh; i++) {
						// Like the other resonators, the last 3000 samples before thresh are faded
						// out linearly.
						Window1.mono[i] = (1f - (i - start) / (3000f)) * Window1.mono[i];	// fade-out
					}
				} catch {
					return;
				}
			}

			//=========================================================================================================================================================
			// Shift Effekt 2
			private static void ShiftEffect2(int t, int SampleDauer) {
				try {
					int i;

					// The base delay is one period of the note in samples.
					int feedbackTime = (int)(Window1.SamplesSecond / Window1.Freq[1]);
					int thresh = feedbackTime;
					int iter = feedbackTime;
					// The loop starts one period in, so the first read index is not negative. That
					// first index is a multiple of feedbackTime, so iter is recomputed at once.
					for (i = thresh; i <= SampleDauer; i++) {
						if (i % feedbackTime == 0) {
							// The delay grows linearly with position, up to 8 periods times
							// Shift2[t] at the end. For example, feedbackTime 100, Shift2 1,
							// SampleDauer 10000 and i = 5000 give 400.
							iter = (int)(feedbackTime * 8 * Window1.Shift2[t] * i / SampleDauer);
						}
						// A 0.7-scaled copy from iter samples back is added in place. Reads that
						// land on samples already changed here build up repeated echoes, and the
						// loop includes index SampleDauer.
						Window1.mono[i] = Window1.mono[i] + (float)(0.7 * (Window1.mono[i - iter]));
					}
				} catch {
					return;
				}
			}
			#endregion
		}
	}
}
