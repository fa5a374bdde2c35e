/*
 * Loads WAV audio into per-track buffers of a WPF window, analyses its spectrum, finds loop
 * points, writes data back out as WAV files and records from a microphone through DirectSound. A
 * load runs through WaveRead, which decodes the file into samples and left, trims the lead-in with
 * CutVorlauf, resamples the first second into fourier with makeFourier, and then fills the Track
 * row of Sample, Rechts and Links. Fourieranalyse slices fourier into segments and runs ComplexFFT
 * on each into Spec and amp. bestimmePeaks turns each smoothed spectrum into a peak list, from
 * which a base frequency and partial loudness over time are derived. State is shared through
 * public fields, so Track must be set before a load, and Frequenz for the track must be positive
 * before FindLoops or FindStereoLoops change anything. WaveSave and its variants write 16-bit
 * stereo 44100 Hz files from short or int buffers.
 */
namespace Synth {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.DirectX.DirectSound;

    /// <summary>
    /// Interaction logic for Waves.xaml
    /// </summary>
    public partial class Waves : Window {
        public Waves() {
            // Homepath ends in a backslash, so the loaders can append "Waves\\..." directly; it
            // lies under the user's Personal folder.
            Homepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\";
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) { }

        //------------------------------------------------------------------------

        public int Samplerate = 44100;   // Samplerate der Wav-Datei

        public int length;               // Länge der Wav-Datei
        public short Channels;           // 1 = Mono, 2 = Stereo
        /// <summary>
        /// Computed as file size minus 44, the size of a canonical header, even when WaveRead finds
        /// the data chunk further on.
        /// </summary>
        public int DataLength;           // Länge derr Nutzdaten
        public short BitsPerSample;      // Samplegröße
        /// <summary>
        /// WaveRead sets it to the decoded frame count capped at 132300, and CutVorlauf then
        /// replaces it with the cut length; the capture methods set it to the captured count.
        /// makeStereo and makeBigSample copy this many points.
        /// </summary>
        public int NumSamples;           // aktuelle Anzahl der Coundtrackpunkte

        public string WaveFileName = ""; // Name der Datei
        public string WavePath = "";     // Pfad der Datei
        public string Info = "";         // Anzeige für loop1/loop2

        /// <summary>
        /// int buffers for the two channels that WaveSaveStereo writes frame by frame, each value
        /// truncated to short.
        /// </summary>
        public int[] re = new int[200001];     // Spektrumsbereich Links
        public int[] li = new int[200001];     // Spektrumsbereich Rechts
        public string OutFile = "Out.wav";     // Name für WaveOUT
        public string InFile = "In.wav";       // Name für LoadSample
        public string Homepath = "";           // Pfad für Daten

        public int SamplesSeconds = 44100;     // Anzahl der Daten, die für Fourieranalyse benutzt werden
        private ulong BasisFrequenz;           // Basisfrequenz die Fourieranalyse
        /// <summary>
        /// Main working buffer: the first channel of each decoded frame (the only one for mono) and
        /// recorded microphone data land here, and cutting, resampling and scaling all start from
        /// it.
        /// </summary>
        public int[] samples = new int[200001];  // für die Pitchschiebung benutzt
        public short[] raw = new short[200001]; // binärer Datenspeicher
        /// <summary>
        /// Gets the second channel of a stereo frame, or a copy of samples for mono; CutVorlauf
        /// shifts it together with samples, but no scaler changes it.
        /// </summary>
        public int[] left = new int[200001];     // für das linke Wellensignal

        public int Abschnitt;            // Abschnitt, der Fourieranalyse unterworfen wird
        public double SampleMax;
        public double MaxPeak;
        public double BasisPeak;
        public int PeakZahlMaximum;
        public int PeakReferenz;
        /// <summary>
        /// makeFourier fills indices 0..32768 from the first second of samples, and Fourieranalyse
        /// slices it into FFT segments; Reset clears it.
        /// </summary>
        public int[] fourier = new int[200001]; // Speicher für Fourieranalyse
        /// <summary>
        /// Filtered derivative that only CutSample uses to find the onset.
        /// </summary>
        public int[] differential = new int[200001]; // für Cutsilence
        public byte[] bytes = new byte[100001];

        /// <summary>
        /// Rows are tracks 0..20 and columns sample points; Sample holds the Amplitude-scaled first
        /// channel from makeBigSample, while Rechts and Links get the unscaled channels from
        /// makeStereo.
        /// </summary>
        public int[,] Sample = new int[21, 200001]; // Samples für alle Tracks
        public int[,] Rechts = new int[21, 200001]; // rechte Samples für alle Tracks
        public int[,] Links = new int[21, 200001];  // linke Samples für alle Tracks
        public string[] Soundname = new string[21]; // gesamter Name einer Datei
        /// <summary>
        /// Target peak for makeBigSample, makeStereo(int), makeBigSampleAlt and GetRecord: the
        /// largest positive sample is scaled to this value, e.g. a maximum of 8000 gives factor
        /// 2.0.
        /// </summary>
        public double Amplitude = 16000.0;          // entspricht Output-Level für alle Tracks

        /// <summary>
        /// Number of real input points per FFT segment; Fourieranalyse sets 4096 and
        /// NeutraleFourieranalyse 2048, and the rest of the 32768-point transform is zero padding.
        /// </summary>
        private ulong Abtastwerte = 1024;                 // Anzahl Abtastungen beim Sampling bis zu 16384
        public float[] data = new float[16385];           // Daten für Fast-Fourier-Analyse
        /// <summary>
        /// Interleaved real and imaginary parts, 2 × 32768 floats, transformed in place; after
        /// ComplexFFT bin k sits at vector[2k] and vector[2k + 1].
        /// </summary>
        public float[] vector = new float[65536];         // nimmt das Resultat der Fourieranalyse auf
        /// <summary>
        /// First index is the FFT bin, second the slot: the segment number in the Fourier analyses,
        /// 1 in ShortFourieranalyse. Spec is the smoothed copy that bestimmePeaks scans.
        /// </summary>
        public float[,] amp = new float[6001, 21];        // Amplitudenspeicher für Fourieranalyse
        public double[,] Spec = new double[10000, 21];    // Speicher für Spektalanalyse über alle Tracks
        public string[,] Wavefile = new string[9, 21];    // Wellenformbank im Track 
        public string[,] Bank = new string[9, 21];       // kleine Waveformbank im Track
        public string[] Wavename = new string[21];        // gewählte Waveform
        public double[] Frequenz = new double[21];        // Frequenzen zu Track

        /// <summary>
        /// First index is the peak number from 1 to at most 31, second the slot; Peak holds the
        /// peak frequency, Peakhohe its smoothed height, and Peakzahl[slot] the count.
        /// </summary>
        public double[,] Peak = new double[33, 21];       //  Peaks der Spektralanaylse
        public double[] Freq = new double[33];            // Frequenz der bestimmten Peaks
        public double[] Standard = new double[33];        // Referenzpeakfrequenz
        public double[,] Peakhohe = new double[33, 21];   // Peakhöhe der bestimmten Peaks 
        public double[,] PeakAmp = new double[33, 21];    // normalisierte Lautstärke der Partialtöne
        /// <summary>
        /// Ratio of each reference peak to BasisPeak, rounded by Fourieranalyse to whole, quarter
        /// or half multiples.
        /// </summary>
        public double[] Relativ = new double[33];         // Faktor;
        /// <summary>
        /// Hauptpeak holds the bin of the largest Spec value per slot, Peakzahl the number of peaks
        /// found in that slot.
        /// </summary>
        public int[] Hauptpeak = new int[21];
        public int[] HauptIndex = new int[21];
        public int[] Peakzahl = new int[21];



        /// <summary>
        /// Selects the row of Sample, Rechts, Links, Frequenz, Soundname, Wavefile and Wavename
        /// that loaders, scalers and savers use; LoadWave, LoadWavetable, LoadWTB, Reset and
        /// SaveSample set it.
        /// </summary>
        public int Track = 1;            // entspricht Tonhöhe für alle Frequenzen
        /// <summary>
        /// loop1 and loop2 are the start and end indices found on Sample or Rechts; loop3 and loop4
        /// are the Links pair from FindStereoLoops.
        /// </summary>
        public int loop1;                // loop1 wird bei 1 Takt zirkulieren
        public int loop2 = 132300;       // loop2 bei 3Takt zirkulieren 
        public int loop3;

        public int loop4 = 132300;
        /// <summary>
        /// Filled by StopMicro with the data read from the capture buffer.
        /// </summary>
        public short[] CapData;          //Capturebuffer enthält aktuelle Daten des Mikros


        /// <summary>
        /// Offset is the running read position in the capture buffer, advanced by GetRecord and
        /// ReadBuffer and wrapped at CaptureBufferSize.
        /// </summary>
        private int CapturePosition, ReadPosition, Offset; //handler für Record-Ereignisse

        private CaptureDevicesCollection devices = new CaptureDevicesCollection();


        public int SampleRate = 44100;  // Samplerate von Internet
        public short Bits = 16;          // mit welcher Genauigkeit?
        public int Filterstufe = 2;     // wird nicht berücksichtigt

        private Capture Mic;  //Mikrofon
        private Guid CaptureDeviceGuid; 
        public WaveFormat InputFormat;  //Format für capture Buffer
        private CaptureBuffer CapBuff;  //Capture Buffer an Mikrofon

        /// <summary>
        /// Staging buffer for one ReadBuffer block before it is appended to samples at TonIndex.
        /// </summary>
        private short[] RawData = new short[88400];   // Raw Daten Recording Mikrofon
        private int[] CleanData = new int[88400];     // Cleaned Daten Recording Mikrofon
        public int CaptureBufferSize;  //Buffersize
        /// <summary>
        /// Write position in samples for ReadBuffer; StartMicro and GetRecord reset it to 0.
        /// </summary>
        public int TonIndex;
        /// <summary>
        /// LoadWTB fills Wavetable from the first 402 points of Sample (scaled) and Wavetable2 from
        /// Links (unscaled); SaveWavetable writes 401 points of Wavetable.
        /// </summary>
        public short[] Wavetable = new short[402];    //Singledatensatz zur Wavetablekonverion
        public short[] Wavetable2 = new short[402];   //Singledatensatz zur Wavetablekonverion

// füttert Analyzer
//............................................................................
        public int GetSample(string Dir, string Sam) {  // für test lokale .wav

            // Returns 1 after loading and analysing Homepath\Waves\Dir\Sam.wav, or -1 if anything
            // throws; Soundname is set for the current Track before the read, so it changes even
            // when loading fails.
            int rtn = 0; 

            try {
                 string file =  Homepath + "Waves\\" + Dir + "\\" + Sam + ".wav";
                 Soundname[Track] = Sam; 
                 // A failed WaveRead returns -1 at once, so the caller loads its fallback.
                 if (WaveRead(file) != 1) return (-1);
                 Fourieranalyse(); 
                 rtn = 1;
            }
            catch {rtn = -1;}

            return (rtn); 
        }

        /// <summary>
        /// Unlike GetSample, the WaveRead result is not checked and exceptions are swallowed, so
        /// Fourieranalyse runs on whatever fourier holds and the caller gets no failure signal.
        /// </summary>
        public void GetWaveSample(string Filepath){

            try {
                WaveRead(Filepath);
                Fourieranalyse(); 
            }
            catch {} 
        } 

          //  für Stereo
        public void CopyTrack(int Quelle, int Ziel) //copy Track[Quelle] to Trqack[Ziel]
        {
            // Copies two seconds (88200 points) from track Quelle to track Ziel; the right channel
            // fills both Sample and Rechts of the target, so Sample[Ziel] receives the unscaled
            // channel rather than the Amplitude-scaled copy.
            Frequenz[Ziel] = Frequenz[Quelle]; 
            for (int i = 0; i < 88200; i++) {
                Sample[Ziel, i] = Rechts[Ziel, i] = Rechts[Quelle, i];
                Links[Ziel, i] = Links[Quelle, i];
            }
        }

        public void GetSF2(string Dir, string Sam) {  // für test lokale .wav

            try {
                // The .sf2 path under Personal\MusicProd\SF2 goes to the same RIFF WAVE parser;
                // its return value is not checked and exceptions are ignored.
                string file = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusicProd\\SF2\\" + Dir + "\\" + Sam + ".sf2";
                WaveRead(file);
                Fourieranalyse();
            }
            catch { }
        }

//............................................................................
        public void LoadSample() {
            // InFile is a relative name, so it resolves against the process's current directory;
            // the WaveRead result is dropped.
            WaveRead(InFile); 
        }

        public void WaveSample(string spath) {
            // Reads only header fields at the fixed offsets of a canonical 44-byte header
            // (channels at 22, rate at 24, bits at 34), with no chunk search.
            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + spath;
            FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
            BinaryReader raw_read = new BinaryReader(stream);

            length = (int)stream.Length - 8;   // Länge der raw data in Bytes
            stream.Position = 22;
            Channels = raw_read.ReadInt16();

            stream.Position = 24;
            Samplerate = raw_read.ReadInt32();

            stream.Position = 34;
            BitsPerSample = raw_read.ReadInt16();

            DataLength = (int)stream.Length - 44;
            // At most 100000 data bytes are read.
            if (DataLength > 100000) DataLength = 100000;
            byte[] bytes = new byte[stream.Length - 44];

            stream.Read(bytes, 0, DataLength);

            raw_read.Close();
            stream.Close();

        }



        public int GetWave(string file) {

            int rtn = 1; 
            // Fourieranalyse runs even when WaveRead returns -1; the return value is WaveRead's
            // code.
            string fileTo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Waves\\" + file; 
            rtn = WaveRead(fileTo); 
            Fourieranalyse();  

            return(rtn); 
        }


        /// <summary>
        /// Decodes a whole file into a new short array, interleaved for stereo, without the
        /// three-second cap and without touching samples, left or the track rows. Only Channels,
        /// Samplerate, length and DataLength change. Returns 1, or -1 with wav[0] = 0 on any
        /// exception.
        /// </summary>
        public int LoadWaveFile(string Filepath, out short[] wav) {
            int rtn = 1;
            int m = 0;
            int n = 0;
            int i = 0;
            string wave = "";
            string ss = "";

            // 20,000,000 entries hold e.g. 10,000,000 stereo frames, about 226 seconds at 44100;
            // writing past that throws and the method returns -1.
            wav = new short[20000000];



            try {
                FileStream stream = new FileStream(Filepath, FileMode.Open, FileAccess.Read);
                BinaryReader raw_read = new BinaryReader(stream);

                length = (int)stream.Length - 8;  // Länge der raw data


                //      RIFF file
                char[] riff = new char[4];    // a = 61, d = 64, t =  
                string header = "";
                char[] waveform = new char[4];
                string waveheader = "";

                stream.Position = 0;  // Position 
                riff = raw_read.ReadChars(4);
                for (m = 0; m <= 3; m++) header += riff[m];

                stream.Position = 4;      // PCM 
                raw_read.ReadInt32();


                stream.Position = 8;
                waveform = raw_read.ReadChars(4);
                for (m = 0; m <= 3; m++) waveheader += waveform[m];

                char[] formatChunk = new char[4];
                string waveBlock = "";
                int chunkSize = 0;
                int format = 2;
                int bits = 16;

                i = 12; 
                stream.Position = i;   // Position
                formatChunk = raw_read.ReadChars(4);  // char[4] = {'f','m','t',' '};
                for (m = 0; m <= 3; m++) waveBlock += formatChunk[m];

                stream.Position = i + 4;
                chunkSize = raw_read.ReadInt32(); // int = 16

                stream.Position = i + 8;
                raw_read.ReadInt16(); // writes int = 1 PCM -- float = 2

                stream.Position = i + 10;
                Channels = raw_read.ReadInt16(); // writes short = 2
                // A channel count of zero is treated as stereo.
                if (Channels == 0) Channels = 2; 

                stream.Position = i + 12;  // 
                Samplerate = raw_read.ReadInt32(); // writes float = 44100

                stream.Position = i + 16; //     
                raw_read.ReadInt16(); // writes short = (int) frequenz * Bits / 8

                stream.Position = i + 20;
                // Offset 32 of a standard WAV header is the block alignment, the bytes per frame,
                // so Lange below is a frame count.
                format = raw_read.ReadInt16(); // writes short = Bits/8

                stream.Position = i + 22;
                bits = raw_read.ReadInt16(); // writes short = 16
                if (chunkSize > 16) {
                    stream.Position = i + 24;
                    raw_read.ReadInt16();             //schreibt 0000
                }
                // The chunk after fmt starts 8 bytes of chunk header plus chunkSize later, e.g. at
                // 36 for a 16-byte fmt; this reader takes it as the data chunk without skipping
                // others.
                i = i + chunkSize + 8;

                char[] dataChunk = new char[4];
                stream.Position = i;
                dataChunk = raw_read.ReadChars(4); //   char wav = new char[4]{'d','a','t','a'};
                for (m = 0; m <= 3; m++) ss += dataChunk[m];

                stream.Position = 34;            // 
                // Offset 34 is the same position as i + 22 while the fmt chunk starts at 12.
                bits = raw_read.ReadInt16();


                DataLength = (int)stream.Length - 44;
                int bytPerSample = format;
                int Lange = DataLength / bytPerSample;


                // Data
                byte[] bytes = new byte[stream.Length - 44];
                stream.Position = 44;

                stream.Position = i + 8;    // 
                // Samples start 8 bytes past the data chunk id, after its id and size; a short
                // read near the end of the file leaves the remaining array entries at zero.
                stream.Read(bytes, 0, bytes.Length);

                raw_read.Close();

                stream.Close();

                // alle Mono wav in 16 Bit 

                if (Channels == 1 && bits == 16) {
                    // Two little-endian bytes give 0..65535, and the cast to short wraps into the
                    // signed range in the default unchecked context; e.g. bytes 0x00, 0xFF give
                    // 65280, which becomes -256.
                    for (m = 0; m < Lange; m++) wav[m] = (short)((bytes[2 * m]) + 256 * (bytes[2 * m + 1]));
                }
                else if (Channels == 1 && bits == 24) {
                    // For 24-bit mono the lowest byte of each sample is dropped.
                    for (m = 0; m < Lange; m++) wav[m] = (short)(bytes[3 * m + 1] + 256 * bytes[3 * m + 2]);
                }
                else if (Channels == 2 && bits == 16) {
                    for (m = 0; m < Lange; m++) {
                        // Stereo frames are stored interleaved: the first channel at 2m, the
                        // second at 2m + 1.
                        wav[2 * m] = (short)(bytes[4 * m] + 256 * bytes[4 * m + 1]);
                        wav[2 * m + 1] = (short)(bytes[4 * m + 2] + 256 * bytes[4 * m + 3]);
                    }
                }
                else if (Channels == 2 && bits == 24) {
                    for (m = 0; m < Lange; m++) {
                        // The upper two of each three bytes give the signed 16-bit value.
                        wav[2 * m] = (short)(bytes[6 * m + 1] + 256 * bytes[6 * m + 2]);
                        wav[2 * m + 1] = (short)(bytes[6 * m + 4] + 256 * bytes[6 * m + 5]);
                    }
                }
            }

            catch { rtn = -1; wav[0] = 0; }

            return (rtn);
        }

        public int WaveRead(string Filepath) {
            // Returns 1, or -1 if any step throws, including a missing file. Decodes 16- and
            // 24-bit PCM in mono or stereo; other formats decode nothing, yet the cut, resample
            // and scale chain still runs on what samples already holds.
            int rtn = 1;
            int m = 0;
            int n = 0;
            int i = 0;
            string wave = "";

            try {
                FileStream stream = new FileStream(Filepath, FileMode.Open, FileAccess.Read);
                BinaryReader raw_read = new BinaryReader(stream);

                length = (int)stream.Length - 8;  // Länge der raw data


                //      RIFF file
                char[] riff = new char[4];    // a = 61, d = 64, t =  
                string header = "";
                char[] waveform = new char[4];
                string waveheader = "";

                stream.Position = 0;  // Position 
                riff = raw_read.ReadChars(4);
                for (m = 0; m <= 3; m++) header += riff[m];

                stream.Position = 4;      // PCM 
                raw_read.ReadInt32();


                stream.Position = 8;
                waveform = raw_read.ReadChars(4);
                for (m = 0; m <= 3; m++) waveheader += waveform[m];

                char[] formatChunk = new char[4];
                string waveBlock = "";
                int chunkSize = 0;
                int format = 2;
                int bits = 16;

                i = 12;
                stream.Position = i;   // Position
                formatChunk = raw_read.ReadChars(4);  // char[4] = {'f','m','t',' '};
                for (m = 0; m <= 3; m++) waveBlock += formatChunk[m];

                stream.Position = i + 4;
                chunkSize = raw_read.ReadInt32(); // int = 16

                stream.Position = i + 8;
                raw_read.ReadInt16(); // writes int = 1 PCM -- float = 2

                stream.Position = i + 10;
                Channels = raw_read.ReadInt16(); // writes short = 2
                // A channel count of zero is treated as stereo.
                if (Channels == 0) Channels = 2;

                stream.Position = i + 12;  // 
                Samplerate = raw_read.ReadInt32(); // writes float = 44100

                stream.Position = i + 16; //     
                raw_read.ReadInt16(); // writes short = (int) frequenz * Bits / 8

                stream.Position = i + 20;
                // Block alignment at offset 32 makes Lange a frame count: 16-bit stereo has 4
                // bytes per frame, so 529200 data bytes give 132300 frames.
                format = raw_read.ReadInt16(); // writes short = Bits/8

                stream.Position = i + 22;
                bits = raw_read.ReadInt16(); // writes short = 16
                if (chunkSize > 16) {
                    stream.Position = i + 24;
                    raw_read.ReadInt16();             //schreibt 0000
                }

                // First chunk candidate after fmt: 12 + 8 + chunkSize, i.e. 36 for a 16-byte fmt
                // and 38 for an 18-byte one.
                i = i + chunkSize + 8;

                char[] dataChunk = new char[4];
                stream.Position = i;
                dataChunk = raw_read.ReadChars(4); //   char wav = new char[4]{'d','a','t','a'};
                for (m = 0; m <= 3; m++) wave += dataChunk[m];
                // Other chunks before the data chunk (e.g. LIST) are skipped by their size,
                // padded to an even count.
                while (wave != "data") {
                    stream.Position = i + 4;
                    // Worked case: size 27 is rounded to (27 + 1) / 2 * 2 = 28, so the next chunk
                    // id is read at i + 36. If no data chunk exists, reading a size past the end
                    // of file throws and WaveRead returns -1.
                    stream.Position = i + 8 + (raw_read.ReadUInt32() + 1) / 2 * 2;
                    i = (int)stream.Position;
                    wave = new string(raw_read.ReadChars(4));
                }

                stream.Position = 34;            // 
                bits = raw_read.ReadInt16();


                // DataLength and the bytes array are sized as file length minus 44, wherever the
                // data chunk was found.
                DataLength = (int)stream.Length - 44;
                int bytPerSample = format;
                int Lange = DataLength / bytPerSample;


                // Data
                byte[] bytes = new byte[stream.Length - 44];
                stream.Position = 44;

                stream.Position = i + 8;    // 
                stream.Read(bytes, 0, bytes.Length);

                raw_read.Close();

                stream.Close();

                // 132300 is three seconds at 44100; NumSamples is taken after this cap.
                if (Lange > 44100 * 3) Lange = 132300;  // brauche nur 3 Sekunden
                NumSamples = Lange;
                if (Lange > 200000) Lange = 200000;


                if (Channels == 1 && bits == 16) {
                    for (m = 0; m < Lange; m++) {
                        // Mono fills both buffers with the same value.
                        left[m] = samples[m] = (short)((bytes[2 * m]) + 256 * (bytes[2 * m + 1]));
                    }
                }
                if (Channels == 1 && bits == 24) {
                    for (m = 0; m < Lange; m++) {
                        // The upper two of the three bytes give the signed 16-bit value;
                        // makeShort rescales samples afterwards.
                        left[m] = samples[m] = (short)(bytes[3 * m + 1] + 256 * bytes[3 * m + 2]);
                    }
                    makeShort(Lange);
                }
                if (Channels == 2 && bits == 16) {
                    for (m = 0; m < Lange; m++) {
                        // samples gets the first channel of each frame and left the second.
                        samples[m] = (short)(bytes[4 * m] + 256 * bytes[4 * m + 1]);
                        left[m] = (short)(bytes[4 * m + 2] + 256 * bytes[4 * m + 3]);
                    }
                }
                if (Channels == 2 && bits == 24) {
                    for (m = 0; m < Lange; m++) {
                        samples[m] = (short)(bytes[6 * m + 1] + 256 * bytes[6 * m + 2]);
                        left[m] = (short)(bytes[6 * m + 4] + 256 * bytes[6 * m + 5]);
                    }
                    makeShort(Lange);
                }
                // Zeroes both buffers from the end of the decoded data up to 88400, so a file
                // shorter than two seconds leaves no earlier content in that range.
                if (Lange < 88400) {
                    for (m = Lange; m < 88400; m++) {
                        samples[m] = 0;
                        left[m] = 0;
                    }
                }

                // Order matters: CutVorlauf shifts samples and left and sets NumSamples to 88200.
                // makeFourier and makeBigSample read the shifted data, and makeStereo copies
                // NumSamples points.
                CutVorlauf(2.0);
                makeFourier();
                makeBigSample();
                makeStereo();
            }
            catch { rtn = -1; }
            return (rtn);
        }

        private void makeShort(int Lange) {

            int i;
            int h = 0;  // hmax sample
            int l = 0;  // lmax sample

            // Scans indices 0..Lange inclusive. Example: h = 8000 and l = -16000 give faktor 32767
            // / 16000 ≈ 2.048, so -16000 maps to -32767 and 8000 to about 16383.
            for (i = 0; i <= Lange; i++) {
                if (samples[i] > h) h = samples[i];
                if (samples[i] < l) l = samples[i];
            }
            // Scales samples so that the largest magnitude maps to 32767, the short range; left is
            // not rescaled.
            double faktor = 32767.0 / Math.Max(h, -l);
            for (i = 0; i <= Lange; i++) {
                samples[i] = (short)(faktor * samples[i]);
            }

        }

        public void Wave_Load(object sender, EventArgs e) {
            // Loads into track 1.
            LoadWave(1);
        }

        /// <summary>
        /// Shows a file dialog, copies the chosen WAV into Homepath\Waves\Basis if it is not there
        /// yet, records its name for track t and reads it. Returns -1 when no file name comes back
        /// or name handling throws, otherwise 1 whatever WaveRead returns.
        /// </summary>
        public int LoadWave(int t) {
            int rtn;
            string file;
            string folder;
            string filename;
            int i, s;

            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            try {
                Track = t;
                dlg.Filter = "Wave (*.wav)|*.wav";
                dlg.Title = "Wave File laden";
                folder = Homepath + "Waves\\Basis\\";
                dlg.InitialDirectory = folder;
                i = 0;
                s = 0;
                filename = "";
                var filedata = dlg.ShowDialog();
                if (dlg.FileName.Length > 0) {
                    filename = dlg.SafeFileName;
                    i = filename.LastIndexOf('.');
                    // Remove(i, 4) cuts the four-character extension at the last dot, so
                    // "bass.wav" becomes "bass"; with no dot or a dot at position 0 or 1,
                    // WaveFileName keeps its previous value.
                    if (i > 1) WaveFileName = filename.Remove(i, 4);
                    WavePath = folder + WaveFileName + ".wav";
                }
                else {
                    return (-1);
                }
                file = folder + filename;
            }
            catch { return (-1); }


            try {
                // Copy errors are ignored; WavePath then still names the file in the Basis folder,
                // and WaveRead fails silently if it is missing there.
                if (!File.Exists(file)) {
                    File.Copy(dlg.FileName, file);
                    WavePath = file;
                }
            }
            catch { }


            // Slot 1 of the track's Wavefile bank takes the file name.
            Wavefile[1, Track] = WaveFileName + ".wav";
            Wavename[Track] = WaveFileName;
            WaveRead(WavePath);

            return (1);
        }


        /// <summary>
        /// Same flow as LoadWave, but with Personal\MusikLabor\Wavetables as folder and copy
        /// target.
        /// </summary>
        public int LoadWavetable(int t) {
            int rtn;
            string file;
            string folder;
            string filename;
            int i, s;

            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            try {
                Track = t;
                dlg.Filter = "Wave (*.wav)|*.wav";
                dlg.Title = "Wave File laden";
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Wavetables\\";
                dlg.InitialDirectory = folder;
                i = 0;
                s = 0;
                filename = "";
                var filedata = dlg.ShowDialog();
                if (dlg.FileName.Length > 0) {
                    filename = dlg.SafeFileName;
                    i = filename.LastIndexOf('.');
                    if (i > 1) WaveFileName = filename.Remove(i, 4);
                    WavePath = folder + WaveFileName + ".wav";
                }
                else return (-1);
                file = folder + filename;
            }
            catch { return (-1); }

            try {
                if (!File.Exists(file)) {
                    File.Copy(dlg.FileName, file);
                    WavePath = file;
                }
            }
            catch { }

            Wavefile[1, Track] = WaveFileName + ".wav";
            Wavename[Track] = WaveFileName;
            WaveRead(WavePath);

            return (1);
        }

        public void LoadWTB(int t, string name) {
            // Reads the named file from the Wavetables folder into track t without a dialog, then
            // takes the first 402 points of Sample and Links as the two wavetables.
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Wavetables\\" + name;
            Track = t;
            Wavefile[1, Track] = name;
            int i = name.LastIndexOf('.'); 
            // Remove(i) drops everything from the last dot; a name without a dot leaves
            // Wavename[Track] unchanged.
            if (i > 0) Wavename[Track] = name.Remove(i); 
            WaveRead(filename);
            int m;
            for (m = 0; m < 402; m++) Wavetable[m] = (short)Sample[t, m];
            for (m = 0; m < 402; m++) Wavetable2[m] = (short)Links[t, m];
        }

        //************************************   Ausführung

        public void makeFourier() {// for stereo
            if (Samplerate == 0) return;  // wegen Sprachausgabe
            int i;
            // 1.3458251953125 is 44100 / 32768, so fourier[i] takes samples[(int)(i * 44100 /
            // 32768)] and indices 0..32768 span the first second; e.g. i = 1000 reads
            // samples[1345].
            double skal2 = 1.3458251953125;

            for (i = 0; i <= 32768; i++) {
                fourier[i] = (short)(samples[(int)(skal2 * i)]);
            }

        }

        public void Reset(int t) {
            int i;

            // Clears samples, left, fourier and the Sample row of track t over 0..200000; Rechts
            // and Links of the track keep their data.
            Track = t;

            for (i = 0; i <= 200000; i++) {
                samples[i] = 0;
                left[i] = 0;
                fourier[i] = 0;
                Sample[Track, i] = 0;

            }
        }

        private void makeStereo() {
            // Copies NumSamples unscaled points; WaveRead calls this after makeBigSample, which
            // has already cleared the tail of both rows.
            for (int i = 0; i < NumSamples; i++) {
                Rechts[Track, i] = samples[i];
                Links[Track, i] = left[i];
            }

        }

        public void makeBigSample() {     // lineare Skalierung
            // Scales samples so that the largest positive value among the first 44100 points
            // becomes Amplitude; e.g. max 8000 with Amplitude 16000 gives factor 2. Negative peaks
            // are not measured, so they can exceed Amplitude in magnitude.
            int i;
            int max = 0;
            int Lange = NumSamples;
            if (Lange > 44100) Lange = 44100;

            for (i = 0; i < 44100; i++) { // 44100
                if (samples[i] > max) max = samples[i];
            }


            if (max == 0) return; // empty Track


            double faktor = Amplitude / max;

            for (i = 0; i < NumSamples; i++) { // 44100
                Sample[Track, i] = (int)(faktor * samples[i]);
            }

            // Clears Sample, Rechts and Links of the track from NumSamples + 1 up to 132299, the
            // three-second range; after WaveRead's cut to 88200 that starts at 88201.
            for (i = NumSamples + 1; i < 44100 * 3; i++) {
                Sample[Track, i] = Rechts[Track, i] = Links[Track, i] = 0;
            }
        }

        public void makeStereo(int t) {
            // Same scaling as makeBigSample, but both samples and left go scaled into Rechts and
            // Links of the current Track, with the factor taken from samples alone.
            int i;
            int max = 0;
            int Lange = NumSamples;
            if (Lange > 44100) Lange = 44100;

            for (i = 0; i < 44100; i++) { // 44100
                if (samples[i] > max) max = samples[i];
            }

            if (max == 0) return; // empty Track

            double faktor = Amplitude / max;

            for (i = 0; i < NumSamples; i++) { // 44100
                Rechts[Track, i] = (int)(faktor * samples[i]);
                Links[Track, i] = (int)(faktor * left[i]);
            }


            for (i = NumSamples + 1; i < 44100 * 3; i++) {
                Rechts[Track, i] = Links[Track, i] = 0;
            }

        }

        public void makeBigSampleAlt() {  //Anpassung an BildschirmRahmen normierung 2V
            int i;
            double fakt;
            int Lange;
            // Fixed span: the maximum is taken over points 4..88199, points 0..88200 are scaled,
            // and results are cast to short; SampleMax keeps the maximum.
            Lange = 88200;
            SampleMax = 0.0;

            for (i = 4; i < Lange; i++) {
                if (samples[i] > SampleMax) SampleMax = samples[i];
            }

            if (SampleMax == 0.0) return; // empty Track
            fakt = Amplitude / SampleMax;

            Sample[Track, 0] = 0;
            for (i = 0; i <= 88200; i++) {
                Sample[Track, i] = (short)(fakt * samples[i]);
            }
        }

        public void FindLoops(int t, int Startposition) {

            int x1, x2, j, m1;
            int Schwingung;
            // Period in samples is 44100 / Frequenz[t], taken from track t while the search runs
            // on Sample[Track]. Example: 441 Hz gives 100; Startposition 1000 gives a first window
            // 980..1100, and if loop1 = 1010 the second window is 1090..1130.
            if (Frequenz[t] > 0) Schwingung = (int)(44100.0 / Frequenz[t]);
            else return;

            x1 = Startposition;
            if (Startposition > 20) x1 = Startposition - 20;
            else x1 = 0;

            if (x1 < 44070) x2 = x1 + 30;
            else x2 = 44100;

            int imin = x1;
            int mini = Math.Abs(Sample[Track, x1]);

            for (int i = x1; i <= x1 + 1.2 * Schwingung; i++) {
                // '<=' keeps the last of equal minima, while the second search's '<' keeps the
                // first.
                if (Math.Abs(Sample[Track, i]) <= mini) { mini = Math.Abs(Sample[Track, i]); imin = i; }
            }
            loop1 = imin;
            x1 = (int)(loop1 + Schwingung * 0.8);
            x2 = (int)(loop1 + Schwingung * 1.2);
            imin = x1;
            mini = Math.Abs(Sample[Track, x1]);
            for (int i = x1; i <= x2; i++) {
                if (Math.Abs(Sample[Track, i]) < mini) { mini = Math.Abs(Sample[Track, i]); imin = i; }
            }
            loop2 = imin;

        }

        public void FindLoopsAlt(int t) {  // nicht löschen

            int x1, x2, j, m1;
            int Schwingung;
            // Falls back to a 30-point period when no frequency is set.
            if (Frequenz[t] > 0) Schwingung = (int)(44100.0 / Frequenz[t]);
            else Schwingung = 30;

            x1 = 2000;
            while (x1 < 88200) {
                // Looks for a falling zero crossing from positive to negative, starting at 2000;
                // if none lies below 88200, loop1 keeps its previous value.
                if (Sample[t, x1] < 0 && Sample[t, x1 - 1] > 0) {
                    loop1 = x1; break;
                }
                x1++;
            }


            // The second search starts 100 points before one period past loop1.
            x1 = loop1 + Schwingung - 100;
            while (x1 < 88200) {

                if (Sample[t, x1] < 0 && Sample[t, x1 - 1] > 0) {
                    loop2 = x1; break;
                }
                x1++;
            }
            Info = "L1 = " + loop1 + "   L2 = " + loop2;

        }

        // for stereo
        public void FindStereoLoops(int t, int Startposition) {    // starte im Bereich Startposition
            int x1, x2, j, m1;
            int Schwingung;
            // Runs the FindLoops search on Rechts for loop1 and loop2, then on Links for loop3 and
            // loop4.
            if (Frequenz[t] > 0) Schwingung = (int)(44100.0 / Frequenz[t]);
            else return;

            x1 = Startposition;
            if (Startposition > 20) x1 = Startposition - 20;
            else x1 = 0;

            if (x1 < 44070) x2 = x1 + 30;
            else x2 = 44100;

            int imin = x1;
            int mini = Math.Abs(Rechts[Track, x1]);
            for (int i = x1; i <= x1 + 1.2 * Schwingung; i++) {
                if (Math.Abs(Rechts[Track, i]) <= mini) {
                    mini = Math.Abs(Rechts[Track, i]);
                    imin = i;
                }
            }
            loop1 = imin;

            x1 = (int)(loop1 + Schwingung * 0.8);
            x2 = (int)(loop1 + Schwingung * 1.2);
            imin = x1;
            mini = Math.Abs(Rechts[Track, x1]);
            for (int i = x1; i <= x2; i++) {
                if (Math.Abs(Rechts[Track, i]) < mini) {
                    mini = Math.Abs(Rechts[Track, i]);
                    imin = i;
                }
            }
            loop2 = imin;

            x1 = Startposition;
            if (Startposition > 20) x1 = Startposition - 20;
            else x1 = 0;

            if (x1 < 44070) x2 = x1 + 30;
            else x2 = 44100;

            imin = x1;
            mini = Math.Abs(Links[Track, x1]);
            for (int i = x1; i <= x1 + 1.2 * Schwingung; i++) {
                if (Math.Abs(Links[Track, i]) <= mini) {
                    mini = Math.Abs(Links[Track, i]);
                    imin = i;
                }
            }
            loop3 = imin;

            // Both channels' end windows are placed relative to loop1.
            x1 = (int)(loop1 + Schwingung * 0.8);
            x2 = (int)(loop1 + Schwingung * 1.2);
            imin = x1;
            mini = Math.Abs(Links[Track, x1]);
            for (int i = x1; i <= x2; i++) {
                if (Math.Abs(Links[Track, i]) < mini) {
                    mini = Math.Abs(Links[Track, i]);
                    imin = i;
                }
            }
            loop4 = imin;

        }

        public void SaveSample(string Filepath, int t) {

            Track = t;
            // Copies points 0..88200 of Sample[t] truncated to short; WaveSave writes 88200 of
            // them, each into both channels.
            raw[0] = (short)Sample[Track, 0];
            for (int i = 1; i <= 88200; i++) raw[i] = (short)Sample[Track, i];

            WaveSave(Filepath, 88200, raw);
        }

        public void SaveWavetable(string Filepath) {


            // Writes 401 points of Wavetable as identical stereo channels.
            WaveSave(Filepath, 401, Wavetable);
        }

        public void LoadWavetable(string Filepath) {
        }


        public static void WaveOUT(string filename, long MaxPos, short[] mel) {
            // The file goes directly into the Personal folder with .wav appended.
            string file = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + filename + ".wav";
            WaveSave(file, MaxPos, mel);

        }

        public static void WaveSave(string filename, long MaxPos, short[] mel) { // für alle abtastungen gleicher Speicher

            try {

                FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                BinaryWriter sw = new BinaryWriter(stream);
                // D is the data size in bytes for 2 channels × 2 bytes; e.g. MaxPos 88200 gives D
                // = 352800 and a RIFF size of 352836.
                long D = 4 * MaxPos;
                long RIFF = D + 36;
                short stereo = 2;
                short bps = 16;
                int SR = 44100;

                stream.Position = 0;
                // These are ASCII letters, so under the writer's default UTF-8 encoding each char
                // is one byte and the header stays 44 bytes.
                sw.Write(new char[4] { 'R', 'I', 'F', 'F' });          // RIFF file
                sw.Write((int)RIFF);                             // RIFF Length
                sw.Write(new char[8] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });     // Wave fmt struc
                sw.Write(16);                                 // fmt chunk length
                sw.Write((short)1);                                // PCM format
                sw.Write(stereo);                                 // Kanäle          
                sw.Write(SR);                                    // Samplerate
                sw.Write(SR * (bps * stereo / 8));                    // Byterate
                sw.Write((short)(bps * stereo / 8));                    // Byte block len
                sw.Write(bps);                                 // Bits per sample

                sw.Write(new char[4] { 'd', 'a', 't', 'a' });          // Wave datadate
                sw.Write((int)D);                                     // Datenlänge

                // Each mono value is written twice, giving identical left and right channels; mel
                // must hold MaxPos entries.
                for (int i = 0; i < MaxPos; i++) {
                    sw.Write(mel[i]);
                    sw.Write(mel[i]);

                }
                sw.Close();
                stream.Close();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                System.GC.Collect();
            }
        }

        public static void WaveSaveSt(string filename, long MaxPos, short[] mel) { // für alle abtastungen gleicher Speicher

            try {

                FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                BinaryWriter sw = new BinaryWriter(stream);
                long D = 4 * MaxPos;
                long RIFF = D + 36;
                short stereo = 2;
                short bps = 16;
                int SR = 44100;

                stream.Position = 0;
                sw.Write(new char[4] { 'R', 'I', 'F', 'F' });          // RIFF file
                sw.Write((int)RIFF);                             // RIFF Length
                sw.Write(new char[8] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });     // Wave fmt struc
                sw.Write(16);                                 // fmt chunk length
                sw.Write((short)1);                                // PCM format
                sw.Write(stereo);                                 // Kanäle          
                sw.Write(SR);                                    // Samplerate
                sw.Write(SR * (bps * stereo / 8));                    // Byterate
                sw.Write((short)(bps * stereo / 8));                    // Byte block len
                sw.Write(bps);                                 // Bits per sample

                sw.Write(new char[4] { 'd', 'a', 't', 'a' });          // Wave datadate
                sw.Write((int)D);                                     // Datenlänge

                // mel is already interleaved, so it must hold 2 × MaxPos values for MaxPos frames.
                for (int i = 0; i < MaxPos; i++) {
                    sw.Write(mel[2 * i]);
                    sw.Write(mel[2 * i + 1]);

                }
                sw.Close();
                stream.Close();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                System.GC.Collect();
            }
        }

        public void WaveSaveStereo(string filename, long MaxPos) {  // für alle abtastungen gleicher Speicher

            try {

                FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                BinaryWriter sw = new BinaryWriter(stream);
                long D = 4 * MaxPos;
                long RIFF = D + 36;
                short stereo = 2;
                short bps = 16;
                int SR = 44100;

                stream.Position = 0;
                sw.Write(new char[4] { 'R', 'I', 'F', 'F' });          // RIFF file
                sw.Write((int)RIFF);                             // RIFF Länge
                sw.Write(new char[8] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });     // Wave fmt struc
                sw.Write(16);                                 // fmt chunk length
                sw.Write((short)1);                                // PCM format
                sw.Write(stereo);                                 // Kanäle          
                sw.Write(SR);                                    // Samplerate
                sw.Write(SR * (bps * stereo / 8));                    // Byterate
                sw.Write((short)(bps * stereo / 8));                    // Byte block len
                sw.Write(bps);                                 // Bits per sample

                sw.Write(new char[4] { 'd', 'a', 't', 'a' });          // Wave datadate
                sw.Write((int)D);                                     // Datenlänge

                for (int i = 0; i < MaxPos; i++) {
                    // Values of re and li outside the short range wrap in the cast.
                    sw.Write((short)re[i]);
                    sw.Write((short)li[i]);

                }
                sw.Close();
                stream.Close();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                System.GC.Collect();
            }
        }
        void ComplexFFT(ulong number_of_samples, uint sample_rate, int sign, int a) {
            // In-place radix-2 complex FFT over sample_rate points, which must be a power of two
            // no larger than 32768 to fit vector. data is zero-padded to that length and sign
            // selects the direction. Magnitudes of bins 25..5000 then go to column a of amp and
            // Spec, Spec is smoothed, and BasisFrequenz gets the strongest bin.
            ulong j, i = 0, n, number_of_frequencies, maxy;
            float tr, ti;

            // Clears all 2 × sample_rate floats, since the reorder and butterflies touch every
            // entry.
            for (j = 0; j < 2 * sample_rate; j++) vector[j] = 0.0f;

            for (j = 0; j < sample_rate; j++) {
                if (j < number_of_samples) vector[2 * j] = data[j];
                else vector[2 * j] = 0;
                vector[2 * j + 1] = 0.0f;
            }
            // Counts floats, twice the number of complex points.
            number_of_frequencies = ((ulong)sample_rate) << 1;

            // Bit-reversal reorder: i is the bit-reversed counterpart of j, both float indices of
            // pairs. Swapping only when i > j exchanges each pair once, and the mirrored swap
            // handles the complementary indices, so j walks only the lower half.
            for (j = 0; j < number_of_frequencies / 2; j = j + 2) {

                if (i > j) {
                    SWAP(i, j);
                    SWAP(i + 1, j + 1);
                    if ((i / 2) < number_of_frequencies / 4) {
                        SWAP(number_of_frequencies - (j + 2), number_of_frequencies - (i + 2));
                        SWAP(number_of_frequencies - (j + 2) + 1, number_of_frequencies - (i + 2) + 1);
                    }

                }
                // Bit-reversed increment of i: clears set high bits from the top down and then
                // sets the first clear one.
                n = number_of_frequencies >> 1;
                while ((n >= 2) && (i >= n)) {
                    i -= n;
                    n >>= 1;
                }
                i += n;
            }

            // Butterfly passes: n is the current sub-transform size in floats and doubles each
            // pass until it reaches the full length.
            for (n = 2; number_of_frequencies > n; n = maxy) {
                double wr, wi, rad, wdr, wdi, wtemp;

                maxy = n << 1;

                rad = (double)sign * (3.14159265358979323846 * 2.0 / (double)n);
                // wdr = -2 sin²(θ/2) = cos θ - 1 and wdi = sin θ, so the update below multiplies w
                // by e^{iθ} without a sine or cosine call per step.
                wtemp = Math.Sin(0.5 * rad);
                wdr = -2.0 * wtemp * wtemp;
                wdi = Math.Sin(rad);
                wr = 1.0;
                wi = 0.0;

                for (i = 1; i < n; i += 2) {
                    for (j = i; j <= number_of_frequencies; j += maxy) {
                        tr = (float)(wr * (double)vector[j + n - 1] - wi * (double)vector[j + n]);
                        ti = (float)(wr * (double)vector[j + n] + wi * (double)vector[j + n - 1]);
                        vector[j + n - 1] = vector[j - 1] - tr;
                        vector[j + n] = vector[j] - ti;
                        vector[j - 1] += tr;
                        vector[j] += ti;
                    }

                    wtemp = wr;
                    wr = wr * wdr - wi * wdi + wr;
                    wi = wi * wdr + wtemp * wdi + wi;
                }
            }
            BasisFrequenz = 0;
            int index = 0;
            float maxi = 0;
            // i steps over float pairs 50..10000, i.e. bins 25..5000; BasisFrequenz briefly holds
            // the float index of the largest magnitude.
            for (i = 50; i <= 10000; i += 2) {
                index = (int)(i / 2);
                amp[index, a] = (float)(Math.Sqrt(Math.Pow(vector[i], 2) + Math.Pow(vector[i + 1], 2)));
                if (amp[index, a] > maxi) { BasisFrequenz = i; maxi = amp[index, a]; }
                Spec[index, a] = amp[index, a];
                // Each magnitude goes to both index and index + 1; the next bin overwrites index +
                // 1, so only bin 5001 keeps a copy.
                Spec[index + 1, a] = amp[index, a];
            }

            Spec[0, a] = 0;
            for (n = 1; n < 30; n++) {
                // 29 passes of an in-place three-point average over 1..5999, where each point
                // already sees its left neighbour smoothed in the same pass; this widens and
                // flattens peaks before bestimmePeaks.
                for (index = 1; index < 6000; index++) Spec[index, a] = (Spec[index, a] + Spec[index - 1, a] + Spec[index + 1, a]) / 3;
            }
            // Bins below 50 copy bin 50, so the low end holds no separate values.
            for (index = 0; index < 50; index++) Spec[index, a] = Spec[50, a];

            // Converts the float index to a bin number, e.g. 880 becomes 440.
            BasisFrequenz /= 2;
        }

        void SWAP(ulong a, ulong b) {
            float temp = vector[b];

            vector[b] = vector[a];
            vector[a] = temp;
        }

        public void ShortFourieranalyse() {
            // Analyses one 8192-point segment starting at fourier[2000] into slot 1, sets
            // Frequenz[Track] to the FFT's strongest bin and normalizes slot 1's peak heights to
            // the tallest one.
            uint i;
            ulong x = 0;
            byte w = 0;
            ulong z;
            int Startpos = 2000;

            ulong Anzahl = 8192;


            System.DateTime now = DateTime.Now;

            Abschnitt = 1;
            data[0] = fourier[(Startpos)];

            for (i = 1; i <= Anzahl; i++) {

                // 8193 points are copied, but ComplexFFT uses only the first 8192.
                data[i] = fourier[Startpos + (int)i];
            }

            ComplexFFT(Anzahl, 32768, 1, 1);



            bestimmePeaks(1);

            i = 0;

            double Hmax = 0;

            for (i = 1; i <= Peakzahl[1]; i++) {
                if (Peakhohe[i, 1] > 12.0 * Hmax) Hmax = Peakhohe[i, 1];
            }

            Frequenz[Track] = BasisFrequenz;

            int m;
            double hohe = 0.0;
            MaxPeak = 0;
            for (m = 1; m <= Peakzahl[1]; m++) {
                if (Peakhohe[m, 1] > hohe) hohe = MaxPeak = Peakhohe[m, 1];
            }

            for (m = 1; m <= Peakzahl[1]; m++) {
                // With no peaks found, this loop does not run and PeakAmp keeps its old values.
                PeakAmp[m, 1] = Peakhohe[m, 1] / MaxPeak;
            }

            TimeSpan ts = DateTime.Now - now;


            x = 1;
        }


        public void Fourieranalyse() {     // für alle Spektren
            // 17 segments of 4096 points, each one eighth of the 32768 points per second; segment
            // n covers fourier[4096n] to fourier[4096n + 4095], e.g. segment 2 is 8192..12287, and
            // each result lands in slot n.
            Abtastwerte = 4096;
            int i;
            int skal2 = (int)Abtastwerte;
            int j, k;
            int n;
            for (n = 0; n <= 16; n++) {
                Abschnitt = n;
                j = skal2 * n;
                k = j + skal2;
                for (i = j; i < k; i++) {
                    data[i - j] = fourier[i];


                }

                ComplexFFT(Abtastwerte, 32768, 1, Abschnitt);

                bestimmePeaks(n);

            }

            PeakZahlMaximum = 0;

            // PeakZahlMaximum gets the largest peak count of any segment; PeakReferenz is set to 2
            // further down.
            for (n = 0; n <= 16; n++) {
                if (Peakzahl[n] > PeakZahlMaximum) {
                    PeakZahlMaximum = Peakzahl[n];
                    PeakReferenz = n;
                }

            }

            MaxPeak = 0.0;
            // MaxPeak is the tallest peak over all segments and is the normalizer for PeakAmp.
            for (n = 0; n <= 16; n++) {
                for (j = 1; j <= Peakzahl[n]; j++) {
                    if (Peakhohe[j, n] > MaxPeak) {
                        MaxPeak = Peakhohe[j, n];
                        BasisPeak = Peak[j, n];
                    }
                }
            }

            j = 1;
            PeakReferenz = 2;   // temp
            while (Peakhohe[j, PeakReferenz] < MaxPeak * 0.1 && j < Peakzahl[PeakReferenz]) j++;
            // The loop above walks segment 2's peaks to the first one reaching 10% of MaxPeak, or
            // stops at the last; e.g. heights 0.5, 3, 20 with MaxPeak 20 give limit 2 and j = 2.
            // With no peaks in segment 2, Peak[1, 2] is 0.
            BasisPeak = Peak[j, PeakReferenz];

            Frequenz[Track] = BasisPeak;

            n = PeakReferenz;
            int Zahl = Peakzahl[n];
            for (i = 1; i <= Zahl; i++) {
                Freq[i] = Peak[i, n];    //zur Fixierung der Referenzpeakfrequenz
                Standard[i] = Peak[i, n];
                double uni = Peak[i, n] / BasisPeak;
                // teil is the integer part of 1.1 × frequency / BasisPeak, and rest the signed
                // remainder after teil base periods. With BasisPeak 100: 295 gives teil 3 and
                // Relativ 3; 250 gives teil 2, rest 0.5 and Relativ 2.5; 125 gives teil 1, rest
                // 0.25 and Relativ 1.25.
                int teil = (int)((int)(Peak[i, n] * 1.1) / BasisPeak);
                double rest = (Peak[i, n] - teil * BasisPeak) / BasisPeak;
                Relativ[i] = uni;
                if (teil > 0) Relativ[i] = teil;
                if (rest > 0.15 && rest < 0.35) Relativ[i] = teil + 0.25;
                if (rest >= 0.35 && rest < 0.6) Relativ[i] = teil + 0.5;
            }

            for (int o = 1; o <= Zahl; o++) {
                for (n = 0; n <= 16; n++) {
                    PeakAmp[o, n] = 0;
                    for (i = 1; i <= Peakzahl[n]; i++) {
                        // For each reference partial and segment, a peak within ±10% of its
                        // frequency gives its height relative to MaxPeak; the last match wins, and
                        // no match gives 0.
                        if (Peak[i, n] >= Standard[o] * 0.9 && Peak[i, n] <= Standard[o] * 1.1) {
                            PeakAmp[o, n] = Peakhohe[i, n] / MaxPeak;
                        }
                    }

                }
            }
        }

        public void NeutraleFourieranalyse() {     // für alle Spektren
            // Same analysis with 2048-point segments, one sixteenth of the 32768 points per second
            // each, but Frequenz[Track] is left as it is.
            Abtastwerte = 2048;
            int i;
            int skal2 = (int)Abtastwerte;
            int j, k;
            int n;
            for (n = 0; n <= 16; n++) {
                Abschnitt = n;
                j = skal2 * n;
                k = j + skal2;
                for (i = j; i < k; i++) {
                    data[i - j] = fourier[i];


                }

                ComplexFFT(Abtastwerte, 32768, 1, Abschnitt);

                bestimmePeaks(n);

            }

            PeakZahlMaximum = 0;

            for (n = 0; n <= 16; n++) {
                if (Peakzahl[n] > PeakZahlMaximum) {
                    PeakZahlMaximum = Peakzahl[n];
                    PeakReferenz = n;
                }

            }

            MaxPeak = 0.0;
            for (n = 0; n <= 16; n++) {
                for (j = 1; j <= Peakzahl[n]; j++) {
                    if (Peakhohe[j, n] > MaxPeak) {
                        MaxPeak = Peakhohe[j, n];
                        BasisPeak = Peak[j, n];
                    }
                }
            }

            j = 1;
            PeakReferenz = 2;   // temp
            while (Peakhohe[j, PeakReferenz] < MaxPeak * 0.1 && j < Peakzahl[PeakReferenz]) j++;
            BasisPeak = Peak[j, PeakReferenz];
            // A base below 40 is doubled, e.g. 30 becomes 60.
            if (BasisPeak < 40) BasisPeak = BasisPeak * 2;
            n = PeakReferenz;
            int Zahl = Peakzahl[n];
            for (i = 1; i <= Zahl; i++) {
                Freq[i] = Peak[i, n];    //zur Fixierung der Referenzpeakfrequenz
                Standard[i] = Peak[i, n];
                double uni = Peak[i, n] / BasisPeak;
                int teil = (int)((int)(Peak[i, n] * 1.1) / BasisPeak);
                double rest = (Peak[i, n] - teil * BasisPeak) / BasisPeak;
                Relativ[i] = uni;
                if (teil > 0) Relativ[i] = teil;
                if (rest > 0.15 && rest < 0.35) Relativ[i] = teil + 0.25;
                if (rest >= 0.35 && rest < 0.6) Relativ[i] = teil + 0.5;
            }
            // Normalizes every peak of every segment by its own index, without matching it to the
            // reference partials.
            for (n = 0; n <= 16; n++) {
                for (i = 1; i <= Peakzahl[n]; i++) {
                    PeakAmp[i, n] = Peakhohe[i, n] / MaxPeak;
                }
            }
        }

        public void bestimmePeaks(int a) {


            // Clears slots 0..32, so peaks from an earlier call cannot survive.
            Hauptpeak[a] = 0;
            Peakzahl[a] = 0;
            int w = 0;

            for (w = 0; w <= 32; w++) {
                Peak[w, a] = 0.0;
                Peakhohe[w, a] = 0.0;

            }

            int j;
            double hmax = 0.0;
            // Hauptpeak is the bin with the largest smoothed value in 51..5999; 5% of its height
            // is the minimum rise a peak must show above the preceding valley.
            for (w = 51; w < 6000; w++) {
                if (Spec[w, a] > hmax) {
                    Hauptpeak[a] = w;
                    hmax = Spec[w, a];
                }
            }

            int flag = 1;
            double htemp = 0.0;
            double maxi = 0.0;
            double max = Spec[Hauptpeak[a], a];
            int kk = 0;
            int imax = 0;

            // Two-state scan over bins 25..4000. While rising (flag 1), the running maximum is
            // tracked. When the value drops below 90% of it, the peak ends and is stored if it
            // stands more than 5% of the main peak above the last valley; then the scan switches
            // to valley tracking.
            for (w = 25; w <= 4000; w++) {
                if (flag == 1) {


                    if (Spec[w, a] > maxi) { imax = w; maxi = Spec[w, a]; };
                    if (Spec[w, a] < maxi * 0.9) {
                        if ((maxi - htemp) > 0.05 * Spec[Hauptpeak[a], a]) {
                            // kk stops at 31, so later peaks overwrite slot 31.
                            if (kk < 31) kk++;
                            // Bin index to frequency by 44100 / 32768; e.g. bin 1000 gives about
                            // 1345.8.
                            Peak[kk, a] = imax * 44100.0 / 32768.0;
                            Peakhohe[kk, a] = maxi;
                            if (Peak[kk, a] == Hauptpeak[a]) HauptIndex[a] = kk;

                        }
                        flag = -1;
                        htemp = Spec[w, a];
                    }
                }

                if (flag == -1) {
                    if (Spec[w, a] < htemp) htemp = Spec[w, a];
                    // A value over 110% of the valley minimum starts the next rise, with that
                    // value as the new running maximum.
                    if (Spec[w, a] > htemp * 1.10) {
                        htemp = maxi = Spec[w, a];
                        flag = 1;
                    }

                }

            }

            Peakzahl[a] = kk;



        }

        public void StartRecord() {
        }

        public void StartMicro() {

            CaptureBufferDescription CaptureDesc;
            CaptureDesc = new CaptureBufferDescription();

            // Uses the first capture device in the collection.
            CaptureDeviceGuid = devices[0].DriverGuid;
            Mic = new Capture(CaptureDeviceGuid);
            short Channels = 2;

            InputFormat = new WaveFormat();
            InputFormat.Channels = Channels;
            InputFormat.FormatTag = WaveFormatTag.Pcm;
            InputFormat.SamplesPerSecond = SampleRate;
            InputFormat.BitsPerSample = Bits;
            InputFormat.BlockAlign = (short)(Channels * (Bits / 8));
            InputFormat.AverageBytesPerSecond = InputFormat.BlockAlign * SampleRate;
            // Stereo 16-bit gives BlockAlign 4 and 176400 bytes per second at 44100, so 300
            // seconds make a buffer of 52,920,000 bytes.
            CaptureDesc.BufferBytes = InputFormat.AverageBytesPerSecond * 300;
            CaptureDesc.Format = InputFormat;

            CaptureBufferSize = CaptureDesc.BufferBytes;



            try {
                // Frees a buffer from an earlier start; the exception when none exists yet is
                // ignored.
                CapBuff.Dispose();
            }
            catch { };

            try {
                CapBuff = new CaptureBuffer(CaptureDesc, Mic);
                TonIndex = 0;

                // true makes the capture loop around the buffer.
                CapBuff.Start(true);
            }
            catch { MessageBox.Show("Es ist kein Mikrofon angeschlossen oder es gibt zuwenig Speicherplatz", "Start Mikro"); }
        }

        public int StopMicro() {
            int count = 0;

            try {
                CapBuff.Stop();
                CapBuff.GetCurrentPosition(out CapturePosition, out ReadPosition);
                // Data are read from offset 0, with LockSize one less than the read position; the
                // length of the array returned becomes NumSamples and the return value, or 0 if
                // anything throws.
                int LockSize = ReadPosition - 1;
                CapData = (short[])CapBuff.Read(0, typeof(short), LockFlag.None, LockSize);
                NumSamples = CapData.Length;
                count = NumSamples;

            }
            catch { count = 0; }
            return (count);
        }

        public void GetRecord()     // Aufnahme 
        {
            CaptureBufferDescription CaptureDesc;
            CaptureDesc = new CaptureBufferDescription();

            CaptureDeviceGuid = devices[0].DriverGuid;
            Mic = new Capture(CaptureDeviceGuid);

            short Channels = 1;

            InputFormat = new WaveFormat();
            InputFormat.Channels = Channels;
            InputFormat.FormatTag = WaveFormatTag.Pcm;
            InputFormat.SamplesPerSecond = SampleRate;
            InputFormat.BitsPerSample = Bits;
            InputFormat.BlockAlign = (short)(Channels * (Bits / 8));
            InputFormat.AverageBytesPerSecond = InputFormat.BlockAlign * SampleRate;
            // Mono 16-bit gives 88200 bytes per second, so 10 seconds make 882000 bytes.
            CaptureDesc.BufferBytes = InputFormat.AverageBytesPerSecond * 10;   // 10 Sek
            CaptureDesc.Format = InputFormat;

            CaptureBufferSize = CaptureDesc.BufferBytes;
            short[] captureData = null;


            try {
                CapBuff = new CaptureBuffer(CaptureDesc, Mic);
                TonIndex = 0;

                CapBuff.Start(true);
                captureData = null;
                // Blocks the calling thread for four seconds while the buffer fills.
                System.Threading.Thread.Sleep(4000);

                CapBuff.Stop();

                double Max = 0;
                CapBuff.GetCurrentPosition(out CapturePosition, out ReadPosition);

                int LockSize = ReadPosition - 1; //length
                captureData = (short[])CapBuff.Read(0, typeof(short), LockFlag.None, LockSize);
                NumSamples = captureData.Length / 2;


                // Moves Offset past the data read, wrapped to the buffer size, for the next
                // ReadBuffer call.
                Offset += captureData.Length;
                Offset %= CaptureBufferSize;
                for (int i = 0; i < NumSamples; i++) {
                    samples[i] = captureData[i];
                    if (samples[i] > Max) Max = samples[i]; ;
                }

                if (Max > 0) {
                    // Only the positive maximum counts; e.g. Max 8000 with Amplitude 16000 doubles
                    // every sample.
                    double faktor = Amplitude / Max;
                    for (int i = 0; i < NumSamples; i++) {
                        samples[i] = (int)(faktor * samples[i]);
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Kein Mikrofon angeschlossen");
            }

            int rtn = 1;
            rtn++;
        }



        public void CutSample(double Lange) {   // wird nicht beutzt
            double peak;
            double limit;
            int i;
            int start = 0;

            if (Lange > 4.0) Lange = 4.0;
            // Lange is capped at 4 seconds, i.e. at most 176400 points.
            int Length = (int)(44100.0 * Lange);
            differential[0] = 0;


            for (i = 1; i <= NumSamples; i++) {
                // One-pole smoothed derivative in integer arithmetic: d[i] = (x[i] - x[i-1] +
                // 5·d[i-1]) / 6; a jump from 0 to 600 with d = 0 gives 100.
                differential[i] = (samples[i] + 5 * differential[i - 1] - samples[i - 1]) / 6;
            }

            // echte Ableitung über knapp 1ms in entry

            //Sample max
            peak = 0.0;
            for (i = 1; i <= NumSamples; i++) {
                if (differential[i] > peak) peak = differential[i];
            }

            limit = peak * 0.25;

            for (i = 0; i <= NumSamples; i++) {
                if (differential[i] > limit) {
                    start = i;
                    // Backs off 300 points, about 6.8 ms at 44100, so the attack is kept.
                    if (i <= 300) break;
                    start = i - 300;
                    break;
                }
            }

            // Keeps start + Length within the 200001-entry buffer for the shift below.
            if (start > 100000) start = 100000;  // Überlauf sonst möglich

            NumSamples = Length;
            // Example: Lange 2 and start 1500 keep samples[1500..89699] as samples[0..88199].
            if ((NumSamples + start) > 200000) NumSamples = 200000 - start;

            for (i = 0; i < NumSamples; i++) {
                samples[i] = samples[i + start];
            }

            for (i = NumSamples; i < 200000; i++) {
                samples[i] = 0;
            }
        }



        public void CutVorlauf(double Lange) {
            double peak;
            double limit;
            int i;
            int start = 0;

            // Values above 4 become 3, while 4 itself stays 4.
            if (Lange > 4.0) Lange = 3.0;
            int Length = (int)(44100.0 * Lange);

            //Sample max
            peak = 0.0;
            for (i = 1; i <= NumSamples; i++) {
                if (samples[i] > peak) peak = samples[i];
            }

            // The onset threshold is 3% of the positive peak; e.g. peak 20000 gives 600, and a
            // first sample above it at 5000 gives start 4900.
            limit = peak * 0.03;

            for (i = 0; i <= NumSamples; i++) {
                if (samples[i] > limit) {
                    start = i;
                    if (i <= 100) break;
                    // Backs off 100 points so the attack is kept; an all-zero buffer gives start
                    // 0.
                    start = i - 100;
                    break;
                }
            }

            NumSamples = Length;
            // Keeps start + NumSamples within the 200000 points that are shifted.
            if ((NumSamples + start) > 200000) NumSamples = 200000 - start;
            for (i = 0; i < NumSamples; i++) {
                samples[i] = samples[i + start];
                left[i] = left[i + start];
            }

            // Only samples is zeroed past the cut; left keeps what lies beyond.
            for (i = NumSamples; i < 200000; i++) {
                samples[i] = 0;
            }
        }

        private void Poll(Object sender, EventArgs e) {
            // One buffer read per event.
            ReadBuffer();  // scheint auch zu füllen, eventuell nach 5 Sek gelesen
        }

        /// <summary>
        /// Reads what the capture has written since Offset and appends it to samples at TonIndex;
        /// once that index would reach 140000 it resets to 0 and stops recording.
        /// </summary>
        private void ReadBuffer() {   // read from Buffer and push to list
            short[] captureData = null;
            int i;
            int ValidSamples = 0;
            CapBuff.GetCurrentPosition(out CapturePosition, out ReadPosition);
            int LockSize = ReadPosition - Offset;

            string mes;

            // Wraps around the buffer end: with size 1000, ReadPosition 100 and Offset 900 the
            // difference -800 becomes 200.
            if (LockSize < 0) LockSize += CaptureBufferSize;   // neue Daten?

            mes = "LockSize = " + LockSize.ToString();

            // Rounds down to a multiple of 4, e.g. 1027 becomes 1024.
            LockSize = (LockSize / 4) * 4;  // auf 4 runden
            mes += " -> " + LockSize.ToString();

            if (LockSize == 0) return;        // falls alte Daten ausgeben 
            // At most SampleRate units are read per call.
            if (LockSize > SampleRate) LockSize = SampleRate;

            captureData = null;
            captureData = (short[])CapBuff.Read(Offset, typeof(short), LockFlag.None, LockSize);
            ValidSamples = captureData.Length / 2;


            Offset += captureData.Length;
            Offset %= CaptureBufferSize;

            for (i = 0; i < ValidSamples; i++) {
                RawData[i] = captureData[i];
                samples[TonIndex + i] = RawData[i];
            }
            // StopRecord stops the capture once the next block would reach index 140000.
            if (TonIndex + ValidSamples < 140000) {
                TonIndex = TonIndex + ValidSamples;
            }
            else {                                     //wird nach Verlassen der fkt übertragen
                TonIndex = 0;
                StopRecord();

            }
        }

        private void Start_Click(object sender, EventArgs e) {
            // Restarts looping capture on the buffer that StartMicro or GetRecord created.
            StartTimer(); CapBuff.Start(true);
        }
        private void StopRecord() {
            StopTimer();
            // Stops the capture buffer; ReadBuffer calls this when samples is full.
            CapBuff.Stop();
        }

        private void StartTimer() {
        }

        private void StopTimer() {
        }
    }
}
