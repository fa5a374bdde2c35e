/*
 * Shapes one voice's sample buffer mono in place. The integer t selects that voice's settings and
 * envelope tables, and SampleDauer is the number of samples to process. Most filters follow one
 * pattern: copy mono into the shared scratch buffer kopie, then run a two-pole, two-zero recursion
 * that reads original inputs from kopie and earlier outputs from mono. Modulated cutoffs start
 * from Freq[1] scaled by 32 raised to a per-voice setting, are moved by an LFO and by an ADSR
 * table, an alpha envelope or velocity, are capped at 10000 Hz, and are refreshed every 256
 * samples. Because kopie and the counters i and n are shared fields, these calls must run one
 * after another, never interleaved; each method's main body also discards any exception it raises.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.DirectX.DirectSound;

namespace Synth
{
	public partial class Window1 : Window
	{
		public partial class MakeKlang
		{
            /// <summary>
            /// Builds an excitation layer from the note's own signal. It smooths and normalises
            /// mono, takes a first and a second difference (each optionally smoothed and
            /// peak-normalised), mixes them by ExStufe1 and ExStufe2 into puffer, then crossfades
            /// puffer back into mono. mono, y1, y2 and puffer are read or written at index
            /// SampleDauer, so each needs at least SampleDauer + 1 entries.
            /// </summary>
            public static void Excite(int t, int SampleDauer)
            {
                try
                {
                    // A zero note frequency would make the 3520 / Freq[1] divisions below
                    // meaningless, so the layer is skipped and mono is left untouched.
                    if (Freq[1] == 0)
                        return;
                    int i;
                    float FreqEx;
                    // Scales how strongly the LFO adds to the wet amount in the final crossfade.
                    double DecayFaktor = 0.4 * ExMod[t];

                    // Höhenfilter auf Rechteck
                    float Y1 = 1F;
                    // Smoothing weight falls as the note rises: for Freq[1] = 440 and ExFilter =
                    // 1, FreqEx = 8 and Z1 = 9, so each sample becomes (x + 8·previous) / 9.
                    FreqEx = (float)(3520 / Freq[1] * ExFilter[t]);
                    float Z1 = FreqEx + 1;
                    // Works in place, so mono[i - 1] is already the smoothed output; this makes it
                    // a recursive one-pole filter, not a plain two-point average.
                    for (i = 1; i < SampleDauer; i++)
                    {
                        mono[i] = ((mono[i] + FreqEx * mono[i - 1]) / Z1);
                    }
                    // A second identical pass doubles the roll-off of high content.
                    for (i = 1; i < SampleDauer; i++)
                    {
                        mono[i] = ((mono[i] + FreqEx * mono[i - 1]) / Z1);
                    }
                    // Normalisieren
                    double nBig = 0;
                    double nMikro = 0;
                    // Only the positive peak from index 1 onward is searched, so after scaling the
                    // largest positive sample is 1 while negative samples may exceed -1.
                    for (i = 1; i < SampleDauer; i++)
                    {
                        if (mono[i] > nBig)
                            nBig = mono[i];
                    }
                    // If no sample is positive, Y1 stays 1 and the scaling loop leaves mono
                    // unchanged.
                    if (nBig > 0)
                        Y1 = (float)(1 / nBig);
                    for (i = 0; i < SampleDauer; i++)
                    {
                        mono[i] = Y1 * mono[i];
                    }

                    // 1. Differentiation                    
                    y1[0] = 0;
                    nBig = 0;
                    nMikro = 0;
                    // y1[i] is the step between neighbouring samples; the loop includes i =
                    // SampleDauer, so mono must also hold that extra entry.
                    for (i = 1; i <= SampleDauer; i++)
                    {
                        y1[i] = (float)(mono[i] - mono[i - 1]);
                    }
                    // Höhenfilter 1
                    if (ExStufe3[t] > 0)
                    {
                        // ExStufe3 reuses the same one-pole smoothing on the difference signal; at
                        // 0 the raw difference is kept.
                        FreqEx = (float)(3520 / Freq[1] * ExStufe3[t]);
                        Z1 = FreqEx + 1;
                        y1[0] = 0;
                        for (i = 1; i <= SampleDauer; i++)
                        {
                            y1[i] = ((y1[i] + FreqEx * y1[i - 1]) / Z1);
                        }
                    }
                    //Normalisieren
                    for (i = 1; i <= SampleDauer; i++)
                    {
                        // Both extremes are tracked so the scaling can use whichever has the
                        // larger magnitude.
                        if (y1[i] > nBig)
                            nBig = y1[i];
                        if (y1[i] < nMikro)
                            nMikro = y1[i];
                    }
                    Y1 = 1;
                    // Scaling happens only when the signal has both signs. Example: peak 0.5 and
                    // trough -2 give Y1 = 0.5, so the trough lands at -1. A one-signed signal
                    // keeps Y1 = 1.
                    if (nBig > 0 && nMikro < 0)
                    {
                        if (nBig > (-nMikro))
                        {
                            if (nBig != 0)
                                Y1 = (float)(1.0 / nBig);
                        }
                        else if (nMikro != 0)
                            Y1 = (float)(-1.0 / nMikro);
                    }

                    for (i = 1; i <= SampleDauer; i++)
                    {
                        y1[i] = Y1 * y1[i];
                    }

                    // 2. Differentiation
                    nBig = 0;
                    nMikro = 0;
                    y2[0] = 0;
                    // Differentiating the normalised y1 again gives the second difference, which
                    // then gets the same optional smoothing and two-sided normalisation.
                    for (i = 1; i <= SampleDauer; i++)
                    {
                        y2[i] = (float)(y1[i] - y1[i - 1]);
                    }
                    // Höhenfilter 1
                    if (ExStufe3[t] > 0)
                    {
                        FreqEx = (float)(3520 / Freq[1] * ExStufe3[t]);
                        Z1 = FreqEx + 1;
                        y2[0] = 0;
                        for (i = 1; i <= SampleDauer; i++)
                        {
                            y2[i] = ((y2[i] + FreqEx * y2[i - 1]) / Z1);
                        }
                    }
                    //Normalisieren
                    for (i = 1; i <= SampleDauer; i++)
                    {
                        if (y2[i] > nBig)
                            nBig = y2[i];
                        if (y2[i] < nMikro)
                            nMikro = y2[i];
                    }
                    Y1 = 1;
                    if (nBig > 0 && nMikro < 0)
                    {
                        if (nBig > (-nMikro))
                        {
                            if (nBig != 0)
                                Y1 = (float)(1.0 / nBig);
                        }
                        else if (nMikro != 0)
                            Y1 = (float)(-1.0 / nMikro);
                    }

                    for (i = 1; i <= SampleDauer; i++)
                    {
                        y2[i] = Y1 * y2[i];
                    }

                    // Mischung
                    float Faktor1 = (float)ExStufe1[t];
                    float Faktor2 = (float)ExStufe2[t];
                    // puffer is the excitation layer: ExStufe1 weights the first difference and
                    // ExStufe2 the second.
                    for (i = 0; i <= SampleDauer; i++)
                    {
                        puffer[i] = Faktor1 * y1[i] + Faktor2 * y2[i];
                    }
                    // Mischen
                    float Wet = (float)ExWet[t];
                    float Dry = 1 - Wet;
                    // Maps sample index onto the alpha envelope's index range, so i = SampleDauer
                    // reaches index Alphafaktor.
                    float fakt = (float)(Alphafaktor / SampleDauer);
                    for (i = 0; i <= SampleDauer; i++)
                    {
                        // The wet amount changes only in 256-sample steps. Because 0 % 256 is 0,
                        // it is recomputed at once, so the initial ExWet value never reaches a
                        // sample.
                        if ((i % 256) == 0)
                        {
                            // Wet follows ExWet times alpha envelope 15 at this position, plus the
                            // LFO scaled by DecayFaktor.
                            Wet = (float)(ExWet[t] * alpha[t, 15, (int)(fakt * i)] + DecayFaktor * LFO3.sample[t, i]);
                            // Only the upper bound is enforced; Dry is always 1 - Wet, so the two
                            // weights sum to 1.
                            if (Wet > 1)
                                Wet = 1;
                            Dry = 1 - Wet;
                        }

                        // Crossfade between the excitation layer and the smoothed, normalised
                        // signal.
                        mono[i] = Wet * puffer[i] + Dry * mono[i];
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Resonant two-pole lowpass over mono. Its coefficients use the common biquad lowpass
            /// form and are recomputed every 256 samples from the chosen modulation source.
            /// </summary>
            public static void DynTiefpass(int t, int SampleDauer)
            {
                try
                {
                    // Resonance 0 gives Q = 1 and resonance 1 gives Q = 21.
                    double Q = 1 + 20 * VorfilterResonanz[t];
                    double QMod = Q;

                    // Cutoff runs from 64× the note frequency at Vorfilter 0 down to 2× at
                    // Vorfilter 1. Example: 440 Hz at Vorfilter 0.5 gives 440·64 / 5.657 ≈ 4978
                    // Hz.
                    double FreqBasis = Freq[1] * 64 / Math.Exp(Math.Log(32) * Vorfilter[t]);
                    // Source modes: 0 keeps the cutoff fixed, 1 follows Adsr.adsr, 2 follows
                    // Adsr.sym, 3 scales by velocity, and any value above 3 selects that row of
                    // the alpha envelopes.
                    int VorfilterModus = (int)VorfilterQuelle[t];
                    double ModTiefe = 0.95 * VorfilterModulation[t];
                    double fakt = Alphafaktor / SampleDauer;
                    double VFR = VorfilterResMod[t];
                    double Freq1 = FreqBasis;
                    double Vel = Velocity;
                    // The velocity floor of 0.2 keeps soft notes from pulling the mode-3 cutoff
                    // toward zero.
                    if (Vel < 0.2)
                        Vel = 0.2;
                    // The 0.1 offset keeps the cutoff at one tenth of its base when the envelope
                    // is 0, and the LFO term scales it by 1 ± ModTiefe·LFO.
                    if (VorfilterModus > 3)
                        Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + alpha[t, VorfilterModus, 0]);
                    else
                    {
                        if (VorfilterModus == 1)
                        {
                            // The ADSR table is indexed by i·fakt, so 9999 / SampleDauer spreads
                            // indices 0 to 9999 across the note.
                            fakt = 9999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + Adsr.adsr[t, 1, 0]);
                        }
                        if (VorfilterModus == 2)
                        {
                            // Adsr.sym uses the range 0 to 999 instead.
                            fakt = 999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + Adsr.sym[t, 1, 0]);
                        }
                        if (VorfilterModus == 3)
                            Freq1 = FreqBasis * Vel;
                    }
                    // Only an upper cap is applied. It keeps omega below π whenever SamplesSecond
                    // exceeds 20000.
                    if (Freq1 > 10000)
                        Freq1 = 10000;

                    float omega = (float)(2 * Math.PI * Freq1 / SamplesSecond);
                    float cos_omega = (float)(Math.Cos(omega));
                    float alpha1 = (float)(Math.Sin(omega));
                    // For the first block only, Vorfilter at or below 0.5 divides by a fixed 2
                    // instead of QMod, so resonance has no effect until sample 256.
                    if (Vorfilter[t] > 0.5)
                        alpha1 = (float)(alpha1 / QMod);
                    else
                        alpha1 /= 2;
                    float tmp = 1 + alpha1;
                    float b0 = (1 - cos_omega) / 2 / tmp;
                    float b1 = (1 - cos_omega) / tmp;
                    float b2 = (1 - cos_omega) / 2 / tmp;
                    float a1 = -2 * cos_omega / tmp;
                    float a2 = (1 - alpha1) / tmp;

                    // The recursion overwrites mono with outputs, so the original inputs it still
                    // needs for i - 1 and i - 2 are kept in kopie.
                    for (int i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    // Starts at 2 because each step reads two samples back. mono[0] and mono[1]
                    // are left as they were and serve as the first output history.
                    for (int i = 2; i < SampleDauer; i++)
                    {
                        // The first refresh comes at i = 256, so samples 2 to 255 use the
                        // coefficients computed before the loop.
                        if ((i % 256) == 0)
                        {
                            if (VorfilterModus > 3)
                                Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, i]) * (0.1 + alpha[t, VorfilterModus, (int)(fakt * i)]);
                            else
                            {
                                if (VorfilterModus == 1)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, i]) * (0.1 + Adsr.adsr[t, 1, (int)(fakt * i)]);
                                if (VorfilterModus == 2)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, i]) * (0.1 + Adsr.sym[t, 1, (int)(fakt * i)]);
                                if (VorfilterModus == 0)
                                    Freq1 = FreqBasis;
                                if (VorfilterModus == 3)
                                    Freq1 = FreqBasis * Vel;
                            }
                            if (Freq1 > 10000)
                                Freq1 = 10000;
                            // The LFO also moves resonance: with VFR = 0.5 and an LFO value of 1,
                            // QMod = 0.6·Q.
                            QMod = Q * (1.1 - VFR * LFO3.sample[t, i]);
                            omega = (float)(2 * Math.PI * Freq1 / SamplesSecond);
                            cos_omega = (float)(Math.Cos(omega));
                            alpha1 = (float)(Math.Sin(omega) / QMod);
                            tmp = 1 + alpha1;
                            b0 = (1 - cos_omega) / 2 / tmp;
                            b1 = (1 - cos_omega) / tmp;
                            b2 = (1 - cos_omega) / 2 / tmp;
                            a1 = -2 * cos_omega / tmp;
                            a2 = (1 - alpha1) / tmp;
                        }
                        // Standard direct-form-I biquad: three input taps from kopie minus two
                        // feedback taps from earlier outputs in mono.
                        mono[i] = (float)(b0 * kopie[i] + b1 * kopie[i - 1] + b2 * kopie[i - 2] - a1 * mono[i - 1] - a2 * mono[i - 2]);
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Resonant two-pole highpass, built like the lowpass but with highpass coefficients.
            /// It uses the shared field n as its loop counter.
            /// </summary>
            public static void DynHochpass(int t, int SampleDauer)
            {
                try
                {
                    double Q = 1 + 20 * VorfilterResonanz[t];
                    double QMod = Q;
                    // Cutoff rises from half the note frequency at Vorfilter 0 to 16× at Vorfilter
                    // 1. Example: 440 Hz at Vorfilter 0.5 gives 220·5.657 ≈ 1245 Hz.
                    double FreqBasis = 0.5 * Freq[1] * Math.Exp(Math.Log(32) * Vorfilter[t]);
                    double Freq1 = FreqBasis;
                    int VorfilterModus = (int)VorfilterQuelle[t];
                    double ModTiefe = 0.95 * VorfilterModulation[t];
                    double fakt = Alphafaktor / SampleDauer;
                    double Vel = Velocity;
                    if (Vel < 0.2)
                        Vel = 0.2;
                    if (VorfilterModus > 3)
                        Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + alpha[t, VorfilterModus, 0]);
                    else
                    {
                        if (VorfilterModus == 1)
                        {
                            fakt = 9999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + Adsr.adsr[t, 1, 0]);
                        }
                        if (VorfilterModus == 2)
                        {
                            fakt = 999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + Adsr.sym[t, 1, 0]);
                        }
                        if (VorfilterModus == 3)
                            Freq1 = FreqBasis * Vel;
                    }
                    if (Freq1 > 10000)
                        Freq1 = 10000;

                    double omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    double cos_omega = Math.Cos(omega);
                    // Unlike the lowpass, the resonance divisor is always QMod, even in the first
                    // block.
                    double alpha1 = Math.Sin(omega) / QMod;
                    double b0 = (1 + cos_omega) / 2 / (1 + alpha1);
                    double b1 = -(1 + cos_omega) / (1 + alpha1);
                    double b2 = (1 + cos_omega) / 2 / (1 + alpha1);
                    double a1 = -2 * cos_omega / (1 + alpha1);
                    double a2 = (1 - alpha1) / (1 + alpha1);

                    for (int i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    // n is a shared field, not a local, so any other code using n while this runs
                    // would disturb the loop.
                    for (n = 2; n < SampleDauer; n++)
                    {
                        if ((n % 256) == 0)
                        {
                            if (VorfilterModus > 3)
                                Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, n]) * (0.1 + alpha[t, VorfilterModus, (int)(fakt * n)]);
                            else
                            {
                                if (VorfilterModus == 1)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, n]) * (0.1 + Adsr.adsr[t, 1, (int)(fakt * n)]);
                                if (VorfilterModus == 2)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, n]) * (0.1 + Adsr.sym[t, 1, (int)(fakt * n)]);
                                if (VorfilterModus == 0)
                                    Freq1 = FreqBasis;
                                if (VorfilterModus == 3)
                                    Freq1 = FreqBasis * Vel;
                            }
                            if (Freq1 > 10000)
                                Freq1 = 10000;
                            QMod = Q * (1.1 - VorfilterResMod[t] * LFO3.sample[t, n]);
                            omega = 2 * Math.PI * Freq1 / SamplesSecond;
                            cos_omega = Math.Cos(omega);
                            alpha1 = Math.Sin(omega) / QMod;
                            b0 = (1 + cos_omega) / 2 / (1 + alpha1);
                            b1 = -(1 + cos_omega) / (1 + alpha1);
                            b2 = (1 + cos_omega) / 2 / (1 + alpha1);
                            a1 = -2 * cos_omega / (1 + alpha1);
                            a2 = (1 - alpha1) / (1 + alpha1);
                        }
                        // Same biquad recursion as the lowpass; only the coefficient values
                        // differ.
                        mono[n] = (float)(b0 * kopie[n] + b1 * kopie[n - 1] + b2 * kopie[n - 2] - a1 * mono[n - 1] - a2 * mono[n - 2]);
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Notch at Eckfrequenz: it runs a second-order allpass over mono and then adds the
            /// untouched input. At the centre frequency the allpass output is inverted, so the sum
            /// cancels there. Away from the notch the sum approaches twice the input.
            /// </summary>
            public static void Deletor(int t, int SampleDauer, float Eckfrequenz, float Q)
            {
                try
                {
                    double q = Q;

                    double Freq1 = Eckfrequenz;
                    double omega = 2 * Math.PI * Eckfrequenz / SamplesSecond;
                    double cos_omega = Math.Cos(omega);
                    double alpha1 = Math.Sin(omega) / (2 * q);
                    double tmp = 1 + alpha1;
                    double b0 = (1 - alpha1) / tmp;
                    double a1 = -2 * cos_omega / tmp;
                    double b2 = (1 + alpha1) / tmp;
                    double a2 = -2 * cos_omega / tmp;
                    double b1 = (1 - alpha1) / tmp;

                    // The loop below uses the coefficients computed after this cap, with alpha1 =
                    // sin(omega) / q.
                    if (Freq1 > 10000)
                        Freq1 = 10000;
                    omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    cos_omega = Math.Cos(omega);
                    alpha1 = Math.Sin(omega) / q;
                    tmp = 1 + alpha1;
                    b0 = (1 - alpha1) / tmp;
                    a1 = -2 * cos_omega / tmp;
                    b2 = (1 + alpha1) / tmp;
                    a2 = -2 * cos_omega / tmp;
                    b1 = (1 - alpha1) / tmp;

                    for (int i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    for (int i = 2; i < SampleDauer; i++)
                    {
                        // The coefficient names do not match their roles. b0, a1 and b2 weight
                        // inputs x[i], x[i-1] and x[i-2]; a2 and b1 weight the fed-back outputs
                        // y[i-1] and y[i-2]. Together they form (1-α, -2cos, 1+α) over (1+α,
                        // -2cos, 1-α), the allpass shape.
                        mono[i] = (float)(b0 * kopie[i] + a1 * kopie[i - 1] + b2 * kopie[i - 2] - a2 * mono[i - 1] - b1 * mono[i - 2]);
                    }
                }
                catch
                { }
                // Runs outside the try, so it still executes after an exception. It uses the
                // shared field i and adds dry input to allpass output.
                for (i = 0; i < SampleDauer; i++)
                {
                    mono[i] = (kopie[i] + mono[i]);
                }
            }
            /// <summary>
            /// Same allpass as the notch method, but finishes by subtracting the allpass output
            /// from the input. This cancels at DC and at the Nyquist frequency and doubles the
            /// signal at Eckfrequenz, giving a band-shaped result.
            /// </summary>
            public static void AllpassWet(int t, int SampleDauer, float Eckfrequenz, float Q)
            {
                try
                {
                    double q = Q;

                    double Freq1 = Eckfrequenz;
                    double omega = 2 * Math.PI * Eckfrequenz / SamplesSecond;
                    double cos_omega = Math.Cos(omega);
                    double alpha1 = Math.Sin(omega) / (2 * q);
                    double tmp = 1 + alpha1;
                    double b0 = (1 - alpha1) / tmp;
                    double a1 = -2 * cos_omega / tmp;
                    double b2 = (1 + alpha1) / tmp;
                    double a2 = -2 * cos_omega / tmp;
                    double b1 = (1 - alpha1) / tmp;

                    if (Freq1 > 10000)
                        Freq1 = 10000;
                    omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    cos_omega = Math.Cos(omega);
                    alpha1 = Math.Sin(omega) / q;
                    tmp = 1 + alpha1;
                    b0 = (1 - alpha1) / tmp;
                    a1 = -2 * cos_omega / tmp;
                    b2 = (1 + alpha1) / tmp;
                    a2 = -2 * cos_omega / tmp;
                    b1 = (1 - alpha1) / tmp;

                    for (int i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    for (int i = 2; i < SampleDauer; i++)
                    {
                        mono[i] = (float)(b0 * kopie[i] + a1 * kopie[i - 1] + b2 * kopie[i - 2] - a2 * mono[i - 1] - b1 * mono[i - 2]);
                    }
                }
                catch
                { }
                // Input minus allpass output; the shared field i is the counter here too.
                for (i = 0; i < SampleDauer; i++)
                {
                    mono[i] = (kopie[i] - mono[i]);
                }
            }
            /// <summary>
            /// Plain second-order allpass at a fixed frequency: magnitude stays 1 and only phase
            /// changes around Eckfrequenz. Nothing is mixed back, so on its own the effect is heard
            /// only when combined with other signals.
            /// </summary>
            public static void AllpassStatic(int t, int SampleDauer, float Eckfrequenz, float Q)
            {
                try
                {
                    double q = Q;
                    double Freq1 = Eckfrequenz;
                    double omega = 2 * Math.PI * Eckfrequenz / SamplesSecond;
                    double cos_omega = Math.Cos(omega);
                    double alpha1 = Math.Sin(omega) / (2 * q);
                    double tmp = 1 + alpha1;
                    double b0 = (1 - alpha1) / tmp;
                    double a1 = -2 * cos_omega / tmp;
                    double b2 = (1 + alpha1) / tmp;
                    double a2 = -2 * cos_omega / tmp;
                    double b1 = (1 - alpha1) / tmp;

                    if (Freq1 > 10000)
                        Freq1 = 10000;
                    omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    cos_omega = Math.Cos(omega);
                    alpha1 = Math.Sin(omega) / q;
                    tmp = 1 + alpha1;
                    b0 = (1 - alpha1) / tmp;
                    a1 = -2 * cos_omega / tmp;
                    b2 = (1 + alpha1) / tmp;
                    a2 = -2 * cos_omega / tmp;
                    b1 = (1 - alpha1) / tmp;

                    for (int i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    for (int i = 2; i < SampleDauer; i++)
                    {
                        mono[i] = (float)(b0 * kopie[i] + a1 * kopie[i - 1] + b2 * kopie[i - 2] - a2 * mono[i - 1] - b1 * mono[i - 2]);
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Same allpass with a fixed q of 2 and a frequency tied to the note, so it tracks
            /// pitch.
            /// </summary>
            public static void AllpassStatic(int t, int SampleDauer, float Relativ)
            {
                try
                {
                    double q = 2;
                    // Relativ is a multiple of the note frequency: 440 Hz with Relativ 2 centres
                    // the phase shift at 880 Hz.
                    double Freq1 = Freq[1] * Relativ;
                    double omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    double cos_omega = Math.Cos(omega);
                    double alpha1 = Math.Sin(omega) / (2 * q);
                    double tmp = 1 + alpha1;
                    double b0 = (1 - alpha1) / tmp;
                    double a1 = -2 * cos_omega / tmp;
                    double b2 = (1 + alpha1) / tmp;
                    double a2 = -2 * cos_omega / tmp;
                    double b1 = (1 - alpha1) / tmp;

                    if (Freq1 > 10000)
                        Freq1 = 10000;
                    omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    cos_omega = Math.Cos(omega);
                    alpha1 = Math.Sin(omega) / q;
                    tmp = 1 + alpha1;
                    b0 = (1 - alpha1) / tmp;
                    a1 = -2 * cos_omega / tmp;
                    b2 = (1 + alpha1) / tmp;
                    a2 = -2 * cos_omega / tmp;
                    b1 = (1 - alpha1) / tmp;

                    for (int i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    for (int i = 2; i < SampleDauer; i++)
                    {
                        mono[i] = (float)(b0 * kopie[i] + a1 * kopie[i - 1] + b2 * kopie[i - 2] - a2 * mono[i - 1] - b1 * mono[i - 2]);
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Allpass whose centre frequency uses the lowpass's cutoff mapping and modulation
            /// sources. It is recomputed every 256 samples and changes phase, not level.
            /// </summary>
            public static void Allpass(int t, int SampleDauer)
            {
                try
                {
                    double Q = 1 + 20 * VorfilterResonanz[t];
                    double QMod;
                    double FreqBasis = Freq[1] * 64 / Math.Exp(Math.Log(32) * Vorfilter[t]);
                    double Freq1 = FreqBasis;
                    int VorfilterModus = (int)VorfilterQuelle[t];
                    // A fixed multiplier of 1 on the envelope term, so the source is used at full
                    // depth.
                    double ModFaktor = 1;
                    double ModTiefe = 0.95 * VorfilterModulation[t];
                    double fakt = Alphafaktor / SampleDauer;
                    double Vel = Velocity;
                    if (Vel < 0.2)
                        Vel = 0.2;
                    if (VorfilterModus > 3)
                        Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + alpha[t, VorfilterModus, 0]);
                    else
                    {
                        if (VorfilterModus == 1)
                        {
                            fakt = 9999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + ModFaktor * Adsr.adsr[t, 1, 0]);
                        }
                        if (VorfilterModus == 2)
                        {
                            fakt = 999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + ModFaktor * Adsr.sym[t, 1, 0]);
                        }
                        if (VorfilterModus == 3)
                            Freq1 = FreqBasis * Vel;
                    }
                    if (Freq1 > 10000)
                        Freq1 = 10000;
                    double omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    double cos_omega = Math.Cos(omega);
                    // The first block uses sin/(2Q), while later blocks use sin/QMod, so resonance
                    // width changes at sample 256.
                    double alpha1 = Math.Sin(omega) / (2 * Q);
                    double tmp = 1 + alpha1;
                    double b0 = (1 - alpha1) / tmp;
                    double a1 = -2 * cos_omega / tmp;
                    double b2 = (1 + alpha1) / tmp;
                    double a2 = -2 * cos_omega / tmp;
                    double b1 = (1 - alpha1) / tmp;

                    for (int i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    for (int i = 2; i < SampleDauer; i++)
                    {
                        // Mode 0 has no branch here; Freq1 keeps FreqBasis, but QMod below still
                        // follows the LFO.
                        if ((i % 256) == 0)
                        {
                            if (VorfilterModus > 3)
                                Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, i]) * (0.1 + ModFaktor * alpha[t, VorfilterModus, (int)(fakt * i)]);
                            else
                            {
                                if (VorfilterModus == 1)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, i]) * (0.1 + ModFaktor * Adsr.adsr[t, 1, (int)(fakt * i)]);
                                if (VorfilterModus == 2)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, i]) * (0.1 + ModFaktor * Adsr.sym[t, 1, (int)(fakt * i)]);
                                if (VorfilterModus == 3)
                                    Freq1 = FreqBasis * Vel;
                            }
                            if (Freq1 > 10000)
                                Freq1 = 10000;
                            // Unlike the lowpass and highpass (1.1 offset), this uses 1 -
                            // VorfilterResMod·LFO; the product reaches zero when
                            // VorfilterResMod·LFO equals 1.
                            QMod = Q * (1 - VorfilterResMod[t] * LFO3.sample[t, i]);
                            omega = P2 * Freq1 / SamplesSecond;
                            cos_omega = Math.Cos(omega);
                            alpha1 = (float)(Math.Sin(omega) / QMod);
                            tmp = 1 + alpha1;
                            b0 = (1 - alpha1) / tmp;
                            a1 = -2 * cos_omega / tmp;
                            b2 = (1 + alpha1) / tmp;
                            a2 = -2 * cos_omega / tmp;
                            b1 = (1 - alpha1) / tmp;
                        }
                        mono[i] = (float)(b0 * kopie[i] + a1 * kopie[i - 1] + b2 * kopie[i - 2] - a2 * mono[i - 1] - b1 * mono[i - 2]);
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Resonant bandpass around a modulated centre frequency, with the same sources and
            /// 256-sample refresh as the other dynamic filters.
            /// </summary>
            public static void Bandpass(int t, int SampleDauer)
            {
                try
                {
                    double Q = 1 + 20 * VorfilterResonanz[t];
                    double QMod = Q;
                    // Centre runs from the note frequency at Vorfilter 0 up to 32× at Vorfilter 1;
                    // 0.5 gives about 5.66× the note.
                    double FreqBasis = Freq[1] * Math.Exp(Math.Log(32) * Vorfilter[t]);
                    double Freq1 = FreqBasis;
                    int VorfilterModus = (int)VorfilterQuelle[t];
                    double ModFaktor = 1;
                    double ModTiefe = 0.95 * VorfilterModulation[t];
                    double fakt = Alphafaktor / SampleDauer;
                    double Vel = Velocity;
                    if (Vel < 0.2)
                        Vel = 0.2;
                    if (VorfilterModus > 3)
                        Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + ModFaktor * alpha[t, VorfilterModus, 0]);
                    else
                    {
                        if (VorfilterModus == 1)
                        {
                            fakt = 9999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + ModFaktor * Adsr.adsr[t, 1, 0]);
                        }
                        if (VorfilterModus == 2)
                        {
                            fakt = 999.0 / SampleDauer;
                            Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, 0]) * (0.1 + ModFaktor * Adsr.sym[t, 1, 0]);
                        }
                        if (VorfilterModus == 3)
                            Freq1 = FreqBasis * Vel;
                    }

                    if (Freq1 > 10000)
                        Freq1 = 10000;
                    // Unlike the lowpass and highpass, the first block's resonance already follows
                    // the LFO value at sample 0.
                    QMod = Q * (1 - VorfilterResMod[t] * LFO3.sample[t, 0]);
                    double omega = 2 * Math.PI * Freq1 / SamplesSecond;
                    double cos_omega = Math.Cos(omega);
                    double alpha1 = Math.Sin(omega) / QMod;
                    int i;
                    // This band shape has zero weight on x[n-1], so b1 does not appear and the
                    // recursion below skips that input tap.
                    double b0 = Math.Sin(omega) / 2 / (1 + alpha1);
                    double b2 = -Math.Sin(omega) / 2 / (1 + alpha1);
                    double a1 = -2 * cos_omega / (1 + alpha1);
                    double a2 = (1 - alpha1) / (1 + alpha1);

                    for (i = 0; i < SampleDauer; i++)
                    {
                        kopie[i] = mono[i];
                    }
                    for (n = 2; n < SampleDauer; n++)
                    {
                        if ((n % 256) == 0)
                        {
                            if (VorfilterModus > 3)
                                Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, n]) * (0.1 + ModFaktor * alpha[t, VorfilterModus, (int)(fakt * n)]);
                            else
                            {
                                if (VorfilterModus == 1)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, n]) * (0.1 + ModFaktor * Adsr.adsr[t, 1, (int)(fakt * n)]);
                                if (VorfilterModus == 2)
                                    Freq1 = FreqBasis * (1 + ModTiefe * LFO3.sample[t, n]) * (0.1 + ModFaktor * Adsr.sym[t, 1, (int)(fakt * n)]);
                                if (VorfilterModus == 3)
                                    Freq1 = FreqBasis * Vel;
                            }
                            if (Freq1 > 10000)
                                Freq1 = 10000;
                            QMod = Q * (1 - VorfilterResMod[t] * LFO3.sample[t, n]);
                            omega = 2 * Math.PI * Freq1 / SamplesSecond;
                            cos_omega = Math.Cos(omega);
                            alpha1 = Math.Sin(omega) / QMod;
                            b0 = Math.Sin(omega) / 2 / (1 + alpha1);
                            b2 = -Math.Sin(omega) / 2 / (1 + alpha1);
                            a1 = -2 * cos_omega / (1 + alpha1);
                            a2 = (1 - alpha1) / (1 + alpha1);
                        }
                        // Two input taps, because the middle one is zero, plus the usual two
                        // feedback taps.
                        mono[n] = (float)(b0 * kopie[n] + b2 * kopie[n - 2] - a1 * mono[n - 1] - a2 * mono[n - 2]);
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Runs the level effects in fixed order: compressor, limiter, fuzz, gate, exciter.
            /// Each runs only when its amount is positive.
            /// </summary>
            public static void Pegeleffekte(int t, int SampleDauer)
            {
                try
                {
                    // If every amount is zero, mono, vorpegel and pegel are left untouched.
                    if (Kompressor[t] > 0 || Limiter[t] > 0 || Fuzz[t] > 0 || Gate[t] > 0 || Exciter[t] > 0)
                    {
                        // Copies 201 samples starting at mono[1000] as the pre-effect level; mono
                        // must hold more than 1200 samples. If it does not, the exception stops
                        // all effects before any of them runs.
                        for (i = 0; i <= 200; i++)
                        {
                            vorpegel[i] = mono[1000 + i];
                        }
                        // Order matters, since each effect reads what the one before it wrote.
                        if (Kompressor[t] > 0)
                            KompEffect(t, SampleDauer);
                        if (Limiter[t] > 0)
                            LimitEffect(t, SampleDauer);
                        if (Fuzz[t] > 0)
                            FuzzEffect(t, SampleDauer);
                        if (Gate[t] > 0)
                            GateEffect(t, SampleDauer);
                        if (Exciter[t] > 0)
                            ExciterEffect(t, SampleDauer);
                        // The same 201-sample window is taken again after all effects, so vorpegel
                        // and pegel can be compared sample for sample.
                        for (i = 0; i <= 200; i++)
                        {
                            pegel[i] = mono[1000 + i];
                        }
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Hard limiter with makeup gain: each sample is divided by Limiter[t] and held within
            /// ±1. It is called only when that amount is positive, so the division never sees zero.
            /// </summary>
            private static void LimitEffect(int t, int SampleDauer)
            {
                try
                {
                    int i;
                    float Faktor = (float)(Limiter[t]);
                    for (i = 0; i < SampleDauer; i++)
                    {
                        // Example with Faktor 0.5: 0.3 becomes 0.6, 0.7 becomes 1, -0.8 becomes
                        // -1. A zero sample takes the negative branch and stays 0.
                        if (mono[i] > 0)
                        {
                            if (mono[i] < Faktor)
                                mono[i] = mono[i] / Faktor;
                            else
                                mono[i] = 1;
                        }
                        else
                        {
                            if (mono[i] > -Faktor)
                                mono[i] = mono[i] / Faktor;
                            else
                                mono[i] = -1;
                        }
                    }
                }
                catch
                { }
            }
            /// <summary>
            /// Fuzz: boosts by ten times Fuzz[t], clips to ±1, then multiplies the clipped signal
            /// by the voice's volume and ADSR envelope.
            /// </summary>
            private static void FuzzEffect(int t, int SampleDauer)
            {
                try
                {
                    int i;
                    // Example: Fuzz 0.3 gives gain 3, so 0.2 becomes 0.6 and 0.5 clips to 1.
                    float Faktor = (float)(Fuzz[t] * 10);
                    float tmp = 0;
                    for (i = 0; i < SampleDauer; i++)
                    {
                        tmp = Faktor * mono[i];
                        if (tmp > 0)
                            if (tmp < 1)
                                mono[i] = tmp;
                            else
                                mono[i] = 1;
                        else
                        {
                            if (tmp > -1)
                                mono[i] = tmp;
                            else
                                mono[i] = -1;
                        }
                    }
                    // fi is used only when SampleDauer is 0; otherwise the index step spreads ADSR
                    // table entries 0 to 9999 over the buffer.
                    double Faktor2 = fi;
                    if (SampleDauer > 0)
                        Faktor2 = 9999.0 / SampleDauer;
                    // Overall level is velocity times this voice's volume entry Vol[t, 1] times
                    // its master level.
                    double Lautstaerke = Velocity * Vol[t, 1] * Adsr.Master[t];
                    for (i = 0; i < SampleDauer; i++)
                    {
                        // Scales each clipped sample by the ADSR value at its position, so the
                        // output follows envelope row 1 again after clipping.
                        mono[i] = (float)(Lautstaerke * mono[i] * Adsr.adsr[t, 1, (int)(i * Faktor2)]);
                    }

                }
                catch
                { }
            }
        }
    }
}
