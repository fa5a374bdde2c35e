/*
 * Sizes the main synthesizer window to the screen and, once loaded, prepares the tone tables,
 * timers, files under the user's Personal folder, the registration state, the first preset and the
 * DirectSound device. MIDI input is polled rather than pushed: each KeyTimer tick runs
 * LookForKeys, which walks the input track's new events and passes note on and note off to
 * KeyNoteON and KeyNoteOff. While a sequence plays, KeyNoteON does not render a full tone. Instead
 * PolyPiano resamples one of six registers stored by makePiano and plays it on one of 32 secondary
 * buffers. Most of this state is static and shared with the rest of the partial class, so
 * makePiano must have filled piano before PolyPiano runs.
 */
namespace Synth{
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives; 
using System.Windows.Forms;
using System.Windows.Media; 
using System.Windows.Input; 
using System.Windows.Markup; 
using System.Windows.Media.Animation; 
using System.Windows.Media.Effects; 
using Microsoft.DirectX.DirectSound;
using System.IO;

public partial class Window1:Window {
   // -----------------------------------------------------------------------------------------------

static Thread ply;
       Thread RESET;
       static Thread SaveWave;             
       public int TitelDisplay = 1;
       public static Canvas Monitor;
       static int Startposition=0;
// --------------------------------
 static Double XScala;
 static Double YScala;
// ---------------------------------
     public static Device dSound;
     public static SecondaryBuffer ton;
     public static SecondaryBuffer melody; 
     public static long MaxPos; 
     public static long LastPos;
     int[] SigTyp=new int [Signale];
     public String[] PresetName = new String[NumTracks];

     /// <summary>
     /// Eight display names for the modulation waveforms.
     /// </summary>
     private String[] ModWellen = {
                  "Cosinus","Sinus","Rechteck","Puls",
                  "Dreieck","Sägezahn","Cirp", "Noise" };
     /// <summary>
     /// Twelve entries, of which the last two are empty strings.
     /// </summary>
     private String[] WellenName = {
                  "Cosinus","Sinus","Rechteck","Dreieck",
                  "FMP","Abs","FMK", "Sinuid" ,"Hyper", "RM", "","" }; 

 // --------------------------
           DateTime Start= new DateTime();
      public static int MicMax,MaxDauer; 
      static int i;
      static int n;
      public static int int1,int2,int3,in4,int5;
      public static float float1,float2,float3,float4,float5;
      public static int Von,Bis;
      public static DateTime KeyAnfang;

      public static int On = 0;
      Single Tastaturbreite;
      Single Tastaturhohe;
long[] ZeitSum=new long [33];
      public static TimeSpan AbsolutZeit;
      public static int p;
      static Double PAN;
      public String Midiname = "";
      string Ziel="";
      private Uri Quelle;
      public int OK = -1;

// ------------------------------------------------------------

          public Window1() {
              // Set before any controls exist, so every number this thread formats or parses
              // afterwards, such as the tempo and overtone text, uses this culture's separators.
              System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-AT");
              InitializeComponent();
              Top = 0;
              Left = 0;
              double  Wwidth,Wheight;
              
              // The window fills the work area, which is the screen without the taskbar.
              Rect rWorkArea = SystemParameters.WorkArea;
              Wwidth = rWorkArea.Width;
              Wheight = SystemParameters.WorkArea.Height;
              Width = Wwidth;
              Height = Wheight;

              // Fonts scale with the work-area height, with integer division at each step. For
              // example, a height of 1040 gives Size12 = 16, Size14 = 224/12 = 18 and Size16 =
              // 256/12 = 21.
              Size12 = (int)(Wheight / 65);
              Size14 = Size12*14/12;
              Size16 = Size12*16/12;
              SetTabs(Size14);
              SetButton(Size12);
              SetGroupFont(Size14);
              SetLabel(Size12);
              bStTrack.FontSize = Size12;

              OperatingSystem os = System.Environment.OSVersion;    
              if (os.Version.Major <= 5) {         //XP
                  GroupYellow(System.Windows.Media.Brushes.Yellow);
              } 

      }

     /// <summary>
     /// Only the LFO, oscillator and overtone groups take the passed brush. The remaining groups
     /// are set to yellow whatever is passed.
     /// </summary>
     private void GroupYellow(SolidColorBrush Farbe) {
         groupLFO1.Foreground = Farbe;
         groupLFO1F.Foreground = Farbe;
         groupLFO1S.Foreground = Farbe;
         groupLFO2.Foreground = Farbe;
         groupLFO2F.Foreground = Farbe;
         groupLFO2S.Foreground = Farbe;
         groupLFO3.Foreground = Farbe;
         groupLFO3F.Foreground = Farbe;
         groupLFO3S.Foreground = Farbe;
         groupOsz.Foreground = Farbe;
         groupObertone.Foreground = Farbe;

         groupADSR.Foreground = System.Windows.Media.Brushes.Yellow;
         groupEffekte.Foreground = System.Windows.Media.Brushes.Yellow;
         groupFiles.Foreground = System.Windows.Media.Brushes.Yellow;
         groupTrack.Foreground = System.Windows.Media.Brushes.Yellow;
         groupOber.Foreground = System.Windows.Media.Brushes.Yellow;
         groupCopyright.Foreground = System.Windows.Media.Brushes.Yellow;
         groupSet.Foreground = System.Windows.Media.Brushes.Yellow; 
       
      }
      /// <summary>
      /// txTempo gets Size14 rather than Siz, so it stays larger than the labels.
      /// </summary>
      private void SetLabel(int Siz) {
        
         labelAttack.FontSize = Siz;
         labelHold.FontSize = Siz;
         labelDecay.FontSize = Siz;
         labelSustain.FontSize = Siz;
         labelRel.FontSize = Siz;
         labelLevel.FontSize = Siz;
         labelDauer.FontSize = Siz;
         labelMaster.FontSize = Siz;
         txTempo.FontSize = Size14;
      }
      private void SetButton(int Siz) {    
         bSound.FontSize = Siz;
         bATyp.FontSize = Siz;
         bABoost.FontSize = Siz;
         bAHard.FontSize = Siz;
         bAFade.FontSize = Siz;
         bASym.FontSize = Siz;
         bAReSym.FontSize = Siz;
         bALupe.FontSize = Siz;
         bAReset.FontSize = Siz;
         btDelay.FontSize = Siz;
         btStereo.FontSize = Siz;
         btExciter.FontSize = Siz;
         btPhaser.FontSize = Siz;
         btFilter.FontSize = Siz;
         btChor.FontSize = Siz;
         btReson.FontSize = Siz;
         btHall.FontSize = Siz;
     
      }
      /// <summary>
      /// The oscillator, overtone, ADSR and effects groups always use Size16, so GFont only affects
      /// the other groups.
      /// </summary>
      private void SetGroupFont(int GFont) {

         groupLFO1.FontSize = GFont;
         groupLFO2.FontSize = GFont;
         groupLFO3.FontSize = GFont;
         groupOsz.FontSize = Size16;
         groupObertone.FontSize = Size16;
         groupADSR.FontSize = Size16;
         groupEffekte.FontSize = Size16;
         groupFiles.FontSize = GFont;
         groupTrack.FontSize = GFont;
         groupOber.FontSize = GFont;
         groupCopyright.FontSize = GFont;
         groupSet.FontSize = GFont;
    }
     private void SetTabs(int TabSize) {
         tabSynth.FontSize = TabSize;
         tabSeq.FontSize = TabSize;
   }
// -----------------------------------------------------------------------------------------
///Initialbasiselemente

  private static void InitBasis() {
      // Both bounds are inclusive, so Bank and WaveName must be at least [17, 9].
      for (int J = 0; J <= 16; J++) {
          for (int i = 0; i <= 8; i++) {
              Bank[J,i] = "";
              WaveName[J,i] = "";
          }
      }
  }

// ##########################    INITIAL ############################

   private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
     


      // Track 1 and a 440 Hz, 500 ms tone are the defaults the Init methods below start from.
      Track = 1;
      TonDauer = 500;
      Freq[1] = 440;
      InitBasis();
      InitNoten();
      InitKlang();
      InitSet();
        
      Tastatur.ZeichneTasten(canTasten);
      DemoTimer.Interval = new TimeSpan(0, 0, 60);          //DEMO Timer
      DemoTimer.Tick += new EventHandler(DemoStop);
      // MidiTimer drives PlaySynth every 10 ms. PlayTimer calls PlayUpdate every 2 s, and
      // DemoTimer calls DemoStop after 60 s. None of them is started here.
      MidiTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);     // 10 ms     per click
      MidiTimer.Tick += new EventHandler(PlaySynth);
      PlayTimer.Interval = new TimeSpan(0, 0, 0, 2, 0);
      PlayTimer.Tick += new EventHandler(PlayUpdate);
      

      // Static drawing code reaches the oscillograph canvas through this field.
      Monitor = canvasOsz;

      String Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Bin";
      if (!(Directory.Exists(Ziel))) {
          Directory.CreateDirectory(Ziel);
      }
      try {
      // Date.txt only exists after the first run, so its absence writes the current time into it
      // and opens the HelpEin window. A failure here only recreates the folder.
      Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Bin\\Date.txt";
      if (!(File.Exists(Ziel))) {
          StreamWriter writer2 = new StreamWriter(Ziel);           // Key Date
          writer2.WriteLine(System.DateTime.Now);
          writer2.Close();
          HelpEin hp= new HelpEin();
          hp.Visibility = Visibility.Visible;
          hp.Show();
      }
      }
      catch {
      Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Bin";
      if (!(Directory.Exists(Ziel))) {
          Directory.CreateDirectory(Ziel);
      }
      }
      Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Bin\\Key";
      StreamReader reader;
      try {
          reader = new StreamReader(Ziel);             //Key
          try {
              String Zeile = reader.ReadLine(); 
              if (Zeile == "141211457") {              // Key 1.0.3
                  Demo = 0;
              }
              Copyright = reader.ReadLine();
              User = Copyright;
              EMail = reader.ReadLine();
              reader.Close();
          }
          catch (Exception s) {
              reader.Close();
              if (ErrorMess == 1) {
                  System.Windows.MessageBox.Show(s.Message, "");
              }
          }
      }
      catch (Exception s) {
          if (ErrorMess == 1) {
              System.Windows.MessageBox.Show(s.Message, "Demo Mode");
          }
      }
      // Successful registration starts KeyTimer at 30 ms. The lines below reset it to 20 ms and
      // attach LookForKeys, so polling continues either way.
      if (Frei == 1 && Demo==1) {
          RegisterDlg dlg2 = new RegisterDlg();
          dlg2.Visibility = Visibility.Visible;
          dlg2.ShowDialog();
          if (dlg2.OK == 1) {
              Demo = 0;
              KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);   // 30 ms     per click
              KeyTimer.Start();
              InitKey();
              Copyright = User = dlg2.User;
          }
      }

        // UPdateDatei lesen bzw schreiben und Datei verstecken
      Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Keyboard\\Bin\\KeyUpdate.txt";
      try {
        // KeyUpdate.txt is kept hidden. It is set to Normal before it is rewritten, because
        // opening a hidden file for writing throws UnauthorizedAccessException, and it is hidden
        // again afterwards.
        if (!(File.Exists(Ziel))) {
          StreamWriter updateKeyWriter = new StreamWriter(Ziel);           //Key
          updateKeyWriter.WriteLine(System.DateTime.Now);
          updateKeyWriter.WriteLine("Key 1");
          updateKeyWriter.Close();
          File.SetAttributes(Ziel, File.GetAttributes(Ziel) | FileAttributes.Hidden);
        }
        else {
          File.SetAttributes(Ziel, FileAttributes.Normal);
          StreamReader updateKeyReader = new StreamReader(Ziel);             //Key
          String UpDate = updateKeyReader.ReadLine();
          String KeyZeile = updateKeyReader.ReadLine();
          updateKeyReader.Close();
          // The file is rewritten with the current time and a second line of "Key 2" only when
          // that line differs, so the rewrite happens once.
          if (KeyZeile != "Key 2") {
              StreamWriter updateKeyWriter = new StreamWriter(Ziel);           //Key 
              updateKeyWriter.WriteLine(System.DateTime.Now);
              updateKeyWriter.WriteLine("Key 2");
              updateKeyWriter.Close();
              if (UpDate == "") { UpDate = ErstInstallation; }
          }
          File.SetAttributes(Ziel, File.GetAttributes(Ziel) | FileAttributes.Hidden);
        }
      }
      catch (Exception s) {
          if (ErrorMess == 1) {
              System.Windows.MessageBox.Show(s.Message, "Update");
          }
      }

      SetFarbschema();

      txTitel.Text = "";
      txAutor.Text = Copyright;
      txOberton.Text = Oberton.ToString();
      bSound.Content = "Sound Wahl";
      txTempo.Text = Tempo.ToString();
      bTrack.Content = Track.ToString();

      // LookForKeys is polled even with no MIDI input yet, so a device chosen later is heard.
      KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);   // 20 ms     per click
      KeyTimer.Tick += new EventHandler(LookForKeys);     
      KeyTimer.Start();
      // The key reader is only initialised when at least one MIDI input device exists.
      if (midi.NumberDevices > 0) {
          InitKey();
      }

     // Tracks 1 to 16 form the default range, and StartKeyRecord widens Bis when the input track
     // lies above it.
     Von = 1;
      Bis = 16;

      SetAlpha(Track, 6);
      SetAlpha(Track, 7);
      SetAlpha(Track, 8);
      try {
          // The P000.set preset is taken from Program Files when it is there, otherwise from the
          // Personal folder. If loading throws, the Personal copy is tried again, and a failure
          // there leaves Window_Loaded.
          Ziel = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                   + "\\QuasaNo\\Keyboard\\Presets\\P000.set";
          if (!(File.Exists(Ziel))) {
              Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                   + "\\Keyboard\\Presets\\MIDI2\\P000.set";
          }
          LoadSetting(Ziel);
      }
      catch {
          Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                   + "\\Keyboard\\Presets\\MIDI2\\P000.set";
          LoadSetting(Ziel);
      }
      // Oberton is reset to 0 after the preset is loaded, and its box is refreshed to match.
      Oberton = 0;
      txOberton.Text = Oberton.ToString();
      bSound.Content = "Sound Wahl";

      bSound.UpdateLayout();
      // The title shows the instrument name for the sound number of the current track.
      txTitel.Text = midi.Instrument[SoundNummer[Track]];
      Info=txTitel.Text;

      // makePiano leaves Freq[1] and TonDauer at its last register of 3520 Hz, so the 440 Hz, 1000
      // ms tone is set again and rendered before the settings and oscillograph are drawn.
      makePiano();
      Freq[1] = 440;  TonDauer = 1000;
      makeKlang(Track, 440, 1000,1);
      SetzeEinstellungen(1);

      InitPic();
      ZeichneOsz();

      // The DirectSound device is created only after all tone tables are built.
      CreateDevice(0);
      InitWelle();
 }

  // -------------------------------------------------------------------------------
  int InfoUpdate(int Nr, String alt) {
      // Update-info
      String IntIP = "0";
      // The first address of the local host is used, and "0" is kept if the lookup fails.
      try {
          IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
          IntIP = host.AddressList[0].ToString();
       }
      catch {
      }
      // Sends a mail with the key number, user, host address, the alt text and EMail. It returns 1
      // on success and 0 on any failure, so callers never see an exception.
      try {
          System.Net.Mail.MailMessage mm = new System.Net.Mail.MailMessage();
          mm.To.Add(new System.Net.Mail.MailAddress("recipient@mail.example"));
          mm.From = new System.Net.Mail.MailAddress("sender@mail.example");
          mm.Subject = "Key " + Nr;
          mm.Body = User + " , " + IntIP + " Alt " + alt + " " + EMail;
          System.Net.Mail.SmtpClient sc = new System.Net.Mail.SmtpClient("mail.gmx.net");
          sc.Host = "mail.gmx.net";
          sc.Credentials = new System.Net.NetworkCredential("sender@mail.example", "<password>");
          sc.Send(mm);
          return 1;
      }
      catch {
          return 0;
      }
  }
  /// <summary>
  /// Same as the overload above, but with a fixed subject and only the user and host address in the
  /// body.
  /// </summary>
  int InfoUpdate(int Nr) {
     // Update-info
      String IntIP = "0";
      try {
          IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
          IntIP = host.AddressList[0].ToString();
      }
      catch {
      }
      try {
          System.Net.Mail.MailMessage mm = new System.Net.Mail.MailMessage();
          mm.To.Add(new System.Net.Mail.MailAddress("recipient@mail.example"));
          mm.From = new System.Net.Mail.MailAddress("sender@mail.example");
          mm.Subject = "Key 1 ";
          mm.Body = User + " , " + IntIP ;
          System.Net.Mail.SmtpClient sc = new System.Net.Mail.SmtpClient("mail.gmx.net");
          sc.Host = "mail.gmx.net";
          sc.Credentials = new System.Net.NetworkCredential("sender@mail.example", "<password>");
          sc.Send(mm);
          return 1;
      }
      catch {
          return 0;
      }
  }
  /// <summary>
  /// Every timer except KeyTimer is stopped, so MIDI input keeps being polled. RestartTimer only
  /// restarts KeyTimer, so each of the others must be restarted by its own code.
  /// </summary>
  private void StopAllTimer() {
      DemoTimer.Stop();
      MidiTimer.Stop();
      FMTimer.Stop();
      RingTimer.Stop();
      SampleTimer.Stop();
      RecordTimer.Stop();
      WtbRecordTimer.Stop();
      PlayTimer.Stop();
      PMTimer.Stop();
  }
  private void RestartTimer() {
      KeyTimer.Start();
  }
  /// <summary>
  /// Fills entries 0 to 12 of the current track's row of Merck with 2.
  /// </summary>
  private void InitSet() {
      for (int k = 0; k <= 16; k++) {
          for (int m = 0; m <= 12; m++) {
              Merck[Track,m] = 2;
          }
      }
  }

  /// <summary>
  /// The first incoming note starts key recording. KeyRecorded becomes 2, so LookForKeys, which
  /// checks for 1, calls this only once. Tf is the length of one beat in ms, for example 60000 /
  /// 120 = 500 at tempo 120.
  /// </summary>
  private static void StartKeyRecord() {
        KeyAnfang = System.DateTime.Now;
        if (midi.InpTrack > Bis) {
            Bis = midi.InpTrack;
        }
        midi.Tracks = Bis;
        KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);   // 10 ms     per click
        Tf = 60000d / Tempo;
        KeyRecorded = 2;
  }
  /// <summary>
  /// Discards the input track's pending events and stops polling before the dialogs. When Frei is
  /// 0, or when registration fails, KeyTimer stays stopped. Only a successful registration restarts
  /// it at 30 ms.
  /// </summary>
  public static void StopKeyDemo() {
      midi.EventNummer[midi.InpTrack] = 0;
      midi.ni[midi.InpTrack] = 0;
      KeyTimer.Stop();
      KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
      KeyDemo kd = new KeyDemo();
      kd.ShowDialog();
      if (Frei == 0) {
          NichtFrei nf = new NichtFrei();
          nf.Visibility = Visibility.Visible;
          nf.ShowDialog();
          return;
      }
      RegisterDlg dlg2 = new RegisterDlg();                      
      dlg2.Visibility = Visibility.Visible;
      dlg2.ShowDialog();
      if (dlg2.OK == 1) {
          Demo = 0;
          KeyTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);   // 30 ms     per click
          KeyTimer.Start();
          InitKey();
      }
  }

  // --------------------------------  MIDI
  public void KeyNoteON(int EvNr) {
      // Velocity is scaled to the range 0 to 1, so 127 gives 1.0 and 64 gives about 0.504.
      AktuelleNote = midi.Ton[midi.InpTrack, EvNr];
      Velocity = midi.Velo[midi.InpTrack, EvNr] / 127d;
      // When nothing is playing, a full 2000 ms tone is rendered. Polyphon is then given that
      // length in samples, for example 2000 × 44100 / 1000 = 88200 when SamplesSecond is 44100.
      // During playback the stored piano registers are resampled instead.
      if (Running == 0 && RunAll==0) {
          Freq[1] = Note[AktuelleNote];
          TonDauer = 2000;
          makeKlang(Track, Note[AktuelleNote], TonDauer, Velocity);	  //normal
          Polyphon(Track, (int)(TonDauer * (double)(SamplesSecond) / 1000.0));
      }
      else {
          PolyPiano(Note[AktuelleNote]);
       }
      // Only the view of the active tab is redrawn: 0 redraws the oscillograph and 1 redraws the
      // notes.
      if (Tabeinstellung == 0) {
          ZeichneOsz();
      }
      if (Tabeinstellung == 1) {
          zeichneNoten();
      }
      
    }

  public void KeyNoteOff(int EvNr) {
      AlteNote = midi.Ton[midi.InpTrack, EvNr];  
      StopPoly(AlteNote);
  }

  private void LookForKeys(object sender, System.EventArgs e) {
      int n,jj=0;
    try {
          // EventNummer is the index of the newest event on the input track and EventReadPosition
          // is the last one handled. Only events after the read position, up to n, are processed
          // on this tick.
          n = midi.EventNummer[midi.InpTrack];
          if (n > midi.EventReadPosition[midi.InpTrack]) {
              if (KeyRecorded == 1) {
                  StartKeyRecord();
              }
              // In demo mode, more than 30 note-on messages end the demo through StopKeyDemo.
              if (Demo == 1 && InpNote > 30) {
                  StopKeyDemo();
              }
              midi.ni[midi.InpTrack] = n;               // golbale Eventnr
              for (int i = midi.EventReadPosition[midi.InpTrack] + 1; i <= n; i++) {
                  jj = midi.Event[midi.InpTrack, i];
                  // 128 and 144 are the MIDI note-off and note-on status values for channel 1, and
                  // only these exact values are handled. A note-on with velocity 0 means note off
                  // under the MIDI convention.
                  switch (jj) {
                      case 128:
                          KeyNoteOff(i);     // note off
                          break;
                      case 144:
                          if (midi.Velo[midi.InpTrack,i] > 0) {
                              KeyNoteON(i);     // note on
                          }
                          else {
                              KeyNoteOff(i);
                          }
                          InpNote++;
                          break;
                  }
              }
              // The event's start in beats becomes ms. For example, 8 beats at tempo 120 give 4000
              // ms. Zeitposition advances by at most one four-measure block per tick.
              AbsZeit = (int)(60000.0*midi.Start[midi.InpTrack,n] / Tempo);
              if (AbsZeit > Zeitposition + 4 * midi.Taktlange) {
                  Zeitposition += 4 * midi.Taktlange;
                  midi.TaktStart += 4;
              }

              // Storing n marks these events as handled, so the next tick starts after them.
              midi.EventReadPosition[midi.InpTrack] = n;		// aktuelle Eventnr
          }
    }
    catch {}

  }
 //---------------------
  public static void PolyPiano(double Freq) {
      int k = 0;

      int j;
      int Register = 1;
      // Picks the stored register whose base frequency is nearest. The thresholds are 1.5 times
      // the bases 110, 220, 440, 880 and 1760. For example, 440 Hz gives Register = 3 and
      // Fak = 1.0, while 300 Hz gives Register = 2 and Fak = 300/220 ≈ 1.36.
      if (Freq > 165) Register = 2; if (Freq > 330) Register = 3; if (Freq > 660) Register = 4; if (Freq > 1320) Register = 5; if (Freq > 2640) Register = 6;
      double Fak = Freq / 110;
      switch (Register) {
          case 1: Fak = Freq / 110; break; case 2: Fak = Freq / 220; break; case 3: Fak = Freq / 440; break; case 4: Fak = Freq / 880; break;
          case 5: Fak = Freq / 1760; break; case 6: Fak = Freq / 3520; break;
      }
      int Pos0; int Pos1;

      // Each output sample is read at Fak × Pos0 in the stored register and linearly interpolated.
      // For example, with Fak 1.36 and Pos0 10, the read position is 13.6, 60 % of the way from
      // entry 13 to entry 14. The check Pos1 < 44100 keeps Pos1 + 1 within the 44101 stored
      // samples. Left and right get the same value.
      for (Pos0 = 0; Pos0 <= 44100; Pos0++) {
          Pos1 = (int)(Fak * Pos0); if (Pos1 < 44100) { pia[2 * Pos0] = pia[2 * Pos0 + 1] = (short)(piano[Register, Pos1] + (piano[Register, Pos1 + 1] - piano[Register, Pos1]) * (Fak * Pos0 - Pos1)); }
          else pia[2 * Pos0] = pia[2 * Pos0 + 1] = 0;
      }

      double w = 0;
      // Linear fade over the last 5000 samples of the first second: w falls from 1 at 39100 to 0
      // at 44100, for example 0.5 at 41600.
      for (Pos0 = 39100; Pos0 <= 44100; Pos0++) {
          w = 1 - (Pos0 - 39100) / 5000.0; pia[2 * Pos0] = pia[2 * Pos0 + 1] = (short)(pia[2 * Pos0] * w);


      }
      // Clears the second half so that the buffer written with EntireBuffer holds silence after
      // the tone. pia holds right and left as 16-bit pairs, so it needs 2 * 88200 entries.
      for (Pos0 = 44100; Pos0 < 88200; Pos0++) {
          pia[2 * Pos0] = pia[2 * Pos0 + 1] = 0;
      }

      TimeSpan EndTime = new TimeSpan();
      // Scans the 32 voices for the first one that is idle, or whose elapsed time exceeds its Dur
      // or 2000 ms, and reuses it.
      for (k = 0; k < 32; k++) {
         
          if (Lauft[k] == 0) break;
          EndTime = System.DateTime.Now - Begin[k]; j = EndTime.Milliseconds + 1000 * EndTime.Seconds;
          if (j > Dur[k] || j > 2000) {
              Lauft[k] = 0;
              break;
          }

      }
      Begin[k] = System.DateTime.Now;
      // With Ticks above 0 the voice counts as busy for 500 ms, otherwise for 200 ms.
      if (Ticks > 0) Dur[k] = 500; else Dur[k] = 200;
      Lauft[k] = 1;
	  // The voice is rewound, refilled and played once with the Default flag, which does not loop.
	  poly[k].SetCurrentPosition(0);
      poly[k].Write(0, pia, LockFlag.EntireBuffer);
      poly[k].Play(0, BufferPlayFlags.Default);
      
  }
   //-------------------------------------
  public static void makePiano() {

      // Returns during playback, because rendering here overwrites Freq[1], TonDauer and the last
      // tone that playback uses.
      if (Running == 1 || RunAll == 1) {
          return;
      }

      // Renders registers 1..6 at 110·2^(Register−1), that is 110, 220, 440, 880, 1760 and 3520
      // Hz, each lasting 1000 ms.
      for (int Register = 1; Register <= 6; Register++) {
          double F = Freq[1] = (System.Math.Pow(2, Register - 1)) * 110;
          TonDauer = 1000;
          makeKlang(Track, F, 1000, 1);

          // Stores the first 44101 samples of each rendered tone, cast to short, as that
          // register's row in piano for PolyPiano.
          for (int i = 0; i <= 44100; i++) {
              piano[Register, i] = (short)mono[i];
          }
      }
  }

}
   // ------------------------------------------------------------------------------
    }
