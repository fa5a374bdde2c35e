/*
 * Holds the shared static state of the Window1 partial class: paths, status flags, timers, thread
 * entry delegates, audio buffers and per-track sound parameters. It also defines the nested
 * MakeKlang class, which builds one-cycle lookup tables and fills a row of the shared sample array
 * for one signal of one track. Most parameter arrays are indexed first by track (NumTracks = 20)
 * and then by signal (Signale = 17), so a setting is read as Array[track, signal]. Static
 * initializers run top to bottom, so size fields such as NumTracks, Signale, Samples and
 * NumSamples must stay above the arrays sized from them, and random must stay above Klang.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using Microsoft.DirectX.DirectSound;
using System.Runtime.InteropServices;
using Diag = System.Diagnostics;
using System.Media;
using Microsoft.Win32;

namespace Synth
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Built from the user's Personal folder plus a "Keyboard" subfolder with a trailing
        /// backslash, so callers can append a file name directly.
        /// </summary>
        public static string Homepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\";

        private static int Demo = 1;
        private static int Frei = 1;

        private static int FormatTyp=0; // 0 für Piano.syn (NumTon Loudness OT F0 OT, F1,...)  bzw    1 für eigenes Format (NumTon Label1...Label9...WertLabel1...WertLabel9...)
        public static int Stil = 0;
        public static int ErrorMess = 0;

        public static int MIDILoaded = 0;
        public static int MIDIChanged = 0;

        public static int stop = 0;

        public static string Copyright = "Not Registered";

        public static string[] SoundCopyright = new string[17];

        public static string Autor = "Not Registered"; 
        public static string User = "Not Registered";
        public static string EMail = "";
        public static string ErstInstallation = "";
        public static string Song = "Not Registered";

        /// <summary>
        /// Bound to the parameterless static methods PlayMelody and ResetTracks so each can be
        /// handed to a new Thread; changing either method's signature breaks these initializers.
        /// </summary>
        private static ThreadStart del = new ThreadStart(PlayMelody);
        private static ThreadStart DEL = new ThreadStart(ResetTracks);

        /// <summary>
        /// Same pattern for Speichern, which must stay a parameterless static method for this
        /// ThreadStart to compile.
        /// </summary>
        private static ThreadStart SaveWaveFile = new ThreadStart(Speichern);
        public static string SaveMicFileName = "";

        public static double Mikro = 0.7;
        public static double Musik = 0.7;

        public static string SPKName = "";

        public static int Size12 = 12;
        public static int Size14 = 14;
        public static int Size16 = 16;

        private static string SaveWaveFileName = "";

        public static SoundPlayer myPlayer = new SoundPlayer();

        public static int MicEin = 0;
        public static int RecEin = 0;
        private static int InitReady = 0;
        public static int PlayReady = 0;
        public static int MelodyReady = 0;

        public static double InfoWert=0;

        private static double[,] Back = new double[5, 20];

        public static DateTime PlayStart = DateTime.Now;

        public static int SollShape = 0;
        // Variablen für die Samples

        public static double[,] FSam = new double[17, 17];
        /// <summary>
        /// Per-signal, per-slot short sample store of 88201 entries, one more than the 88200 held
        /// in Samples. LoopAnfang, LoopEnde and FSam below use the same [17, 17] indexing.
        /// </summary>
        public static short[,,] spk = new short[17, 17, 88201];
        public static int[,] LoopAnfang = new int[17, 17];
        public static int[,] LoopEnde = new int[17, 17];
        public static int[] NumSam = new int[17];
        public static double[] FSample = new double[17];




        // Variablen für die Wavetabelle
        public static string Info = " "; 
        public static string LatenzInfo = ""; 
        public static int Latenz = 0;
        public static string InfoPhaser = "";
        /// <summary>
        /// Indexed as [17, 21, 402], with NumWTB giving one count per first index; Wtb uses 2205
        /// points per row instead.
        /// </summary>
        private static float[, ,] Wavetable = new float[17, 21, 402];
        private static int[] NumWTB=new int[17];
        private static int WTBIndex = 0;
        private static float[,] Wtb = new float[21, 2205];

        private static double Hohe = 200;
        private static double Breite = 200;
        public static int Running = 0;
        public static int RunAll = 0;


        private static int Tabeinstellung = 0;
        private static double Zeitposition = 0;
        private static int AbsZeit = 0;

        // Variablen für die Schweb Filter

        public static float[] LiRaw = new float[88201];   // Schwebungsfilter
        public static float[] ReRaw = new float[88201];
        private static float[] LiSchweb = new float[88201];
        private static float[] ReSchweb = new float[88201];
        private static float[] ReOrginal = new float[88201];
        private static float[] LiOrginal = new float[88201];
        private static double[] ReHull = new double[201];
        private static double[] LiHull = new double[201];

        // Parameter für Überlagerung von Phasen

        private static int NumSamples = 44100 * 3;
        public static float[,] sample = new float[17, 88201];

        /// <summary>
        /// NumSamples is 132300 here (3 × 44100). If it were moved below these arrays, its value
        /// would still be 0 when they are created, and they would all have length zero.
        /// </summary>
        public static float[] mono = new float[NumSamples];
        public static float[] ex = new float[NumSamples];
        public static float[] y1 = new float[NumSamples];
        public static float[] y2 = new float[NumSamples];
        public static float[] y3 = new float[NumSamples];
        public static float[] kopie = new float[NumSamples];
        public static float[] puffer = new float[NumSamples];

        public static int SpeicherTrack = 0;

        // Parameter für Hall

        public static int OhneHall = 0;  // Setzen auf 1, wenn das Errechnen des Halls übergangen werden soll

        // Variablen für AD SPEICHER

        private static int InsertMode = 1;
        public static int[,] AlterIndex = new int[17, 17];
        public static int Ubersteuert = 0;


        public static int Track = 1;
        public static int OldTrack = 1;
        public static int Trackwahl = 1;

        /// <summary>
        /// Not const, so every per-track array below depends on this field being initialized first;
        /// moving it lower would make them empty arrays.
        /// </summary>
        private static int NumTracks = 20;

        /// <summary>
        /// One entry per track, sized from NumTracks.
        /// </summary>
        private static int[] EnvelopeInit = new int[NumTracks];

        // Timer

        public static DispatcherTimer MelodyTimer = new DispatcherTimer();
        /// <summary>
        /// A DispatcherTimer created without a Dispatcher binds to the dispatcher of the thread
        /// that creates it. These are static fields, so their Tick handlers run on whichever thread
        /// first touches Window1.
        /// </summary>
        public static DispatcherTimer DemoTimer = new DispatcherTimer();
        public static DispatcherTimer FMTimer = new DispatcherTimer();
        public static DispatcherTimer RingTimer = new DispatcherTimer();
        public static DispatcherTimer MidiTimer = new DispatcherTimer();
        public static DispatcherTimer KeyTimer = new DispatcherTimer();
        public static DispatcherTimer SampleTimer = new DispatcherTimer();
        public static DispatcherTimer RecordTimer = new DispatcherTimer();
        public static DispatcherTimer WtbRecordTimer = new DispatcherTimer();
        public static DispatcherTimer PlayTimer = new DispatcherTimer();
        public static DispatcherTimer PMTimer = new DispatcherTimer();

        public static DateTime KeyRecord = new DateTime();
        public static DateTime TrackRecord = new DateTime();

        public static int KeyRecorded = 0;
        public static int TastenEventNummer = 0;

        public static int InitRecordTicks = 0;


        //Time-Variablen nur für die Berechnungen (ohne SPK)

        public static short[] wav = null;
        public static int MaxAmp = 0;
        public static int MinAmp = 0;
        public static int SamplesSecond = 44100;
        /// <summary>
        /// 88200 samples, two seconds at SamplesSecond. makeSample clamps every length to this
        /// value.
        /// </summary>
        public static int Samples = 44100 * 2;
        public static int LupenDauer = 1000;    // Millisekunden
        public static double WellenLange = 100; // Frequenzwechsel * 1000 durch Lupenbreite in Millisekunden


        /// <summary>
        /// Sized from Samples, which is declared above, so the array has 88200 entries.
        /// </summary>
        private static float[] PhOut = new float[Samples];

        public static float[] y = new float[Samples];
        public static int[] ableit = new int[Samples];
        public static float[] effect = new float[Samples];
        public static float[] oszillator = new float[Samples];

        public static float[] pegel = new float[257];
        public static float[] vorpegel = new float[257];
        public static int[] phasen = new int[257];

        // Parameter für Audioausgabe

        public static short[] sam = new short[2 * Samples];
        /// <summary>
        /// Twice Samples, 176400 entries, the same size as sam.
        /// </summary>
        public static short[] pia = new short[2 * Samples];
        /// <summary>
        /// Nine rows of SamplesSecond + 1 = 44101 entries.
        /// </summary>
        public static int[,] piano = new int[9, SamplesSecond+1];

        public static double[] frei = new double[1000];

        // Tabs

        private static int Signale = 17;

        /// <summary>
        /// Relies on Signale (17) being set before this line. The name differs only by case from
        /// sample and from Samples.
        /// </summary>
        private static int[,] samples = new int[Signale, Samples];

        private static int[] schweb = new int[Samples];

        //***********  Frequenz und Filtervariablen  ******************

        private static double fi = 0.022675736961451247; // 1 /(SamplesSekund - 1)
        private static double Alphafaktor = 99; // 99

        /// <summary>
        /// Indexed [track, 0..8], the reverse of Wavefile further down.
        /// </summary>
        public static string[,] WaveName = new string[ NumTracks, 9];
        public static string[,] Bank = new string[ NumTracks, 9];
        public static string[] Soundname = new string[ NumTracks];

        // Variablen für AD-Speicher

        private static int[,] Eingang = new int[9, 257];
        /// <summary>
        /// Output and output are two separate [9, 4000] arrays that differ only by case.
        /// </summary>
        private static double[,] Output = new double[9, 4000];
        private static double[,] output = new double[9, 4000];

        private static double[,,] FMMod = new double[NumTracks, 5, 2010];


        /// <summary>
        /// Twelve fixed frequency ratios in ascending order, from 0.5 to 8.
        /// </summary>
        public static float[] Ratio = new float[] { 0.5f, 1f, 1.25f, 1.5f, 2f, 2.5f, 3f, 4f, 5f, 6f, 7f, 8f };







        /// <summary>
        /// pm, pe and pg share length 4000. pm differs only by case from the per-track PM array
        /// declared below.
        /// </summary>
        private static double[] pm = new double[4000];
        private static double[] pe = new double[4000];
        private static double[] pg = new double[4000];
        private static double[,] PmWelle = new double[21, 2000];
        private static int PMCount = 0;

        //*********  Einstellparameter  ******

        public static double[] Freq = new double[Signale];
        public static int Oberton = 0;

        /// <summary>
        /// Layout [track, signal] = [20, 17], shared by all the per-signal settings that follow.
        /// </summary>
        public static double[,] Relativ = new double[NumTracks, Signale];
        /// <summary>
        /// makeSample reads Wellenform[t, n] to choose the generator for signal n of track t.
        /// </summary>
        public static int[,] Wellenform = new int[NumTracks, Signale];
        public static double[,] Vol = new double[NumTracks, Signale];
        public static double[,] Pan = new double[NumTracks, Signale];
        public static double[,] FM = new double[NumTracks, Signale];
        public static double[,] AM = new double[NumTracks, Signale];
        public static double[,] SymMod = new double[NumTracks, Signale];

        // Flags für AM, FM und Symmetrie Modifiers

        public static int[,] FM1 = new int[NumTracks, Signale];
        public static int[,] FM2 = new int[NumTracks, Signale];
        public static int[,] FM3 = new int[NumTracks, Signale];
        private static int[] FMSet = new int[5];

        public static double[,] Schwebung = new double[NumTracks, Signale];
        public static double[,] Pitch = new double[NumTracks, Signale];
        public static double[,] PM = new double[NumTracks, Signale];
        public static double[,] Tune = new double[NumTracks, Signale];

        public static int[] SyntheseTyp = new int[NumTracks];
        private static double[,,] Platzhalter = new double[NumTracks, Signale, 4];

        /// <summary>
        /// Alpha ([20, 33, 22]) and alpha ([20, 33, 201]) are distinct arrays that differ only in
        /// case and in their last dimension. AlphaIndex and hatAlpha share the first two
        /// dimensions.
        /// </summary>
        public static double[,,] Alpha = new double[NumTracks, 33, 22];
        private static double[,,] alpha = new double[NumTracks, 33, 201];
        public static int[,] AlphaIndex = new int[NumTracks, 33];
        public static int[,] hatAlpha = new int[NumTracks, 33];  // Zum Speichern für Samples

        public static int[] Quad = new int[NumTracks];
        public static int[,] Ring = new int[NumTracks,5];

        public static int[] Fil = new int[NumTracks];
        public static int[] Hall = new int[NumTracks];
        public static double[] Oktav = new double[NumTracks];
        public static double[] Auto = new double[NumTracks];
        public static double[] Auto2 = new double[NumTracks];
        public static double[,] Reserve = new double[NumTracks, 50];
        /// <summary>
        /// Indexed [slot, track], the transpose of WaveName and Bank, which are [track, slot].
        /// </summary>
        public static string[,] Wavefile = new string[9, NumTracks];

        public static double[] Delay = new double[NumTracks];
        public static double[] DelayMod = new double[NumTracks];
        public static double[] DelayEnv = new double[NumTracks];
        public static double[] DelayBack = new double[NumTracks];
        public static double[] HallZeit = new double[NumTracks];
        public static double[] HallAnteil = new double[NumTracks];

        public static double[] Limiter = new double[NumTracks];
        public static double[] LimitMod = new double[NumTracks];
        public static double[] Kompressor = new double[NumTracks];


        public static double[] Fuzz = new double[NumTracks];
        public static double[] Gate = new double[NumTracks];
        public static double[] Exciter = new double[NumTracks];
        public static double[] ExMod = new double[NumTracks];

        public static double[] FiMod = new double[NumTracks];
        public static double[] FiEnv = new double[NumTracks];
        public static double[] Filter = new double[NumTracks];
        public static double[] HallDelay = new double[NumTracks];
        public static double[] HallExcite = new double[NumTracks];
        public static double[] HallBass = new double[NumTracks];
        public static double[] HallFeed = new double[NumTracks];
        public static double[] Echo = new double[NumTracks];
        public static double[] EchoAnteil = new double[NumTracks];
        public static double[] Tiefpass = new double[NumTracks];
        public static double[] TMod = new double[NumTracks];
        public static double[] TEnv = new double[NumTracks];
        public static double[] Hochpass = new double[NumTracks];
        public static double[] HMod = new double[NumTracks];
        public static double[] HEnv = new double[NumTracks];

        public static double[] WFrequenz = new double[NumTracks];
        public static double[] WTiefe = new double[NumTracks];
        public static double[] WPhase = new double[NumTracks];
        public static double[] WEnv = new double[NumTracks];
        public static double[] WRes = new double[NumTracks];
        public static double[] WOff = new double[NumTracks];
        public static double[] Morphing = new double[NumTracks];
        public static double[] Shift1 = new double[NumTracks];
        public static double[] Shift2 = new double[NumTracks];
        public static double[] Resonator = new double[NumTracks];
        public static double[] Vorlauf = new double[NumTracks];
        public static double[] Gain = new double[NumTracks];
        public static double[] Dampfung = new double[NumTracks];

         
        public static double[] PitchAD = new double[NumTracks];
        public static double[] PitchPM = new double[NumTracks];
        public static double[] Portamento = new double[NumTracks];
        public static double[] PitchDetune = new double[NumTracks];

        public static double[] Chor = new double[NumTracks];
        public static double[] ChorDelay1 = new double[NumTracks];
        public static double[] ChorDelay2 = new double[NumTracks];

        public static double[] Frei1 = new double[NumTracks];
        public static double[] Frei2 = new double[NumTracks];
        public static double[] Frei3 = new double[NumTracks];
        public static double[] Frei4 = new double[NumTracks];

        public static double[] PhaseAdd = new double[NumTracks];
        public static double[] PhaserMul = new double[NumTracks];
        public static double[] Phaser1 = new double[NumTracks];
        public static double[] Phaser2 = new double[NumTracks];
        public static double[] Phaser3 = new double[NumTracks];
        public static double[] Phaser4 = new double[NumTracks];
        public static double[] Phaser5 = new double[NumTracks];

        public static double[] Balance = new double[NumTracks];

        public static double[] PanF = new double[NumTracks];
        public static double[] PanT = new double[NumTracks];
        
        public static double[] DelayFreq = new double[NumTracks];
        public static double[] DelayWet = new double[NumTracks];

        public static double[] HochL = new double[NumTracks];
        public static double[] HochQ = new double[NumTracks];
        public static double[] HochModF = new double[NumTracks];

        public static double[] TiefL = new double[NumTracks];
        public static double[] TiefQ = new double[NumTracks];
        public static double[] TiefModF = new double[NumTracks];
        
        public static double[] BandL = new double[NumTracks];
        public static double[] BandR = new double[NumTracks];
        public static double[] BandQ = new double[NumTracks];
        public static double[] BandModF = new double[NumTracks];
        public static double[] BandMod = new double[NumTracks];
        public static double[] BandEnv = new double[NumTracks];
        public static double[] Resonator2 = new double[NumTracks];
        public static double[] Resonator3 = new double[NumTracks];
        public static double[] Resonator4 = new double[NumTracks];
        public static double[] Resonator5 = new double[NumTracks];
        public static double[] Resonator6 = new double[NumTracks];

        public static double[] DynTiefL = new double[NumTracks];
        public static double[] DynTiefQ = new double[NumTracks];
        public static double[] DynTiefFMod = new double[NumTracks];
        public static double[] DynTiefMod = new double[NumTracks];
        public static double[] DynTiefEnv = new double[NumTracks];

        public static double[,] FMMFreq = new double[NumTracks, 5];
        public static double[,] FMMAmp = new double[NumTracks, 5];


        public static double[] DynTiefR = new double[NumTracks];
        public static double[] ExFilter = new double[NumTracks];
        public static double[] ExStufe1 = new double[NumTracks];
        public static double[] ExStufe2 = new double[NumTracks];
        public static double[] ExStufe3 = new double[NumTracks];
        public static double[] ExWet = new double[NumTracks];

        public static double[] Vorfilter = new double[NumTracks];
        public static double[] VorfilterQuelle = new double[NumTracks];
        public static double[] VorfilterModQuelle = new double[NumTracks];

        public static double[] VorfilterModulation = new double[NumTracks];
        public static double[] VorfilterEnv = new double[NumTracks];
        public static double[] VorfilterResonanz = new double[NumTracks];
        public static double[] VorfilterTyp = new double[NumTracks];
        public static double[] VorfilterResMod = new double[NumTracks];
        public static double[] Reshape = new double[NumTracks];

        public static int Excitertyp = 1;
        
        public static int PresetNummer = 0;
        public static int Reg = 1;
        public static int WaveNumber = 1;
        public static int ADSRRegister = 1;
   

        public static int[] SoundNummer = new int[NumTracks];

        public static short Amplitude = 5000;
        /// <summary>
        /// Starts equal to Amplitude (5000).
        /// </summary>
        public static short AmplitudenEinstellung = 5000;    // Zur Wiederherstellung nach Berechnung der Hüllkurve 
        private static double Velocity = 1; 
        
        // Sequenz Parameter

        public static int SeqTon = 32;
        public static double SeqZeit = 0;

        public partial class MakeKlang
        {
            // MakeKlang.NumSamples (Window1.MakeKlang.Wellenformen.cs) hides Window1.NumSamples. The arrays below are
            // sized from it, not from the outer 132300.
            private float[] rechts = new float[NumSamples];
            /// <summary>
            /// Sized from the NumSamples visible inside MakeKlang, just like rechts.
            /// </summary>
            private float[] links = new float[NumSamples];
            private double A;
            private double AMod;
            private double F1;
            private int m;
            private double Phase;
            private int Index;
            /// <summary>
            /// Rows hold one waveform cycle of 4411 points each: 0 cosine, 1 sine, 2 square, 3
            /// pulse, 4 triangle, 5 saw, 6 chirp, 7 noise. InitWelle does not fill rows 8 and 9, so
            /// they stay zero.
            /// </summary>
            public float[,] Welle = new float[10, 4411];
            private float[,] fm = new float[5, 2205];
            /// <summary>
            /// One stored frequency per signal, 17 entries to match Signale.
            /// </summary>
            private double[] AlteFrequenz = new double[17];
            /// <summary>
            /// 2π, the same value as Window1.P2; the Get methods use it to fold an angle into one
            /// cycle.
            /// </summary>
            private double PI2 = 6.283185307179586;
            private double FDigital = 1;
            public float[] r = new float[17];
            private double wf = 1;
            private double w1 = 1;
            private double w2 = 1;
            private double w3 = 1;
            private int po;
            private int SampleLange;
            private float[] morph1 = new float[NumSamples];
            private float[] morph2 = new float[NumSamples];
            private int Anstieg;
            private float Steigung;
            private float Abfall;
            private double PiFM;
            private double PiAD;
            private float Idx;

            /// <summary>
            /// The tables must exist before any Get method or generator reads Welle, so they are
            /// built here. Because Klang is a static field, this runs during Window1's static
            /// initialization.
            /// </summary>
            public MakeKlang()
            {
                InitWelle();
            }

            /// <summary>
            /// Fills rows 0 to 7 of Welle with one cycle each. Each table runs to index 4410
            /// because the Get methods can produce that index when the phase sits right at the end
            /// of a cycle.
            /// </summary>
            private void InitWelle()
            {
                int i;
                // About 4/4410, so the triangle changes by one full unit every 1102.5 points.
                float Sigma = 0.0009070295F;
                double x;

                // Divides the cycle into 4410 steps, so index 4410 lands exactly on 2π and matches
                // index 0.
                x = PI2 / 4410; // Hier stand früher 4411 die entsprechende 2. Hälfte der Sinuswelle kann daher nicht genau bei 2Pi ankommen.

                // Row 1 sine: index 1102 gives sin(1.570…) ≈ 1, and index 2205 gives ≈ 0.
                for (i = 0; i <= 4410; i++)   // Eliminiert letztes Sample -1
                {
                        Welle[1, i] = (float)Math.Sin(x * i);
                }

                for (i = 0; i <= 4410; i++)  // Eliminiert letztes Sample -1
                {
                        Welle[0, i] = (float)Math.Cos(x * i);
                }

                // Triangle rising edge: 0 at index 0, about 0.9995 at index 1102.
                for (i = 0; i <= 1102; i++)
                {
                        Welle[4, i] = Sigma * i;
                }

                // Falling edge: about 1 at index 1103, falling to 1 − Sigma·2205 ≈ −1 at index
                // 3307.
                for (i = 1103; i <= 3307; i++)
                {
                        Welle[4, i] = 1 - Sigma * (i - 1102);
                }

                // Final rise from −1 at index 3308 to about −0.0005 at index 4410, which closes
                // the cycle near 0.
                for (i = 3308; i <= 4410; i++)
                {
                        Welle[4, i] = -1 + Sigma * ((i - 3308));
                }

                // About 2/4410, so row 5 ramps from −1 at index 0 to about +1 at index 4410.
                Sigma = 0.00045351475F;
                for (i = 0; i <= 4410; i++)  // Eliminiert letztes Sample -1
                {
                        Welle[5, i] = Sigma * i - 1;
                }

                // Square: +1 for indices 0–2204 and −1 for 2205–4410, a 50% duty cycle.
                for (i = 0; i < 2205; i++)
                {
                        Welle[2, i] = 1;
                }

                for (i = 2205; i <= 4410; i++)  // Eliminiert letztes Sample -1
                {
                        Welle[2, i] = -1;
                }

                // Pulse: 0 for the first quarter (0–1102), +1 for indices 1103–2204, −1 for
                // 2205–3306, then 0 to the end.
                for (i = 0; i < 1103; i++)
                {
                        Welle[3, i] = 0;
                }

                for (i = 1103; i < 2205; i++)
                {
                        Welle[3, i] = 1;
                }

                for (i = 2205; i < 3307; i++)
                {
                        Welle[3, i] = -1;
                }

                for (i = 3307; i <= 4410; i++)  // Eliminiert letztes Sample -1
                {
                        Welle[3, i] = 0;
                }

                // Sigma·i² reaches 8·x·4410 = 16π at i = 4410, so the row spans eight sine periods
                // whose rate rises across the table.
                Sigma = (float)(8 * x / 4410.0);
                for (i = 0; i <= 4410; i++)
                {
                    Welle[6, i] = (float)Math.Sin(Sigma * i * i);
                }

                // Values are multiples of 0.001 from −1.0 to 0.999, drawn once from the shared
                // Window1.random. Every cycle therefore replays the same noise pattern until a new
                // MakeKlang is built.
                for (i = 0; i <= 4410; i++)
                {
                    Welle[7, i] = random.Next(-1000, 1000) / 1000f;
                }
            }

            /// <summary>
            /// Folds the angle into one cycle and maps it onto the 4410-step table. Example: Winkel
            /// = 7.0 gives m = 1, Phase ≈ 0.7168 and Index = (int)503.1 = 503. m, Phase and Index
            /// are instance fields, so every call overwrites them.
            /// </summary>
            public float GetSinus(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[1, Index];

            }

            /// <summary>
            /// Same folding as GetSinus but reads the cosine row. Index 0 returns 1.
            /// </summary>
            public float GetCosinus(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[0, Index];

            }

            /// <summary>
            /// Reads the triangle row, so a quarter-cycle angle (π/2) lands at index 1102, near the
            /// peak.
            /// </summary>
            public float GetDreieck(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[4, Index];

            }

            /// <summary>
            /// Saw row: an angle just above 0 returns about −1, and an angle near 2π returns nearly
            /// +1.
            /// </summary>
            public float GetSaw(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[5, Index];
            }

            /// <summary>
            /// Square row: the first half of each cycle returns +1 and the second half returns −1.
            /// </summary>
            public float GetSquare(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[2, Index];
            }

            /// <summary>
            /// Pulse row: returns 0 in the outer quarters of the cycle and ±1 in the middle two.
            /// </summary>
            public float GetPuls(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[3, Index];
            }

            /// <summary>
            /// Chirp row, indexed by phase exactly like the other tables.
            /// </summary>
            public float GetCirp(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[6, Index];                
            }

            /// <summary>
            /// Uses the angle only as a table position, so a given phase always returns the same
            /// noise value.
            /// </summary>
            public float GetNoise(double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[7, Index];
            }

            /// <summary>
            /// General form of the methods above: WF selects the Welle row (0–9) directly, so any
            /// value outside that range throws.
            /// </summary>
            public float GetWelle(int WF, double Winkel)
            {
                m = (int)(Winkel / PI2);    // Zählt zum dem aktuellen Winkel die Anzahl der Kreise hoch
                Phase = Winkel - m * PI2;   // Bildet Restwinkel gegenüber n-vielfachem von 2PI
                Index = (int)(4410 * Phase / PI2);  // Als 0 - 1 auf Index skaliert.
                return Welle[WF, Index];                
            }

            /// <summary>
            /// Takes the position in cycles rather than radians and uses only its fractional part.
            /// Example: ind = 2.25 gives Index = 1102, which on row 1 returns about 1.
            /// </summary>
            public float GetWave(int WF, double ind)
            {
                    Index = (int)(4410 * (ind-(int)ind));
                    return Welle[WF, Index]; 
            }

            /// <summary>
            /// Fills row n of Window1.sample for signal n of track t by dispatching on
            /// Wellenform[t, n]. Dauer is in milliseconds; the generators only receive F and the
            /// computed SampleNum.
            /// </summary>
            public void makeSample(int t, double F, double Dauer, double Velocity, int n)
            {
                
                // Caps the length at two seconds, matching the 88200 entries in Samples.
                if (Dauer > 2000)
                {
                    Dauer = 2000;
                }

                int i;

                // Example: Dauer = 500 gives 44100·500/1000 = 22050 samples, and Dauer = 2000
                // gives 88200.
                int SampleNum = (int)(Window1.SamplesSecond * Dauer / 1000.0);

                if (SampleNum > Window1.Samples)
                {
                    SampleNum = Window1.Samples;
                }

                // Initialisierung

                if (SampleNum == 0)
                {
                    // A length that rounds down to zero samples (under about 0.023 ms) leaves the
                    // sample row untouched.
                    return;
                }

                // Clears only the first 1000 entries of row n before the generator writes.
                for (i = 0; i < 1000; i++)
                {
                    Window1.sample[n, i] = 0;
                }

            // Codes 0–30 choose the built-in shapes. 301 calls makeWave, and 501, 502, 505 and 520
            // call the wavetable generators. Codes 401–408 all call Karplus. Any code without a
            // call here, or not listed at all, writes nothing beyond the cleared first 1000
            // entries.
            switch (Wellenform[t, n])
                {
                case 0:

                        Cosinus(t, F, n, SampleNum);
                        break; 

                case 1:

                        Sinus(t, F, n, SampleNum);
                    

                        break;

                case 2:

                        Rechteck(t, F, n, SampleNum);

                        break;

                case 3:

                        Dreieck(t, F, n, SampleNum);
                                            
                        break;

                // Code 4 has no generator call, like 8, 10, 14, 18, 20–29, 503 and 504.
                case 4:

                        

                break;

                case 5:

                        Absolut(t, F, n, SampleNum);
                   
                    break;


                case 6:

                        FMAkkord(t, F, n, SampleNum);
                    
                        break;


                case 7:

                        Sinuid(t, F, n, SampleNum);
                       
                        break;


                case 8:


                break;

                case 9:

                        RingOdd(t, F, n, SampleNum);
                    
                break;

                case 10:



                break;

                case 11:

                        Cirp(t, F, n, SampleNum);
                    
                break;

                case 12:

                        TransientPuls(t, F, n, SampleNum);
                    
                break;

                case 13:

                        Saw(t, F, n, SampleNum);
                     

                break;

                case 14:


                break;

                case 15:

                       Break(t, F, n, SampleNum);
                    
                        break;

                case 16:

                        FMOdd(t, F, n, SampleNum);

                break;


                case 17:

                        Quarter(t, F, n, SampleNum);
                    
                break;


                case 18:


                break;

                case 19:

                        RingEven(t, F, n, SampleNum);
                   
                break;

                case 20:

                        

                break;

                case 21:

                break;

                case 22:

                break;

                case 23:

                break;

                case 24:

                break;

                case 25:

                break;
                
                case 26:


                break;

                case 27:


                break;

                case 28:


                break;

                case 29:


                break;

                case 30:

                        makeNoise(t, F, n, SampleNum);

                break;


                // 401 through 408 all call the same Karplus method with the same arguments.
                case 401:

                        Karplus(t, F, n, SampleNum);
                    
                break;

                case 301:

                        makeWave(t, F, n, SampleNum);

                break;

                case 501:

                        makeWavetableKlang(t, F, n, SampleNum);

                    break;


                case 502:

                        makeWavetableKlang2(t, F, n, SampleNum);

                    break;

                case 503:


                    break;

                case 504:


                    break;

               case 505:

                    makeWavetableKlang5(t, F, n, SampleNum);

                    break;

                case 520:

                    makeWavetableKlang20(t, F, n, SampleNum);

                    break;

                case 402:

                     Karplus(t, F, n, SampleNum);

                     break;


                case 403:

                        Karplus(t, F, n, SampleNum);
                     
                break;

                
                case 404:

                        Karplus(t, F, n, SampleNum);

                    break;

                case 405:

                        Karplus(t, F, n, SampleNum);

                    break;

                case 406:

                        Karplus(t, F, n, SampleNum);
                    break;

                case 407:

                        Karplus(t, F, n, SampleNum);

                    break;

                case 408:

                    Karplus(t, F, n, SampleNum);

                    break;


                }
    
            }

        }
        

        /// <summary>
        /// Merck and InitMerk share the [track, 20] layout.
        /// </summary>
        private static int[] OpZahler = new int[9];
        private static int[,] Merck = new int[NumTracks, 20];
        private static int[,] InitMerk = new int[NumTracks, 20];
        private static int OldTab = 0;
        public static double[,] Ober = new double[NumTracks, 17];
        public static int[] hatOber = new int[NumTracks];
        private static double Frequenz = 440;
        private static double TonDauer = 250;
        /// <summary>
        /// A single MIDI instance shared through this static field.
        /// </summary>
        public static MIDI midi = new MIDI();
        private static int[] WaveSample = new int[NumTracks];

        private static int x = 8;

        /// <summary>
        /// 130 entries, enough to index every MIDI note number from 0 to 127.
        /// </summary>
        private static double[] Note = new double[130];
        public static int Dauer = 360;            // In Millisekunden
        public static int Ticks = 180;             // FM-Modulation in Ticks
        public static long Laufzeit = 0;
        public static int[] Eventnummer = new int[33];
        public static int Tonabstand = 0;   // Millisekunden zwischen zwei Tönen im Accord (nicht mehr verwendet)
        public static int Tempo = 120;
        /// <summary>
        /// Computed when this line runs from Amplitude (5000), giving 10000. Later changes to
        /// Amplitude do not update it.
        /// </summary>
        private static double Am = 2 * Amplitude;
        public static double Tf = 500;  // Frequenz von 110 bis 1760 Hz (Korr. wegen Sin(x+Sin(x))
        public static double fa = 10000;  // Anzahl Frequenzen durch (440 Trägheit +1)
        public static int TestTonEin = 1;

        public static DateTime[] Begin = new DateTime[33];
        public static int[] Dur = new int[33];
        public static int[] Lauft = new int[33];
        /// <summary>
        /// DirectSound secondary buffers, 33 slots, each null until assigned. Begin, Dur, Lauft and
        /// Eventnummer have the same length of 33.
        /// </summary>
        public static SecondaryBuffer[] poly = new SecondaryBuffer[33];
        /// <summary>
        /// Must stay above Klang: MakeKlang's constructor reads random to fill the noise table, and
        /// random would still be null if it were initialized later.
        /// </summary>
        public static Random random = new Random();


        // Hier werden die Bausteine erzeugt

        public static LFO LFO1 = new LFO();
        public static LFO LFO2 = new LFO();
        public static LFO LFO3 = new LFO();
        public static ADSR Adsr = new ADSR();
        public static Waves Wave = new Waves();
        public static Drums Drum = new Drums();
        /// <summary>
        /// Building this instance runs InitWelle, so all the lookup tables exist once Window1's
        /// static initialization finishes.
        /// </summary>
        public static MakeKlang Klang = new MakeKlang();
        public static ArpeggioDlg Loop = new ArpeggioDlg();
        public static Tasten Tastatur = new Tasten();
        public static Sinus Sin = new Sinus();
        public static EndeDlg TitelDlg = new EndeDlg();
        public static int EndeDialog = 0;
        public static Allpass Test = new Allpass();

        private static int KeyReadPosition = 0;
        public static int LastEventNummer =1;
        public static int InpNote = 0;

        /// <summary>
        /// Indexed [17, 33]; the second dimension matches the 33 slots of poly.
        /// </summary>
        public static int[,] KanalOn = new int[17, 33];
     
        public static int AktuelleNote = 60;
        public static int AlteNote = 60;
        public static int lange = 1;

        /// <summary>
        /// 2π, the same value as MakeKlang.PI2.
        /// </summary>
        private static double P2 = 6.283185307179586;


    }
}
