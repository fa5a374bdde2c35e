/*
 * Renders tones into sample buffers, writes them out as WAV files or as binary sample packs, and
 * reads those packs back into a track. It also builds one-period excitation waveforms and runs
 * them through a feedback delay loop. The remaining handlers open effect dialogs, toggle the loop
 * player, cycle the synthesis mode, and download MIDI files the embedded browser navigates to. All
 * of this works on shared window state, chiefly Track, Amplitude, TonDauer, Freq and the mono, pm
 * and spk buffers. Render paths override Amplitude and TonDauer before calling makeKlang and then
 * restore Amplitude from AmplitudenEinstellung.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Net; 
using System.Collections.Generic;

using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Resources;



namespace Synth
{	
    public partial class Window1 : Window
    {
        private void bTrack_MouseRightButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Right-click steps the track number down but stops at 1, so the label never shows
            // track 0.
            if (Track > 1)
            {
                Track--;
            }
            bTrack.Content = "Track " + Track.ToString();
        }

        

        private void bStTrack_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           
        }

        private void bSeqHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://keyboard-help.example/");
        }

        
        private void bMHard1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Hard();
        }

        private void bMFade1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Fade();
        }

        private void bMHard2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Hard();
        }

        private void bMFade2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Fade();
        }

      
        private void bExp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Export();
        }

        /// <summary>
        /// Renders a 440 Hz note with fixed settings and stores it as a mono WAV in the current
        /// track's Wave.Sample row; the user's amplitude is overridden only while rendering.
        /// </summary>
        private void Export()
        {
            String Name;
            Name = "";
            System.Windows.Forms.SaveFileDialog fileDlg = new System.Windows.Forms.SaveFileDialog();

            string Laufwerk;
            Laufwerk = Environment.GetFolderPath(Environment.SpecialFolder.Personal)+ @"\Keyboard\Waves\";
            fileDlg.InitialDirectory = Laufwerk;

            fileDlg.Filter = "Waves (*.wav) |*.wav";
           
            fileDlg.FileName = "Sample";
            
            // Cancel leaves every setting untouched because nothing has been overridden yet.
            if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            if (fileDlg.FileName.Length > 0)
            {
                // These assignments override global state that makeKlang reads; TonDauer and
                // Freq[1] keep the export values afterwards, and only Amplitude is restored below.
                TonDauer = 1500;
                Freq[1] = 440;
                Amplitude = 10000;
                makeKlang(Track, 440, 1500, 1);
                
                // Copies exactly 88200 samples of the rendered mono buffer, regardless of
                // TonDauer, so mono must hold at least that many values.
                for (int i = 0; i < 88200; i++)
                {
                    Wave.Sample[Track, i] = (int)mono[i];                   
                }
                // Amplitude is restored before saving, so a save failure still leaves the user's
                // level in place.
                Amplitude = AmplitudenEinstellung;
                Name = fileDlg.FileName;                
                Wave.SaveSample(Name, Track);
            }
        }


        /// <summary>
        /// Stereo counterpart of Export: renders 220 Hz and writes the left and right raw buffers
        /// as one stereo WAV.
        /// </summary>
        private void bExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            String Name;
            Name = "";
            System.Windows.Forms.SaveFileDialog fileDlg = new System.Windows.Forms.SaveFileDialog();

            string Laufwerk;
            Laufwerk = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Waves\";
            fileDlg.InitialDirectory = Laufwerk;

            fileDlg.Filter = "Waves (*.wav) |*.wav";

            fileDlg.FileName = "Sample";

            if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            if (fileDlg.FileName.Length > 0)
            {
                TonDauer = 2000;
                Freq[1] = 220;
                Amplitude = 10000;
               // Sample count derived from duration in milliseconds; for example, 2000 ms at 44100
               // samples per second gives 88200 samples copied per channel.
               int  Samples = (int)((TonDauer * SamplesSecond) / 1000);

                makeKlang(Track, 220, 1500, 1);
               
                for (int i = 0; i < Samples; i++)
                {
                    // ReRaw and LiRaw are filled by makeKlang; each value is truncated to int
                    // before WaveSaveStereo writes it.
                    Wave.re[i] = (int)ReRaw[i];
                    Wave.li[i] = (int)LiRaw[i];
                }
                Name = fileDlg.FileName;
                Wave.WaveSaveStereo(Name, Samples);
                Amplitude = AmplitudenEinstellung;

            }
        }

        
        
        
        
        
        /// <summary>
        /// Fills pm[0..L], inclusive (L+1 entries), with one period of the excitation shape
        /// selected by Wellenform[t, 1], scaled by Amplitude; Pan[t, 1] acts as the shape
        /// parameter. Codes not handled by any case leave pm unchanged from its previous contents.
        /// </summary>
        static void ExcitWelle(int t,int L)
           {
            int i, y, x;
            int amp = Amplitude;
               double deltaphi, z;
               int Y;
               float f;
               // Step through the 400-entry wavetable per output sample in case 406; d * L equals
               // SamplesSecond / 110, so one period of L samples covers that many table entries.
               double d = (double)SamplesSecond / 110 / L;
               switch (Wellenform[t, 1])
               {
                    // Noise burst: each entry is a uniform random integer in [-amp, amp).
                    case 401:
                        for (i = 0; i <= L; i++)
                        {
                            pm[i] = random.Next(-amp, amp);
                        }
                        break;

                    // Pulse pair: +Amplitude up to z*L/2, -Amplitude up to z*L, then silence to L;
                    // with z = 0.5 and L = 100 that is 0..25 high, 25..50 low, 50..100 zero.
                    // Boundary indices are written twice and the later loop wins.
                    case 402:
                        z=Pan[t,1];                                          
                              
                        // If z exceeds 1 these loops run past L, so pm must be sized for that or
                        // Pan kept within 0..1.
                        for (i = 0; i <= (int)(z * L / 2); i++)
                        {
                            pm[i] = Amplitude;
                        }

                        for (i = (int)(z * L / 2); i <= (int)(z * L); i++)
                        {
                            pm[i] = -Amplitude;
                        }

                        for (i = (int)(z * L); i <= L; i++)
                        {
                            pm[i] = 0;
                        }                        
                        break;

                    // Triangle: rises from -Amplitude to +Amplitude over y samples, then falls
                    // back over x samples; Pan 0.5 and L = 100 give y = x = 50.
                    case 403:
                        // Clamping writes back into Pan, so the stored setting is permanently
                        // capped at 0.95 once this shape is rendered; the cap keeps x from
                        // reaching zero in the falling slope.
                        if (Pan[t, 1] > 0.95)
                        {
                            Pan[t, 1] = 0.95;
                        }
                        y = (int)(L * Pan[t, 1]);
                        x = (int)(L * (1 - Pan[t, 1]));

                        for (i = 0; i <= y; i++)
                        {
                            pm[i] = Amplitude * ((2.0 * i) / y - 1);
                        }
                        for (i = y; i <=L; i++)
                        {
                            pm[i] = Amplitude * (1 - (2.0 * (i - y)) / x);
                        }

                        break;

                    // Split sine: a positive half-arc over y samples and a negative half-arc over
                    // L - y samples, so Pan shifts the zero crossing within the period.
                    case 404:
                        if (Pan[t, 1] > 0.95)
                        {
                            Pan[t, 1] = 0.95;
                        }
                        y = (int)(L * Pan[t, 1]);
                        x = (int)(L * (1 - Pan[t, 1]));
                       
                        // Phase step chosen so the argument reaches P2/2 after y samples.
                        deltaphi = P2 /y/2;
                        for (i = 0; i <= y; i++)
                        {
                            pm[i] = Amplitude * Math.Sin(deltaphi * i);
                        }

                        deltaphi = (P2 / (L-y)/2);
                        for (i = y; i <= L; i++)
                        {
                            pm[i] = -Amplitude * Math.Sin(deltaphi * (i - y));
                        }
                        break;

                    // Same split arcs as case 404 but mapped through 2*sin - 1, so both halves run
                    // from -Amplitude up to +Amplitude and back.
                    case 405:
                        if (Pan[t, 1] > 0.95)
                        {
                            Pan[t, 1] = 0.95;
                        }
                        y = (int)(L * Pan[t, 1]);
                        x = (int)(L * (1 - Pan[t, 1]));
                        
                        deltaphi = P2 / y / 2;
                        for (i = 0; i <= y; i++)
                        {
                            pm[i] = Amplitude * ((2.0*Math.Sin(deltaphi * i))-1);
                        }

                        deltaphi = (P2 / (L - y) / 2);
                        for (i = y; i <= L; i++)
                        {
                            pm[i] = Amplitude * ((2.0 * Math.Sin(deltaphi * (i - y))) - 1);
                        }
                        
                        break;

                   //waveldata
                    case 406:
                        // Linear interpolation between adjacent wavetable entries Y and Y+1 at
                        // fractional position d*i; with d = 1.5, i = 3 reads between entries 4 and
                        // 5 at weight 0.5.
                        for (i = 0; i <= L; i++)
                        {
                            Y = (int)(d * i);
                            

                            // Positions from 398 upward are silenced, so Y + 1 never goes past
                            // index 398.
                            if (Y < 398)
                            {
                                f = Wavetable[t, 1, Y + 1] - Wavetable[t, 1, Y];
                                pm[i] = Amplitude * (Wavetable[t, 1, Y] + f * (d * i - Y));
                            }

                            else
                            {
                                pm[i] = 0;
                            }
                        }
                        break;

                    case 407:
                        // One full period of P2 across L samples; z blends in third and fifth
                        // harmonics as multiplicative terms, z = 0 leaving a plain sine.
                        deltaphi =P2 /L;
                        z=Pan[t,1];

                        for (i = 0; i <= L; i++)
                        {
                            pm[i] = Amplitude * (Math.Sin(deltaphi * i) * (1 - z+z*Math.Sin(3* deltaphi * i))*(1 - z+z*Math.Sin(5* deltaphi * i)));
                        }
                        break;

                    // Nested phase modulation: the fifth harmonic modulates the third, which
                    // modulates the fundamental, with depth z = P2 * Pan / 2.
                    case 408:
                       deltaphi = P2 /L;
                       z = P2 * Pan[t, 1]/2;

                       for (i = 0; i <= L; i++)
                       {
                           pm[i] = Amplitude * Math.Sin(deltaphi * i+z*Math.Sin(3*deltaphi * i+z*Math.Sin(5*deltaphi * i)));
                       }
                       break;
                }
            }

        /// <summary>
        /// Builds one second of a plucked tone for note slot n into samples[n, …] by looping a
        /// one-period buffer pm through a recursive smoothing filter. Along the way it stores up to
        /// 21 snapshots of the period in PmWelle. Any exception is swallowed, so a failure leaves a
        /// partly filled row with no report.
        /// </summary>
        static void KarplusView(int t,int n)
        {
            try
            {
                int i, y;
                int L = SamplesSecond;
                double r = 0.85;
                double Drive = 0.95;

                int f = (int)Freq[1];

                double faktor = Alphafaktor / L;
                int amp = Amplitude;
                int Tripel = L / 21;


                // Period length in samples; for instance 44100 samples per second at 440 Hz gives
                // i = 100, and f = 441 passes through the loop.
                i = (int)(SamplesSecond / Freq[n]);
                f = L / i;
            

                // f is zero only when the period exceeds one second (i > L), in which case nothing
                // is rendered.
                if (f == 0)
                {
                    return;
                }


                int inc = i / 4;
                double z;
                double g = 1;

                // Longer periods (lower notes) get a larger Vol and so more damping below; i = 200
                // gives exactly 1.
                double Vol = Math.Sqrt(i / 200.0);
                int
                j = 0;

                // Exposes the current period length to other code through shared state.
                WellenLange = i;

                //Exciter           
                ExcitWelle(t,i);
                // Snapshot 0 is the raw excitation; periods of 2000 samples or more are not
                // recorded.
                if (i < 2000)
                {
                    for (y = 0; y < i; y++)
                    {
                        PmWelle[0, y] = pm[y];
                    }
                }

                // Per-step gain slightly above or below 1 depending on Gain[t]; Gain 5 gives 1.05
                // and makes each pass grow rather than decay.
                g = 1 + (0.01 * Gain[t]);

                // Pre-runs the filter Vorlauf[t] + 1 times without output to soften the excitation
                // before recording starts.
                for (y = 0; y <= Vorlauf[t]; y++)
                {
                    // Closing the loop: the first entry is pulled from the last one, so the buffer
                    // behaves as a circular delay line.
                    pm[0] = pm[i] + Drive * (pm[i] - pm[0]);
                    for (int j1 = 1; j1 <= i; j1++)
                    {
                        pm[j1] = pm[j1 - 1] + r * (pm[j1] - pm[j1 - 1]);
                    }
                }
                 j = 1;
                 int EinTausendstl = f / 20;


                for (int j2 = 0; j2 < f; j2++)
                {
                    // Filter strength follows the envelope table Adsr.sym, indexed by elapsed
                    // samples times Alphafaktor / L.
                    Drive = Adsr.sym[t, 1, (int)(faktor * (j2 * i))];
                    z = 1 - Drive;
                    z = z * Vol;
                    // Capping z keeps Drive at 0.01 or above so the filter never fully freezes the
                    // buffer.
                    if (z > 0.99)
                    {
                        z = 0.99;
                    }
                    Drive = 1 - z;

                    pm[0] = pm[i] + Drive * (pm[i] - pm[0]);

                    for (int i2 = 1; i2 <= i; i2++)
                    {
                        pm[i2] = g * (pm[i2 - 1] + Drive * (pm[i2] - pm[i2 - 1]));
                        // Period j2 is written at offsets j2*i + 1 … j2*i + i, so samples needs
                        // room for about f*i + i entries in row n.
                        samples[n, j2 * i + i2] = (int)pm[i2];
                    }

              
                    // A snapshot is taken roughly every L/21 samples; j stops at 20, so the last
                    // slot is overwritten by later periods.
                    if ((j2 * i) > j * Tripel)
                    {
                        if (i < 2000)
                        {
                            for (y = 0; y <= i; y++)
                            {
                                PmWelle[j, y] = pm[y];
                            }
                        }
                        
                        if (j < 20)
                        {
                            j++;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks for pack metadata and, if confirmed, writes both a package via SamplePKG and a
        /// four-note mono .spk pack under the Mono folder.
        /// </summary>
        void SaveStereo()
        {
            SaveSPK dlg = new SaveSPK();
            dlg.Visibility = Visibility.Visible;
            dlg.GMNr = midi.TrackSound[Track];
            dlg.SoundName = txPreset.Text;
            dlg.Copyright = Copyright;
            
            dlg.ShowDialog();
            if (dlg.OK == 1)
            {
                TonDauer = 2000;
                Amplitude = 18000;
                SamplePKG objSPK = new SamplePKG();                
                SPKName = dlg.SoundName;
                // Name fallback order: dialog entry, then the preset text, then a fixed default.
                if (SPKName.Length == 0)
                {
                    SPKName = txPreset.Text;
                }
                if (SPKName.Length == 0)
                {
                    SPKName = "Demo";
                }

                objSPK.GMNr = dlg.GMNr;
                objSPK.Name = SPKName;
                objSPK.Copyright = dlg.Copyright;
                objSPK.Filename = SPKName;

                objSPK.makeSPK();
                // The folder must exist before makeMonoPack opens its file; CreateDirectory does
                // nothing when it already exists.
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Mono");
                makeMonoPack(SPKName, dlg.GMNr, dlg.Copyright);
                Amplitude = AmplitudenEinstellung;
            }
            // Runs whether or not the dialog was confirmed, resetting the pack name to the preset
            // text.
            SPKName = txPreset.Text;
        }

        private void bExpSpk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears FM, AM, beat, symmetry and delay modulation for the track for good, not just
            // for the export, before saving.
            for (int i = 0; i <= 16; i++)
            {
                FM[Track, i] = 0;
                AM[Track, i] = 0;
                Schwebung[Track, i] = 0;
                SymMod[Track, i] = 0;
            }
            DelayMod[Track] = 0;
            SaveStereo();
        }

        /// <summary>
        /// Renders the current track at four octave-spaced pitches, trims each to a silent tail,
        /// and writes them in .spk layout. AM, FM, Schwebung and DelayMod are saved first and
        /// restored afterwards so the user's sound is left as it was. Unlike those, SymMod is not
        /// touched here.
        /// </summary>
        void makeMonoPack(string Name, int GMNr, string Copy)
        {
            int Y, y;
            // Local array that shadows the window's Freq for the four rendered pitches; these same
            // values are written into the file header.
            double[] Freq = new double[17];
            double[] merkAM = new double[17];
            double[] merkFM = new double[17];
            double[] merkSchwebung = new double[17];
            double merkDelayMod;
         
            // Four rows of 88201 shorts each; only the first 88200 of each are filled and written.
            short[,] Noten = new short[4,88201];

            // Modulation ausmachen
            for (y = 0; y <= 16; y++)
            {
                merkAM[y] = AM[Track, y];
                merkFM[y] = FM[Track, y];
                merkSchwebung[y] = Schwebung[Track, y];
                AM[Track, y] = 0;
                FM[Track, y] = 0;
                Schwebung[Track, y] = 0;
            }

            merkDelayMod = DelayMod[Track];
            DelayMod[Track] = 0;

            Freq[0] = 130.8130;
            Freq[1] = 261.6260;      
            Freq[2] = 523.2510;
            Freq[3] = 1046.502;
          
            Amplitude = 24000;
            TonDauer = 1500;

            for (Y = 0; Y < 4; Y++)
            {
                // Loop points are cleared for rendered sounds; when the track holds a loaded pack
                // (code 801) they are kept.
                if (Wellenform[Track, 1] != 801)
                {
                    LoopAnfang[Track, Y] = 0;
                    LoopEnde[Track, Y] = 0;
                }
                 Klang.makeKlang(Track, Freq[Y], TonDauer, 1);
                 for (int i = 0; i < 88200; i++)
                 {
                     // The cast to short drops values outside ±32767 rather than clamping them, so
                     // Amplitude 24000 is meant to stay inside that range.
                     Noten[Y, i] = (short)mono[i];
                 }
            }

            short[] Pegel=new short [88200];


            for (Y = 0; Y < 4; Y++)
            {
                int cut = 88199;
                short e, f = 0;
                int i, i1;
                
                // Splits each note into 50 blocks of 1764 samples, records each block's positive
                // peak in Pegel and the note's overall peak in f.
                for (i1 = 0; i1 < 50; i1++)
                {
                    e = 0;
                    for (i = 0; i < (88200 / 50); i++)
                    {
                        if (Noten[Y, i1 * (88200 / 50) + i] > e)
                        {
                            e = Noten[Y, i1 * (88200 / 50) + i];
                        }
                    }

                    if (e > f)
                    {
                        f = e;
                    }
                    Pegel[i1] = e;
                }
               
                // From block 10 on, the first block whose peak falls below 0.1 % of the note's
                // peak sets the cut point half a block past its start. For example, block 12 gives
                // cut = 12*1764 + 882 = 22050.
                for (i1 = 10; i1 < 50; i1++)
                {
                    if (Pegel[i1] < f*0.001)
                    {
                        cut = ((i1 * (88200 / 50))+(88200/100));
                        break;
                    }
                }

                // Linear fade over the 2000 samples before cut, then zeros to the end; if no quiet
                // block is found, cut stays at the last sample.
                int fadeStart = cut - 2000;
                for (i = fadeStart; i <= cut; i++)
                {
                    Noten[Y,i] = (short)((1 - (float)(i - fadeStart) / 2000) * (Noten[Y,i]));
                }
                for (i = cut; i < 88200; i++)
                {
                    Noten[Y,i] = 0;
                }
            }
            
            Amplitude = AmplitudenEinstellung;

            for (y = 0; y <= 16; y++)
            {
                AM[Track, y] = merkAM[y];
                FM[Track, y] = merkFM[y];
                Schwebung[Track, y] = merkSchwebung[y];                
            }

            DelayMod[Track] = merkDelayMod;
            
            // The file goes into the Mono folder under the pack name with an .spk extension,
            // replacing any existing file.
            string a = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Mono\" + @"\" + Name + ".spk";

            var stream = new FileStream(a, FileMode.Create, FileAccess.Write);
            var writer = new BinaryWriter(stream);

            // Header: format tag 10, GM program number, and note count; LoadPatPack rejects any
            // tag other than 10.
            int vSPKFormat = 10;
            writer.Write(vSPKFormat);

            writer.Write(GMNr);
            int vsize = 4;
            writer.Write(vsize);
            
            for (Y = 0; Y < vsize; Y++)
            {
               
                writer.Write(Freq[Y]);
                // The literal 0 is an int, so each loop point takes four bytes, matching the
                // ReadInt32 calls in LoadPatPack.
                writer.Write(0);        //Loopanfang
                writer.Write(0);        //Loopende
                
            }
            for (Y = 0; Y < vsize; Y++)
            {
                for (int i = 0; i < 88200; i++)
                {
                    writer.Write(Noten[Y,i]);
                }
            }
            string S;
            S = Copy + "                    ";
            S = S.Substring(0, 20);
            writer.Write(S.ToCharArray());
            writer.Close();
        }

        /// <summary>
        /// Writes the track's loaded pack back out in the same layout as makeMonoPack, taking
        /// pitches, loop points and samples from FSam, LoopAnfang, LoopEnde and spk instead of
        /// rendering them.
        /// </summary>
        void SaveSamplePack(string Filename,int GMNr, string Name, string Copy)
        {
            int Y;
            string a = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Mono\" + @"\" + Filename + ".spk";

            var stream = new FileStream(a, FileMode.Create, FileAccess.Write);
            var writer = new BinaryWriter(stream);

            int vSPKFormat = 10;
            writer.Write(vSPKFormat);
            writer.Write(GMNr);

            int vsize = 4;
            writer.Write(vsize);

            for (Y = 0; Y < vsize; Y++)
            {

                writer.Write(FSam[Track, Y]);
                writer.Write(LoopAnfang[Track, Y]);        //Loopanfang
                writer.Write(LoopEnde[Track, Y]);        //Loopende

            }

            for (Y = 0; Y < vsize; Y++)
            {
                for (int i = 0; i < 88200; i++)
                {
                    writer.Write(spk[Track,Y,i]);
                }
            }
            string S;
            S = Copy + "                    ";
            S = S.Substring(0, 20);
            writer.Write(S.ToCharArray());
            writer.Close();
        }

        static void SpeichereSPK()
        {
            SamplePKG objSPK = new SamplePKG();
            objSPK.makeSPK();

        }

        private void sliderExciter_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowExciter();
        }

        private void ShowExciter()
        {
            ExciterDlg Dlg = new ExciterDlg();
            Dlg.Visibility = Visibility.Visible;
            Dlg.Show();
        }


        /// <summary>
        /// On first use of a track's pre-filter, seeds type, source, modulation source, modulation
        /// and envelope with defaults before the non-modal dialog opens.
        /// </summary>
        private void ZeigFilter()
        {
            FilterDlg Dlg = new FilterDlg();
            Dlg.Visibility = Visibility.Visible;
            if ((int)VorfilterTyp[Track] == 0)
            {
                VorfilterTyp[Track] = 1;
                VorfilterQuelle[Track] = 16;
                VorfilterModQuelle[Track] = 3;
                VorfilterModulation[Track] = 0;
                VorfilterEnv[Track] = 1;
                SetAlphaLevel(Track, 16, 1);
            }

           Dlg.Show();
        }

        private void sliderFilter_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ZeigFilter();
        }

        /// <summary>
        /// Reads a Mono-folder .spk pack into track slots FSam, LoopAnfang, LoopEnde and spk, marks
        /// the track's waveform as 801, and loads sample 1 into mono. It returns WName on success,
        /// an empty string on any exception, and "Formatfehler" for a wrong format tag.
        /// </summary>
        static  string LoadPatPack(int Track, string BankName, string WName)
        {           
            int i;               
            try
            {
                // Bank and wave name are recorded before the file is opened, so they stay set even
                // when loading fails.
                Bank[Track,1] = BankName;
                WaveName[Track,1] = WName;

                // Read
                int y;
                string a = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Mono\" + WName + ".spk";

                var stream = new FileStream(a, FileMode.Open, FileAccess.Read);
                var reader = new BinaryReader(stream);

                int vSPKFormat = 0;
                vSPKFormat = reader.ReadInt32();
                if (vSPKFormat != 10)
                {
                    return "Formatfehler";
                }

                // Clears all 17 slots so entries beyond this pack's count do not keep values from
                // a previous pack.
                for (y = 0; y <= 16; y++)
                {
                    FSam[Track, y] = 0;
                    LoopAnfang[Track, y] = 0;
                    LoopEnde[Track, y] = 0;                    
                }
                Wellenform[Track, 1] = 801;
                Wellenform[Track, 0] = 0;
                // Skips the GM program number stored in the header.
                reader.ReadInt32();
                NumSam[Track] = reader.ReadInt32();
                // At most 16 notes are read; a larger count in the file leaves the rest of the
                // data unread.
                if (NumSam[Track] > 16)
                {
                    NumSam[Track] = 16;
                }
                for (y = 0; y < NumSam[Track]; y++)
                {
                    FSam[Track, y] = reader.ReadDouble();
                    LoopAnfang[Track, y] = reader.ReadInt32();
                    LoopEnde[Track, y] = reader.ReadInt32();
                }
                for (y = 0; y < NumSam[Track]; y++)
                {
                    for (i = 0; i < 88200; i++)
                    {
                        spk[Track, y, i] = reader.ReadInt16();
                    }
                }
                try
                {
                   string q = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(20));
                    int i3 = q.IndexOf(' ');
                   if (i3 >= 0)
                   {
                       SoundCopyright[Track] = q.Substring(0, i3);
                       Info = "Sound Copyright : " + SoundCopyright[Track];
                   }
                }
                catch
                {
                }
                
                reader.Close();
            }
            catch
            {
                WName = "";
                return WName;
            }

            // Always copies note slot 1, the second stored note, into mono.
            for (i = 0; i < 88200; i++)
            {
                mono[i] = spk[Track,1,i];               
            }
            return WName;
        }

        /// <summary>
        /// Lets the user pick an .spk file, resets the track to a sustained tone, and loads the
        /// pack into it by base name. Errors in any step are swallowed.
        /// </summary>
        public void LadePatPack()
        {
            try
            {
                string ss;
                string s = "";


                System.Windows.Forms.OpenFileDialog fileDlg = new System.Windows.Forms.OpenFileDialog();

                string Laufwerk;
                Laufwerk = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Mono\";

                fileDlg.Filter = "Pat (*.spk)|*.spk";
                fileDlg.Title = "Pat File laden";
                fileDlg.InitialDirectory = Laufwerk;
                int Punkt = 0;
                ss = "";
                if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
                if (fileDlg.FileName.Length > 0)
                {
                    ss = fileDlg.SafeFileName;
                    Punkt = ss.LastIndexOf('.');
                    // Remove(Punkt, 4) drops the ".spk" extension. If the name has no dot past its
                    // second character, s stays empty.
                    if (Punkt > 1)
                    {
                        s = ss.Remove(Punkt, 4);
                    }

                    // Reset happens before loading, so a failed load still leaves the track
                    // cleared.
                    ResetTrack(Track);
                    Adsr.SetDauerton(Track);
                }
                // Also runs with an empty name when the dialog returns no file; Soundname then
                // receives whatever LoadPatPack returns.
                Soundname[Track] = LoadPatPack( Track,"Mono", s);

            }
            catch
            {
            }

        }

        private void bExpSpk_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LadePatPack();
            SetzeEinstellungen(1);
        }

      
        /// <summary>
        /// After confirmation, clears the MIDI content of the current track when it is marked free,
        /// otherwise the MIDI input track, and sets the input start state to 2.
        /// </summary>
        private void bStTrack_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ResetDlg Dlg = new ResetDlg();
            Dlg.Visibility = Visibility.Visible;
            Dlg.ShowDialog();
            if (Dlg.OK==1)
            {
                if (midi.Frei[Track] == 1)
                {
                    midi.ResetMidiTrackContent(Track);
                }
                else
                {
                    midi.ResetMidiTrackContent(midi.InpTrack);
                }
                midi.MidiInStarte=2;
            }
            stop++;
        }

     
        private void bOktave_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CopyTrack();
        }

        /// <summary>
        /// Toggles the loop player from its ON flag, keeping the button label in step with the new
        /// state.
        /// </summary>
        private void bLoop_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Loop.ON == 0)
            {
                bLoop.Content = "Loop Stop";
                bLoop.UpdateLayout();
                Loop.Start();
            }
            else
            {
                bLoop.Content = "Loop";
                bLoop.UpdateLayout();
                Loop.Stop();
            }
        }

        private void bLoop_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bLoop.Content = "Loop";
            bLoop.UpdateLayout();
           
            Loop.Stop();
        }

        /// <summary>
        /// Opens the loop window and sets the label to the stop text without calling Start.
        /// </summary>
        private void bLoop_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           
            Loop.Show();
            bLoop.Content = "Loop Stop";
            bLoop.UpdateLayout();
        }
        
        private void bLoop_Click(object sender, RoutedEventArgs e)
        {
            if (Loop.ON == 0)
            {
                bLoop.Content = "Loop Stop";
                bLoop.UpdateLayout();
                Loop.Start();
            }
            else
            {
                bLoop.Content = "Loop";
                bLoop.UpdateLayout();
                Loop.Stop();
            }
        }

       
        private void btFilter_Click(object sender, RoutedEventArgs e)
        {
            ZeigFilter();
        }

        private void btExciter_Click(object sender, RoutedEventArgs e)
        {
            ShowExciter();
        }

        private void btHall_Click(object sender, RoutedEventArgs e)
        {
            ZeigHall();
        }

        private void ZeigHall()
        {
            HallDlg Dialog = new HallDlg();
            Dialog.Visibility = Visibility.Visible;
            Dialog.Show();

        }

        private void btPhaser_Click(object sender, RoutedEventArgs e)
        {
            PhaserDlg Dialog = new PhaserDlg();
            Dialog.Visibility = Visibility.Visible;
            Dialog.Show();
        }

        private void btReson_Click(object sender, RoutedEventArgs e)
        {
            ResonDlg Dialog = new ResonDlg();
            Dialog.Visibility = Visibility.Visible;
            Dialog.Show();
        }

        private void btDelay_Click(object sender, RoutedEventArgs e)
        {
            DelayDlg Dialog = new DelayDlg();
            Dialog.Visibility = Visibility.Visible;
            Dialog.Show();
        }
        private void sliderBalance_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Balance[Track] = sliderBalance.Value;
        }

        private void btStereo_Click(object sender, RoutedEventArgs e)
        {
            StereoDlg Dialog = new StereoDlg();
            Dialog.Visibility = Visibility.Visible;
            Dialog.Show();
        }

        private void bSound_Click(object sender, RoutedEventArgs e)
        {
            SelectSound();
        }

        /// <summary>
        /// Only whole numbers from 30 to 300 take effect; incomplete or non-numeric text raises a
        /// FormatException, which is ignored so typing can continue.
        /// </summary>
        private void txTempo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int t = Convert.ToInt32(txTempo.Text);
                if (t >= 30 && t <= 300)
                {
                    midi.Tempo = Tempo = t;
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Cycles the synthesis mode held in Wellenform[Track, 0]: any value outside 100..200
        /// (including 0, Add) becomes 101, then 103, then 102, then back to 0. Each step sets
        /// Freq[1] to 1000 and re-runs AutoGain and SetzeEinstellungen.
        /// </summary>
        private void bSynthese_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wellenform[Track, 0] < 100 || Wellenform[Track, 0] > 200)
            {
                Wellenform[Track, 0] = 101;
                bSynthese.Content = "FM Parallel";
                bSynthese.BorderBrush = System.Windows.Media.Brushes.Red;
                SetzeEinstellungen(Oberton);
                Freq[1] = 1000;
                AutoGain();
                return;
            }

            if (Wellenform[Track, 0] == 101)
            {
                Wellenform[Track, 0] = 103;
                bSynthese.Content = "FM Kaskade";
                bSynthese.BorderBrush = System.Windows.Media.Brushes.Red;
                SetzeEinstellungen(Oberton);
                Freq[1] = 1000;
                AutoGain();
                return;
            }
            if (Wellenform[Track, 0] == 103)
            {
                Wellenform[Track, 0] = 102;
                bSynthese.Content = "Ring Synth";
                bSynthese.BorderBrush = System.Windows.Media.Brushes.Green;
                SetzeEinstellungen(Oberton);
                Freq[1] = 1000;
                AutoGain();
                return;
            }

            if (Wellenform[Track, 0] == 102)
            {
                Wellenform[Track, 0] = 0;
                bSynthese.Content = "Add Synth";
                bSynthese.BorderBrush = System.Windows.Media.Brushes.Blue;
                Freq[1] = 1000;
                AutoGain();
                SetzeEinstellungen(Oberton);
                return;
            }

            // Reached only for codes 100..200 other than 101, 102 and 103; resets all 16 partial
            // waveforms to 1 as well as the mode.
            for (int i = 1; i <= 16; i++)
            {
                Wellenform[Track, i] = 1;
            }
            
            Wellenform[Track, 0] = 0;
            bSynthese.Content = "Add Synth";
            bSynthese.BorderBrush = System.Windows.Media.Brushes.Blue;            
            Freq[1] = 1000;
            ResetRelativ(Track);
            AutoGain();
            SetzeEinstellungen(Oberton);
        }

        /// <summary>
        /// Copies the title to the MIDI sound name, the info line, the preset box and the track's
        /// sound name, so all four stay in step.
        /// </summary>
        private void txTitel_TextChanged(object sender, TextChangedEventArgs e)
        {
            midi.SoundName[Track] = txTitel.Text;
            Info = txTitel.Text;
            txPreset.Text = txTitel.Text;
            txPreset.UpdateLayout();
            Soundname[Track]= txTitel.Text;
        }

        private void bSeqSave_Click(object sender, RoutedEventArgs e)
        {
            midi.SaveMidiDlg();
        }
       
        // Browser 
        private void StarteSuche()
        {
            string Eingabe = "free midi files";
           string Suche = "http://google.com/search?q=" + Eingabe;
          
        }

        /// <summary>
        /// When the browser heads for a URI ending in .mid, strips everything up to the last '/',
        /// '\' or '=' to get a file name. It then downloads the file and plays it instead of
        /// navigating.
        /// </summary>
        private void Browser1_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {         
            Ziel = e.Uri.ToString();
            Quelle = e.Uri;
       
            int i = Ziel.Length;
            string s = Ziel.Substring(i-4);
            int i1 = -1;
            int i2 = -1;
            int i3 = -1;
            string s1 = Ziel;
            if (s == ".mid")
            {
                // Repeats until no separator remains, so a URI ending in /files/song.mid leaves
                // "song.mid".
                do
                {
                   i1 = -1;
                   i1 = s1.IndexOf("/");
                   if (i1 >= 0)
                   {
                       s1 = s1.Substring(i1 + 1);
                   }
                   i2 = -1;
                   i2 = s1.IndexOf("\\");
                   if (i2 >= 0)
                   {
                       s1 = s1.Substring(i2 + 1);
                   }
                   i3 = -1;
                   i3 = s1.IndexOf("=");
                   if(i3>=0)
                   {
                       s1 = s1.Substring(i3 + 1);
                   }                
                }while(i1 >= 0 || i2 >= 0 || i3 >= 0);
           
                Midiname =s1;
                i1 = Midiname.IndexOf("=");
                if (i1 > 0)
                {
                    Midiname = Midiname.Substring(i1);
                }
                StopMelody();
                // Navigation is cancelled only after a successful download; otherwise the browser
                // proceeds normally.
                if (DownMidi() == 1)
                {
                    RunAll = 0;
                    Running = 0;
                    LoadMidifile(Midiname);
                    Song = midi.MidiFileName;
                    StartMelody();
                    e.Cancel = true;
                }
            }
            stop++;
        }

        /// <summary>
        /// Saves the URI in Ziel to the Midi folder under Homepath, setting OK and returning 1 on
        /// success or 0 on any exception.
        /// </summary>
        private int DownMidi()
        {
            string ZielName = Homepath + @"Midi\" + Midiname;
            try
            {
                System.Net.WebClient downloader = new System.Net.WebClient();
                downloader.DownloadFile(Ziel, ZielName);
                OK = 1;
                downloader.Dispose();
                return 1;
            }
            catch (Exception)
            {
                stop++;
                OK = 0;
                return 0;
            }          
        }    

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btVor_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Halves the octave factor until it reaches 0.25, then wraps to 2, giving the cycle 2, 1,
        /// 0.5, 0.25, 2.
        /// </summary>
        private void bOktave_Click(object sender, RoutedEventArgs e)
        {
            if (Oktav[Track] > 0.25)
            {
                Oktav[Track] = Oktav[Track] / 2;
            }
            else
            {
                Oktav[Track] = 2;
            }
            SetzeEinstellungen(Oberton);
        }
    }

    
}
