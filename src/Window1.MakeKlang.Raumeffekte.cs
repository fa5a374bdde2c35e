/*
 * Effects and generators that rewrite shared sample buffers in place for track t: mono-buffer
 * effects (a sweeping band-pass, echoes, flanger, modulated delay, chorus, hall), Stereo to spread
 * mono into ReRaw and LiRaw, stereo effects on that pair, and per-voice routines that fill or
 * alter row n of sample. Most effects first copy their input into a scratch buffer (kopie, puffer,
 * ReOrginal/LiOrginal or local arrays), so that later reads see the unprocessed signal while the
 * live buffer is overwritten. Parameters come from per-track arrays indexed by t, and sample
 * counts are bounded by Samples or by 88000/88200 literals. EchoEff and the two stereo hall
 * methods take SampleDauer by ref and return the lengthened note including its tail. Most bodies
 * sit in try blocks with empty catches, so an exception leaves a buffer partly processed with no
 * report.
 */
using System;
using System.IO.Ports;
using System.Windows;
using Microsoft.DirectX.DirectSound;
using System.Windows.Media.Animation;

namespace Synth {
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window {
		public partial class MakeKlang
        {
			#region Effects_with_buffer_Raw

			/// <summary>
			/// Band-pass filters mono with a centre frequency that starts at Freq[1] * 8 *
			/// Shift2[t] and glides down over the note. Example: Shift2[t] = 0.5 gives d = 4; at i
			/// = SampleDauer / 2, a = 4 * 0.5 = 2, so from there on the clamp holds the centre at 2
			/// * Freq[1].
			/// </summary>
			public static void ShiftEffect(int t, int SampleDauer)
            {
				try
                {
					double Q = 4;
					float d = (float)(8 * Shift2[t]);
					float a = d;
					double omega;
					double FShift;
					// Math.Exp(Math.Log(a)) returns a for positive a.
					FShift = Freq[1] * Math.Exp(Math.Log(a));

					// Fraction of the note covered by one sample, used to lower a linearly from d
					// toward 0.
					float Schritt = (float)(1.0 / SampleDauer);

					double FShiftKopie = FShift;

					omega = 2 * Math.PI * FShiftKopie / SamplesSecond;
					float cos1 = (float)Math.Cos(omega);
					float sin1 = (float)Math.Sin(omega);
					float alpha1 = (float)(sin1 / Q);

					// Caps the centre frequency at 10000 Hz before the coefficients are computed.
					if (FShiftKopie > 10000)
						FShiftKopie = 10000;

					omega = 2 * Math.PI * FShiftKopie / SamplesSecond;
					cos1 = (float)Math.Cos(omega);
					sin1 = (float)Math.Sin(omega);
					alpha1 = (float)(sin1 / Q);

					float b0;
					float b2;
					float a1;
					float a2;

					// Coefficients of a band-pass with no b1 term, which is why only kopie[i] and
					// kopie[i - 2] appear in the update.
					b0 = sin1 / 2f / (1f + alpha1);
					b2 = -sin1 / 2f / (1f + alpha1);
					a1 = -2f * cos1 / (1f + alpha1);
					a2 = (1f - alpha1) / (1f + alpha1);

					int i;
					for (i = 0; i < SampleDauer; i++)
                    {
						kopie[i] = mono[i];
					}

					for (i = 2; i < SampleDauer; i++)
                    {
						// Coefficients are refreshed every 256 samples rather than every sample,
						// which keeps the trigonometry out of the inner path.
						if (i % 256 == 0)
                        {
							a = d * (1f - i * Schritt);
							if (a < 2f)
								a = 2f;
							FShiftKopie = Freq[1] * Math.Exp(Math.Log(a));

							if (FShiftKopie > 10000)
								FShiftKopie = 10000;

							omega = 2 * Math.PI * FShiftKopie / SamplesSecond;
							cos1 = (float)Math.Cos(omega);
							sin1 = (float)Math.Sin(omega);
							alpha1 = (float)(sin1 / Q);

							b0 = sin1 / 2f / (1f + alpha1);
							b2 = -sin1 / 2f / (1f + alpha1);
							a1 = -2f * cos1 / (1f + alpha1);
							a2 = (1f - alpha1) / (1f + alpha1);
						}

						// Band-pass biquad normalised by 1 + alpha1. Input terms read the
						// unfiltered kopie and feedback terms read the filtered mono, which is why
						// the copy comes first and the loop starts at 2.
						mono[i] = b0 * kopie[i] + b2 * kopie[i - 2] - a1 * mono[i - 1] - a2 * mono[i - 2];
					}
				}
				catch
				{
				}
			}

			/// <summary>
			/// Feedback comb on mono: each sample gains Faktor times the output k samples earlier,
			/// which already holds earlier echoes, so echoes repeat every k samples. EHz must be
			/// nonzero; zero throws DivideByZeroException, which nothing here catches.
			/// </summary>
			private static void PolyEcho(int t, int SampleDauer, int EHz, double Dampf)	// not FFT based
			{

				// Math.Log(0) is negative infinity, so zero damping is replaced by 0.01.
				if (Dampf == 0)
					Dampf = 0.01;

				int i;
				float mn, Faktor;
				// Faktor = exp(mn * i) = Dampf ^ (i / SamplesSecond), so the gain reaches Dampf
				// after one second. Example: Dampf 0.5 gives about 0.707 after half a second.
				mn = (float)(Math.Log(Dampf) / SamplesSecond);		// ln
				Faktor = (float)Math.Exp(mn * 0);

				// Echo spacing in samples. Example: SamplesSecond 44100 and EHz 100 give k = 441.
				int k = SamplesSecond / EHz;				// frequence
				for (i = k; i < Samples; i++)
                {
					if (i % 8 == 0)
						Faktor = (float)Math.Exp(mn * i);
					mono[i] = mono[i] + Faktor * mono[i - k];
				}

				SampleDauer = Samples;
			}


			/// <summary>
			/// Stereo form of PolyEcho, but it reads from snapshots of the dry signal, so each
			/// sample gets a single echo k samples later instead of a repeating feedback chain.
			/// </summary>
			private static void PolyStereoEcho(int t, int SampleDauer, int EHz, double Dampf)   // not FFT based
			{

				if (Dampf == 0)
					Dampf = 0.01;

				int i;
				float mn, Faktor;
				mn = (float)(Math.Log(Dampf) / SamplesSecond);		// ln
				Faktor = (float)Math.Exp(mn * 0);

				int k = SamplesSecond / EHz;				// frequence

				float[] ReRawK = new float[Samples];
				float[] LiRawK = new float[Samples];
				for (i = 0; i < Samples; i++)
				{
					ReRawK[i] = ReRaw[i];
					LiRawK[i] = LiRaw[i];
				}

				for (i = k; i < Samples; i++)
				{
					if (i % 8 == 0)
						Faktor = (float)Math.Exp(mn * i);
					ReRaw[i] = ReRaw[i] + Faktor * ReRawK[i - k];
					LiRaw[i] = LiRaw[i] + Faktor * LiRawK[i - k];
				}

				SampleDauer = Samples;
			}

			/// <summary>
			/// Adds Count - 1 echoes spaced Zeit samples apart, echo j at gain EchoAnteil[t] / j.
			/// Example: Echo[t] = 0.3 gives Zeit 3000 and echoes at 3000, 6000 and 9000 with gains
			/// A, A/2 and A/3; above 0.6, seven echoes are added.
			/// </summary>
			private static void EchoEff(int t, ref int SampleDauer)
			{
				int i, j;
				int Zeit = (int)(Echo[t] * 10000);
				int Count = 4;
				if (Echo[t] > 0.6)
					Count = 8;

				float Dampf = (float)EchoAnteil[t];
				for (i = 0; i < Samples; i++)
					kopie[i] = mono[i];

				try
				{
					for (j = 1; j < Count; j++)
                    {
						Dampf = (float)(EchoAnteil[t] / j);
						// Echoes read from kopie, so they repeat the dry note and not each other.
						for (i = 0; i <= SampleDauer && i + Zeit * j <= Samples; i++)
							mono[i + Zeit * j] = mono[i + Zeit * j] + Dampf * kopie[i];
					}
					// The returned length grows by three echo spacings.
					SampleDauer = SampleDauer + 3 * Zeit;
					// If the tail would pass Samples, the length is clamped and the last 3000
					// samples fade linearly from 1 to 0 to avoid a hard cut.
					j = Samples - 3000;
					if (SampleDauer > Samples)
					{
						SampleDauer = Samples;
						for (i = j; i <= Samples; i++)
						{
							Dampf = (float)1 - ( (float) (i - j) / 3000);
							mono[i] = Dampf * mono[i];
						}


					}
				}

				catch
				{
					;
				}
			}

			/// <summary>
			/// Flanger: adds a copy of the note delayed by dtime samples, scaled by the track
			/// envelope and an LFO, plus feedback from the previous output sample.
			/// </summary>
			private static void Flanger(int t, int SampleDauer)
			{
				try
				{
					int i, j;

					double kor;
					// Example: Freq[1] = 441 gives kor = 100, and Delay[t] = 0.5 then gives dtime
					// = 25 samples.
					kor = 44100 / Freq[1];

					float Shift;
					float EdelayKopie;

					// Selects track t on LFO3 before its samples are read.
					LFO3.Track = t;

					float alphastep;
					alphastep = (float)(200.0 / SampleDauer);

					EdelayKopie = (float)(0.96 * DelayBack[t]);

					Shift = 0;
					if (DelayMod[t] > 0)
						Shift = (float)(1 * DelayMod[t]);

					int dtime = (int)(Delay[t] * kor / 2);


					// Clears 2000 samples past the note so reads beyond it see silence.
					j = SampleDauer + 2000;

					for (i = SampleDauer; i < j; i++)
					{
						mono[i] = 0;
					}

					for (i = 0; i < j; i++)
                    {
						kopie[i] = mono[i];
					}

					float EdEhilf = 0;

					// Fades in the first 1000 samples of the delayed copy, ramping from 0 to full
					// level.
					for (i = 0; i < 1000; i++)
                    {
						kopie[i] = (i * kopie[i]) / 1000;
					}

					// dtime is at least 1 because the loop reads mono[i - 1].
					if (dtime == 0)
					{
						dtime = 1;
					}

					for (i = dtime; i < SampleDauer; i++)
					{
						// alphastep maps the note onto envelope positions 0 to 200, and the LFO scales
						// the gain by 1 plus or minus Shift.
						EdEhilf = (float)((1 + Shift * LFO3.sample[t, i]) * alpha[t, 5, (int)(alphastep * i)]);


						// Delayed input from kopie plus recursive feedback EdelayKopie * mono[i -
						// 1], with EdelayKopie = 0.96 * DelayBack[t].
						mono[i] = mono[i] + EdEhilf * kopie[i - dtime] + EdelayKopie * mono[i - 1];
					}
				}
				catch { ; };
			}

			/// <summary>
			/// Modulated delay in two passes. The first rebuilds mono from a half-level copy read
			/// at a varying rate. The second adds a second interpolated read and feedback.
			/// </summary>
			private static void DelayEffect(int t, int SampleDauer)
			{
				try
				{
					LFO3.Track = t;
					if (DelayFreq[t] != 0)
						LFO3.Frequenz[t] = (1 + 13) * (DelayFreq[t]);

					int i, j;

					double kor;
					kor = 44100 / Freq[1];

					float Shift;
					float Erg;
					float Rate;
					float EdE;
					float Wert;

					float alphastep, Alpha0;
					// Maps sample index onto envelope index, as alphastep does in Flanger.
					alphastep = (float)(Alphafaktor / SampleDauer);

					Alpha0 = (float)(0.96 * DelayBack[t]);
					EdE = (float)(0.05 * DelayEnv[t]);

					Wert = 1;

					float K1, K2;
					K1 = 0;
					K2 = 0;

					Rate = 1;
					Erg = (float)DelayWet[t];

					int ip;
					float dp;

					Shift = 0;
					if (DelayMod[t] > 0)
						Shift = (float)(0.03 * DelayMod[t]);


					int delay = (int)(Delay[t] * kor);

					j = SampleDauer + 2000;

					for (i = SampleDauer; i < j; i++)
					{
						mono[i] = 0;
					}

					for (i = 0; i < j; i++)
                    {
						// Halved so the two reads summed later stay near the original level.
						kopie[i] = mono[i] / 2;
					}

					// Example: DelayEnv[t] = 1 gives EdE = 0.05; with alpha[t, 5, 0] = 1, Rate
					// starts at 0.975.
					Rate = (float)(1 - (EdE * (alpha[t, 5, 0] - 0.5)));
					// Read pointer advancing by Rate per sample. Above 1 it reads faster and
					// raises pitch, and below 1 it lowers it.
					K1 = delay - 1;
					for (i = delay; i <= SampleDauer; i++)
					{
						K1 = K1 + Rate;
						ip = (int)K1;
						dp = K1 - ip;
						// Reads stop at index 88000 so that kopie[ip + 1] stays in range; beyond
						// that the output is 0.
						if (ip < 88000)
							mono[i] = kopie[ip] + (kopie[ip + 1] - kopie[ip]) * dp;
						else
							mono[i] = 0;

						// Rate is recomputed every 100 samples from the LFO and the envelope,
						// scaled by DelayWet[t].
						if (i % 100 == 0)
							Rate = (float)(1 - Erg * (Shift * LFO3.sample[t, i] - EdE * alpha[t, 5, (int)(alphastep * i)]));
					}

					Rate = (float)(1 + (EdE * (alpha[t, 5, 0] - 0.5)));
					// At i = 1 the second read is at kopie[delay], so this voice runs delay
					// samples ahead of the output.
					K2 = delay - 1;

					for (i = 1; i <= SampleDauer; i++)
					{
						K2 = K2 + Wert;
						ip = (int)K2;
						dp = K2 - ip;

						if (ip < 88000)
							mono[i] = mono[i] + kopie[ip] + (kopie[ip + 1] - kopie[ip]) * dp + Alpha0 * mono[i - 1];
						else
							mono[i] = 0;


						if (i % 100 == 0)
							Wert = (float)(1 + Erg * (Shift * LFO3.sample[t, i] + EdE * alpha[t, 5, (int)(alphastep * i)]));
					}
				}
				catch { ; };
			}

			/// <summary>
			/// Copies mono into ReRaw and LiRaw with balance gains 1 + Balance[t] on the right and
			/// 1 - Balance[t] on the left, then clears both up to 88200. Example: Balance 0.5 gives
			/// 1.5 and 0.5.
			/// </summary>
			private static void Stereo(int t, int SampleDauer)
			{

				try
				{
					int i;
					if (Balance[t] == 0)
					{
						for (i = 0; i < SampleDauer; i++)
						{
							ReRaw[i] = mono[i];
							LiRaw[i] = mono[i];
						}
						for (i = SampleDauer; i < 88200; i++)
						{
							ReRaw[i] = 0;
							LiRaw[i] = 0;
						}
					}

					else
                    {
						float Hilf = (float)(1 + Balance[t]);
						float Hilf2 = (float)(1 - Balance[t]);
						for (i = 0; i < SampleDauer; i++)
						{
							ReRaw[i] = Hilf * mono[i];
							LiRaw[i] = Hilf2 * mono[i];
						}
						for (i = SampleDauer; i < 88200; i++)
						{
							ReRaw[i] = 0;
							LiRaw[i] = 0;
						}
					}
				}
				catch
				{ ;}


				// Panning modulation runs outside the try, after the copy.
				if (PanT[t] > 0)
				{
					PanoramaModulation(t, SampleDauer);
				}

			}


			/// <summary>
			/// Scales right by 1 + PanT[t] * LFO and left by 1 - PanT[t] * LFO, so the two gains
			/// always add to 2. On an exception it shows a message box when ErrorMess is 1 and
			/// increments stop.
			/// </summary>
			private static void PanoramaModulation(int t, int SampleDauer)
			{
				int i; double ModF = PanT[t];

				try
				{
					for (i = 0; i <= SampleDauer; i++)
					{
						ReRaw[i] = (float)((1.0f + ModF * LFO3.sample[t, i]) * ReRaw[i]);
						LiRaw[i] = (float)((1.0f - ModF * LFO3.sample[t, i]) * LiRaw[i]);
					}
				} catch(Exception e) { if (ErrorMess == 1) MessageBox.Show(e.Message, "PanMod"); stop = stop + 1; }
			}

			/// <summary>
			/// Crossfades the channels with a 4 Hz sine at 44100 samples per second. l = (1 + sin)
			/// / 2 and k = 1 - l, updated every 128 samples. The (int) cast drops each sample's
			/// fractional part.
			/// </summary>
			public void StereoModulation(int t, int SampleDauer)
			{
				int i;

				double omega;
				omega = 2 * Math.PI * 4 / 44100;
				double k, l;

				k = 0.5;
				l = 0.5;

				try
				{
					for (i = 0; i <= SampleDauer; i++)
					{
						if (i % 128 == 0)
						{
							l = (1 + Math.Sin(i * omega)) / 2;
							k = 1 - l;
						}
						ReRaw[i] = (int)(l * ReRaw[i]);
						LiRaw[i] = (int)(k * LiRaw[i]);
					}
				} catch { ;}
			}



			/// <summary>
			/// Stereo chorus. Each channel gets two resampled copies of its snapshot, one added and
			/// one subtracted, at speed ratios (F1 + 7C) / F1 and (F1 - 2C) / F1 on the right and
			/// (F1 - 5C) / F1 and (F1 + 3C) / F1 on the left, with C = Chor[t]. Example: F1 = 440
			/// and C = 1 give 447/440 ≈ 1.016 for the first copy.
			/// </summary>
			private static void makeStereoChor(int t, double F1, int SampleDauer)
			{
				int i, j, k;
				float Int3;
				float Hilf, Faktor;
				int Z1 = 0;
				float Z;

				try
				{
					j = 0;
					for (i = 0; i < Samples; i++)
					{
						ReOrginal[i] = ReRaw[i];
						LiOrginal[i] = LiRaw[i];
					}

					Faktor = (float)((F1 + Chor[t] * 7) / F1);
					Z = 0;

					for (i = 0; i <= SampleDauer; i++)
					{
						// Z is a fractional read position, and Int3 is the weight for linear
						// interpolation between ReOrginal[Z1] and ReOrginal[Z1 + 1].
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							ReRaw[i] = ReRaw[i] + ReOrginal[Z1] + (ReOrginal[Z1 + 1] - ReOrginal[Z1]) * Int3;
						else
							ReRaw[i] = 0;
					}

					Faktor = (float)((F1 - Chor[t] * 2) / F1);
					Z = 0;
					for (i = 0; i <= SampleDauer; i++)
					{
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							ReRaw[i] = ReRaw[i] - (ReOrginal[Z1] + (ReOrginal[Z1 + 1] - ReOrginal[Z1]) * Int3);
					}

					Faktor = (float)((F1 - Chor[t] * 5) / F1);
					Z = 0;
					for (i = 0; i <= SampleDauer; i++)
					{
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							LiRaw[i] = LiRaw[i] + LiOrginal[Z1] + (LiOrginal[Z1 + 1] - LiOrginal[Z1]) * Int3;
					}

					Faktor = (float)((F1 + Chor[t] * 3) / F1);
					Z = 0;

					for (i = 0; i <= SampleDauer; i++)
					{
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							LiRaw[i] = LiRaw[i] - (LiOrginal[Z1] + (LiOrginal[Z1 + 1] - LiOrginal[Z1]) * Int3);
					}

					// fade out over the last tenth
					j = (int)(SampleDauer * 0.1);
					k = SampleDauer - j;
					if (j > 0)
					{
						for (i = k; i < SampleDauer; i++)
						{
							Hilf = (float)1 - (float)(i - k) / (float)j;
							ReRaw[i] = Hilf * ReRaw[i];
							LiRaw[i] = Hilf * LiRaw[i];
						}
					}

				}
				catch { ; };
			}

			/// <summary>
			/// Stereo hall. It conditions a snapshot of each channel, then adds 12 copies per
			/// channel at random offsets with alternating sign. It returns the end of the latest
			/// copy in SampleDauer.
			/// </summary>
			public static void StereoHall(int t, ref int SampleDauer)
			{
				int i;
				int j, k, l;
				int aj = 12;
				// Base spacing unit. Example: SamplesSecond 44100 and HallZeit 1 give c = 918, so
				// tap j falls within j * 918 samples after the fixed HallDelay offset.
				int c = (int)(0.25 * SamplesSecond * HallZeit[t] / aj);

				float e;
				int aa = 1;
				float Anteil1;
				int Z2 = 0;

				float FE = (float)(10 * HallExcite[t]);
				float FB = (float)(2 * HallBass[t]);
				float FF = (float)HallFeed[t];

				l = aj * c;
				if (SampleDauer > Samples)
					SampleDauer = Samples;
				if (l + SampleDauer > Samples)
					l = Samples - SampleDauer;
				try
				{
					for (i = SampleDauer; i < Samples; i++)
					{
						ReRaw[i] = 0;
						LiRaw[i] = 0;
					}

					if (HallAnteil[t] > 0.2)
                    {
						// When the wet share is above 0.2, the dry signal is scaled by 1 / (1 + 2
						// * HallAnteil[t]) to limit the summed level.
						Anteil1 = (float)(1 / (1 + 2 * HallAnteil[t]));
						for (i = 0; i <= SampleDauer; i++)
						{
							ReOrginal[i] = Anteil1 * ReRaw[i];
							LiOrginal[i] = Anteil1 * LiRaw[i];

							ReRaw[i] = ReOrginal[i];
							LiRaw[i] = LiOrginal[i];
						}
					}
					else
                    {
						for (i = 0; i <= SampleDauer; i++)
						{
							ReOrginal[i] = ReRaw[i];
							LiOrginal[i] = LiRaw[i];
						}

					}
					if (FE > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							// FE adds the sample-to-sample difference, which lifts high
							// frequencies in the signal fed to the taps.
							ReOrginal[i] = ReOrginal[i] + FE * (ReRaw[i] - ReRaw[i - 1]);
							LiOrginal[i] = LiOrginal[i] + FE * (LiRaw[i] - LiRaw[i - 1]);
						}
					}
					if (FB > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							// FB adds (x[i] + 100 x[i - 1]) / 101, which is almost the previous
							// sample and lifts low frequencies.
							ReOrginal[i] = ReOrginal[i] + FB * (ReRaw[i] + 100 * ReRaw[i - 1]) / 101;
							LiOrginal[i] = LiOrginal[i] + FB * (LiRaw[i] + 100 * LiRaw[i - 1]) / 101;
						}
					}
					if (FF > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							// FF feeds the conditioned signal back on itself one sample later.
							ReOrginal[i] = ReOrginal[i] + FF * ReOrginal[i - 1];
							LiOrginal[i] = LiOrginal[i] + FF * LiOrginal[i - 1];
						}
					}

					for (j = 1; j <= aj; j++)
					{
						// Offset of tap j, clamped so that a copy of SampleDauer samples still
						// fits before Samples.
						k = random.Next(j * c) + (int)(4410 * HallDelay[t]);
						if (k > Samples - SampleDauer)
							k = Samples - SampleDauer;
						l = SampleDauer + k;
						if (l > Z2)
							Z2 = l;
						if (l >= Samples)
							l = Samples;
						// Signs alternate from tap to tap. Because 12 is even, the left channel
						// starts its run with the same sign as the right.
						if (aa == 1)
							aa = -1;
						else
							aa = 1;

						e = (float)(aa * HallAnteil[t]);
						for (i = 0; i < SampleDauer; i++)
						{
							ReRaw[i + k] = ReRaw[i + k] + e * ReOrginal[i];
						}
					}

					// The left channel draws new random offsets, so its taps differ from the right
					// channel's.
					for (j = 1; j <= aj; j++)
					{
						k = random.Next(j * c) + (int)(4410 * HallDelay[t]);
						if (k > Samples - SampleDauer)
							k = Samples - SampleDauer;
						l = SampleDauer + k;
						if (l > Z2)
							Z2 = l;
						if (l >= Samples)
							l = Samples;
						if (aa == 1)
							aa = -1;
						else
							aa = 1;
						e = (float)(aa * HallAnteil[t]);
						for (i = 0; i < SampleDauer; i++)
						{
							LiRaw[i + k] = LiRaw[i + k] + e * LiOrginal[i];
						}
					}


					SampleDauer = Z2;
					if (SampleDauer > Samples)
						SampleDauer = Samples;
				}
				catch { ; } ;
			}

			/// <summary>
			/// Runs the StereoHall steps, then six feedback combs in series over the whole buffer.
			/// It always returns Samples as the length.
			/// </summary>
			public static void StereoHallEcho(int t, ref int SampleDauer)
			{
				int i;
				int j, k, l;
				int aj = 12;
				int c = (int)(0.25 * SamplesSecond * HallZeit[t] / aj);

				float e;
				int aa = 1;
				float Anteil1;
				int Z2 = 0;

				float FE = (float)(10 * HallExcite[t]);
				float FB = (float)(2 * HallBass[t]);
				float FF = (float)HallFeed[t];

				l = aj * c;
				if (SampleDauer > Samples)
					SampleDauer = Samples;
				if (l + SampleDauer > Samples)
					l = Samples - SampleDauer;
				try
				{
					for (i = SampleDauer; i < Samples; i++)
					{
						ReRaw[i] = 0;
						LiRaw[i] = 0;
					}

					if (HallAnteil[t] > 0.2)
					{
						Anteil1 = (float)(1 / (1 + 2 * HallAnteil[t]));
						for (i = 0; i <= SampleDauer; i++)
						{
							ReOrginal[i] = Anteil1 * ReRaw[i];
							LiOrginal[i] = Anteil1 * LiRaw[i];

							ReRaw[i] = ReOrginal[i];
							LiRaw[i] = LiOrginal[i];
						}
					}
					else
					{
						for (i = 0; i <= SampleDauer; i++)
						{
							ReOrginal[i] = ReRaw[i];
							LiOrginal[i] = LiRaw[i];
						}

					}
					if (FE > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							ReOrginal[i] = ReOrginal[i] + FE * (ReRaw[i] - ReRaw[i - 1]);
							LiOrginal[i] = LiOrginal[i] + FE * (LiRaw[i] - LiRaw[i - 1]);
						}
					}
					if (FB > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							ReOrginal[i] = ReOrginal[i] + FB * (ReRaw[i] + 100 * ReRaw[i - 1]) / 101;
							LiOrginal[i] = LiOrginal[i] + FB * (LiRaw[i] + 100 * LiRaw[i - 1]) / 101;
						}
					}
					if (FF > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							ReOrginal[i] = ReOrginal[i] + FF * ReOrginal[i - 1];
							LiOrginal[i] = LiOrginal[i] + FF * LiOrginal[i - 1];
						}
					}

					for (j = 1; j <= aj; j++)
					{
						k = random.Next(j * c) + (int)(4410 * HallDelay[t]);
						if (k > Samples - SampleDauer)
							k = Samples - SampleDauer;
						l = SampleDauer + k;
						if (l > Z2)
							Z2 = l;
						if (l >= Samples)
							l = Samples;
						if (aa == 1)
							aa = -1;
						else
							aa = 1;

						e = (float)(aa * HallAnteil[t]);
						for (i = 0; i < SampleDauer; i++)
						{
							ReRaw[i + k] = ReRaw[i + k] + e * ReOrginal[i];
						}
					}

					for (j = 1; j <= aj; j++)
					{
						k = random.Next(j * c) + (int)(4410 * HallDelay[t]);
						if (k > Samples - SampleDauer)
							k = Samples - SampleDauer;
						l = SampleDauer + k;
						if (l > Z2)
							Z2 = l;
						if (l >= Samples)
							l = Samples;
						if (aa == 1)
							aa = -1;
						else
							aa = 1;
						e = (float)(aa * HallAnteil[t]);
						for (i = 0; i < SampleDauer; i++)
						{
							LiRaw[i + k] = LiRaw[i + k] + e * LiOrginal[i];
						}
					}


					SampleDauer = Z2;
					if (SampleDauer > Samples)
						SampleDauer = Samples;

				}
				catch { ; } ;

				float Nach;

				// Comb gain is 0.7 * (0.5 * HallZeit[t]) ^ (i / SamplesSecond). Example: HallZeit
				// 1 gives 0.35 after one second.
				Nach = (float)(Math.Log(0.5 * HallZeit[t]) / SamplesSecond);

				float Feed = 0.7f;
				Anteil1 = 1;

				int[] feedback = new int[] { 1433, 1601, 1867, 2053, 2251, 2399, 347, 113, 37, 59, 53, 43, 37, 29, 19 };
				// j runs over feedback[0] to feedback[5]. Each comb adds the output c samples
				// earlier, and each works on the result of the one before. This runs outside the
				// try, so an exception here propagates.
				for (j = 0; j < 6; j++)
				{
					c = feedback [j];
					for (i = c; i < Samples; i++)
					{
						if (i % 8 == 0)
							Anteil1 = (float)(Feed * Math.Exp(Nach * i));
						ReRaw[i] = ReRaw[i] + Anteil1 * ReRaw[i - c];
						LiRaw[i] = LiRaw[i] + Anteil1 * LiRaw[i - c] ;
						
					}
				}

				SampleDauer = Samples;
				stop = stop + 1;
			}
	
			/// <summary>
			/// Mono chorus. It adds and subtracts four resampled copies of the note into puffer,
			/// which already holds the dry note, then writes a third of the sum back to mono. F1
			/// cancels, so the speed ratios depend only on Chor[t]. Example: Chor 0.5 gives 1.3,
			/// 0.8, 0.85 and 1.01.
			/// </summary>
			private static void makeChor(int t, double F1, int SampleDauer)
			{
				int i, j, k;
				float Int3;
				float Hilf, Faktor;
				int Z1 = 0;
				float Z;

				try
				{
					j = 0;
					for (i = 0; i < SampleDauer; i++)
					{
						kopie[i] = puffer[i] = mono[i];
					}
					// Clears kopie past the note so faster reads run into silence.
					for (i = SampleDauer; i <= 88000; i++)
						kopie[i] = 0;

					Faktor = (float)(F1 * (1 + Chor[t] * 0.6) / F1);
					Z = 0;

					for (i = 0; i <= SampleDauer; i++)
					{
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							puffer[i] = puffer[i] + kopie[Z1] + (kopie[Z1 + 1] - kopie[Z1]) * Int3;
						else
							puffer[i] = 0;
					}

					Faktor = (float)(F1 * (1 - Chor[t] * 0.4) / F1);
					Z = 0;
					for (i = 0; i <= SampleDauer; i++)
					{
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							puffer[i] = puffer[i] - (kopie[Z1] + (kopie[Z1 + 1] - kopie[Z1]) * Int3);
					}

					Faktor = (float)(F1 * (1 - Chor[t] * 0.3) / F1);
					Z = 0;
					for (i = 0; i <= SampleDauer; i++)
					{
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							puffer[i] = puffer[i] + kopie[Z1] + (kopie[Z1 + 1] - kopie[Z1]) * Int3;
					}

					Faktor = (float)(F1 * (1 + Chor[t] * 0.02) / F1);
					Z = 0;

					for (i = 0; i <= SampleDauer; i++)
					{
						Z = Z + Faktor;
						Z1 = (int)Z;
						Int3 = Z - Z1;
						if (Z1 < 88000)
							puffer[i] = puffer[i] - (kopie[Z1] + (kopie[Z1 + 1] - kopie[Z1]) * Int3);
					}



					for (i = 0; i <= SampleDauer; i++)
					{
						mono[i] = puffer[i] / 3;
					}

					// fade out over the last twentieth
					j = (int)(SampleDauer * 0.05);
					k = SampleDauer - j;
					if (j > 0)
					{
						for (i = k; i < SampleDauer; i++)
						{
							Hilf = (float)(1 - (double)(i - k) / (double)j);
							mono[i] = Hilf * mono[i];
						}
					}
				}
				catch { ; };
			}

			/// <summary>
			/// Mono hall with up to 20 taps. A tap is placed only if its offset k is at most
			/// SampleDauer. Tap gain falls linearly with j, so the last tap is at 0.6 of the first,
			/// and signs alternate.
			/// </summary>
			private static void HallEffect(int t, int SampleDauer)
			{
				try
				{
					int i;
					int j, k, l;
					int aj = 20;
					// Example: SamplesSecond 44100 and HallZeit 1 give c = 1102.
					int c = (int)(SamplesSecond * HallZeit[t] / aj / 2);

					float e;
					int aa = 1;
					float Anteil1;
					int Z2 = 0;

					float FE = (float)(10 * HallExcite[t]);
					float FB = (float)(2 * HallBass[t]);
					float FF = (float)HallFeed[t];

					l = aj * c;
					if (SampleDauer > Samples)
						SampleDauer = Samples;
					if (l + SampleDauer > Samples)
						l = Samples - SampleDauer;
					for (i = SampleDauer; i <= l; i++)
					{
						mono[i] = 0;
					}

					if (HallAnteil[t] > 0.2)
                    {
						Anteil1 = (float)(1 / (1 + HallAnteil[t]));
						for (i = 0; i < Samples; i++)
						{
							kopie[i] = Anteil1 * mono[i];

							mono[i] = kopie[i];
						}
					}
					else
                    {
						for (i = 0; i < Samples; i++)
						{
							kopie[i] = mono[i];
						}

					}
					if (FE > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							kopie[i] = kopie[i] + FE * (mono[i] - mono[i - 1]);
						}
					}
					if (FB > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							kopie[i] = kopie[i] + FB * (mono[i] + 100 * mono[i - 1]) / 101;
						}
					}
					if (FF > 0)
					{
						for (i = 1; i <= SampleDauer; i++)
						{
							// Unlike the stereo versions, FF adds the previous sample of mono, so
							// it does not feed back.
							kopie[i] = kopie[i] + FF * mono[i - 1];
						}
					}

					for (j = 1; j <= aj; j++)
					{
						k = random.Next(j * c) + (int)(1000 * HallDelay[t]);
						if (k <= SampleDauer)
						{
							l = SampleDauer + k;
							if (l > Z2)
								Z2 = l;
							// Each tap copies l = SampleDauer + k samples of kopie, shortened so
							// that l + k stays below Samples.
							if (l + k >= Samples)
								l = Samples - k;
							if (aa == 1)
								aa = -1;
							else
								aa = 1;

							e = (float)(aa * HallAnteil[t] * (1 - (float)j * 0.4 / aj));
							for (i = 0; i < l; i++)
							{
								mono[i + k] = mono[i + k] + e * kopie[i];
							}
						}
					}
					SampleDauer = Z2;
					if (SampleDauer > Samples)
						SampleDauer = Samples;
				}
				catch { ; } ;
			}

			/// <summary>
			/// Quantises row n: each value is multiplied by a, cut to an integer and divided by a,
			/// giving steps of 1 / a. Example: a = 2 turns 3.7 into 3.5.
			/// </summary>
			private void BitCruncher(int t, int SampleDauer, int n)
			{
				try
				{
					float a = Quad[t] * 8 / 100;
					a = a + 1;
					int i;
					for (i = 0; i < SampleDauer; i++)
					{
						sample[n, i] = (int)(a * (float)sample[n, i]) / a;
					}
				}
				catch
				{ ;};
			}

			private void makeRaw()
			{ }

			/// <summary>
			/// Copies the ex buffer into row n of sample.
			/// </summary>
			private void makeEx(int t, double F1, int n, int SampleDauer)
			{
				for (int i = 0; i < SampleDauer; i++)
				{
					sample[n, i] = ex[i];
				}
			}

			/// <summary>
			/// Fills row n with a sine of frequency F1 * Relativ[t, n], working through the shared
			/// fields p, lange, wf and x.
			/// </summary>
			private void Sinus(int t, double F1, int n, int SampleDauer)
			{
				p = 0;
				// Period rounded down to whole samples, so the played frequency is FDigital.
				// Example: at 44100 and 440 Hz, lange = 100 and FDigital = 441.
				lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));

				wf = PI2 / lange;

				FDigital = (double)SamplesSecound / lange;

				// The length is scaled by FDigital / target frequency, so the note holds as many
				// periods as it would at the exact pitch.
				SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
				if (SampleLange > Samples)
					SampleLange = Samples;

				// Each round computes one period with GetSinus and copies it to fill a block of
				// about 500 samples. Example: lange 100 gives x = 5 and p advancing 500.
				x = 500 / lange;
				if (x < 1)
					x = 1;

				int i;
				do
				{
					for (i = 0; i < lange; i++)
					{
						sample[n, p + i] = GetSinus(wf * i);
					}
					for (int h = 1; h < x; h++)
					{
						for (i = 0; i < lange; i++)
						{
							sample[n, p + h * lange + i] = sample[n, p + i];
						}
					}
					p += lange * x;
				} while (p < SampleLange - x * lange);

				// Clears the rest of the note after the last complete block.
				for (i = p; i < SampleLange; i++)
				{
					sample[n, i] = 0;
				}
			}

			#endregion
        };

	}
}
