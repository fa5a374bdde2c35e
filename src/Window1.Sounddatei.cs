/*
 * Reads and writes one synthesizer sound for track slot t as a plain-text stream holding one value
 * per line, and stores everything in static arrays indexed by track and in the shared Adsr,
 * LFO1–LFO3, Wave and midi objects. LoadSound reads a format number first. Format 1 goes to
 * LoadSound1. Any other format reads a header, the LFOs and 17 operator blocks, then the effect
 * block through LoadEffect, and finally loads samples or wavetables chosen by the waveform code in
 * Wellenform[t, 1]. SaveEffekte writes the effect block in exactly the order LoadEffect reads it,
 * so the two must change together. Both sides use the current culture's number format, so values
 * round-trip when saved and loaded under the same culture.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;

using System.IO;

namespace Synth
{
    public partial class Window1 : Window
    {

        /// <summary>
        /// Loads the sound for track t from sr, line by line, with no field names. Each read
        /// depends on the previous one, so the order of ReadLine calls is the file format. Per the
        /// Convert library, a null line at end of stream parses as 0.
        /// </summary>
        public static void LoadSound(StreamReader sr, int t)
        {
            int a, b;

            // Format number. 1 means the legacy layout handled by LoadSound1. 3 means wavetables
            // are embedded after the effect block. Any other value, such as 2, takes this path but
            // loads tables from files.
            int i = Convert.ToInt32(sr.ReadLine());
            if (i == 1)
            {
                LoadSound1(sr, t);
                return;
            }
            SoundNummer[t] = Convert.ToInt32(sr.ReadLine());
            Soundname[t] = sr.ReadLine();
            midi.SoundName[t] = Soundname[t];
            SoundCopyright[t] = sr.ReadLine();
            for (b = 0; b <= 8; b++)
            {
                WaveName[t, b] = sr.ReadLine();
            }
            // NumWTB counts the non-empty names in slots 1–8 only; slot 0 is ignored. For example,
            // names in slots 0, 1 and 3 give 2.
            NumWTB[t] = 0;
            for (b = 1; b <= 8; b++)
            {
                if (WaveName[t, b].Length > 0) NumWTB[t]++;
            }
            for (b = 0; b <= 8; b++)
            {
                Bank[t, b] = sr.ReadLine();
            }
            // Each LFO consumes its own lines in the order LFO1, LFO2, LFO3. CalLFO runs only
            // after all three have read, so their lines stay contiguous.
            LFO1.Lade(sr, t);
            LFO2.Lade(sr, t);
            LFO3.Lade(sr, t);
            LFO1.CalLFO(t);
            LFO2.CalLFO(t);
            LFO3.CalLFO(t);

            // Seventeen operator blocks (0–16) of 46 lines each: 12 sound values, 8 envelope
            // values, hatSym, 21 Sym values, FM3, Tune and two Platzhalter values, for 782 lines
            // in all.
            for (a = 0; a <= 16; a++)
            {
                
                Wellenform[t, a] = Convert.ToInt32(sr.ReadLine());
                Relativ[t, a] = Convert.ToDouble(sr.ReadLine());

                Vol[t, a] = Convert.ToDouble(sr.ReadLine());
                FM[t, a] = Convert.ToDouble(sr.ReadLine());
                AM[t, a] = Convert.ToDouble(sr.ReadLine());
                Pan[t, a] = Convert.ToDouble(sr.ReadLine());
                // A stored pan of exactly 0 is replaced with 0.05, so zero never survives a load.
                if (Pan[t, a] == 0) Pan[t, a] = 0.05;
                SymMod[t, a] = Convert.ToDouble(sr.ReadLine());
                FM1[t, a] = Convert.ToInt32(sr.ReadLine());
                FM2[t, a] = Convert.ToInt32(sr.ReadLine());
                Schwebung[t, a] = Convert.ToDouble(sr.ReadLine());
                Pitch[t, a] = Convert.ToDouble(sr.ReadLine());
                PM[t, a] = Convert.ToDouble(sr.ReadLine());
                Adsr.ADSRTyp[t, a] = Convert.ToInt32(sr.ReadLine());
                Adsr.Attack[t, a] = Convert.ToInt32(sr.ReadLine());

                Adsr.Level[t, a] = Convert.ToInt32(sr.ReadLine());
                Adsr.Decay[t, a] = Convert.ToInt32(sr.ReadLine());
                Adsr.Sustain[t, a] = Convert.ToInt32(sr.ReadLine());
                Adsr.Release[t, a] = Convert.ToInt32(sr.ReadLine());
                Adsr.After[t, a] = Convert.ToInt32(sr.ReadLine());
                Adsr.Hold[t, a] = Convert.ToInt32(sr.ReadLine());

                Adsr.hatSym[t, a] = Convert.ToInt32(sr.ReadLine());
                // Any positive hatSym becomes 1, so 3 loads as 1; zero and negative values are
                // kept as read.
                if (Adsr.hatSym[t, a] > 0) Adsr.hatSym[t, a] = 1;
                for (b = 0; b <= 20; b++)
                {
                    Adsr.Sym[t, b, a] = Convert.ToDouble(sr.ReadLine());
                }

                // Envelopes are computed only for operators with positive volume, after all 21 Sym
                // values are read. The order is Track, Vol, CalSym, Cal, SetValues. Operators with
                // volume 0 or less keep whatever envelope data Adsr already held.
                if (Vol[t, a] > 0)
                {
                    Adsr.Track = t;

                    Adsr.Vol[t, a] = Vol[t, a];
                    Adsr.CalSym(t, a);
                    Adsr.Cal(t, a);
                    Adsr.SetValues(t, a);
                }
                // These lines still belong to the current operator block even though they follow
                // the envelope computation.
                FM3[t, a] = Convert.ToInt32(sr.ReadLine());
                Tune[t, a] = Convert.ToDouble(sr.ReadLine());
                for (b = 0; b <= 1; b++)
                {
                    Platzhalter[t, a, b] = Convert.ToDouble(sr.ReadLine());
                }


            }
            // The effect block follows the operators directly. It must be read before the branches
            // below, because the 401–499 branch uses Dampfung from it.
            LoadEffect(sr, t);
            // Waveform 301 plays a sample. If GetSample returns anything but 1, the
            // Basis/Bassgitarre sample is loaded instead. FSample[t] takes Wave.Frequenz[t] after
            // ShortFourieranalyse, and WaveSample[t] = 1 marks the track as sample-based.
            if (Wellenform[t, 1] == 301)
            {
                int geladen = 0;
                Wave.Track = t;
                // An empty bank name defaults to "Basis".
                if (Bank[t, b] == "") Bank[t, b] = "Basis";
                Wave.Bank[b, t] = Bank[t, b];
                // Strips the extension from the last dot: "Bass.wav" becomes "Bass". A name with
                // no dot, or whose only dot is at index 0, is left unchanged.
                int punkt = WaveName[t, b].LastIndexOf('.');
                if (punkt > 0) WaveName[t, b] = WaveName[t, b].Remove(punkt);
                Wave.Wavefile[b, t] = WaveName[t, b];
                geladen = Wave.GetSample(Wave.Bank[b, t], Wave.Wavefile[b, t]);
                if (geladen != 1)
                {
                    geladen = Wave.GetSample("Basis", "Bassgitarre");
                }
                Wave.ShortFourieranalyse();
                FSample[t] = Wave.Frequenz[t];
                WaveSample[t] = 1;

            }
            // Codes 401–499 get a damping value of 0.9 when the loaded one is 0. Adsr.SetSymValue
            // is called only if Adsr.Sym[t, 1, 2] is 0, so a stored value is kept. hatSym for
            // operator 1 is then forced on and its Sym curve recomputed.
            if (Wellenform[t, 1] > 400 && Wellenform[t, 1] < 500)
            {
                if (Dampfung[t] == 0) Dampfung[t] = 0.9;
                if (Adsr.Sym[t, 1, 2] == 0)
                {
                    Adsr.SetSymValue(t, 1, Dampfung[t]);
                }
                Adsr.hatSym[t, 1] = 1;
                Adsr.CalSym(t, 1);
            }
            // Code 406 lies inside 401–499, so the damping step above has already run for it.
            // Format 3 reads the 402-point table from the stream; other formats read a file.
            if (Wellenform[t, 1] == 406)
            {
                Wave.Track = t;
                if (i == 3)
                {
                    for (a = 0; a < 402; a++)
                    {
                        Wavetable[t, 1, a] = (float)Convert.ToDouble(sr.ReadLine());
                    }
                }
                else
                {
                    // Path is the user's Documents folder plus Keyboard\Wavetables\ plus the
                    // stored name, built with backslashes.
                    string pfad = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                        + "\\Keyboard\\Wavetables\\" + WaveName[t, 1];

                    Wave.Wavefile[1, t] = WaveName[t, 1];
                    Wave.WaveRead(pfad);
                    // Scales the table so its largest positive sample becomes 1. For example, a
                    // peak of 0.5 gives a factor of 2. An all-zero or all-negative table gets
                    // factor 1 and is copied unchanged; negative samples are scaled by the same
                    // factor.
                    float f = 0;

                    for (a = 0; a < 402; a++)
                    {
                        if (Wave.Sample[t, a] > f) f = Wave.Sample[t, a];
                    }
                    if (f == 0)
                    {
                        f = 1;
                    }
                    else
                    {
                        f = 1f / f;
                    }
                    for (a = 0; a < 402; a++)
                    {
                        Wavetable[t, 1, a] = f * Wave.Sample[t, a];
                    }

                    // A file-loaded 406 table always gets frequency 110 and operator 1 volume 1,
                    // overriding the Vol value read from the operator block.
                    Wave.Frequenz[t] = 110;
                    Vol[t, 1] = 1;
                }

            }
            // Codes 501–599 are wavetable sounds. With format 3 the tables follow in the stream as
            // 402 lines each, and how many depends on the exact code.
            if (Wellenform[t, 1] > 500 && Wellenform[t, 1] < 600)
            {
                if (i == 3)
                {
                    // 501 reads one table, 502 two, 505 five and 520 twenty, into rows 1 upward.
                    // Any other code in the range reads no table lines.
                    if (Wellenform[t, 1] == 501)
                    {

                        for (a = 0; a < 402; a++)
                        {
                            Wavetable[t, 1, a] = (float)Convert.ToDouble(sr.ReadLine());
                        }
                    }
                    if (Wellenform[t, 1] == 502)
                    {

                        for (a = 0; a < 402; a++)
                        {
                            Wavetable[t, 1, a] = (float)Convert.ToDouble(sr.ReadLine());
                        }
                        for (a = 0; a < 402; a++)
                        {
                            Wavetable[t, 2, a] = (float)Convert.ToDouble(sr.ReadLine());
                        }
                    }
                    if (Wellenform[t, 1] == 505)
                    {
                        for (int aa = 1; aa <= 5; aa++)
                        {
                            for (a = 0; a < 402; a++)
                            {
                                Wavetable[t, aa, a] = (float)Convert.ToDouble(sr.ReadLine());
                            }
                        }
                    }
                    if (Wellenform[t, 1] == 520)
                    {
                        for (int aaa = 1; aaa <= 20; aaa++)
                        {
                            for (a = 0; a < 402; a++)
                            {
                                Wavetable[t, aaa, a] = (float)Convert.ToDouble(sr.ReadLine());
                            }
                        }
                    }
                    // The stop counter rises once per embedded-table load, whatever the code.
                    stop++;
                }
                else
                {
                    // File-based path: each non-empty name in slots 1–8 is loaded by LoadWTB into
                    // the shared Wave.Wavetable buffer, scaled to peak 1 as above, and copied into
                    // row b. Empty slots keep their previous rows.
                    for (b = 1; b <= 8; b++)
                    {
                        Wave.Wavefile[b, t] = WaveName[t, b];
                        if (WaveName[t, b].Length > 0)
                        {
                            Wave.Track = t;
                            Wave.LoadWTB(t, WaveName[t, b]);
                            float ww = 0;
                            for (a = 0; a < 402; a++)
                            {
                                if (Wave.Wavetable[a] > ww) ww = Wave.Wavetable[a];
                            }
                            if (ww == 0)
                            {
                                ww = 1;
                            }
                            else
                            {
                                ww = 1f / ww;
                            }
                            for (a = 0; a < 402; a++)
                            {
                                Wavetable[t, b, a] = ww * Wave.Wavetable[a];
                            }
                        }
                    }
                }
            }

            // Code 601 takes the name back from midi.SoundName.
            if (Wellenform[t, 1] == 601)
            {
                Soundname[t] = midi.SoundName[t];
            }
            // Code 701 loads a sample from the "Drums" bank and falls back to "035 Acoustic Kick"
            // when GetSample does not return 1.
            if (Wellenform[t, 1] == 701)
            {
                int geladen = 0;
                Wave.Track = t;
                Wave.Wavefile[1, t] = WaveName[t, 1];
                geladen = Wave.GetSample("Drums", Wave.Wavefile[1, t]);
                if (geladen != 1)
                {
                    geladen = Wave.GetSample("Drums", "035 Acoustic Kick");
                }
            }
            // Code 801 loads a pack. An empty returned name means failure, so a fallback pack is
            // loaded and the sound is renamed "Demo Ersatz". Wellenform[t, 0] is cleared
            // afterwards.
            if (Wellenform[t, 1] == 801)
            {
                string packName = "";
                packName = LoadPatPack(t, Bank[t, 1], WaveName[t, 1]);
                if (packName.Length < 1)
                {
                    packName = LoadPatPack(t, "Mono", "025 Stahl Gitarre");
                    Soundname[t] = "Demo Ersatz";
                }
                Wellenform[t, 0] = 0;
            }
            // Final pass over slots 0–8. Wave.Wavefile takes this class's Wavefile array, not
            // WaveName. Non-empty slot-0 bank and name are copied into slot 1 on every pass, with
            // the same result each time. For code 301, each non-empty slot is loaded again with no
            // fallback, so FSample[t] ends with the frequency of the last slot loaded.
            for (b = 0; b <= 8; b++)
            {
                Wave.Wavefile[b, t] = Wavefile[b, t];
                if (Bank[t, 0].Length > 0) Bank[t, 1] = Bank[t, 0];
                if (WaveName[t, 0].Length > 0) WaveName[t, 1] = WaveName[t, 0];
                if (WaveName[t, b].Length > 0)
                {
                    if (Wellenform[t, 1] == 301)
                    {
                        Wave.Track = t;
                        if (Bank[t, b] == "") Bank[t, b] = "Basis";
                        Wave.Bank[b, t] = Bank[t, b];
                        int punkt = WaveName[t, b].LastIndexOf('.');
                        if (punkt > 0) WaveName[t, b] = WaveName[t, b].Remove(punkt);
                        Wave.Wavefile[b, t] = WaveName[t, b];
                        Wave.GetSample(Wave.Bank[b, t], Wave.Wavefile[b, t]);
                        Wave.ShortFourieranalyse();
                        FSample[t] = Wave.Frequenz[t];
                        WaveSample[t] = 1;
                    }
                }
            }


        }


        /// <summary>
        /// Writes track t's effect block, one value per line, in exactly the order LoadEffect reads
        /// it. A field added here must go in the same position there, or every later value shifts
        /// by one line.
        /// </summary>
        private void SaveEffekte(StreamWriter sw, int t)
        {
            int a;
            // Five Ring values open the block, followed by single values.
            for (a = 0; a <= 4; a++)
            {
                sw.WriteLine(Ring[t, a]);
            }
            sw.WriteLine(Fil[t]);
            sw.WriteLine(Quad[t]);
            sw.WriteLine(Adsr.Master[t]);
            sw.WriteLine(Oktav[t]);
            sw.WriteLine(Delay[t]);
            sw.WriteLine(DelayMod[t]);
            sw.WriteLine(DelayEnv[t]);
            sw.WriteLine(DelayBack[t]);
            sw.WriteLine(HallZeit[t]);

            sw.WriteLine(HallAnteil[t]);
            sw.WriteLine(Limiter[t]);
            sw.WriteLine(Fuzz[t]);
            sw.WriteLine(Kompressor[t]);
            sw.WriteLine(Gate[t]);
            sw.WriteLine(Exciter[t]);

            sw.WriteLine(ExMod[t]);
            sw.WriteLine(Filter[t]);
            sw.WriteLine(FiMod[t]);
            sw.WriteLine(FiEnv[t]);
            sw.WriteLine(Auto[t]);
            sw.WriteLine(HallDelay[t]);


            sw.WriteLine(HallExcite[t]);
            sw.WriteLine(HallBass[t]);
            sw.WriteLine(HallFeed[t]);
            sw.WriteLine(Echo[t]);
            sw.WriteLine(EchoAnteil[t]);

            sw.WriteLine(Chor[t]);
            sw.WriteLine(Frei1[t]);
            sw.WriteLine(Frei2[t]);
            sw.WriteLine(Frei3[t]);
            sw.WriteLine(Frei4[t]);


            sw.WriteLine(PhaseAdd[t]);
            sw.WriteLine(Phaser1[t]);
            sw.WriteLine(Phaser2[t]);
            sw.WriteLine(Phaser3[t]);
            sw.WriteLine(Phaser4[t]);
            sw.WriteLine(Phaser5[t]);
            sw.WriteLine(PhaserMul[t]);


            sw.WriteLine(Tiefpass[t]);
            sw.WriteLine(TMod[t]);
            sw.WriteLine(TEnv[t]);
            sw.WriteLine(Hochpass[t]);
            sw.WriteLine(HMod[t]);
            sw.WriteLine(HEnv[t]);

            sw.WriteLine(WFrequenz[t]);
            sw.WriteLine(WTiefe[t]);
            sw.WriteLine(WPhase[t]);
            sw.WriteLine(WEnv[t]);
            sw.WriteLine(WRes[t]);
            sw.WriteLine(WOff[t]);

            sw.WriteLine(Morphing[t]);
            sw.WriteLine(Shift1[t]);
            sw.WriteLine(Shift2[t]);

            sw.WriteLine(Resonator[t]);
            sw.WriteLine(Vorlauf[t]);

            sw.WriteLine(Gain[t]);
            sw.WriteLine(Dampfung[t]);
            sw.WriteLine(Balance[t]);
            sw.WriteLine(PanF[t]);
            sw.WriteLine(PanT[t]);

            sw.WriteLine(DelayFreq[t]);
            sw.WriteLine(DelayWet[t]);
            sw.WriteLine(HochL[t]);
            sw.WriteLine(HochQ[t]);
            sw.WriteLine(HochModF[t]);
            sw.WriteLine(TiefL[t]);
            sw.WriteLine(TiefQ[t]);
            sw.WriteLine(TiefModF[t]);
            sw.WriteLine(BandL[t]);
            sw.WriteLine(BandR[t]);
            sw.WriteLine(BandQ[t]);
            sw.WriteLine(BandModF[t]);
            sw.WriteLine(BandMod[t]);
            sw.WriteLine(BandEnv[t]);
            sw.WriteLine(Resonator2[t]);
            sw.WriteLine(Resonator3[t]);
            sw.WriteLine(Resonator4[t]);
            sw.WriteLine(Resonator5[t]);
            sw.WriteLine(Resonator6[t]);
            sw.WriteLine(PitchAD[t]);
            sw.WriteLine(PitchPM[t]);
            sw.WriteLine(PitchDetune[t]);
            sw.WriteLine(Portamento[t]);
            sw.WriteLine(DynTiefR[t]);
            sw.WriteLine(DynTiefL[t]);
            sw.WriteLine(DynTiefQ[t]);
            sw.WriteLine(DynTiefFMod[t]);
            sw.WriteLine(DynTiefMod[t]);
            sw.WriteLine(DynTiefEnv[t]);
            sw.WriteLine(ExFilter[t]);
            sw.WriteLine(ExStufe1[t]);
            sw.WriteLine(ExStufe2[t]);
            sw.WriteLine(ExStufe3[t]);
            sw.WriteLine(ExWet[t]);
            sw.WriteLine(Vorfilter[t]);
            sw.WriteLine(VorfilterQuelle[t]);
            sw.WriteLine(VorfilterModQuelle[t]);
            sw.WriteLine(VorfilterModulation[t]);
            sw.WriteLine(VorfilterTyp[t]);
            sw.WriteLine(VorfilterEnv[t]);
            sw.WriteLine(VorfilterResonanz[t]);
            sw.WriteLine(VorfilterResMod[t]);

            sw.WriteLine(ChorDelay1[t]);
            sw.WriteLine(ChorDelay2[t]);
            // Thirty-five reserve values keep spare lines in the block.
            int b = 0;
            for (; b < 35; b++)
            {
                sw.WriteLine(Reserve[t, b]);
            }
            // The Alpha table is written row by row: 33 rows of 21 values, 693 lines.
            for (int i = 0; i <= 32; i++)
            {
                for (b = 0; b <= 20; b++)
                {
                    sw.WriteLine(Alpha[t, i, b]);
                }
            }
        }



        /// <summary>
        /// Reads the effect block written by SaveEffekte for track t. No exception is caught here,
        /// so a line that fails to parse stops the load partway through the block.
        /// </summary>
        public static void LoadEffect(StreamReader sr, int t)
        {
            int a;

            for (a = 0; a <= 4; a++)
            {
                Ring[t, a] = Convert.ToInt32(sr.ReadLine());
            }
            Fil[t] = Convert.ToInt32(sr.ReadLine());
            Quad[t] = Convert.ToInt32(sr.ReadLine());
            Adsr.Master[t] = Convert.ToDouble(sr.ReadLine());
            Oktav[t] = Convert.ToDouble(sr.ReadLine());
            Delay[t] = Convert.ToDouble(sr.ReadLine());
            DelayMod[t] = Convert.ToDouble(sr.ReadLine());
            DelayEnv[t] = Convert.ToDouble(sr.ReadLine());
            DelayBack[t] = Convert.ToDouble(sr.ReadLine());
            HallZeit[t] = Convert.ToDouble(sr.ReadLine());

            HallAnteil[t] = Convert.ToDouble(sr.ReadLine());
            Limiter[t] = Convert.ToDouble(sr.ReadLine());
            Fuzz[t] = Convert.ToDouble(sr.ReadLine());
            Kompressor[t] = Convert.ToDouble(sr.ReadLine());
            Gate[t] = Convert.ToDouble(sr.ReadLine());
            Exciter[t] = Convert.ToDouble(sr.ReadLine());

            ExMod[t] = Convert.ToDouble(sr.ReadLine());
            Filter[t] = Convert.ToDouble(sr.ReadLine());
            FiMod[t] = Convert.ToDouble(sr.ReadLine());
            FiEnv[t] = Convert.ToDouble(sr.ReadLine());
            Auto[t] = Convert.ToDouble(sr.ReadLine());
            // Auto outside 0.01–2 is reset to 1, so 0 or 2.5 becomes 1 while 1.5 is kept.
            if (Auto[t] < 0.01) Auto[t] = 1;
            if (Auto[t] > 2) Auto[t] = 1;
            HallDelay[t] = Convert.ToDouble(sr.ReadLine());


            HallExcite[t] = Convert.ToDouble(sr.ReadLine());
            HallBass[t] = Convert.ToDouble(sr.ReadLine());
            HallFeed[t] = Convert.ToDouble(sr.ReadLine());
            Echo[t] = Convert.ToDouble(sr.ReadLine());
            EchoAnteil[t] = Convert.ToDouble(sr.ReadLine());

            Chor[t] = Convert.ToDouble(sr.ReadLine());
            Frei1[t] = Convert.ToDouble(sr.ReadLine());
            Frei2[t] = Convert.ToDouble(sr.ReadLine());
            Frei3[t] = Convert.ToDouble(sr.ReadLine());
            Frei4[t] = Convert.ToDouble(sr.ReadLine());


            PhaseAdd[t] = Convert.ToDouble(sr.ReadLine());
            Phaser1[t] = Convert.ToDouble(sr.ReadLine());
            Phaser2[t] = Convert.ToDouble(sr.ReadLine());
            Phaser3[t] = Convert.ToDouble(sr.ReadLine());
            Phaser4[t] = Convert.ToDouble(sr.ReadLine());
            Phaser5[t] = Convert.ToDouble(sr.ReadLine());
            PhaserMul[t] = Convert.ToDouble(sr.ReadLine());


            Tiefpass[t] = Convert.ToDouble(sr.ReadLine());
            TMod[t] = Convert.ToDouble(sr.ReadLine());
            TEnv[t] = Convert.ToDouble(sr.ReadLine());
            Hochpass[t] = Convert.ToDouble(sr.ReadLine());
            HMod[t] = Convert.ToDouble(sr.ReadLine());
            HEnv[t] = Convert.ToDouble(sr.ReadLine());

            WFrequenz[t] = Convert.ToDouble(sr.ReadLine());
            WTiefe[t] = Convert.ToDouble(sr.ReadLine());
            WPhase[t] = Convert.ToDouble(sr.ReadLine());
            WEnv[t] = Convert.ToDouble(sr.ReadLine());
            WRes[t] = Convert.ToDouble(sr.ReadLine());
            WOff[t] = Convert.ToDouble(sr.ReadLine());

            Morphing[t] = Convert.ToDouble(sr.ReadLine());
            Shift1[t] = Convert.ToDouble(sr.ReadLine());
            Shift2[t] = Convert.ToDouble(sr.ReadLine());

            Resonator[t] = Convert.ToDouble(sr.ReadLine());
            Vorlauf[t] = Convert.ToDouble(sr.ReadLine());

            Gain[t] = Convert.ToDouble(sr.ReadLine());
            Dampfung[t] = Convert.ToDouble(sr.ReadLine());
            Balance[t] = Convert.ToDouble(sr.ReadLine());
            PanF[t] = Convert.ToDouble(sr.ReadLine());
            PanT[t] = Convert.ToDouble(sr.ReadLine());

            DelayFreq[t] = Convert.ToDouble(sr.ReadLine());
            DelayWet[t] = Convert.ToDouble(sr.ReadLine());
            HochL[t] = Convert.ToDouble(sr.ReadLine());
            HochQ[t] = Convert.ToDouble(sr.ReadLine());
            HochModF[t] = Convert.ToDouble(sr.ReadLine());
            TiefL[t] = Convert.ToDouble(sr.ReadLine());
            TiefQ[t] = Convert.ToDouble(sr.ReadLine());
            TiefModF[t] = Convert.ToDouble(sr.ReadLine());
            BandL[t] = Convert.ToDouble(sr.ReadLine());
            BandR[t] = Convert.ToDouble(sr.ReadLine());
            BandQ[t] = Convert.ToDouble(sr.ReadLine());
            BandModF[t] = Convert.ToDouble(sr.ReadLine());
            BandMod[t] = Convert.ToDouble(sr.ReadLine());
            BandEnv[t] = Convert.ToDouble(sr.ReadLine());
            Resonator2[t] = Convert.ToDouble(sr.ReadLine());
            Resonator3[t] = Convert.ToDouble(sr.ReadLine());
            Resonator4[t] = Convert.ToDouble(sr.ReadLine());
            Resonator5[t] = Convert.ToDouble(sr.ReadLine());
            Resonator6[t] = Convert.ToDouble(sr.ReadLine());
            PitchAD[t] = Convert.ToDouble(sr.ReadLine());
            PitchPM[t] = Convert.ToDouble(sr.ReadLine());
            PitchDetune[t] = Convert.ToDouble(sr.ReadLine());
            Portamento[t] = Convert.ToDouble(sr.ReadLine());
            DynTiefR[t] = Convert.ToDouble(sr.ReadLine());
            DynTiefL[t] = Convert.ToDouble(sr.ReadLine());
            DynTiefQ[t] = Convert.ToDouble(sr.ReadLine());
            DynTiefFMod[t] = Convert.ToDouble(sr.ReadLine());
            DynTiefMod[t] = Convert.ToDouble(sr.ReadLine());
            DynTiefEnv[t] = Convert.ToDouble(sr.ReadLine());
            ExFilter[t] = Convert.ToDouble(sr.ReadLine());
            ExStufe1[t] = Convert.ToDouble(sr.ReadLine());
            ExStufe2[t] = Convert.ToDouble(sr.ReadLine());
            ExStufe3[t] = Convert.ToDouble(sr.ReadLine());
            ExWet[t] = Convert.ToDouble(sr.ReadLine());
            Vorfilter[t] = Convert.ToDouble(sr.ReadLine());
            VorfilterQuelle[t] = Convert.ToDouble(sr.ReadLine());
            VorfilterModQuelle[t] = Convert.ToDouble(sr.ReadLine());
            VorfilterModulation[t] = Convert.ToDouble(sr.ReadLine());
            VorfilterTyp[t] = Convert.ToDouble(sr.ReadLine());
            VorfilterEnv[t] = Convert.ToDouble(sr.ReadLine());
            VorfilterResonanz[t] = Convert.ToDouble(sr.ReadLine());
            VorfilterResMod[t] = Convert.ToDouble(sr.ReadLine());

            ChorDelay1[t] = Convert.ToDouble(sr.ReadLine());
            ChorDelay2[t] = Convert.ToDouble(sr.ReadLine());
            int b = 0;
            for (; b < 35; b++)
            {
                Reserve[t, b] = Convert.ToDouble(sr.ReadLine());
            }
            for (int i = 0; i <= 32; i++)
            {
                for (b = 0; b <= 20; b++)
                {
                    Alpha[t, i, b] = Convert.ToDouble(sr.ReadLine());
                }
                // CalAlpha runs after each row of 21 values is complete, once per row.
                CalAlpha(t, i);
            }
        }


        public static void LoadSound1(StreamReader sr, int t)
        {
            int a, b;
            try
            {

                SoundNummer[t] = Convert.ToInt32(sr.ReadLine());
                midi.SoundName[t] = sr.ReadLine();
                Soundname[t] = midi.SoundName[t];
                LFO1.Lade(sr, t);
                LFO2.Lade(sr, t);
                LFO3.Lade(sr, t);
                LFO1.CalLFO(t);
                LFO2.CalLFO(t);
                LFO3.CalLFO(t);

                for (a = 0; a <= 16; a++)
                {

                    Wellenform[t, a] = Convert.ToInt32(sr.ReadLine());
                    Relativ[t, a] = Convert.ToDouble(sr.ReadLine());

                    Vol[t, a] = Convert.ToDouble(sr.ReadLine());
                    FM[t, a] = Convert.ToDouble(sr.ReadLine());
                    AM[t, a] = Convert.ToDouble(sr.ReadLine());
                    Pan[t, a] = Convert.ToDouble(sr.ReadLine());
                    if (Pan[t, a] == 0) Pan[t, a] = 0.05;
                    SymMod[t, a] = Convert.ToDouble(sr.ReadLine());
                    FM1[t, a] = Convert.ToInt32(sr.ReadLine());
                    FM2[t, a] = Convert.ToInt32(sr.ReadLine());
                    Schwebung[t, a] = Convert.ToDouble(sr.ReadLine());
                    Pitch[t, a] = Convert.ToDouble(sr.ReadLine());
                    PM[t, a] = Convert.ToDouble(sr.ReadLine());
                    Adsr.ADSRTyp[t, a] = Convert.ToInt32(sr.ReadLine());
                    Adsr.Attack[t, a] = Convert.ToInt32(sr.ReadLine());
                    Adsr.Level[t, a] = Convert.ToInt32(sr.ReadLine());
                    Adsr.Decay[t, a] = Convert.ToInt32(sr.ReadLine());
                    Adsr.Sustain[t, a] = Convert.ToInt32(sr.ReadLine());
                    Adsr.Release[t, a] = Convert.ToInt32(sr.ReadLine());
                    Adsr.After[t, a] = Convert.ToInt32(sr.ReadLine());
                    Adsr.Hold[t, a] = Convert.ToInt32(sr.ReadLine());
                    // This layout stores Zeitfaktor where the newer one stores hatSym; the line
                    // count per operator is the same.
                    Adsr.Zeitfaktor[t, a] = Convert.ToInt32(sr.ReadLine());
                    for (b = 0; b <= 20; b++)
                    {
                        Adsr.Sym[t, b, a] = Convert.ToDouble(sr.ReadLine());
                    }
                    // Here Cal runs before CalSym, and Adsr.Track and SetValues are not set.
                    if (Vol[t, a] > 0)
                    {

                        Adsr.Vol[t, a] = Vol[t, a];
                        Adsr.Cal(t, a);
                        Adsr.CalSym(t, a);
                    }
                    FM3[t, a] = Convert.ToInt32(sr.ReadLine());
                    Tune[t, a] = Convert.ToDouble(sr.ReadLine());
                    for (b = 0; b <= 1; b++)
                    {
                        Platzhalter[t, a, b] = Convert.ToDouble(sr.ReadLine());
                    }


                }
            }
            catch { }
            // Operator 0 codes below 100 are cleared, so 42 becomes 0.
            if (Wellenform[t, 0] < 100) Wellenform[t, 0] = 0;
            // After the legacy effect block, some values are converted or overwritten. DelayEnv
            // becomes half the stored Delay, so 0.6 gives 0.3, and Delay is zeroed. Alpha entries
            // 5 and 7 and the five phaser values get fixed settings.
            LoadEffect1(sr, t);



            DelayEnv[t] = Delay[t] / 2;
            Delay[t] = 0;
            SetAlphaLevel(t, 5, 0.2);
            SetAlphaLevel(t, 7, 1);
            PhaseAdd[t] = 0;
            Phaser1[t] = 0.1;
            Phaser2[t] = 0.24;
            Phaser3[t] = 0.33;
            Phaser4[t] = 0.45;
            Phaser5[t] = 0.63;



            // Nine wave names close the legacy file and are stored in both WaveName and Wavefile.
            // Bank is not read in this layout, so it keeps its current value, with "Basis" used
            // when empty.
            for (b = 0; b <= 8; b++)
            {
                WaveName[t, b] = Wavefile[b, t] = sr.ReadLine();
                Wave.Wavefile[b, t] = Wavefile[b, t];
                if (Wavefile[b, t].Length > 0)
                {
                    Wave.Track = t;
                    // Same sample load as the newer format's 301 path, without the Bassgitarre
                    // fallback.
                    if (Wellenform[t, 1] == 301)
                    {
                        if (Bank[t, b] == "") Bank[t, b] = "Basis";
                        Wave.Bank[b, t] = Bank[t, b];
                        int punkt = WaveName[t, b].LastIndexOf('.');
                        if (punkt > 0) WaveName[t, b] = WaveName[t, b].Remove(punkt);
                        Wave.Wavefile[b, t] = WaveName[t, b];
                        Wave.GetSample(Wave.Bank[b, t], Wave.Wavefile[b, t]);
                        Wave.ShortFourieranalyse();
                        FSample[t] = Wave.Frequenz[t];
                        WaveSample[t] = 1;
                    }
                    // Loads and scales each non-empty slot, including slot 0, which the newer
                    // format's file loop skips.
                    if (Wellenform[t, 1] > 500 && Wellenform[t, 1] < 600)
                    {
                        Wave.Wavefile[b, t] = WaveName[t, b];
                        Wave.LoadWTB(t, WaveName[t, b]);
                        // Scales to a positive peak of 1: a peak of 0.25 gives factor 4, and an
                        // all-zero table stays unchanged.
                        float f = 0;
                        for (a = 0; a < 402; a++)
                        {
                            if (Wave.Wavetable[a] > f) f = Wave.Wavetable[a];
                        }
                        if (f == 0)
                        {
                            f = 1;
                        }
                        else
                        {
                            f = 1f / f;
                        }
                        for (a = 0; a < 402; a++)
                        {
                            Wavetable[t, b, a] = f * Wave.Wavetable[a];
                        }
                    }
                }
            }

        }
    }

}
