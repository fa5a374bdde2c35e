/*
 * Renders, stores and reloads sample packs of up to eight stereo tones, each with 88200 16-bit
 * samples per channel, its frequency, and separate right and left loop points. makeSPK fills the
 * slots one at a time from Window1.makeKlang's output in Window1.ReRaw and LiRaw, and runs
 * SuchLoop on each slot. It saves the pack into the SP1, SP2, SPK and SPM folders as the pack
 * grows to 1, 2, 6 and 8 slots. NumSam is the shared count of valid slots: SaveSamplePack writes
 * only that many, and LoadSamplePack sets it from the file. SelectSamplePack asks the user for a
 * .spk file and passes its name to LoadSamplePack, which reads the layout SaveSamplePack writes.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace Synth
{
    public class SamplePKG
    {
        private int NumSam;
        /// <summary>
        /// Slot-major storage: the first index is the slot (0 to 7) and the second is the sample (0
        /// to 88199). rechts and links hold the two channels.
        /// </summary>
        private short[,] rechts= new short[8, 88200];
        private short[,] links= new short[8, 88200];
        public int GMNr;

        /// <summary>
        /// Frequency of each slot in Hz, written to the file as a truncated int.
        /// </summary>
        private double[] FSam = new double[8];
        /// <summary>
        /// Loop points are sample indices into the matching slot and channel, found by SuchLoop or
        /// read from a file.
        /// </summary>
        private uint[] RechtsLoopStart= new uint[8];
        private uint[] RechtsLoopEnd= new uint[8];
        private uint[] LinksLoopStart= new uint[8];
        private uint[] LinksLoopEnd = new uint[8];

        public String Name = "";
        /// <summary>
        /// Written to the file when nothing else is set. LoadSamplePack overwrites it for version 4
        /// files.
        /// </summary>
        public String Copyright = "MusikLabor";

        public String Filename = "Test";

        public SamplePKG() 
        {
            NumSam = 1; //das Original

        }

        /// <summary>
        /// Fills slots 0 to 7 with tones at 440, 220, 55, 110, 880, 1760, 330 and 660 Hz, in that
        /// order.
        /// </summary>
        public void makeSPK()
        {
            Window1.Freq[1] = 440.0;
            FSam[0] = 440.0;
            Window1.makeKlang(Window1.Track, FSam[0], 2000.0, 1.0);
            // Copies all 88200 samples of each channel into slot 0, casting each one to short.
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[0, i] = (short)Window1.ReRaw[i];
                links[0, i] = (short)Window1.LiRaw[i];
            }

            SuchLoop(440, 40000, 0);

            // Slots are counted from 0, so NumSam 1 saves only slot 0. Each later save also
            // includes every earlier slot.
            NumSam = 1;
            SaveSamplePack("SP1", Filename);

            Window1.Freq[1] = 220.0;
            FSam[1] = 220.0;
            Window1.makeKlang(Window1.Track, FSam[1], 2000.0, 1.0);
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[1, i] = (short)Window1.ReRaw[i];
                links[1, i] = (short)Window1.LiRaw[i];
            }

            SuchLoop(220, 40000, 1);

            NumSam = 2;
            SaveSamplePack("SP2", Filename);

            Window1.Freq[1] = 55.0;
            FSam[2] = 55.0;
            Window1.makeKlang(Window1.Track, FSam[2], 2000.0, 1.0);
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[2, i] = (short)Window1.ReRaw[i];
                links[2, i] = (short)Window1.LiRaw[i];
            }
            SuchLoop(55, 40000, 2);

            Window1.Freq[1] = 110.0;
            FSam[3] = 110.0;
            Window1.makeKlang(Window1.Track, FSam[3], 2000.0, 1.0);
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[3, i] = (short)Window1.ReRaw[i];
                links[3, i] = (short)Window1.LiRaw[i];
            }
            SuchLoop(FSam[3], 40000, 3);

            Window1.Freq[1] = 880.0;
            FSam[4] = 880.0;
            Window1.makeKlang(Window1.Track, FSam[4], 2000.0, 1.0);
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[4, i] = (short)Window1.ReRaw[i];
                links[4, i] = (short)Window1.LiRaw[i];
            }
            SuchLoop(FSam[4], 40000, 4);

            Window1.Freq[1] = 1760.0;
            FSam[5] = 1760.0;
            Window1.makeKlang(Window1.Track, FSam[5], 2000.0, 1.0);
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[5, i] = (short)Window1.ReRaw[i];
                links[5, i] = (short)Window1.LiRaw[i];
            }
            SuchLoop(FSam[5], 40000, 5);

            // Slots 2 to 5 are filled with no save in between, so SPK receives six slots at once.
            NumSam = 6;
            SaveSamplePack("SPK", Filename);

            Window1.Freq[1] = 330.0;
            FSam[6] = 330.0;
            Window1.makeKlang(Window1.Track, FSam[6], 2000.0, 1.0);
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[6, i] = (short)Window1.ReRaw[i];
                links[6, i] = (short)Window1.LiRaw[i];
            }
            SuchLoop(FSam[6], 40000, 6);

            Window1.Freq[1] = 660.0;
            FSam[7] = 660.0;
            Window1.makeKlang(Window1.Track, FSam[7], 2000.0, 1.0);
            for (int i = 0; i < 88200; i += 1)
            {
                rechts[7, i] = (short)Window1.ReRaw[i];
                links[7, i] = (short)Window1.LiRaw[i];
            }
            SuchLoop(FSam[7], 40000, 7);

            NumSam = 8;
            SaveSamplePack("SPM", Filename);
        }

        /// <summary>
        /// For each channel of slot n, picks a loop start near Startposition where the sample is
        /// closest to 0, then a loop end about one period later, also nearest to 0.
        /// </summary>
        void SuchLoop(double Frequenz, int Startposition, int n)
        {
            int i, imin;
            // Period in samples at 44100 Hz, truncated: 440 Hz gives 100 and 55 Hz gives 801.
            int periodenlaenge = (int)(44100.0 / Frequenz);
            int minimum;

            imin = Startposition;
            minimum = System.Math.Abs(rechts[n,Startposition]);
            // Scans from Startposition to Startposition + 1.2 periods, and with <= the last of
            // several equal minima wins. For 440 Hz from 40000, the scan covers 40000 to 40120.
            for (int k = Startposition; k <= Startposition + 1.2 * periodenlaenge; k++)
            {
                if (System.Math.Abs(rechts[n,k]) <= minimum)
                {
                    minimum = System.Math.Abs(rechts[n,k]);
                    imin = k;
                }
            }
            RechtsLoopStart[n] = (uint)imin;

            //Loop-Ende
            // letztes Nulldurchgehen in der 2. Periode
            i = imin + 10;
            // The reference minimum is taken from start + 10, which lies before the window unless
            // the period is 12 samples or shorter. If no sample in the window is at least that
            // close to 0, imin stays at the loop start and the end equals the start.
            minimum = System.Math.Abs(rechts[n, i]);
            // The end search spans 0.8 to 1.2 periods after the start, which is 80 to 120 samples
            // at 440 Hz.
            for (int k = (int) (RechtsLoopStart[n] + 0.8 * periodenlaenge); k <= RechtsLoopStart[n] + 1.2 * periodenlaenge; k++)
            {
                if (System.Math.Abs(rechts[n, k]) <= minimum)
                {
                    minimum = System.Math.Abs(rechts[n, k]);
                    imin = k;
                }
            }
            RechtsLoopEnd[n] = (uint)imin;

            /*     linker Kanal     */
            imin = Startposition;
            // The left channel is searched the same way on its own, so its loop points can differ
            // from the right channel's.
            minimum = System.Math.Abs(links[n, Startposition]);
            for (int k = Startposition; k <= Startposition + 1.2 * periodenlaenge; k++)
            {
                if (System.Math.Abs(links[n, k]) <= minimum)
                {
                    minimum = System.Math.Abs(links[n, k]);
                    imin = k;
                }
            }
            LinksLoopStart[n] = (uint)imin;

            //Loop2-Ende
            // letztes Nulldurchgehen in der 2. Periode
            i = imin + 10;
            minimum = System.Math.Abs(links[n, i]);
            for (int k = (int)(LinksLoopStart[n] + 0.8 * periodenlaenge); k <= LinksLoopStart[n] + 1.2 * periodenlaenge; k++)
            {
                if (System.Math.Abs(links[n, k]) <= minimum)
                {
                    minimum = System.Math.Abs(links[n, k]);
                    imin = k;
                }
            }
            LinksLoopEnd[n] = (uint)imin;

        }

        public void SelectSamplePack(int t, string Dir)
        {
            int pos;
            string filename;

            OpenFileDialog dlg = new OpenFileDialog();
            string filename2 = "Demo";
            dlg.Filter = "SPK (*.spk)|*.spk";
            dlg.Title = "Sound Pack File laden";
            // The dialog starts in the MusikLabor folder for Dir under the user's documents
            // folder.
            filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\" + Dir + "\\";
            dlg.InitialDirectory = filename;
            pos = 0;
            filename = "";
            dlg.ShowDialog();
            // Cancelling leaves FileName empty, and the method returns without loading.
            if (dlg.FileName.Length > 0)
            {
                filename = dlg.SafeFileName;
                pos = filename.LastIndexOf('.');
                // Strips ".spk", so "Piano.spk" becomes "Piano" and "Piano.2.spk" "Piano.2". If the
                // last dot sits at index 0 or 1, the name stays "Demo".
                if (pos > 1)
                {
                    filename2 = filename.Remove(pos, 4);
                }
            }
            else return;

            // Only the bare name is passed on, so LoadSamplePack opens the file of that name in
            // Dir's folder, which need not be the folder the user browsed to.
            LoadSamplePack(t, filename2, Dir);
        }


        /// <summary>
        /// Methode Sample-Päckchen speichern:
        /// Es enthält die Samples,
        /// die Frequenzen der Samples
        /// die Loopstellen der Samples
        /// </summary>
        public void SaveSamplePack(string Dir, string Filename)
        {
            // Schreiben einer Binärdatei mit den Arrays mit 
            // der unformatierten Schreibmethode Write.
            int i, j;
            string s, t;

            // The folder is created when missing. FileMode.Create replaces an existing file.
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\" + Dir + "\\" + Filename + ".spk";
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\" + Dir);
            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);

            /** 
            * Die Daten sind in der Datei in derselben Reihenfolge wie
            * in den Arrays abgelegt.
            */
            
            //die Version
            int Version = 4;
            // The header is an Int32 version of 4. Because 4 exceeds 3, it is followed by an Int32
            // GMNr and two 20-character text fields. LoadSamplePack skips the same block for
            // versions 3 and lower.
            bw.Write(Version);
            if (Version > 3)
            {
                //den Program-Namen
                bw.Write(GMNr);
                if (Name.Length < 20) s = Name;
                else s = Name.Substring(0, 20);
                // Names longer than 20 characters are cut, and shorter ones are padded with '\0'.
                // BinaryWriter's default UTF-8 encoding writes ASCII characters as one byte each,
                // which matches the 20-byte reads in LoadSamplePack.
                bw.Write(s.ToCharArray());
                for (int k = s.Length; k < 20; k++) bw.Write('\0');
                //den Copyright-Vermerk
                if (Copyright.Length <= 20) s = Copyright;
                else s = Copyright.Substring(0, 20);
                bw.Write(s.ToCharArray());
                for (int k = s.Length; k < 20; k++) bw.Write('\0');
            }

            //CountSamples
            bw.Write(NumSam);            
            //Frequenz und LoopStart und LoopEnd
            for (j = 0; j < NumSam; j++)
            {
                // Each slot takes 20 bytes here: the frequency truncated to int, then right start,
                // right end, left start and left end.
                bw.Write((int)FSam[j]);
                bw.Write(RechtsLoopStart[j]);
                bw.Write(RechtsLoopEnd[j]);
                bw.Write(LinksLoopStart[j]);
                bw.Write(LinksLoopEnd[j]);
            }

            /** Die Signale den Elemente der Arrays     */
            for (j = 0; j < NumSam; j++)
            {
                for (i = 0; i < 88200; i++)
                {
                    // Right and left samples are interleaved per index, slot after slot, giving
                    // 352800 bytes per slot. An eight-slot pack with ASCII names totals 52 + 160 +
                    // 2822400 = 2822612 bytes.
                    bw.Write(rechts[j, i]);
                    bw.Write(links[j, i]);
                }
            }
            // Closing the writer flushes it and also closes the file stream.
            bw.Close();
        }

        public void LoadSamplePack(int t, string Filename, string Dir)
        {
            // Einlesen, also lesen der Datei
            int i, j, k;
            DateTime d1 = DateTime.Now;
            string s;
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\" + Dir + "\\" + Filename + ".spk";
            // A missing file throws here, before the try block, and the exception reaches the
            // caller.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            try
            {
            // Metadata for all eight slots is zeroed first, but the sample arrays are not, so
            // slots beyond the file's count keep their old audio.
            NumSam = 0;
            for (k = 0; k < 8; k++)
            {
                FSam[k] = 0.0;
                RechtsLoopStart[k] = 0;
                RechtsLoopEnd[k] = 0;
                LinksLoopStart[k] = 0;
                LinksLoopEnd[k] = 0;
            }

            /** 
            * Die Daten werden in derselben Reihenfolge wie in der Datei
            * gelesen. Die Anzahl der Elemente der Arrays wird während
            * des Programmlaufs gesetzt.
            */
            //die Versionsnummer auslesen
            i = br.ReadInt32();
            //    richtiges Format?
            if (i > 3)
            {
                GMNr = br.ReadInt32();
                s = "";
                s = System.Text.Encoding.ASCII.GetString(br.ReadBytes(20));
                // The text stops at the first '\0' of the padding, and an empty field becomes
                // "???".
                if (s.IndexOf('\0') >= 0)
                {
                    s = s.Substring(0, s.IndexOf('\0'));
                }
                if (s.Length > 0)
                {
                    Name = s;
                }
                else Name = "???";
                s = "";
                s = System.Text.Encoding.ASCII.GetString(br.ReadBytes(20));
                if (s.IndexOf('\0') >= 0)
                {
                    s = s.Substring(0, s.IndexOf('\0'));
                }
                if (s.Length > 0)
                {
                    Copyright = s;
                }
                else Copyright = "???";
            }
            //die Anzahl der Samples            
            NumSam = br.ReadInt32();
            //    Frequenz, LoopStart, LoopEnd
            for (int j1 = 0; j1 < NumSam; j1++)
            {
                // The frequency is stored as an int, so a fractional value saved earlier comes
                // back truncated.
                FSam[j1] = (float)br.ReadInt32();
                RechtsLoopStart[j1] = (uint)br.ReadInt32();
                RechtsLoopEnd[j1] = (uint)br.ReadInt32();
                LinksLoopStart[j1] = (uint)br.ReadInt32();
                LinksLoopEnd[j1] = (uint)br.ReadInt32();
            }
            //    Samples einlesen        
            for (j = 0; j < NumSam; j++)
            {
                for (i = 0; i < 88200; i++)
                {
                    // Reads the samples in the same interleaved right-then-left order that
                    // SaveSamplePack writes.
                    rechts[j, i] = br.ReadInt16();
                    links[j, i] = br.ReadInt16();
                }
            }
            }
            finally { br.Close(); }
            TimeSpan dr = DateTime.Now - d1;
            i = 2;
        }    
    }
}
