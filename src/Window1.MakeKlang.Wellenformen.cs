/*
 * Fills one row n of the shared sample buffer with a single note's waveform for table t, then
 * reshapes that row by resampling. Each generator first turns F1 times Relativ[t, n] into a
 * whole-sample period lange, the frequency FDigital that this period really plays, and a stretched
 * length SampleLange capped at Samples; these values and the position p are fields that the next
 * generator overwrites. The wavetable generators crossfade resampled single-cycle table rows
 * through the note. The shape generators build one period per block from a symmetry value PAN,
 * copy it x times and zero the tail. TuneWave and makeSchwebung resample a snapshot of the row
 * taken in kopie, so a generator has to fill the row before either of them runs.
 */
using System;
using System.Windows;
using Microsoft.DirectX.DirectSound; //Device
using System.Windows.Forms;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Synth
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Buffer für die Echtzeit Synthese
        /// </summary>
        public partial class MakeKlang
        {
            #region Überall gebrauchte Variablen:
            private static int NumSamples = 100000;
            /// <summary>
            /// Output rate in samples per second, and the base of every period length lange: 44100
            /// / 440 Hz gives 100.22, truncated to 100.
            /// </summary>
            private static int SamplesSecound = 44100;
            private float AttackLange, AttackPegel, Sannstieg;
            private int Attack;
            
            #endregion

            /// <summary>
            /// Static, so one 2000-entry array is shared by every MakeKlang instance.
            /// </summary>
            public static float[] pm = new float[2000];

            /// <summary>
            /// Die üblichen Wellenformen, mit einer gemeinsamen Basisfrequenz.
            /// </summary>
            #region Wellenformen
            private void makeWavetableKlang5(int t, double F1, int n, int SampleDauer)
            {
                // Period in whole samples for the partial's frequency F1·Relativ[t, n]; the cast
                // truncates, so 440 Hz gives lange = 100.
                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                // Frequency the truncated period actually plays: 44100 / 100 = 441 Hz instead of
                // 440. TuneWave later scales playback by F1·Relativ / FDigital to bring it back.
                FDigital = (double)SamplesSecound / lange;
                // Note length stretched by the same ratio FDigital / (F1·Relativ): 44100 samples
                // at 441 vs 440 Hz become 44200. The next line caps it at the buffer size Samples.
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));

                if (SampleLange > Samples) SampleLange = Samples;
                int z, i, j;
                float a1, a2;
                int i1;
                float a;
                // Step through the source rows: b·j spans 0 to about 44100 / 110 ≈ 401 for any
                // lange, so that stretch of each table row is fitted into one period of lange
                // samples.
                float b = (float)(FDigital / 110);
                i = SampleLange / lange;


                double c = 999.0 / SampleLange;
                double timeWavetable;

                for (j = 0; j < lange; j++)
                {
                    // Linear interpolation between entries z and z + 1 at the fractional position
                    // b·j; rows 1 to 5 of table t go into Wtb with the same step.
                    z = (int)(b * j);
                    a = Wavetable[t, 1, z + 1] - Wavetable[t, 1, z];
                    Wtb[1, j] = Wavetable[t, 1, z] + a * (b * j - z);
                    a = Wavetable[t, 2, z + 1] - Wavetable[t, 2, z];
                    Wtb[2, j] = Wavetable[t, 2, z] + a * (b * j - z);
                    a = Wavetable[t, 3, z + 1] - Wavetable[t, 3, z];
                    Wtb[3, j] = Wavetable[t, 3, z] + a * (b * j - z);
                    a = Wavetable[t, 4, z + 1] - Wavetable[t, 4, z];
                    Wtb[4, j] = Wavetable[t, 4, z] + a * (b * j - z);
                    a = Wavetable[t, 5, z + 1] - Wavetable[t, 5, z];
                    Wtb[5, j] = Wavetable[t, 5, z] + a * (b * j - z);

                }



                int p1, k;
                // Sum of the four envelope times of table t. Each stage below gets SampleDauer
                // times its share; with four equal times and SampleDauer 44100, each stage spans
                // 11025 samples.
                double Summe = Adsr.Attack[t, 1] + Adsr.Decay[t, 1] + Adsr.Sustain[t, 1] + Adsr.Release[t, 1];
                timeWavetable = (double)SampleDauer * Adsr.Attack[t, 1] / Summe;
                // Attack: whole periods in the stage, at least one. 11025 / 100 gives i = 110, and
                // the k loop then writes i + 1 periods, 0 to 110.
                i = (int)(timeWavetable / lange);
                if (i < 1) i = 1;
                for (k = 0; k <= i; k++)
                {
                    i1 = k * lange;
                    // The mix weight changes once per period, not per sample, stepping from 1
                    // toward 0. At the last period i1 = 11000, so a1 = 1 − 11000 / 11025 ≈ 0.002
                    // and the sound has moved from Wtb row 1 to row 3.
                    a1 = (float)(1 - (i1 / timeWavetable));
                    a2 = 1 - a1;
                    for (j = 0; j < lange; j++)
                    {
                        sample[n, i1 + j] = a1 * Wtb[1, j] + a2 * Wtb[3, j];

                    }
                }
                //Decay

                p1 = k - 1;
                // Decay starts on the last attack period p1 = k − 1 and overwrites it, so
                // consecutive stages share one period; it fades row 3 into row 4.
                timeWavetable = (double)SampleDauer * Adsr.Decay[t, 1] / Summe;
                i = (int)(timeWavetable / lange);

                // Sample index where this stage starts; subtracting it from i1 makes a1 begin at 1
                // again.
                int p2 = p1 * lange;

                for (k = p1; k <= p1 + i; k++)
                {
                    i1 = k * lange;
                    a1 = (float)(1 - ((i1 - p2) / timeWavetable));
                    a2 = 1 - a1;
                    for (j = 0; j < lange; j++)
                    {
                        sample[n, i1 + j] = a1 * Wtb[3, j] + a2 * Wtb[4, j];

                    }
                }

                //Sustain

                p1 = k - 1;
                // Sustain fades row 4 into row 5 in the same way, starting on the last decay
                // period.
                timeWavetable = (double)SampleDauer * Adsr.Sustain[t, 1] / Summe;
                i = (int)(timeWavetable / lange);

                p2 = p1 * lange;

                for (k = p1; k <= p1 + i; k++)
                {
                    i1 = k * lange;
                    a1 = (float)(1 - ((i1 - p2) / timeWavetable));
                    a2 = 1 - a1;
                    for (j = 0; j < lange; j++)
                    {
                        sample[n, i1 + j] = a1 * Wtb[4, j] + a2 * Wtb[5, j];

                    }
                }


                //Release
                p1 = k - 1;
                // Release fades row 5 into row 2, so over the note the rows play in the order 1,
                // 3, 4, 5, 2.
                timeWavetable = (double)SampleDauer * Adsr.Release[t, 1] / Summe;
                i = (int)(timeWavetable / lange);

                p2 = p1 * lange;

                for (k = p1; k <= p1 + i; k++)
                {
                    i1 = k * lange;
                    a1 = (float)(1 - ((i1 - p2) / timeWavetable));
                    a2 = 1 - a1;
                    for (j = 0; j < lange; j++)
                    {
                        sample[n, i1 + j] = a1 * Wtb[5, j] + a2 * Wtb[2, j];

                    }
                }

                //Quietsch weg.
                j = lange * k;
                // Clears everything after the last written period up to and including index
                // Samples, so earlier contents of the row beyond the note are not played.
                for (j = lange * k; j <= Samples; j++)
                {
                    sample[n, j] = 0;

                }
            }

            /// <summary>
            /// Same setup as the five-row version, but it morphs through 20 table rows in equal
            /// time slices instead of following the envelope times.
            /// </summary>
            private void makeWavetableKlang20(int t, double F1, int n, int SampleDauer)
            {

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                FDigital = (double)SamplesSecound / lange;
                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                

                if (SampleLange > Samples) SampleLange = Samples;
                int z, i, j;
                float a1, a2;
                int i1;
                float a;
                float b = (float)(FDigital / 110);
                i = SampleLange / lange;


                double c = 999.0 / SampleLange;
                double timeWavetable = 0;

                for (j = 0; j < lange; j++)
                {
                    z = (int)(b * j);

                    for (int k = 1; k <= 20; k++)
                    {
                        // Rows 1 to 20 of table t are resampled with the same interpolation as in
                        // the five-row version.
                        a = Wavetable[t, k, z + 1] - Wavetable[t, k, z];
                        Wtb[k, j] = Wavetable[t, k, z] + a * (b * j - z);
                    }
                }

                // Periods per slice: with SampleDauer 44100 and lange 100, SampleDauer / 20 = 2205
                // and i = 22, so each slice writes 23 periods.
                i = SampleDauer / 20 / lange;

                // The integer division happens before the conversion to double, so the slice
                // length is a whole number of samples.
                timeWavetable = SampleDauer / 20; //Länge der Zeitabschnitte

                int p1 = 0;
                int p2;
                int segment = 0;
                // Nineteen crossfades k → k + 1 cover about 19/20 of SampleDauer. Row 20 is
                // reached only as the end point of the last fade.
                for (int k = 1; k < 20; k++)//k sind die Wavetables
                {
                    p2 = p1 * lange;//Anfang des nächsten Wavetabelsegments
                    for (segment = p1; segment <= p1 + i; segment++)
                        for (j = 0; j < lange; j++)
                        {
                            i1 = segment * lange;
                            // The weight falls from 1 at the slice start to 1 − 2200 / 2205 at its
                            // last period in the example, changing once per period.
                            a1 = (float)(1 - ((i1 - p2) / timeWavetable));
                            a2 = 1 - a1;
                            sample[n, i1 + j] = a1 * Wtb[k, j] + a2 * Wtb[k + 1, j];

                        }
                    // The next slice begins on this slice's last period and overwrites it.
                    p1 = segment - 1;
                }


                //Quietsch weg.
                for (j = lange * segment; j <= Samples; j++)
                {
                    // Clears from the end of the last period through index Samples.
                    sample[n, j] = 0;

                }
            }

            /// <summary>
            /// Builds a chirp: each period is GetSinus of a phase that grows with the square of the
            /// sample index, then smoothed, and PAN sets how far the phase sweeps.
            /// </summary>
            private void Cirp(int t, double F1, int n, int SampleDauer)
            {
                // Write position in the row; it advances by x periods per pass of the loop.
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;


                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;


                // Number of periods that share one computed shape, at least 1. Lange 100 gives x =
                // 5, so PAN is re-evaluated about every 500 samples; a period longer than 500
                // samples gives 0, which is raised to 1.
                x = 500 / lange;
                if (x < 1) x = 1;
                int i;
                double w;

                // Maps the write position 0 … SampleLange onto the 0 … 999 index range of the
                // symmetry envelope Adsr.sym.
                double c = 999.0 / SampleLange;

                do
                {



                    po = (int)(c * p);
                    // PAN comes from the envelope when hatSym is 1, otherwise from the fixed Pan
                    // value, both halved. A positive SymMod replaces it with a value driven by
                    // LFO3 at the current position.
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = Adsr.sym[t, n, po] / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    if (SymMod[t, n] > 0)
                        PAN = (2 - SymMod[t, n] + SymMod[t, n] * LFO3.sample[t, p]) / 4;//0.25-0.75



                    // The floor of 1/32 keeps i at least 1; PAN 0.5 gives i = 16.
                    if (PAN < 0.03125) PAN = 0.03125;
                    i = (int)(32 * PAN);
                    if (i < 1) i = 1;

                    // With w = i / lange, the phase at z = lange is PI2·i, so the period ends on a
                    // whole turn. Above 880 Hz the factor 440 / F1 shrinks the sweep; F1 = 1760
                    // quarters it.
                    w = (double)i / lange;

                    if (F1 > 880) w = w * 440 / F1;

                    w1 = PI2 / lange;

                    for (int z = 0; z <= lange; z++)
                    {

                        // Writes lange + 1 values; the extra one at p + lange is overwritten by
                        // the copy below, by the next pass or by the tail clearing.
                        if (z <= lange) sample[n, p + z] = GetSinus(w1 * z * z * w);

                    }

                    for (int z = 1; z <= lange; z++)
                    {
                        // In-place one-pole low-pass: each output is a quarter of the new value
                        // plus three quarters of the already smoothed previous one, which damps
                        // jumps between neighbouring samples.
                        sample[n, p + z] = (sample[n, p + z] + 3 * sample[n, p + z - 1]) / 4;
                    }

                    // Copies the finished period into the next x − 1 period slots.
                    for (int q = 1; q < x; q++)
                        for (int z = 0; z < lange; z++)
                            sample[n, p + q * lange + z] = sample[n, p + z];

                    // The loop stops once a further block of x periods would pass SampleLange; the
                    // rest from p to SampleLange is zeroed below.
                    p += lange * x;
                }

                while (p < SampleLange - x * lange);

                for (int z = p; z <= SampleLange; z++) sample[n, z] = 0;

            }

            /// <summary>
            /// Pulse wave whose high part lasts PAN of the period, with levels chosen so each
            /// period averages to zero.
            /// </summary>
            private void Rechteck(int t, double F1, int n, int SampleDauer)
            {
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                FDigital = (double)SamplesSecound / lange;

                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;



                x = 500 / lange;
                if (x < 1) x = 1;

                // Position-to-envelope factor: p = SampleLange / 2 reads envelope index 500.
                double a = 1000.0 / SampleLange;

                float A, B;

                int z;
                do
                {

                    po = (int)(a * p);
                    // Unlike Cirp, the envelope value is inverted here, (1 − sym) / 2, so a larger
                    // envelope value gives a shorter high part.
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = (1 - Adsr.sym[t, n, po]) / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    if (SymMod[t, n] > 0)
                        PAN = (2 - SymMod[t, n] + SymMod[t, n] * LFO3.sample[t, p]) / 4;//0.25-0.75


                    // The floor of 0.1 keeps A = 0.5 / PAN at most 5.
                    if (PAN < 0.1) PAN = 0.1;

                    // Heights are inverse to the part lengths, so A·PAN·lange and B·(1 −
                    // PAN)·lange both equal lange / 2 and cancel. PAN 0.25 with lange 100 gives 25
                    // samples at 2 and 75 at about −0.667.
                    A = (float)(0.5 / PAN);
                    B = (float)(0.5 / (1 - PAN));

                    Anstieg = (int)(PAN * lange);

                    for (int i = 0; i <= lange; i++)
                    {

                        if (i < Anstieg)
                            sample[n, p + i] = A;
                        else
                            sample[n, p + i] = -B;//Abfall
                    }

                    for (z = 1; z < x; z++)
                        for (int i = 0; i < lange; i++)
                            sample[n, p + z * lange + i] = sample[n, p + i];

                    p += lange * x;

                }

                while (p < SampleLange - x * lange);

                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0;
            }

            /// <summary>
            /// One positive block and one negative block at the start of each period, then silence
            /// for the rest; PAN sets the block width.
            /// </summary>
            private void TransientPuls(int t, double F1, int n, int SampleDauer)
            {
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;


                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;



                x = 500 / lange;
                if (x < 1) x = 1;

                double c = 999.0 / SampleLange;

                int z;
                do
                {

                    po = (int)(c * p);
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = (1 - Adsr.sym[t, n, po]) / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    if (SymMod[t, n] > 0)
                        PAN = (2 - SymMod[t, n] + SymMod[t, n] * LFO3.sample[t, p]) / 4;//0.25-0.75


                    // The floor of 0.05 keeps each block at least about 5 % of the period wide.
                    if (PAN < 0.05) PAN = 0.05;
                    Anstieg = (int)(PAN * lange);


                    for (int i = 0; i <= lange; i++)
                    {

                        // For lange 100 and PAN 0.1, Anstieg is 10: samples 0 to 10 are 1, samples
                        // 11 to 19 are −1, and samples 20 to 100 are 0.
                        if (i <= Anstieg)
                            sample[n, p + i] = 1;
                        else if (i < 2 * Anstieg)
                            sample[n, p + i] = -1;//Abfall
                        else sample[n, p + i] = 0;
                    }

                    for (z = 1; z < x; z++)
                        for (int i = 0; i < lange; i++)
                            sample[n, p + z * lange + i] = sample[n, p + i];

                    p += lange * x;

                }

                while (p < SampleLange - x * lange);

                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0;
            }

            /// <summary>
            /// Triangle with a movable peak: a line from −1 to 1 over Anstieg samples, then back to
            /// −1 over the rest of the period.
            /// </summary>
            private void Dreieck(int t, double F1, int n, int SampleDauer)
            {
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;


                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;


                x = 500 / lange;
                if (x < 1) x = 1;

                double c = 999.0 / SampleLange;

                int z;
                do
                {

                    po = (int)(c * p);
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = (1 - Adsr.sym[t, n, po]) / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    // Here the LFO3 term is added to the base symmetry rather than replacing it as
                    // in Cirp, Rechteck and TransientPuls, and no floor follows.
                    if (SymMod[t, n] > 0)
                        PAN = PAN + SymMod[t, n] * (1 + LFO3.sample[t, p]) / 2;


                    Anstieg = (int)(PAN * lange);
                    // Slopes that rise by 2 over Anstieg samples and fall by 2 over lange −
                    // Anstieg. PAN 0.5 with lange 100 gives 0.04 each: −1 at i = 0, 1 at i = 50
                    // and −1 at i = 100.
                    Steigung = 2f / Anstieg;
                    Abfall = 2f / (lange - Anstieg);

                    for (int i = 0; i <= lange; i++)
                    {

                        if (i < Anstieg)
                            sample[n, p + i] = Steigung * i - 1;
                        else
                            sample[n, p + i] = 1 - Abfall * (i - Anstieg);//Abfall
                    }

                    for (z = 1; z < x; z++)
                        for (int i = 0; i < lange; i++)
                            sample[n, p + z * lange + i] = sample[n, p + i];

                    p += lange * x;

                }

                while (p < SampleLange - x * lange);

                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0;
            }

            /// <summary>
            /// GetSinus over half a turn for the first Anstieg samples, then its negation over half
            /// a turn for the remaining lange − Anstieg samples.
            /// </summary>
            private void Sinuid(int t, double F1, int n, int SampleDauer)
            {
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;


                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;



                x = 500 / lange;
                if (x < 1) x = 1;

                double c = 999.0 / SampleLange;

                int z;
                do
                {

                    po = (int)(c * p);
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = (1 - Adsr.sym[t, n, po]) / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    if (SymMod[t, n] > 0)
                        PAN = PAN + SymMod[t, n] * (1 + LFO3.sample[t, p]) / 2;


                    Anstieg = (int)(PAN * lange);
                    // The minimum of 3 samples keeps w1 = PI2 / Anstieg / 2 finite.
                    if (Anstieg < 3) Anstieg = 3;
                    Steigung = 2f / Anstieg;
                    Abfall = 2f / (lange - Anstieg);

                    // Each part's phase runs through half a turn whatever its length, reaching it
                    // at i = Anstieg and again at i = lange.
                    w1 = PI2 / Anstieg / 2;
                    w2 = PI2 / (lange - Anstieg) / 2;

                    for (int i = 0; i <= lange; i++)
                    {

                        if (i <= Anstieg)
                            sample[n, p + i] = GetSinus(w1 * i);
                        else
                            sample[n, p + i] = -GetSinus(w2 * (i - Anstieg));//Abfall
                    }

                    for (z = 1; z < x; z++)
                        for (int i = 0; i < lange; i++)
                            sample[n, p + z * lange + i] = sample[n, p + i];

                    p += lange * x;

                }


                while (p < SampleLange - x * lange);

                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0;
            }

            /// <summary>
            /// Like Sinuid, but each part covers only a quarter turn, mapped to −1 + 2·GetSinus
            /// while rising and 1 − 2·GetSinus while falling.
            /// </summary>
            private void Quarter(int t, double F1, int n, int SampleDauer)
            {
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;


                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;



                x = 500 / lange;
                if (x < 1) x = 1;

                double c = 999.0 / SampleLange;

                int z;
                do
                {

                    po = (int)(c * p);
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = (1 - Adsr.sym[t, n, po]) / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    if (SymMod[t, n] > 0)
                        PAN = PAN + SymMod[t, n] * (1 + LFO3.sample[t, p]) / 2;

                    Anstieg = (int)(PAN * lange);
                    if (Anstieg < 3) Anstieg = 3;
                    Steigung = 2f / Anstieg;
                    Abfall = 2f / (lange - Anstieg);

                    // A quarter turn, PI2 / 4, over Anstieg samples; PAN 0.5 and lange 100 give w1
                    // = PI2 / 200.
                    w1 = PI2 / Anstieg / 4;

                    w2 = PI2 / (lange - Anstieg) / 4;

                    for (int i = 0; i <= lange; i++)
                    {

                        if (i <= Anstieg)
                            sample[n, p + i] = -1f + 2 * GetSinus(w1 * i);

                        else
                            sample[n, p + i] = 1f - 2 * GetSinus(w2 * (i - Anstieg));//Abfall
                    }

                    for (z = 1; z < x; z++)
                        for (int i = 0; i < lange; i++)
                            sample[n, p + z * lange + i] = sample[n, p + i];

                    p += lange * x;

                }

                while (p < SampleLange - x * lange);

                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0;
            }

            /// <summary>
            /// Two half-turn parts like Sinuid, but both go through −1 + 2·GetSinus, so the second
            /// part repeats the first part's form with its own length instead of mirroring it.
            /// </summary>
            private void Absolut(int t, double F1, int n, int SampleDauer)
            {
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;


                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;


                x = 500 / lange;
                if (x < 1) x = 1;

                double c = 999.0 / SampleLange;

                int z;
                do
                {

                    po = (int)(c * p);
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = (1 - Adsr.sym[t, n, po]) / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    if (SymMod[t, n] > 0)
                        PAN = PAN + SymMod[t, n] * (1 + LFO3.sample[t, p]) / 2;

                    Anstieg = (int)(PAN * lange);

                    if (Anstieg < 3) Anstieg = 3;
                    Steigung = 2f / Anstieg;
                    Abfall = 2f / (lange - Anstieg);
                    // Half-turn phase steps: with lange 100 and Anstieg 30, w1 = π/30 and w2 =
                    // π/70.
                    w1 = PI2 / Anstieg / 2;

                    w2 = PI2 / (lange - Anstieg) / 2;

                    for (int i = 0; i <= lange; i++)
                    {

                        if (i <= Anstieg)
                            sample[n, p + i] = -1f + 2 * GetSinus(w1 * i);

                        else
                            sample[n, p + i] = -1f + 2 * GetSinus(w2 * (i - Anstieg));//Abfall
                    }

                    for (z = 1; z < x; z++)
                        for (int i = 0; i < lange; i++)
                            sample[n, p + z * lange + i] = sample[n, p + i];

                    p += lange * x;
                }

                while (p < SampleLange - x * lange);

                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0;
            }

            /// <summary>
            /// Quarter-turn parts like Quarter, but both use −1 + 2·GetSinus. The phase restarts
            /// after Anstieg, so the curve falls back there from −1 + 2·GetSinus(PI2/4) toward −1 +
            /// 2·GetSinus(0).
            /// </summary>
            private void Break(int t, double F1, int n, int SampleDauer)
            {
                p = 0;

                lange = (int)(SamplesSecound / (F1 * Relativ[t, n]));
                wf = PI2 / lange;
                FDigital = (double)SamplesSecound / lange;

                SampleLange = (int)(SampleDauer * FDigital / (F1 * Relativ[t, n]));
                if (SampleLange > Samples) SampleLange = Samples;



                x = 500 / lange;
                if (x < 1) x = 1;

                double c = 999.0 / SampleLange;

                int z;
                do
                {

                    po = (int)(c * p);
                    if (Adsr.hatSym[t, n] == 1)
                        PAN = (1 - Adsr.sym[t, n, po]) / 2;
                    else
                        PAN = Pan[t, n] / 2;
                    if (SymMod[t, n] > 0)
                        PAN = PAN + SymMod[t, n] * (1 + LFO3.sample[t, p]) / 2;

                    Anstieg = (int)(PAN * lange);
                    if (Anstieg < 3) Anstieg = 3;
                    Steigung = 2f / Anstieg;
                    Abfall = 2f / (lange - Anstieg);

                    // Quarter turn over each part; with Anstieg at its floor of 3 and lange 100,
                    // the second part spans 97 samples.
                    w1 = PI2 / Anstieg / 4;

                    w2 = PI2 / (lange - Anstieg) / 4;

                    for (int i = 0; i <= lange; i++)
                    {

                        if (i <= Anstieg)
                            sample[n, p + i] = -1f + 2 * GetSinus(w1 * i);

                        else
                            sample[n, p + i] = -1f + 2 * GetSinus(w2 * (i - Anstieg));//Abfall
                    }

                    for (z = 1; z < x; z++)
                        for (int i = 0; i < lange; i++)
                            sample[n, p + z * lange + i] = sample[n, p + i];

                    p += lange * x;

                }

                while (p < SampleLange - x * lange);

                for (int i = p; i <= SampleLange; i++) sample[n, i] = 0;
            }

            #endregion

            /// <summary>
            /// Resamples row n in place from kopie so it plays at the intended frequency, adding
            /// vibrato from LFO1 and a pitch envelope from Adsr.adsr; the step is updated every 128
            /// samples.
            /// </summary>
            private void TuneWave(int t, double F1, int SampleDauer, int n)
            {
                int j, k;

                double Rel = Relativ[t, n];
                // A zero ratio is treated as 1 only for the FM depth below; later lines read
                // Relativ[t, n] directly.
                if (Rel == 0) Rel = 1;

                // Partial 0 takes its FM and Pitch settings from index 1 and uses a pitch envelope
                // five times as deep, 0.5 instead of 0.1.
                if (n > 0)
                {
                    // FM depth grows with the square of the FM setting: FM 2 with ratio 1 gives
                    // 0.2.
                    PiFM = 0.05 * FM[t, n] * FM[t, n] / Rel;
                    PiAD = 0.1 * Pitch[t, n];
                }
                else
                {
                    PiFM = 0.05 * FM[t, 1] * FM[t, 1] / Rel;
                    PiAD = 0.5 * Pitch[t, 1];
                }


                int l = 1;
                // Maps sample j = 0 … SampleDauer onto the 0 … 9999 index range of Adsr.adsr.
                double ee = 9999.0 / SampleDauer;
                float y1 = 1;


                int i2 = 0;
                Idx = 0;

                // Playback step that undoes the period rounding: 440 / 441 ≈ 0.9977 for the
                // 100-sample period at 440 Hz.
                float Vorschub = (float)(F1 * Relativ[t, n] / FDigital);
                // The starting step applies Tune as 1 % per unit. From j = 128 on it is replaced
                // by the formula below, where Tune is added as 0.015 per unit instead.
                float increment = (float)(Vorschub * (1 + 0.01 * Tune[t, n]) * 1);
                // Snapshot of the row, so reads see unmodified data while sample[n, j] is
                // overwritten. The loop below starts at j = 1, so sample[n, 0] keeps its value.
                for (j = 0; j <= SampleDauer; j++) kopie[j] = sample[n, j];

                //Auf Kosten der Playtime.
                for (j = 1; j <= SampleDauer; j++)
                {
                    // Modulation is recomputed every 128 samples, about 2.9 ms at 44100, reading
                    // LFO1 and the envelope at the current j.
                    if (j % 128 == 0)
                    {
                        increment = (float)(Vorschub * (1 + PiFM * LFO1.sample[t, j]) + 0.015 * Tune[t, n]);
                        //Add Modulation
                        if (PiAD != 0)
                            increment = (float)(increment * (1 + PiAD * Adsr.adsr[t, 1, (int)(ee * j)]));

                        l++;
                    }

                    // Fractional read position, interpolated linearly between kopie[i2] and
                    // kopie[i2 + 1]; reads at index 88000 or beyond give silence.
                    Idx += increment;
                    i2 = (int)Idx;
                    y1 = Idx - i2;

                    if (i2 < 88000)
                        sample[n, j] = kopie[i2] + (kopie[i2 + 1] - kopie[i2]) * y1;
                    else
                        sample[n, j] = 0;
                }
                // Clears from SampleDauer through SampleLange, including the last sample written
                // above.
                for (j = SampleDauer; j <= SampleLange; j++) sample[n, j] = 0;

                // Frequency this table was last tuned for, kept per table t.
                AlteFrequenz[t] = F1;
            }

            /// <summary>
            /// Eine Mischung der vorhandenen Samples mit leicht Verstimmten auf gleicher Lautstärke.
            /// </summary>
            private void makeSchwebung(int t, double F, int SampleDauer, int n)
            {
                int i;
                float a = 1f;
                float b;
                int i2 = 0;
                float y1 = 0;
                double schwebung;
                // Partial 0 uses the beat setting of index 1.
                if (n > 0)
                    schwebung = Schwebung[t, n];
                else
                    schwebung = Schwebung[t, 1];


                // Snapshot of the row; both passes below read from it.
                for (i = 0; i <= SampleDauer; i++) kopie[i] = sample[n, i];
                // Unlike TuneWave, a zero ratio is written back into Relativ[t, n] as 1.
                if (Relativ[t, n] == 0) Relativ[t, n] = 1;

                // Speed factor just above 1. If the row holds a tone at F·Relativ Hz, reading it b
                // times faster shifts it up by 7·schwebung Hz; schwebung 0.5 gives +3.5 Hz.
                b = (float)((F + schwebung * 7 / Relativ[t, n]) / F);
                y1 = 0;
                for (i = 0; i <= SampleDauer; i++)
                {
                    // The first read is at position b, not 0, because y1 advances before it is
                    // used.
                    y1 += b;
                    i2 = (int)y1;
                    a = y1 - i2;
                    if (i2 < 88000)
                        sample[n, i] = kopie[i2] + (kopie[i2 + 1] - kopie[i2]) * a;
                    else
                        sample[n, i] = 0;

                }

                //Die andere Sample-hälfte
                b = (float)((F - schwebung * 7 / Relativ[t, n]) / F);
                // The second copy is read at b below 1, shifting it down by the same 7·schwebung
                // Hz, so the sum beats at 14·schwebung Hz; 0.5 gives 7 Hz.
                y1 = 0;
                for (i = 0; i <= SampleDauer; i++)
                {
                    y1 += b;
                    i2 = (int)y1;
                    a = y1 - i2;
                    // Added onto the first copy without scaling, so peaks can reach twice the
                    // original. Where the read index reaches 88000 the sample is set to 0,
                    // dropping the first copy there too.
                    if (i2 < 88000)
                        sample[n, i] += kopie[i2] + (kopie[i2 + 1] - kopie[i2]) * a;
                    else
                        sample[n, i] = 0;

                }
            }

        }

    }
}
