/*
 * Loads a bank of drum samples from WAV files under the user's documents folder, hands them out by
 * pitch, and holds the code-behind for four small WPF windows. The Drums constructor sets the key
 * names 35 to 81, then the pitch table, then loads the files, so GetIndex, GetMono and GetStereo
 * rely on a constructed object. A frequency selects the first key whose table pitch reaches its
 * whole-Hz value, and that slot's samples are copied out. SaveSPK, CopyTrack and Track exchange
 * data with their caller through public fields that are set before showing and read after closing.
 * Mic drives microphone playback, monitoring and saving through members of Window1, and stops
 * everything running before each of these actions.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Synth
{
    // *********************************************************************************
    public class Drums
    {
        /// <summary>
        /// Indexed by drum key, and only entries 35 to 81 are set. Each sample's file name is this
        /// text plus ".wav", so changing an entry changes which file is loaded.
        /// </summary>
        public string[] Drumname = new string[128];
        /// <summary>
        /// The folder path ends in a backslash because LoadDrums appends the file name directly.
        /// </summary>
        private string Homepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Waves\\Drums\\";
        /// <summary>
        /// Slot i of ReDrum and LiDrum holds the sample for drum key 35 + i. Slots 0 to 46
        /// (keys 35 to 81) are loaded, each up to 44100 samples per channel.
        /// </summary>
        public short[,] ReDrum = new short[50, 44101];
        /// <summary>
        /// Filled in the same loop as ReDrum. For mono files it gets the same value as ReDrum; for
        /// stereo files it gets the second sample of each frame.
        /// </summary>
        public short[,] LiDrum = new short[50, 44101];
        /// <summary>
        /// The order of the calls below matters: the names must exist before LoadDrums builds file
        /// paths from them, and Note must be filled before any GetIndex call.
        /// </summary>
        public Drums()
        {
            // Each name starts with its three-digit key, so the key is also part of the sample's
            // file name.
            Drumname[35] = "035 Acoustic Kick";
            Drumname[36] = "036 Rock Kick";
            Drumname[37] = "037 Side Stick";
            Drumname[38] = "038 Acoustic Snare";
            Drumname[39] = "039 Handclap";
            Drumname[40] = "040 Electric Snare";
            Drumname[41] = "041 Low Floor Tom";
            Drumname[42] = "042 Closed HiHat";
            Drumname[43] = "043 High Floor Tom";
            Drumname[44] = "044 Pedal HiHat";
            Drumname[45] = "045 Low Tom";
            Drumname[46] = "046 Open HiHat";
            Drumname[47] = "047 Low Mid Tom";
            Drumname[48] = "048 High Mid Tom";
            Drumname[49] = "049 Crash Cymbal 1";
            Drumname[50] = "050 High Tom";
            Drumname[51] = "051 Ride Cymbal 1";
            Drumname[52] = "052 Chinese Cymbal";
            Drumname[53] = "053 Ride Bell";
            Drumname[54] = "054 Tambourine";
            Drumname[55] = "055 Splash Cymbal";
            Drumname[56] = "056 Cowbell";
            Drumname[57] = "057 Crash Cymbal 2";
            Drumname[58] = "058 Vibraslap";
            Drumname[59] = "059 Ride Cymbal 2";
            Drumname[60] = "060 High Bongo";
            Drumname[61] = "061 Low Bongo";
            Drumname[62] = "062 Mute High Conga";
            Drumname[63] = "063 Open High Conga";
            Drumname[64] = "064 Low Conga";
            Drumname[65] = "065 High Timbale";
            Drumname[66] = "066 Low Timbale";
            Drumname[67] = "067 High Agogo";
            Drumname[68] = "068 Low Agogo";
            Drumname[69] = "069 Cabasa";
            Drumname[70] = "070 Maracas";
            Drumname[71] = "071 Short Whistle";
            Drumname[72] = "072 Long Whistle";
            Drumname[73] = "073 Short Guiro";
            Drumname[74] = "074 Long Guiro";
            Drumname[75] = "075 Claves";
            Drumname[76] = "076 High Woodblock";
            Drumname[77] = "077 Low Woodblock";
            Drumname[78] = "078 Mute Cuica";
            Drumname[79] = "079 Open Cuica";
            Drumname[80] = "080 Mute Triangle";
            Drumname[81] = "081 Open Triangle";
            InitFreq();
            LoadDrums();
        }
        // =============================================================================
        private void InitFreq()
        {
            // Equal-tempered pitches with key 69 at 440 Hz and one semitone per key; for example,
            // 440 × 2^(1/12) ≈ 466.164 for key 70. GetIndex maps a frequency back to a key by
            // searching this table upward.
            Note[35] = 61.735;
            Note[36] = 65.406;
            Note[37] = 69.296;
            Note[38] = 73.416;
            Note[39] = 77.782;
            Note[40] = 82.407;
            Note[41] = 87.307;
            Note[42] = 92.499;
            Note[43] = 97.999;
            Note[44] = 103.826;
            Note[45] = 110.000;
            Note[46] = 116.541;
            Note[47] = 123.471;
            Note[48] = 130.813;
            Note[49] = 138.591;
            Note[50] = 146.832;
            Note[51] = 155.563;
            Note[52] = 164.814;
            Note[53] = 174.614;
            Note[54] = 184.997;
            Note[55] = 195.998;
            Note[56] = 207.652;
            Note[57] = 220.000;
            Note[58] = 233.082;
            Note[59] = 246.942;
            Note[60] = 261.626;
            Note[61] = 277.183;
            Note[62] = 293.665;
            Note[63] = 311.127;
            Note[64] = 329.628;
            Note[65] = 349.228;
            Note[66] = 369.994;
            Note[67] = 391.995;
            Note[68] = 415.305;
            Note[69] = 440.000;
            Note[70] = 466.164;
            Note[71] = 493.883;
            Note[72] = 523.251;
            Note[73] = 554.365;
            Note[74] = 587.330;
            Note[75] = 622.254;
            Note[76] = 659.255;
            Note[77] = 698.456;
            Note[78] = 739.989;
            Note[79] = 783.991;
            Note[80] = 830.609;
            Note[81] = 880.000;
        }

        /// <summary>
        /// Only entries 35 to 81 are filled, and GetIndex reads no others.
        /// </summary>
        private double[] Note = new double[128];
        /// <summary>
        /// Returns a slot from 0 to 46 for ReDrum and LiDrum. F = 61.9 truncates to 61, which is at
        /// or below 61.735, so it gives key 35 and slot 0. F = 880.5 truncates to 880 and gives key
        /// 81 and slot 46. F = 881 matches no key, so i stays 0.
        /// </summary>
        public int GetIndex(double F)
        {
            int i = 0;
            for (int j = 35; j <= 81; j++)
            {
                // Whole-Hz comparison. F = 103.9 truncates to 103, which is below 103.826, so key
                // 44 is chosen and 9 is returned; F = 110 gives key 45 and 10.
                if (Note[j] >= (int)F)
                {
                    i = j;
                    break;
                }
            }
            i = i - 35;
            // Only reached when no key matched: i was 0, so 0 - 35 = -35, and this clamps it to
            // slot 0.
            if (i < 0)
            {
                i = 0;
            }
            return i;
        }
        // =============================================================================
        public void GetMono(double F, out float[] mono)
        {
            // Copies only the first 44100 ReDrum samples of the slot, so a stereo sample loses its
            // LiDrum channel. Element 44100 of the 44101-long result stays 0.
            int i = GetIndex(F);
            int j;
            mono = new float[44101];
            for (j = 0; j < 44100; j++)
                mono[j] = (float)ReDrum[i, j];
        }
        // =============================================================================
        public void GetStereo(double F, out short[] re, out short[] li)
        {
            // Returns fresh arrays, so callers may change them without touching the bank. As in
            // GetMono, the last element of each array stays 0.
            int i = GetIndex(F);
            int j;
            re = new short[44101];
            li = new short[44101];
            for (j = 0; j < 44100; j++)
            {
                re[j] = ReDrum[i, j];
                li[j] = LiDrum[i, j];
            }
        }
        // =============================================================================
        int LoadDrums()
        {
            // Reads the 47 files for keys 35 to 81 into slots 0 to 46. Each header is read at
            // fixed offsets for channels, bit depth and frame size, then chunks are skipped until
            // "data". At most 44100 frames are decoded to 16 bits, and shorter samples are padded
            // with zeros. Any exception for a file turns that slot into a copy of slot 0. The
            // result is always 1.
            int result = 1;
            int i, t;
            string strPfad;
            int chunkSz, Channels, wBits = 16, data_start, numByte;
            int x = 0;

            // Slot 0 is loaded first, so when a later file fails, the catch can copy an already
            // loaded key 35 sample.
            for (i = 0; i < 47; i++)
            {
                strPfad = Homepath + Drumname[35 + i] + ".wav";
                try
                {
                    FileStream fs = new FileStream(strPfad, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs);
                    long len = fs.Length;
                    char[] chunkID = new char[] { 'R', 'I', 'F', 'F' };
                    string chunkName = "";
                    char[] format = new char[] { 'W', 'A', 'V', 'E' };
                    string formatName = "";

                    // The RIFF header holds "RIFF" and a size at offsets 0 and 4, and "WAVE" at 8.
                    // The chunk names read here are only collected into strings.
                    fs.Position = 0;
                    chunkID = br.ReadChars(4);
                    for (t = 0; t <= 3; t++)
                    {
                        chunkName = chunkName + chunkID[t];
                    }
                    fs.Position = 4;
                    chunkSz = br.ReadInt32();
                    fs.Position = 8;
                    format = br.ReadChars(4);
                    for (t = 0; t <= 3; t++)
                    {
                        formatName = formatName + format[t];
                    }
                    // The first subchunk header starts at 12; the size at 16 decides where the
                    // next chunk begins.
                    fs.Position = 12;
                    chunkID = br.ReadChars(4);
                    for (t = 0; t <= 3; t++)
                    {
                        chunkName = chunkName + chunkID[t];
                    }
                    fs.Position = 16;
                    chunkSz = br.ReadInt32();
                    fs.Position = 20;
                    int AudioFormat = br.ReadInt16();
                    fs.Position = 22;
                    Channels = br.ReadInt16();
                    // A channel count of 0 is handled as two channels.
                    if (Channels == 0) Channels = 2;
                    // Sample rate is at 24, byte rate at 28, bytes per frame (BlockAlign) at 32
                    // and bits per sample at 34. Only BlockAlign and the bit count are used
                    // further down.
                    fs.Position = 24;
                    int SampleRate = br.ReadInt32();
                    fs.Position = 28;
                    int ByteRate = br.ReadInt16();
                    fs.Position = 32;
                    int BlockAlign = br.ReadInt16();
                    fs.Position = 34;
                    wBits = br.ReadInt16();
                    if (chunkSz > 16)
                    {
                        fs.Position = 36;
                        int ExtraFormatBytes = br.ReadInt16();
                    }
                    // The chunk after the first subchunk starts after 12 header bytes, that
                    // chunk's 8-byte header and its body. With the usual body of 16 bytes this is
                    // 12 + 16 + 8 = 36.
                    data_start = 12 + chunkSz + 8;
                    chunkName = "";
                    char[] data = new char[] { 'd', 'a', 't', 'a' };
                    fs.Position = data_start;
                    data = br.ReadChars(4);
                    for (t = 0; t <= 3; t++)
                    {
                        chunkName = chunkName + data[t];
                    }
                    // Other chunks before the data chunk (e.g. LIST) are skipped by their size,
                    // padded to an even count.
                    while (chunkName != "data")
                    {
                        // Example: a chunk at 36 with size 25 is padded to (25 + 1) / 2 * 2 = 26,
                        // so the next chunk header is at 36 + 8 + 26 = 70.
                        fs.Position = data_start + 4;
                        fs.Position = data_start + 8 + (br.ReadUInt32() + 1) / 2 * 2;
                        data_start = (int)fs.Position;
                        chunkName = new string(br.ReadChars(4));
                    }
                    fs.Position = 34;
                    wBits = br.ReadInt16();
                    // The byte count is taken as the file length minus 44, not from the data
                    // chunk's size field. Reading starts at the data body, 8 bytes after the
                    // "data" header.
                    numByte = (int)fs.Length - 44;
                    byte[] wav_dat = new byte[fs.Length - 44];
                    fs.Position = 44;

                    fs.Position = data_start + 8;
                    fs.Read(wav_dat, 0, wav_dat.Length);
                    br.Close();
                    fs.Close();

                    // Frames are bytes divided by BlockAlign, capped at the slot length. Example:
                    // a mono 16-bit file of 10044 bytes gives 10000 / 2 = 5000 frames.
                    x = numByte / BlockAlign;
                    if (x > 44100) x = 44100;
                    // Little-endian decoding adds the low byte to 256 × the high byte. The cast to
                    // short keeps the low 16 bits under default unchecked arithmetic, so bytes
                    // 0x00, 0xFF give 65280 and then -256. Channel and bit combinations not
                    // matched by these four branches decode no frames.
                    if (Channels == 1 && wBits == 16)
                    {
                        for (t = 0; t < x; t++)
                        {
                            ReDrum[i, t] = LiDrum[i, t] = (short)((wav_dat[t * 2] + 256 * wav_dat[t * 2 + 1]));
                        }
                    }
                    if (Channels == 1 && wBits == 24)
                    {
                        for (t = 0; t < x; t++)
                        {
                            // 24-bit samples keep their upper two bytes, the signed 16-bit value.
                            ReDrum[i, t] = LiDrum[i, t] = (short)(wav_dat[t * 3 + 1] + 256 * wav_dat[t * 3 + 2]);
                        }
                    }
                    // Stereo 16-bit frames are 4 bytes: bytes 0 and 1 go to ReDrum, bytes 2 and 3
                    // to LiDrum.
                    if (Channels == 2 && wBits == 16)
                    {
                        for (t = 0; t < x; t++)
                        {
                            ReDrum[i, t] = (short)(wav_dat[t * 4] + 256 * wav_dat[t * 4 + 1]);
                            LiDrum[i, t] = (short)(wav_dat[t * 4 + 2] + 256 * wav_dat[t * 4 + 3]);
                        }
                    }
                    // Stereo 24-bit frames are 6 bytes. Each channel drops its lowest byte, using
                    // bytes 1 and 2, then 4 and 5.
                    if (Channels == 2 && wBits == 24)
                    {
                        for (t = 0; t < x; t++)
                        {
                            ReDrum[i, t] = (short)(wav_dat[t * 6 + 1] + 256 * wav_dat[t * 6 + 2]);
                            LiDrum[i, t] = (short)(wav_dat[t * 6 + 4] + 256 * wav_dat[t * 6 + 5]);
                        }
                    }
                    // Frames past the end of a short sample are set to 0, so they play as silence.
                    if (x < 44100)
                    {
                        for (t = x; t < 44100; t++)
                        {
                            ReDrum[i, t] = 0;
                            LiDrum[i, t] = 0;
                        }
                    }
                }
                catch
                {
                    // On any exception for this file, the key takes the name and sound of key 35.
                    // If slot 0 itself failed, it is copied onto itself.
                    Drumname[35 + i] = Drumname[35];
                    for (t = 0; t < 44100; t++)
                    {
                        ReDrum[i, t] = ReDrum[0, t];
                        LiDrum[i, t] = LiDrum[0, t];
                    }
                }
            }
            return result;
        }
    }

    // *********************************************************************************
    //                               L O A D S A V E
    // *********************************************************************************
    /// Interaktionslogik für SaveSPK.xaml
    public partial class SaveSPK : Window
    {
        /// <summary>
        /// The caller sets these three fields before showing the window. Window_Loaded puts them
        /// into the text boxes, and they are replaced only when OK is pressed.
        /// </summary>
        public string SoundName = "";
        public string Copyright = "";
        public int GMNr;

        /// <summary>
        /// Stays -1 when the window closes through bAbbrechen or any other way except bOK, which
        /// sets it to 1.
        /// </summary>
        public int OK = -1;


        public SaveSPK()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textGMNr.Text = GMNr.ToString();
            textName.Text = SoundName;
            textCopyright.Text = Copyright;
        }
        private void bAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            OK = 1;
            // TryParse writes 0 into GMNr when the text is not a whole number, so a bad entry
            // replaces the old number with 0.
            int.TryParse(textGMNr.Text, out GMNr);
            SoundName = textName.Text;
            Copyright = textCopyright.Text;
            Close();
        }
    }

    // *********************************************************************************
    /// Interaktionslogik für CopyTrack.xaml
    public partial class CopyTrack : Window
    {
        /// <summary>
        /// Source and target tracks, each 1 to 16. The caller sets them to preselect list rows and
        /// reads them back after closing.
        /// </summary>
        public int Quelle;
        public int Ziel;
        /// <summary>
        /// Oktave runs from -2 to 2. Akkord holds 0, 4, 7 or 5 semitones, matching its button
        /// labels. Both are cycled by their buttons.
        /// </summary>
        public int Oktave;
        public int Akkord;
        /// <summary>
        /// These are separate results: bAlle sets only CopyAll and bOK sets only OK, and each then
        /// closes the window.
        /// </summary>
        public int CopyAll;
        public int OK;

        /// <summary>
        /// The caller fills entries 1 to 16 before showing the window; entry 0 is unused.
        /// </summary>
        public int[] Num = new int[17];
        public string[] Instrument = new string[17];


        public CopyTrack()
        {
            InitializeComponent();
        }

        private void comboTrack_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        // ----------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists get the same 16 rows, e.g. "   03    0042    " followed by Instrument[3]
            // for track 3 with number 42. Row k - 1 is track k, so Quelle - 1 and Ziel - 1 select
            // the current tracks.
            string Auswahl;
            ListBoxItem[] LQuelle = new ListBoxItem[17];
            ListBoxItem[] LZiel = new ListBoxItem[17];
            for (int t = 1; t <= 16; t++)
            {
                Auswahl = "   " + t.ToString("d2") + "    " + Num[t].ToString("d4") + "    " + Instrument[t];
                LQuelle[t] = new ListBoxItem();
                LQuelle[t].Content = Auswahl;
                LZiel[t] = new ListBoxItem();
                LZiel[t].Content = Auswahl;
                listQuelle.Items.Add(LQuelle[t]);
                listZiel.Items.Add(LZiel[t]);
            }
            listQuelle.SelectedIndex = Quelle - 1;
            listQuelle.SelectedItem = Quelle;
            listZiel.SelectedIndex = Ziel - 1;
            listQuelle.SelectedItem = Quelle;
        }

        private void comboQuelle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        // ----------------------------------
        private void listQuelle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Converts back to 1-based, so a cleared selection (index -1) gives 0.
            Quelle = listQuelle.SelectedIndex + 1;
        }
        // ----------------------------------
        private void listZiel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Ziel = listZiel.SelectedIndex + 1;
        }
        // -------------------------------------
        private void bOktave_Click(object sender, RoutedEventArgs e)
        {
            // Starting from the default 0, clicks give 1, 2, -2, -1, 0 and repeat.
            if (Oktave < 2) Oktave++;
            else Oktave = -2;
            bOktave.Content = "Oktave " + Oktave.ToString();
        }
        // -------------------------------------
        private void bAkkord_Click(object sender, RoutedEventArgs e)
        {
            // Cycles 0 → 4 → 7 → 5 → 0. Any other value is left as it is, and the label is not
            // changed.
            switch (Akkord)
            {
                case 0: Akkord = +4; bAkkord.Content = "C -> E"; break;
                case 4: Akkord = +7; bAkkord.Content = "C -> G"; break;
                case 7: Akkord = +5; bAkkord.Content = "C -> F"; break;
                case 5: Akkord = 0; bAkkord.Content = "Akkord"; break;
                default: break;
            }
        }

        private void bAlle_Click(object sender, RoutedEventArgs e)
        {
            CopyAll = 1;
            Close();
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            OK = 1;
            Close();
        }
    }

    // *********************************************************************************
    /// Interaktionslogik für Track.xaml
    public partial class Track : Window
    {
        /// <summary>
        /// The chosen track, 1 to 16. It keeps its previous value when the window is closed without
        /// a choice.
        /// </summary>
        public int t;
        /// <summary>
        /// Here tracks are indexed 1 to 16; list entry 0 is track 1.
        /// </summary>
        public int[] Num = new int[17];
        public string[] Instrument = new string[17];
        /// <summary>
        /// One item per track at indexes 1 to 16; index 0 stays null.
        /// </summary>
        private ComboBoxItem[] cbItem = new ComboBoxItem[17];
        public Track()
        {
            InitializeComponent();         
        }
        // ----------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comboTrack.Background = System.Windows.Media.Brushes.LightBlue;
            comboTrack.Visibility = Visibility.Visible;
            string Auswahl;
            for (int k = 1; k <= 16; k++)            
            {                
                // An empty track 5 shows as "   05    0000"; the instrument name is added only
                // when Num[k] is above 0.
                Auswahl = "   " + k.ToString("d2") + "    " + Num[k].ToString("d4");
                if (Num[k] > 0) Auswahl = Auswahl + "    " + Instrument[k];
                cbItem[k] = new ComboBoxItem();
                cbItem[k].Content = Auswahl;
                comboTrack.Items.Add(cbItem[k]);
            }
        }
        // ----------------------------------
        private void comboTrack_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing an entry returns its track through t and closes the window at once.
            t = comboTrack.SelectedIndex + 1;
            Close();
        }

    }

    // *********************************************************************************
    /// Interaktionslogik für Mic.xaml
    public partial class Mic : Window
    {
        /// <summary>
        /// Receives Window1.StopMicro's return value on every stop; nothing in this class reads it.
        /// </summary>
        private int MicMax;
        private int Ready = 1;
        /// <summary>
        /// Mix levels for microphone and music, set to the slider value divided by 100 (70 gives
        /// 0.7). Both start at 0.7 and are passed to Horch and SaveMic.
        /// </summary>
        private double Micro = 0.7;
        private double Musik = 0.7;

        public Mic()
        {
            InitializeComponent();            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Stops anything still running when the window opens.
            StopAll();
        }
        // -------------------------------------
        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            StopAll();
        }
        // -------------------------------------
        private void StopAll()
        {
            // Used on load, on Stop, before Start, Horch and Save, and in Window_Closing. It stops
            // the microphone, the mixer, and melody and track playback, and clears MicEin.
            MicMax = Window1.StopMicro();
            Window1.StopMisch();
            Window1.MicEin = 0;
            Window1.StopMelody();
            Window1.StopTrack();
        }
        // -------------------------------------
        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while RunAll is 1 or TestMidi returns 0. Otherwise everything is
            // stopped first, then RunAll and MicEin are set, so PlayEnsemble starts with the
            // microphone on.
            if (Window1.RunAll == 1) return;
            if (Window1.TestMidi() == 0) return;
            StopAll();
            Window1.StopMelody();
            Window1.StopTrack();
            Window1.RunAll = 1;
            Window1.MicEin = 1;
            Window1.PlayEnsemble();
        }
        // -------------------------------------
        private void bHorch_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same guards as bStart_Click, but MicEin stays 0 from StopAll, and Horch
            // gets the current levels.
            if (Window1.RunAll == 1) return;
            if (Window1.TestMidi() == 0) return;
            StopAll();
            Window1.StopMelody();
            Window1.StopTrack();
            Window1.RunAll = 1;
            Window1.Horch(Micro, Musik);
        }
        // -------------------------------------
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            if (Ready != 1) return;
            StopAll();
            string filnam = "Demo";
            // The output folder is created when missing so the save dialog can open in it.
            string OutPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Out";
            if (Directory.Exists(OutPath) == false)
            {
                DirectoryInfo di = Directory.CreateDirectory(OutPath);
            }

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MusikLabor\\Out\\";
            dlg.Filter = "Wave (*.wav)|*.wav";
            dlg.FileName = filnam;
            // Cancel or an empty file name saves nothing. Otherwise Running is set before SaveMic
            // writes the file with the current levels.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            if (dlg.FileName.Length > 0)
            {
                filnam = dlg.FileName;
                Window1.Running = 1;
                Window1.SaveMic(filnam, Micro, Musik);
            }
        }

        // =========================================================================
        private void sliderMic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Micro = sliderMic.Value / 100;
        }

        private void sliderMusik_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Musik = sliderMusik.Value / 100;
        }

        //------------------------------------------------------------
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing stops playback in Window1, then the microphone and the mixer, so nothing
            // keeps running after the window is gone.
            Window1.StoppAll();
            MicMax = Window1.StopMicro();
            Window1.StopMisch();
        }
    }
}
