/*
 * Fills rows of the shared two-dimensional sample buffer with single-voice waveforms, and combines
 * such rows into row 0. Each generator works out a whole-sample period, writes one period at a
 * time, copies it into blocks of about 500 samples, and clears the short tail. The generators read
 * and overwrite the class fields p, lange, wf, FDigital, SampleLange, x, po, PAN, w1 to w3 and r,
 * so each call leaves its values behind for the next. makeMorph and makeRing first run generators
 * into rows 1 and 13 or rows 1 to 3, then mix those rows into row 0 using the SampleLange the
 * generators left.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Synth {
    public partial class Window1 : Window {
        public partial class MakeKlang
        {
            /// <summary>
            /// Builds the timing values used by every generator here. lange is the period in whole
            /// samples for frequency F1*Relativ[t,n], FDigital is the frequency that integer period
            /// really gives, and SampleLange rescales SampleDauer by FDigital/(F1*Relativ) and is
            /// capped at Samples. Example: 44100 samples per second at 440 Hz gives 100.227, so
            /// lange is 100, FDigital is 441 and SampleLange is SampleDauer*441/440.
            /// </summary>
            private void Cosinus(int t, double F1, int n, int SampleDauer) { p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange; SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                // x is the number of periods per block, so that a block holds about 500 samples.
                // lange 100 gives x 5; lange 600 gives 0, which is raised to 1.
                x = 500 / lange; if (x < 1) x = 1;
                // A do-while loop always writes at least one block, even when SampleLange is
                // shorter than a block.
                do {

                    // Only one period is computed. The copy loop below repeats it x-1 times, so
                    // the wave function runs lange times per block instead of lange*x times.
                    for (int i = 0; i < lange; i++) sample[n, p + i] = (float)GetCosinus(wf * i);
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    // The loop stops once fewer than x*lange samples remain before SampleLange.
                    // With lange 100, x 5 and SampleLange 2300, blocks start at 0, 500, 1000 and
                    // 1500, and at p=2000 the test 2000<1800 fails.
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                // Zeroes from p through SampleLange inclusive. In the example that is samples 2000
                // to 2300, so the remainder shorter than a block is silent.
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f;
            }
            /// <summary>
            /// Same period, block and tail handling as Cosinus, but each sample is GetSaw of the
            /// phase.
            /// </summary>
            private void Saw(int t, double F1, int n, int SampleDauer) { p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange; SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                x = 500 / lange; if (x < 1) x = 1;
                do {

                    // wf*i advances by PI2 over one period, so each block starts at phase zero.
                    for (int i = 0; i < lange; i++) sample[n, p + i] = (float)GetSaw(wf * i);
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f;
            }
            /// <summary>
            /// Sine at the period frequency, multiplied by two cosine factors at 3 and 5 times that
            /// frequency. Each factor is 1-e+e*cos, so e=0 gives a plain sine and e=1 gives the
            /// full ring product.
            /// </summary>
            private void RingOdd(int t, double F1, int n, int SampleDauer) { p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange; SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                w1 = wf;
                w2 = wf * 3;
                w3 = wf * 5;
                x = 500 / lange; if (x < 1) x = 1;
                do {    float e;  
                    // z maps p, which runs from 0 to SampleLange, onto an index po from 0 to 999
                    // into the per-voice Adsr.sym curve. For example, SampleLange 2000 and p 1000
                    // give po 499.
                    double z = (999d / SampleLange);
                    po = (int)(z * p); 
                    // When the hatSym flag is 1, the depth follows the Adsr.sym curve over time;
                    // otherwise it is the fixed Pan value. It is read once per block, so it
                    // changes in steps of about 500 samples.
                    if (Adsr.hatSym[t, n] == 1) PAN = Adsr.sym[t, n, po]; else PAN = Pan[t, n];
                    // LFO3 scales the depth by 1 plus a quarter of a blend between 1 and the LFO
                    // value. With SymMod 0.5, an LFO value of 0 gives a factor of 1.125 and an LFO
                    // value of 1 gives 1.25.
                    if (SymMod[t, n] > 0) PAN *= (1 + ((1 - SymMod[t, n]) + SymMod[t, n] * LFO3.sample[t, p])/4);
                    e =(float) PAN;
                    // GetSinus and GetCosinus take the same sample index, so every harmonic factor
                    // stays in phase with the fundamental within the period.
                    for (int i = 0; i < lange; i++) sample[n, p + i] = GetSinus(w1*i)*(1f-e+e*GetCosinus(w2* i))*(1f - e + e * GetCosinus(w3 * i));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f;
            }
            /// <summary>
            /// Same as RingOdd, but the two cosine factors sit at 2 and 4 times the period
            /// frequency.
            /// </summary>
            private void RingEven(int t, double F1, int n, int SampleDauer) {
                p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange;
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                w1 = wf;
                w2 = wf * 2;
                w3 = wf * 4;
                x = 500 / lange; if (x < 1) x = 1;
                do {    float e; double z = (999d / SampleLange);

                    po = (int)(z * p); if (Adsr.hatSym[t, n] == 1) PAN = Adsr.sym[t, n, po]; else PAN = Pan[t, n];
                    if (SymMod[t, n] > 0) PAN *= (1 + ((1 - SymMod[t, n]) + SymMod[t, n] * LFO3.sample[t, p])/4);
                    e = (float)PAN;
                    for (int i = 0; i < lange; i++) sample[n, p + i] = GetSinus(w1* i)*(1f - e + e * GetCosinus(w2 * i))*(1f - e + e * GetCosinus(w3 * i));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f; 
           }
            /// <summary>
            /// Writes row 0 whatever n is. The depth comes from the Adsr.sym or Pan entry of voice
            /// 1, and each harmonic factor k from 2 to 8 is weighted by r[k] = Vol[t,k]*depth.
            /// </summary>
            private void RingAll(int t, double F1, int n, int SampleDauer) {
                p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange;
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                x = 500 / lange; if (x < 1) x = 1;
                do {    float e; 
                    double z = (999d / SampleLange);

                    po = (int)(z * p); if (Adsr.hatSym[t, 1] == 1) PAN = Adsr.sym[t, 1, po]; else PAN = Pan[t, 1];
                    if (SymMod[t, n] > 0) PAN *= (1 + ((1 - SymMod[t, 1]) + SymMod[t, 1] * LFO3.sample[t, p])/4);
                    e = (float)PAN;
                    for (int i = 1; i <= 8; i++) r[i] = (float)(Vol[t, i] * e);
                    // Seven factors of the form 1-r+r*cos(k*phase) multiply the sine. A harmonic
                    // whose Vol is 0 contributes a factor of 1 and so has no effect.
                    for (int i = 0; i < lange; i++)
                        sample[0, p + i] = (GetSinus(wf * i) * (1f - r[2] + r[2] * GetCosinus(2 * wf * i)) * (1f - r[3] + r[3] * GetCosinus(3 * wf * i)) * (1f - r[4] + r[4] * GetCosinus(4 * wf * i))
                        * (1f - r[5] + r[5] * GetCosinus(5 * wf * i)) * (1f - r[6] + r[6] * GetCosinus(6 * wf * i)) * (1f - r[7] + r[7] * GetCosinus(7 * wf * i)) * (1f - r[8] + r[8] * GetCosinus(8 * wf * i)));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[0, p + m * lange + i] = sample[0, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[0, i] = 0f;
            }
            /// <summary>
            /// Phase modulation into row 0: the sine of the carrier phase plus the sum of
            /// r[k]*GetSinus(k*phase) for k 2 to 8. All Vol values 0 give a plain sine.
            /// </summary>
            private void FMParallel(int t, double F1, int n, int SampleDauer) {
                p = 0;
                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;

                x = 500 / lange; if (x < 1) x = 1;
                do {    float e;  double z = (999d / SampleLange);

                    po = (int)(z * p); if (Adsr.hatSym[t, 1] == 1) PAN = Adsr.sym[t, 1, po]; else PAN = Pan[t, 1];
                    if (SymMod[t, n] > 0) PAN *= (1 + ((1 - SymMod[t, 1]) + SymMod[t, 1] * LFO3.sample[t, p]) / 4);
                    e = (float)PAN;
                    for (int i = 1; i <= 8; i++) r[i] = (float)(Vol[t, i] * e);
                    // The index runs to lange inclusive, so p+lange is also written. The copy
                    // loop, the next block or the final zeroing, which starts at p, writes that
                    // sample again.
                    for (int i = 0; i <= lange; i++)
                        sample[0, p + i] = (float)Math.Sin(wf * i + r[2] * GetSinus(2 * wf * i) + r[3] * GetSinus(3 * wf * i) + r[4] * GetSinus(4 * wf * i) + r[5] * GetSinus(5 * wf * i) + r[6] * GetSinus(6 * wf * i) + r[7] * GetSinus(7 * wf * i) + r[8] * GetSinus(8 * wf * i));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[0, p + m * lange + i] = sample[0, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[0, i] = 0f;
            }

            /// <summary>
            /// Unlike FMParallel, the carrier phase wf*i is multiplied by the weighted sum of
            /// harmonic sines rather than added to it, so with all r at 0 the output is
            /// Math.Sin(0), which is silence.
            /// </summary>
            private void FMKaskade(int t, double F1, int n, int SampleDauer) {
                p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange;
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                x = 500 / lange; if (x < 1) x = 1;
                do {    float e; double z = (999d / SampleLange); 
                    po = (int)(z * p); if (Adsr.hatSym[t, 1] == 1) PAN = Adsr.sym[t, 1, po]; else PAN = Pan[t, 1];
                    if (SymMod[t, n] > 0) PAN *= (1 + ((1 - SymMod[t, 1]) + SymMod[t, 1] * LFO3.sample[t, p]) / 4);
                    e = (float)PAN;
                    for (int i = 1; i <= 8; i++) r[i] = (float)(Vol[t, i] * e);
                    for (int i = 0; i <= lange; i++)
                        sample[0, p + i] = (float)Math.Sin(wf * i * (r[2] * GetSinus(2 * wf * i) + r[3] * GetSinus(3 * wf * i) + r[4] * GetSinus(4 * wf * i) + r[5] * GetSinus(5 * wf * i) + r[6] * GetSinus(6 * wf * i) + r[7] * GetSinus(7 * wf * i) + r[8] * GetSinus(8 * wf * i)));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[0, p + m * lange + i] = sample[0, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[0, i] = 0f;
            }
            private void FMAkkord(int t, double F1, int n, int SampleDauer) {
                // lange is doubled only after FDigital is computed, so SampleLange still follows
                // the single period while each generated cycle spans two periods. This is needed
                // because w2 = 2.5*wf completes whole cycles only after two periods (2.5*2 = 5),
                // and x is then based on the doubled length.
                p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange; lange = 2*lange;
                                                                                                                                               SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                w1 = wf * 2;
                w2 = wf * 2.5;
                w3 = wf * 3;
                x = 500 / lange; if (x < 1) x = 1;
                do {    float e; double z = (999d / SampleLange);

                    po = (int)(z * p); if (Adsr.hatSym[t, n] == 1) PAN = Adsr.sym[t, n, po]; else PAN = Pan[t, n];
                    if (SymMod[t, n] > 0) PAN *= (1 + ((1 - SymMod[t, n]) + SymMod[t, n] * LFO3.sample[t,p])/4);
                    e = (float)PAN;
                    // The phase w1*i is scaled by sin(2.5 phase)*e*cos(3 phase), so e=0 gives
                    // silence. This uses Math.Sin and Math.Cos directly.
                    for (int i = 0; i < lange; i++) sample[n, p + i] = (float)Math.Sin(w1 * i * Math.Sin(w2 * i) * e * Math.Cos(w3 * i));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f;
            }
            /// <summary>
            /// The carrier phase w1*i is multiplied by e times the sum of sines at 2 and 4 times
            /// the period frequency, so a depth of 0 gives silence rather than a sine.
            /// </summary>
            private void FMOdd(int t, double F1, int n, int SampleDauer) {
                p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange;
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                w1 = wf;
                w2 = wf * 2;
                w3 = wf * 4;
                x = 500 / lange; if (x < 1) x = 1;
                do {    float e; double z = (999d / SampleLange); 
                    po = (int)(z * p); 
                    if (Adsr.hatSym[t, n] == 1) PAN = Adsr.sym[t, n, po]; else PAN = Pan[t, n];
                    if (SymMod[t, n] > 0) PAN *= (1 + ((1 - SymMod[t, n]) + SymMod[t, n] * LFO3.sample[t, p])/4);
                    e = (float)PAN;
                    for (int i = 0; i < lange; i++) sample[n, p + i] = (float)Math.Sin(w1 * i * (e * Math.Sin(w2 * i) + e * Math.Sin(w3 * i)));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f;
            }
            private void FMRing(int t, double F1, int n, int SampleDauer) {
                p = 0; lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange;
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                w1 = wf;
                w2 = wf * 2;
                w3 = wf * 4;
                x = 500 / lange; if (x < 1) x = 1;
                do { float e; double z = (999d / SampleLange); 
                    po = (int)(z * p); if (Adsr.hatSym[t, n] == 1) PAN = Adsr.sym[t, n, po]; else PAN = Pan[t, n];
                    if (SymMod[t, n] > 0) PAN *= (1 +((1-SymMod[t, n])+ SymMod[t, n] * LFO3.sample[t, p])/4);
                    // PAN is scaled by PI2 into a phase deviation. PAN 0 leaves a plain sine at
                    // the period frequency.
                    e =(float) (PI2 * PAN);
                    // The modulator is the product of the second-harmonic sine and the
                    // fourth-harmonic cosine, added to the carrier phase.
                    for (int i = 0; i < lange; i++) sample[n, p + i] = (float)Math.Sin(w1 * i + e * (GetSinus(w2 * i) * GetCosinus(w3 * i)));
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f;
            }

            /// <summary>
            /// Crossfades two generated sources into row 0: row 1 plays from the start, and row 13
            /// enters after a delay of Ver samples. Its weight follows a smoothed alpha curve
            /// scaled by the Adsr envelope of row 13.
            /// </summary>
            private void makeMorph(int t, double F1, int n, int SampleDauer) {

                // These use the caller's n. Every generator shown reassigns lange, FDigital and
                // SampleLange, so after the calls below the fields hold the values left by the
                // last call.
                lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); FDigital = (double)SamplesSecound / lange;

                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                double F11 = F1;
                // n is forced to 1, so the first source always goes into row 1, whatever the
                // caller passed. A Wellenform code with no case here leaves row 1 as it was.
                n = 1;
                
                int WFID = Wellenform[t, n];

                switch (WFID) {
                    case 1: Sinus(t, F1, n, SampleDauer); break;
                    case 2: Rechteck(t, F1, n, SampleDauer); break;
                    case 3: Dreieck(t, F1, n, SampleDauer); break;
                    case 5: Absolut(t, F1, n, SampleDauer); break;
                    case 6: FMAkkord(t, F1, n, SampleDauer); break;
                    case 7: Sinuid(t, F1, n, SampleDauer); break;
                    case 9: RingOdd(t, F1, n, SampleDauer); break;
                    case 11: Cirp(t, F1, n, SampleDauer); break;
                    case 12: TransientPuls(t, F1, n, SampleDauer); break;
                    case 13: Saw(t, F1, n, SampleDauer); break;
                    case 15: Break(t, F1, n, SampleDauer); break;
                    case 16: FMOdd(t, F1, n, SampleDauer); break;
                    case 17: Quarter(t, F1, n, SampleDauer); break;
                    case 19: RingEven(t, F1, n, SampleDauer); break;
                    case 30: makeNoise(t, F1, n, SampleDauer); break;
                    case 301: makeWave(t, F1, n, SampleDauer); break;
                    case 401: Karplus(t, F1, n, SampleDauer); break;
                    case 402: Karplus(t, F1, n, SampleDauer); break;
                    case 403: Karplus(t, F1, n, SampleDauer); break;
                    case 404: Karplus(t, F1, n, SampleDauer); break;
                    case 405: Karplus(t, F1, n, SampleDauer); break;
                    case 406: Karplus(t, F1, n, SampleDauer); break;
                    case 407: Karplus(t, F1, n, SampleDauer); break;
                    case 408: Karplus(t, F1, n, SampleDauer); break;
                    case 501: makeWavetableKlang(t, F1, n, SampleDauer); break;
                    case 502: makeWavetableKlang2(t, F1, n, SampleDauer); break;
                    case 505: makeWavetableKlang5(t, F1, n, SampleDauer); break;
                    case 520: makeWavetableKlang20(t, F1, n, SampleDauer); break;
                    case 801: makeSPK(t, F1, n, SampleDauer); break;
                }

                // The second source goes into row 13. This switch has no Karplus or wavetable
                // cases, so those codes leave row 13 unchanged.
                n = 13;
                switch (Wellenform[t, n]) {
                    case 1: Sinus(t, F11, n, SampleDauer); break;
                    case 2: Rechteck(t, F11, n, SampleDauer); break;
                    case 3: Dreieck(t, F11, n, SampleDauer); break;
                    case 5: Absolut(t, F11, n, SampleDauer); break;
                    case 6: FMAkkord(t, F11, n, SampleDauer); break;
                    case 7: Sinuid(t, F11, n, SampleDauer); break;
                    case 9: RingOdd(t, F11, n, SampleDauer); break;
                    case 11: Cirp(t, F11, n, SampleDauer); break;
                    case 12: TransientPuls(t, F11, n, SampleDauer); break;
                    case 13: Saw(t, F11, n, SampleDauer); break;
                    case 15: Break(t, F11, n, SampleDauer); break;
                    case 16: FMOdd(t, F11, n, SampleDauer); break;
                    case 17: Quarter(t, F11, n, SampleDauer); break;
                    case 19: RingEven(t, F11, n, SampleDauer); break;
                    case 30: makeNoise(t, F11, n, SampleDauer); break;
                    case 301: makeWave(t, F11, n, SampleDauer); break;

                    case 801: makeSPK(t, F1, n,SampleDauer); break;
                }

                // Tuning is applied to row 13 only.
                TuneWave(t, F11, SampleDauer, n);

                // a is the weight of row 1 and b the weight of row 13, starting from the first
                // point of the alpha[t,0] curve.
                float a = (float)alpha[t, 0, 0]; float b = (1 - a);

                // w maps i onto the alpha curve index. At i = SampleLange, 99.5 truncates to 99.
                // SampleLange is whatever the generator calls above left.
                double w = 99.5 / SampleLange;
                // Ver is the delay of row 13 in samples and grows with the square of PM[t,13]: 0.1
                // gives 110, 0.5 gives 2750 and 1 gives 11000.
                int Ver = (int)(11000 * PM[t, 13] * PM[t, 13]);

                // g maps i onto indices 0 to 9999 of the Adsr.adsr curve of row 13 across
                // SampleDauer.
                float g = (float)(9999d / SampleDauer);
                // Before the delay, the output is row 1 alone.
                for (int i = 0; i < Ver; i++) sample[0, i] = sample[1, i];

                for (int i = Ver; i < (SampleLange + Ver); i++) {
                    // Every 256 samples, a moves a quarter of the way toward the alpha curve: from
                    // 0.2 toward 0.6 it becomes 0.3. Row 13's share 1-a is then scaled by the
                    // envelope, and a is reset to 1-b so the two weights still add up to 1.
                    if ((i % 256) == 0) { a = (float)((3 * a + alpha[t, 0, (int)(w * i)]) / 4.0); b = 1 - a; b = (float)(b * Adsr.adsr[t, 13, (int)(g * i)]); a = 1 - b; }

                    // Row 13 is read Ver samples back, so it starts at its own beginning when the
                    // delay ends.
                    sample[0, i] = a * sample[1, i] + b * sample[13, i - Ver];
                }
                // Clears samples from SampleDauer through SampleLange.
                for (int i = SampleDauer; i <= SampleLange; i++) sample[0, i] = 0f;
                // FDigital is recomputed from the lange the last call left.
                FDigital = (double)SamplesSecound / lange;

            }

            /// <summary>
            /// Ring-multiplies up to three detuned sources in rows 1 to 3 into row 0. Each source
            /// has its own time-varying depth from the alpha[t,1..3] curves.
            /// </summary>
            private void makeRing(int t, double F1, int n, int SampleDauer) {
                lange = (int)(SamplesSecound / (F1 * Relativ[t, n])); FDigital = (double)SamplesSecound / lange; SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n])); if (SampleLange > Samples) SampleLange = Samples;
                double FH;
                for (int i = 1; i <= 3; i++) {
                    // Detune in 3 percent steps: Tune 2 gives 1.06*F1 and Tune -1 gives 0.97*F1.
                    FH = F1 * (1 + 0.03 * Tune[t, i]);
                    // A source above 4000 skips both generation and TuneWave, so its row keeps
                    // whatever it already held.
                    if (FH <= 4000) {
                        // Here code 1 selects Cosinus and code 0 Sinus, while makeMorph maps code
                        // 1 to Sinus.
                        switch (Wellenform[t, i]) {
                            case 1: Cosinus(t, FH, i, SampleDauer); break;
                            case 0: Sinus(t, FH, i, SampleDauer); break;
                            case 2: Rechteck(t, FH, i, SampleDauer); break;
                            case 3: Dreieck(t, FH, i, SampleDauer); break;
                            case 5: Absolut(t, FH, i, SampleDauer); break;
                            case 6: FMAkkord(t, FH, i, SampleDauer); break;
                            case 7: Sinuid(t, FH, i, SampleDauer); break;
                            case 9: RingOdd(t, FH, i, SampleDauer); break;
                            case 11: Cirp(t, FH, i, SampleDauer); break;
                            case 12: TransientPuls(t, FH, i, SampleDauer); break;
                            case 13: Saw(t, FH, i, SampleDauer); break;
                            case 15: Break(t, FH, i, SampleDauer); break;
                            case 16: FMOdd(t, FH, i, SampleDauer); break;
                            case 17: Quarter(t, FH, i, SampleDauer); break;
                            case 19: RingEven(t, FH, i, SampleDauer); break;
                            case 30: makeNoise(t, FH, i, SampleDauer); break;
                            case 301: makeWave(t, FH, i, SampleDauer); break;
                            case 401: Karplus(t, FH, i, SampleDauer); break;
                            case 402: Karplus(t, FH, i, SampleDauer); break;
                            case 403: Karplus(t, FH, i, SampleDauer); break;
                            case 404: Karplus(t, FH, i, SampleDauer); break;
                            case 405: Karplus(t, FH, i, SampleDauer); break;
                            case 406: Karplus(t, FH, i, SampleDauer); break;
                            case 407: Karplus(t, FH, i, SampleDauer); break;
                            case 408: Karplus(t, FH, i, SampleDauer); break;

                            case 501: makeWavetableKlang(t, FH, i, SampleDauer); break;
                            case 502: makeWavetableKlang2(t, FH, i, SampleDauer); break;
                            case 505: makeWavetableKlang5(t, FH, i, SampleDauer); break;
                            case 520: makeWavetableKlang20(t, FH, i, SampleDauer); break;
                            case 801: makeSPK(t, FH, i, SampleDauer); break;

                        }
                        TuneWave(t, FH, SampleDauer, i);
                    }
                }
                // h1 to h3 are the ring depths of rows 1 to 3, starting at the first point of each
                // alpha curve.
                float h1 = (float)alpha[t, 1, 0];
                float h2 = (float)alpha[t, 2, 0];
                float h3 = (float)alpha[t, 3, 0];
                // Maps i onto alpha indices up to 99 across SampleLange, as the last generator
                // call left it.
                double w = 99.8/SampleLange;
                // During mixing, lange, FDigital and wf follow F1 alone, without Relativ.
                lange = (int)(SamplesSecound / F1);
                FDigital = (double)SamplesSecound / lange;
                wf = PI2 / lange;
                for (int i = 0; i < SampleLange; i++) {
                    // Every 100 samples, each depth moves a quarter of the way toward its alpha
                    // curve value.
                    if (((double)(i % 100)) == 0d) { h1 =(float) ((3 * h1 + alpha[t, 1, (int)(w * i)]) / 4.0); h2 = (float)((3 * h2 + alpha[t, 2, (int)(w * i)]) / 4.0); h3 = (float)((3 * h3 + alpha[t, 3, (int)(w * i)]) / 4.0);  }

                    // Each factor is 1-h+h*row. A depth of 0 makes that row's factor 1, which
                    // ignores the row. With h1 0.5 and row 1 at -1, the factor is 0.
                    sample[0, i] = (1 - h1 + h1 * sample[1, i]) * (1 - h2 + h2 * sample[2, i]) * (1 - h3 + h3 * sample[3, i]);
                }
                // Clears samples from SampleDauer through SampleLange.
                for (int i = SampleDauer; i <= SampleLange; i++) sample[0, i] = 0f;
                // Restores lange and FDigital to the F1*Relativ[t,n] form for the caller's n,
                // while wf stays at the F1-only value.
                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                FDigital = (double)SamplesSecound / lange;

            }
            /// <summary>
            /// The period and SampleLange use F1 alone. Relativ enters only through the argument to
            /// GetWave.
            /// </summary>
            private void makeNoise(int t, double F1, int n, int SampleDauer) { p = 0; lange = (int)(SamplesSecound / F1); wf = PI2 / lange; FDigital = (double)SamplesSecound / lange; SampleLange = (int)(SampleDauer * FDigital / F1); if (SampleLange > Samples) SampleLange = Samples;
                x = 500 / lange; if (x < 1) x = 1;
                 // al maps p onto an index into the alpha[t,n] curve across SampleLange.
                 float al = (float)(Alphafaktor / SampleLange);
                do {    float r;    float e;

                    // r*i runs from 0 to just under Relativ[t,n] within one period. For example,
                    // Relativ 2 and lange 100 give 1 at i=50.
                    r = (float)(Relativ[t, n] / lange);
                    // The amplitude comes from the alpha curve, read once per block.
                    e = (float)alpha[t, n,(int)(al * p)];
                    // The same lange samples are copied x times in each block, so the output
                    // repeats every period.
                    for (int i = 0; i < lange; i++) sample[n, p + i] =e* GetWave(7, r * i);
                    for (int m = 1; m < x; m++)
                        for (int i = 0; i < lange; i++) sample[n, p + m * lange + i] = sample[n, p + i];
                    p += (lange * x);
                }
                while (p < SampleLange - x * lange);
                // Clears from p through SampleLange inclusive, as in the other generators.
                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0f; 
           }
        }
    }
}
