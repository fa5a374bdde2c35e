/*
 * Renders and plays the synthesizer's sound, and handles the keyboard, LFO and display controls of
 * Window1. A note is rendered by makeKlang, which forwards to Klang, or by the partial mixer
 * makeKarplusView, the resamplers makeWave and makeWaveLoop, Envelope and the smoothing passes,
 * all working in place on the shared static mono buffer. Polyphon is called right after makeKlang;
 * it turns the ReRaw and LiRaw arrays into interleaved 16-bit stereo in sam and plays it on one of
 * 17 DirectSound buffers in poly. The Lauft, Begin, Dur and KanalOn arrays record which note each
 * buffer holds, and StopPoly uses them to fade that buffer out on a separate thread. During MIDI
 * playback, StartSynth backdates Start to the first note-on, and on each MidiTimer tick PlaySynth
 * and StartNewEvent play every event whose start time has passed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Media;

using System.IO;

using System.Threading; // für UI-Besetzungs-Timer
using Microsoft.DirectX.DirectSound; 

////////////////KARPLUS/////////////////////////////////////////
// hier findet die Tonberechnung statt

namespace Synth
{
    /////////////////////////////////////////////////////////////////////////////////////////

    public partial class Window1 : Window
    {

        ////////////////////////////////////////////////////
        // Overtone  
        /////////////////////////////////////////////////

        static void makeKarplusView(int t)
        {

            // Renders up to 16 partials of track t into samples[i, ...] through KarplusView and
            // mixes them into mono over one second of samples. Each partial is weighted by its
            // volume, the master level, Auto, the shared LFO2 modulation and its own envelope. The
            // first LupenDauer samples are then copied to oszillator for ZeichneOsz.
            int i, j;
            // Every loop below runs from 0 to sr inclusive, so samples, schweb, mono and
            // LFO2.sample must each hold at least sr + 1 entries.
            int sr = SamplesSecond;
             
            // The LFO2 depth of partial 1 is used for every partial.
            double am = AM[t,1];

            // Maps a sample index onto the 0..9999 envelope table over one second: with sr =
            // 44100, sample 22050 gives 22050 * 0.22673 = 4999.5 and reads entry 4999.
            double OsziStep = 9999.0 / sr;
            double Velo = Velocity * Vol[t, 1] * Adsr.Master[t] * Auto[t] ;

            // Base frequency of the note for this track after the octave factor. Each partial
            // multiplies it by its Relativ ratio.
            double tempF = Freq[1] * Oktav[t];

            for (i = 1; i <= 16; i++)  
            {
                // Partials whose volume is zero or below are not rendered, and their samples rows
                // keep what they held before.
                if (Vol[t, i] > 0)
                    
                {        
            
                    
                    // hier überprüfe ob Adsr.after immer > 0, um endlose Klänge zu verhindern
                    // wichtig für Karplus Strong
                    if (Adsr.sym[t, i, 100] == 0)
                    {
                        Adsr.SetSym2(t, i);
                    }
                    
                    // With no beating, the partial is rendered once. Otherwise it is rendered
                    // twice, detuned down and then up, and the two results are summed.
                    if (Schwebung[t, i] == 0)
                    {
                        Freq[i] = Relativ[t, i] * tempF;
                        // When Wellenform[t, 1] is 450 or more, KarplusView is not called, so
                        // samples[i] keeps its earlier content.
                        if (Wellenform[t, 1] < 450)
                        {
                            KarplusView(t, i);
                        }
                    }

                    else
                    {
                        // The detuning is applied to the base frequency before the ratio: for
                        // tempF 440, Schwebung 1 and Relativ 2 this gives 2 * 432 = 864 Hz here
                        // and 2 * 448 = 896 Hz in the upper pass.
                        Freq[i] = Relativ[t, i] * (tempF - 8 * Schwebung[t, i]);
                        if (Wellenform[t, 1] < 450)
                        {
                            KarplusView(t, i);
                        }
                        // The lower render is saved in schweb because the upper render writes over
                        // samples[i].
                        for (j = 0; j <= sr; j++)
                        {
                            schweb[j] = samples[i, j];
                        }

                        Freq[i] = Relativ[t, i] * (tempF + 8 * Schwebung[t, i]);
                        if (Wellenform[t, 1] < 450)
                        {
                            KarplusView(t, i);
                        }

                        // The two detuned copies are added, so a beating partial can peak at up to
                        // twice the level of a single render.
                        for (j = 0; j <= sr; j++)
                        {
                            samples[i, j] += schweb[j];
                        }

                    }
                }
            }

            //  Überlagern

            OsziStep = 9999.0 / sr;
            // The mix starts from partial 1, which overwrites mono. Because Velo contains Vol[t,
            // 1], a silent partial 1 contributes zeros instead of being skipped.
            Velo = Velocity * Vol[t, 1] * Adsr.Master[t] * Auto[t];
            for (j = 0; j <= sr; j++)
            {
                // Each output sample is Velo * (1 + am * LFO2) * partial sample * envelope value.
                // An LFO2 value of -1 with am = 1 silences the sample.
                mono[j] = (int)(Velo * (1 + am * LFO2.sample[t, j]) * samples[1, j] * Adsr.adsr[t, 1, (int)(j * OsziStep)]);

            }

            // Partials 2 to 16 are added on top of partial 1, and only when their volume is
            // positive.
            for (i = 2; i <= 16; i++)
            {
                if (Vol[t, i] > 0)
                {

                    Velo = Velocity * Vol[t, i] * Adsr.Master[t] * Auto[t];

                    for (j = 0; j <= sr; j++)
                    {
                        mono[j] += (int)(Velo * (1 + am * LFO2.sample[t, j]) * samples[i, j] * Adsr.adsr[t, i, (int)(j * OsziStep)]);
                    }

                }


            }


            // Everything from index sr up to Samples - 1 is cleared, so nothing from a longer
            // earlier sound stays in the buffer.
            for (j = sr; j < Samples; j++)
            {
                mono[j] = 0;
            }


            // ZeichneOsz reads oszillator from index 592 to 990, so LupenDauer must be at least
            // 991 for that view to show the current sound. StartSynth sets it to 1000.
            for (j = 0; j < LupenDauer; j++)
            {
                oszillator[j] = mono[j];
            }

        }

        /// <summary>
        /// Replaces single-sample spikes in mono with the mean of their two neighbours. Reads up to
        /// mono[SampleDauer], so the buffer needs SampleDauer + 1 entries.
        /// </summary>
        public static void RemoveSpices(int t,int SampleDauer, int Limit)
        {
            for (int i = 1; i < SampleDauer; i++)
            {
                // The value is twice the sample minus both neighbours, which measures curvature:
                // for neighbours 0 and 0 around 100 it is 200, so any Limit below 200 flattens
                // that sample to 0. The pass works left to right in place, so a replaced value
                // becomes the left neighbour of the next test.
                int diff = Math.Abs((int)(mono[i] - mono[i - 1] + mono[i] - mono[i + 1]));

                if (diff > Limit)
                {
                    mono[i] = (mono[i - 1] + mono[i + 1]) / 2;
                }
            }
        }

        /// <summary>
        /// Static forwarder so that static members such as StopTrack can render a sound through
        /// Klang.
        /// </summary>
        public static void makeKlang(int t, double F, double TonDauer, double Velocity)
        {
                Klang.makeKlang(t, F, TonDauer, Velocity);
        }


        ////////////////////////////////////////////////////
        // Envelope
        ////////////////////////////////////////////////////

        private static void Envelope(int t,int SampleDauer)
        {

            // Applies the LFO2 modulation and the envelope of partial 1 to mono in place, for
            // indices 0 to SampleDauer inclusive.
            int i;
            double am = AM[t, 1];
            double Vel = Velocity;
            double Vo = Vol[t, 1];
            double Mmax = Adsr.Master[t];
            double Mmin = Adsr.Master[t];
            // Unlike makeKarplusView, the 0..9999 envelope table is stretched over the whole note
            // length and not over one second.
            double OsziStep = 9999.0 / (double)SampleDauer;
            
            for (i = 0; i <= SampleDauer; i++)
            {
                mono[i] = (int)((1 + am * LFO2.sample[t, i]) * mono[i] * Adsr.adsr[t, 1, (int)((double)i * OsziStep)]);
            }

            
        }
        ////////////////////////////////////////////////////
        // Play 
        ////////////////////////////////////////////////////

        public static void makeWave(int t,int SampleDauer, double F)
        {
        // Read samples and save to buffer array.
            int Source;
      
            // Resamples the stored wave of track t to pitch F into mono using linear
            // interpolation, then clears the rest of the buffer up to index 88200.
            double SampleStep = 1.0;
            // With no reference frequency, the method returns before the division below and leaves
            // mono as it was.
            if (Wave.Frequenz[t] == 0)
            {
                return;
            }

            // Klang lädt immer C4
            SampleStep = F / Wave.Frequenz[t];

            int sd = (int)(SamplesSecond / SampleStep);
            if (sd > 88200)
            {
                sd = 88200;
            }

            // WaveForm
            int i;

            // SampleStep is the read speed: a wave stored at 261.63 Hz played at 523.25 Hz gives a
            // step of 2.0, so every second source sample is used and the pitch rises an octave.
            for (i = 0; i <= SampleDauer; i++)
            {
                // Source is the integer read position. SampleStep * i - Source is its fractional
                // part and serves as the interpolation weight.
                Source = (int)(SampleStep * i);
                    // Positions at 88000 and above produce silence, so the wave cannot be read
                    // past that point even when the note is longer.
                    if (Source < 88000)
                    {
                        // Worked case: with a step of 1.5 and i = 3, the position is 4.5, Source
                        // is 4, and the result is Sample[4] plus half the difference between
                        // Sample[5] and Sample[4].
                        mono[i] = (int)(Wave.Sample[t, Source] + (Wave.Sample[t, Source + 1] - Wave.Sample[t, Source]) * (SampleStep * i - Source));
                    }
                    else
                    {
                        mono[i] = 0;
                    }  
            }

            // Clears from SampleDauer through 88200, including the last sample the loop above
            // wrote, so mono needs at least 88201 entries.
            for (i = SampleDauer; i <= 88200; i++)
            {
                mono[i] = 0;
            }

        }

        /// <summary>
        /// Builds a note of length SampleDauer from the stored wave in three parts: an interpolated
        /// head of 2000 samples, a middle section that repeats one short stretch of the source, and
        /// an interpolated tail covering the last 20000 samples.
        /// </summary>
        public static void makeWaveLoop(int t, int SampleDauer, double F)
        {
            // Tonhöhe wird durch Löschen von Zeilen angepasst
            // Geeignet für Sampling von Flöte
            // Sample ist zu lang durch Löschen schmaler machen. Dabei wird die Tonhöhe erhöht.

            // Read samples and save to buffer array.
            int Source;
            int i;

            double SampleStep = 1.0;
            // Returns without touching mono when the wave of the current Track has no reference
            // frequency.
            if (Wave.Frequenz[Track] == 0)
            {
                return;
            }

            // EffektStep relativ C4
            SampleStep = F / Wave.Frequenz[t];

            // For example, SampleDauer 44100 gives max 24100: the head covers 0 to 1999, the loop
            // covers 2000 to 24099 and the tail covers 24100 to 44099. When max is below 2000, the
            // tail loop starts at max and rewrites part of the head.
            int max = SampleDauer - 20000;
            if (max < 0) { max = 0; }


            int sd = (int)(SamplesSecond / SampleStep);
            if (sd > 44100)
            {
                sd = 44100;
            }

            // WaveForm

            //  Anfang 2000
            for (i = 0; i < 2000; i++)
            {
                // The head is read the same way as in makeWave, but source positions up to 200000
                // are accepted here.
                Source = (int)(SampleStep * i);
                if (Source < 200000)
                {
                    mono[i] = (int)(Wave.Sample[t, Source] + (Wave.Sample[t, Source + 1] - Wave.Sample[t, Source]) * (SampleStep * i - Source));
                }
                else
                {
                    mono[i] = 0;
                }
            }

            // schmaler machen durch Löschen 
            int Pos = 0;
            // Del is the number of output samples in one period at F: 44100 / 441 gives 100. F
            // must not exceed SamplesSecond, otherwise Del is 0 and the modulo below divides by
            // zero.
            int Del = (int)(SamplesSecond / F);
            // Every repetition of the middle section starts reading at source sample 2000.
            int oSource = 2000;

            for (i = 2000; i < max; i++)
            {

                // Every Del output samples Pos moves to i, so the read offset falls back to
                // oSource. With Del 100, i = 2099 reads 2000 + 99 * SampleStep and i = 2100 reads
                // 2000 again.
                if ((i - Pos) % Del == 0) { Pos = i; }
                
                Source = (int) (SampleStep * (i-Pos) + oSource);
                if (Source < 200000)
                {
                    // The middle section takes the nearest lower sample, without interpolation.
                    mono[i] =Wave.Sample[t,Source];
                }
                else
                {
                    mono[i] = 0;
                }
            }

            // The tail goes back to the straight position SampleStep * i, the same mapping as the
            // head, so the end of the source wave is played as recorded.
            for (i = max; i < SampleDauer; i++)
            {
                Source = (int)(SampleStep * i);
                if (Source < 200000) 
                {
                    mono[i] = (int)(Wave.Sample[t, Source] + (Wave.Sample[t, Source + 1] - Wave.Sample[t, Source]) * (SampleStep * i - Source));
                }
                else
                {
                    mono[i] = 0;
                }
            }


            // Clears the remainder through index 88200, as makeWave does.
            for (i = SampleDauer; i <= 88200; i++)
            {
                mono[i] = 0;
            }

        }

        /// <summary>
        /// Renders the stored wave of the current Track at F into mono and plays it through the
        /// single buffer ton.
        /// </summary>
        public void PlayWave(double F, int SampleDauer)
        {
            makeWave(Track,SampleDauer, F);

 	        // Ergebnis in Ton schreiben 
            PlayRaw();
        }

        /// <summary>
        /// Rewinds ton, copies all of mono into it and starts it at offset 0. The Default play flag
        /// plays the buffer once without looping.
        /// </summary>
        public void PlayRaw()
        {


            // Ergebnis in Ton schreiben
            ton.SetCurrentPosition(0);
            ton.Write(0, mono, LockFlag.EntireBuffer);
            ton.Play(0, BufferPlayFlags.Default);
        }


      
        private static void RemoveClick(int t, int SampleDauer)
        {
            for (int i = 1; i < SampleDauer - 1; i++)
            {
                if (mono[i - 1] > mono[i] && mono[i + 1] > mono[i])
                {
                    //  Click zum Minimum herausziehen
                    mono[i] = (mono[i-1] + mono[i] + mono[i+1])/3;
                }

                if (mono[i - 1] < mono[i] && mono[i + 1] < mono[i])
                {
                    //  Click zum Maximalwert herausziehen
                    mono[i] = (mono[i - 1] + mono[i] + mono[i + 1]) / 3;
                }
            }
        }

        /// <summary>
        /// Clips ReRaw and LiRaw to plus or minus 32000, interleaves them into sam as 16-bit stereo
        /// frames and plays sam on a free buffer among poly[0] to poly[16]. At most 88200 frames
        /// are used, which is two seconds at 44100 Hz.
        /// </summary>
        public static void Polyphon(int t, int SampleDauer)
        {

            int i;
            // M is the index of the buffer that will play this note.
            int M; // einen Kanal finden, der nicht läuft

            M = 0;
            if ( SampleDauer > 88200)
            {
                SampleDauer = 88200;
            }

                for (i = 0; i < SampleDauer; i++)
                {
                    // Clipping before the cast to short keeps values such as 40000 from wrapping
                    // around to negative numbers.
                    if (ReRaw[i] > 32000) { ReRaw[i] = 32000; }
                    if (ReRaw[i] < -32000) { ReRaw[i] = -32000; }

                    if (LiRaw[i] > 32000) { LiRaw[i] = 32000; }
                    if (LiRaw[i] < -32000) { LiRaw[i] = -32000; }

                    // Even entries receive the right channel and odd entries the left channel.
                    sam[2 * i] = (short)(ReRaw[i]);
                    sam[2 * i + 1] = (short)(LiRaw[i]);
                }
               
                // 176400 is 2 * 88200. The silent rest keeps the end of an earlier, longer note
                // from sounding in this buffer.
                for (i = 2*SampleDauer; i < 176400; i++)
                {
                    sam[i] = 0;
                   
                }

            // Ergebnis in Ton schreiben

            TimeSpan ts;

            // freier Kanal finden  Suche bis M vorhanden
            for (M = 0; M < 17; M++)

            {
                // wenn Kanal freigegeben ist, nimm Kanal M
                if (Lauft[M] == 0) { break; }
                
                // nimm den ersten freien

                ts = DateTime.Now - Begin[M];
                // Elapsed time of buffer M in milliseconds, built from its Seconds and
                // Milliseconds parts.
                int time = ts.Milliseconds + ts.Seconds * 1000;

                // wenn 2 Sekunden vorbei dann gebe den Kanal frei
                if (time > Dur[M] || time > 2000 )

                {
                    // A busy buffer is taken over once its note length Dur or two seconds have
                    // passed, whichever comes first.
                    Lauft[M] = 0;
                    break;
                }

            }


            // Dur is given in milliseconds at 44.1 samples per millisecond: 88200 frames give 2000
            // ms.
            Begin[M] = DateTime.Now;
            Dur[M] = (int)(SampleDauer / 44.1);
            // Stores the note held by buffer M for the current MIDI input track, so that StopKanal
            // can find this buffer by note number.
            KanalOn[midi.InpTrack, M] = AktuelleNote;

            // im Kanal M läuft jetzt die Note, sie sollte später gestoppt werden
            Lauft[M] = 1;
            
 
        // The whole of sam is written each time and played once from the start.
        poly[M].SetCurrentPosition(0);
        poly[M].Write(0, sam, LockFlag.EntireBuffer);
        poly[M].Play(0, BufferPlayFlags.Default);
            
        }

        /// <summary>
        /// Hands the release to a new thread so that the 100 ms wait and the fade in StopKanal do
        /// not block the caller. Each call creates its own thread.
        /// </summary>
        public static void StopPoly(int InNote)
        {

            // Starte einen neuen Thread, der den entsprechenden Track ausblendet
            Thread thr = new Thread(() => StopKanal(InNote));
            // StopKanal waits 100 ms and then finds the channel from InNote and KanalOn.
            thr.Start();
        }

        /// <summary>
        /// Finds the buffer holding note InNote and fades it out, stops it, marks it free and
        /// restores its volume for the next note.
        /// </summary>
        public static void StopKanal(int InNote)
        {

            // Stoppe den Keyboard-Track

            Thread.Sleep(100);
            
            // Starting from the current time means only buffers that began earlier can match.
            DateTime oldest = DateTime.Now;

            int found = -1;     // zeigt auf den gefundenen Kanal
            int k = -1;         // Kanalzähler, danach der zu stoppende Kanal

            // wenn mehrere Notenbuffer dieselbe Note beinhalten
            // dann wähle den am längsten laufenden

            

            for (k = 0; k <= 16; k++)
            {
                // oldest starts at the current time, so only running channels holding InNote
                // that began earlier qualify. The earliest of them wins.
                if ((KanalOn[midi.InpTrack, k] == InNote) && (Begin[k] < oldest) && (Lauft[k] == 1))
                {
                    oldest = Begin[k];
                    found = k;
                }
            }


            // When nothing matches, for example because Polyphon already took the buffer over,
            // nothing is stopped.
            if (found >= 0)
            {
                k = found;
            }
            else return;


            // Stoppe die Töne sanft durch Ausblenden:
            for (int i = 0; i <= 5000; i++)
            {
                // DirectSound volume is given in hundredths of a decibel, so the loop steps down
                // to -50 dB. The loop has no delay, so the fade lasts only as long as 5001
                // property writes take.
                poly[k].Volume = -i;
            }

            poly[k].Stop();
            

            // Clearing Lauft lets Polyphon reuse the buffer at once.
            Lauft[k] = 0;
            poly[k].Volume = 0;

            // beim Testen hat die Thread-Anzahl einen kritischen Wert überschritten
            // dann schmiert die Klaviatur ab
            // die Bufferanzahl scheint im Gleichgewicht zu sein
            stop++;
        }

        //////////////////////////////////////////////////////////////////////////////
        // Keyboard 
        //////////////////////////////////////////////////////////////////////////////

        private void StartSynth()
        {
            // Starts MIDI playback of the selected Track. It stops again at once when the track
            // has no notes, restarts MidiTimer, and backdates Start so that elapsed time begins at
            // the first note-on.
            Running = 1;
            TastenEventNummer = 0;
            
            StartTrackButton();
            if (midi.NumNotes[Track] < 1)
            {
                StopSynth();
                return;
            }

            // wenn laufender Timer der MidiTimer ist, stoppe diesen

            if (MidiTimer.IsEnabled)
            {
                // Both timers are stopped first so that only one MidiTimer tick sequence drives
                // PlaySynth.
                MidiTimer.Stop();
            }
            if (PlayTimer.IsEnabled)
            {
                PlayTimer.Stop();
            } 

            MidiTimer.Start();
            TestTonEin = 0;
            
            Laufzeit = 0;
            LupenDauer = 1000;

            // Milliseconds per beat: Tempo 120 gives 500.
            Tf = 60000.0 / Tempo;

            double Vorlaufzeit = 0;
            int inpTick = 0;
            Start = DateTime.Now;

            Ticks = midi.Ticks;

            // Eventnummer des 1. Note-on suchen 
            int i;
            // Searches events 1 to 199 for the note-on status byte 0x90. If none is found, i ends
            // at 200.
            for (i = 1; i < 200; i++)
            {
                if (midi.Event[Track, i] == 0x90)
                {
                    break;
                }
            }
            Eventnummer[Track] = i;

            // Ticks is the divisor below, so the lead-in is computed only when it is positive.
            if (midi.Ticks > 0)
            {
                // wenn midi.Ticks = 0 gibt 2000/midi.Ticks eine Ausnahme 
                inpTick = 0;
                // Sums the delta times up to and including the first note-on, which gives its
                // absolute tick position.
                for (int k = 1; k <= Eventnummer[Track]; k++)
                {
                    inpTick += midi.DeltaZeit[Track, k];
                }
                // Lead-in in seconds: Tf 500, inpTick 960 and Ticks 480 give 500 * 960 / 480 /
                // 1000 = 1.0 s.
                Vorlaufzeit = (Tf * inpTick) / midi.Ticks / 1000.0;

                // Moving Start back by the lead-in makes the first note due on the first timer
                // tick instead of after a silent wait.
                Start = DateTime.Now - TimeSpan.FromSeconds(Vorlaufzeit);
                TrackRecord = DateTime.Now - TimeSpan.FromSeconds(Vorlaufzeit);
                InitRecordTicks = inpTick;

                // hier wird der Start des Aufnehmens gesetzt
                KeyRecorded = 2;
            }

        }

        /// <summary>
        /// MidiTimer tick handler. It measures the time since Start in milliseconds and lets
        /// StartNewEvent play every event that has become due.
        /// </summary>
        private void PlaySynth(object sender, EventArgs e)
        {
           
            TimeSpan TimeScore = (DateTime.Now - Start);
            Laufzeit = TimeScore.Minutes * 60000 + TimeScore.Seconds * 1000 + TimeScore.Milliseconds;

            // ein Event-Durchlauf kann nicht > 1000 ms sein
            Track = Trackwahl;
            // The event loop runs only when the chosen track has notes.
            if (midi.NumNotes[Track] > 0)
            {
                StartNewEvent();
            }
            
        }

        /// <summary>
        /// Plays the current event of Track without advancing it or redrawing. Events with velocity
        /// zero, which MIDI uses to end a note, produce no sound.
        /// </summary>
        private void StartTon()
        {
            // wird vom Event gestartet

            if (midi.Velo[Track, Eventnummer[Track]] != 0)
            {
                Freq[1] = Note[midi.Ton[Track, Eventnummer[Track]]];
                // The note length in milliseconds is the MIDI duration scaled by Tf, plus the
                // release time of partial 1. Polyphon receives it in samples: 500 ms at 44100 Hz
                // gives 22050.
                TonDauer = Tf * midi.Dauer[Track, Eventnummer[Track]] + Adsr.After[Track, 1];

                // MIDI velocity 0 to 127 is scaled to 0 to 1, so 64 gives about 0.5.
                Velocity = (double)(midi.Velo[Track, Eventnummer[Track]]) / 127.0;
                makeKlang(Track, Freq[1], TonDauer, Velocity);
                
                Polyphon(Track, (int)(TonDauer*SamplesSecond/1000));
            }
        }

        /// <summary>
        /// When the current event is due, a note-on is rendered, played and drawn. Eventnummer then
        /// moves to the next note-on, and the method calls itself while further notes are already
        /// due, so one tick can catch up several overdue notes.
        /// </summary>
        private void StartNewEvent()
        {
            // Welche Ton-Events bis findet der Timer

            if (Laufzeit > Tf * midi.Start[Track, Eventnummer[Track]])
            {
                // Unlike StartTon, this branch also plays note-ons with velocity zero.
                if (midi.Event[Track, Eventnummer[Track]] == 0x90)
                {
                    Freq[1] = Note[midi.Ton[Track, Eventnummer[Track]]];
                    TonDauer = Tf * midi.Dauer[Track, Eventnummer[Track]] + Adsr.After[Track, 1];

                    Velocity = (double)(midi.Velo[Track, Eventnummer[Track]]) / 127.0;
                    makeKlang(Track, Freq[1], TonDauer, Velocity);
                    Polyphon(Track, (int)(TonDauer*SamplesSecond/1000));
                    ZeichneOsz();
                }
            
                do { 
                    Eventnummer[Track] = Eventnummer[Track] + 1;
                    // Reaching the event count ni of the track ends playback through StopSynth.
                    if (Eventnummer[Track] >= midi.ni[Track])
                    {
                        StopSynth();
                        return;
                    }
                    // Note on ist als Signal besser geeignet
                }
                while (midi.Event[Track, Eventnummer[Track]] != 0x90);


                // The recursion depth equals the number of notes that are overdue on this tick.
                if (Laufzeit > Tf * midi.Start[Track, Eventnummer[Track]])  // Lücke zwischen den Noten
                { StartNewEvent();}

            }

        }

        /// <summary>
        /// Stops playback and the timer, then restores test-tone defaults and renders a 440 Hz, 500
        /// ms sound for Track through makeKlang. That sound is not played here.
        /// </summary>
        public static void StopTrack()
        {
            
            Running = 0;
            ton.Stop();
            MidiTimer.Stop();
            
            Dauer =360;
            TonDauer = 500.0;
            Velocity = 1.0;
            Freq[1] = 440;
            Track = Trackwahl;
            TestTonEin = 1;

            Window1.makeKlang(Track, 440, 500, 1);
            
        }

        /// <summary>
        /// Stops sound and timer first, then updates the track button and the settings.
        /// </summary>
        public void StopSynth()
        {
            StopTrack();
            StopTrackButton();
            SetzeEinstellungen(1);
        }

        /// <summary>
        /// Opens the LFO window as a modal dialog.
        /// </summary>
        private void bTest_Click(object sender, RoutedEventArgs e)
        {
             LFO LFOWindow = new LFO();
           
            LFOWindow.ShowDialog() ;
        }

        /// <summary>
        /// Ends melody and demo playback. DemoTimer, the ply thread and the microphone are each
        /// stopped inside their own try block, so a failure in one does not skip the rest.
        /// </summary>
        public static void StopMelody()
        {
            RunAll = 0;
            melody.Stop();
            melody.SetCurrentPosition(0);

            TitelDlg.Close();
         
            try
            { DemoTimer.Stop();}
            catch 
            { }

            try 
            { ply.Abort(); }
            catch
            { }

            try 
            { StopMicro();}
            catch 
            { }
        }

        /// <summary>
        /// DemoTimer handler. It stops all playback and, in demo mode, reads the first line of a
        /// LOG file under the Personal folder. Demo mode is cleared when that line equals a fixed
        /// value, or when RegisterDlg returns OK equal to 1.
        /// </summary>
        private void DemoStop(object sender, EventArgs  e)
        {
            DemoTimer.Stop();
            StopSynth();
            StopMelody();
            string zahl = "";
            if (Demo == 1)
            {
                // ist bereits registriert

                try
                {
                    // Environment.SpecialFolder.Personal is the user's documents folder.
                    string LogName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Keyboard\Bin" + "\\LOG";

                    StreamReader LieseLog = new StreamReader(LogName);

                    // ReadLine returns null for an empty file, which never equals the fixed value,
                    // so the dialog is shown.
                    zahl = LieseLog.ReadLine(); ;

                    LieseLog.Close();

 
                    if (zahl == "27010457")
                    {
                            Demo = 0;
                    }

                    else
                    {
                        // Registrierung muss per Code erfolgen

                        RegisterDlg RegDlg = new RegisterDlg();
                        RegDlg.Visibility = Visibility.Visible;
                        RegDlg.ShowDialog();
                    
                        // Only an OK value of 1 ends demo mode.
                        if (RegDlg.OK == 1)
                        {
                            Demo = 0;
                        }


                    }
                }

                catch
                {
                    // Registrierung muss per Code erfolgen

                    RegisterDlg RegDlg = new RegisterDlg();
                    // A missing or unreadable log file leads here, to the same dialog.
                    RegDlg.Visibility = Visibility.Visible;
                    RegDlg.ShowDialog();

                    if (RegDlg.OK == 1)
                    {
                        Demo = 0;
                    }
                }


            }

        }


        /// <summary>
        /// Environment.Exit ends the whole process, including any StopKanal threads still running.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            midi.Dispose();
            Environment.Exit(0);
        }

        /// <summary>
        /// Each Reset method sets the four waveform buttons of one LFO back to a black border
        /// before the chosen button is highlighted.
        /// </summary>
        private void ResetLFO1()
        {
            bLFO11.BorderBrush = Brushes.Black;
            bLFO12.BorderBrush = Brushes.Black;
            bLFO13.BorderBrush = Brushes.Black;
            bLFO14.BorderBrush = Brushes.Black;           
        }
        private void ResetLFO2()
        {
            bLFO21.BorderBrush = Brushes.Black;
            bLFO22.BorderBrush = Brushes.Black;
            bLFO23.BorderBrush = Brushes.Black;
            bLFO24.BorderBrush = Brushes.Black;
        }
        private void ResetLFO3()
        {
            bLFO31.BorderBrush = Brushes.Black;
            bLFO32.BorderBrush = Brushes.Black;
            bLFO33.BorderBrush = Brushes.Black;
            bLFO34.BorderBrush = Brushes.Black;
        }
        
        /// <summary>
        /// Each of the twelve LFO waveform handlers follows one pattern: bind the LFO to the
        /// current Track, set the waveform number 1 to 4, recompute, highlight the button, play a
        /// test tone and redraw the LFO curve.
        /// </summary>
        private void bLFO11_Click(object sender, RoutedEventArgs e)
        {
            LFO1.Track = Track;
            LFO1.Wellenform[Track] = 1;
            LFO1.CalLFO(Track);
            ResetLFO1();
            bLFO11.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO1.Zeichne(canvasLFO1, Track);
        }

        private void bLFO12_Click(object sender, RoutedEventArgs e)
        {
            LFO1.Track = Track;
            LFO1.Wellenform[Track] = 2;
            LFO1.CalLFO(Track);
            ResetLFO1();
            bLFO12.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO1.Zeichne(canvasLFO1, Track);
        }

        private void bLFO13_Click(object sender, RoutedEventArgs e)
        {
            LFO1.Track = Track;
            LFO1.Wellenform[Track] = 3;
            LFO1.CalLFO(Track);
            ResetLFO1();
            bLFO13.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO1.Zeichne(canvasLFO1, Track);
        }

        private void bLFO14_Click(object sender, RoutedEventArgs e)
        {
            LFO1.Track = Track;
            LFO1.Wellenform[Track] = 4;
            LFO1.CalLFO(Track);
            ResetLFO1();
            bLFO14.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO1.Zeichne(canvasLFO1, Track);
        }


        /// <summary>
        /// The same pattern, applied to LFO2.
        /// </summary>
        private void bLFO21_Click(object sender, RoutedEventArgs e)
        {
            LFO2.Track = Track;
            LFO2.Wellenform[Track] = 1;
            LFO2.CalLFO(Track);
            ResetLFO2();
            bLFO21.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO2.Zeichne(canvasLFO2, Track);
        }

        private void bLFO22_Click(object sender, RoutedEventArgs e)
        {
            LFO2.Track = Track;
            LFO2.Wellenform[Track] = 2;
            LFO2.CalLFO(Track);
            ResetLFO2();
            bLFO22.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO2.Zeichne(canvasLFO2, Track);
        }

        private void bLFO23_Click(object sender, RoutedEventArgs e)
        {
            LFO2.Track = Track;
            LFO2.Wellenform[Track] = 3;
            LFO2.CalLFO(Track);
            ResetLFO2();
            bLFO23.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO2.Zeichne(canvasLFO2, Track);
        }

        private void bLFO24_Click(object sender, RoutedEventArgs e)
        {
            LFO2.Track = Track;
            LFO2.Wellenform[Track] = 4;
            LFO2.CalLFO(Track);
            ResetLFO2();
            bLFO24.BorderBrush = Brushes.Chartreuse;
            TestTon();
            LFO2.Zeichne(canvasLFO2, Track);
        }

        /// <summary>
        /// The same pattern for LFO3, except that CalLFO runs after the button is highlighted.
        /// </summary>
        private void bLFO31_Click(object sender, RoutedEventArgs e)
        {
            LFO3.Track = Track;
            LFO3.Wellenform[Track] = 1;
            ResetLFO3();
            bLFO31.BorderBrush = Brushes.Chartreuse;
            LFO3.CalLFO(Track);
            TestTon();
            LFO3.Zeichne(canvasLFO3, Track);
        }

        private void bLFO32_Click(object sender, RoutedEventArgs e)
        {
            LFO3.Track = Track;
            LFO3.Wellenform[Track] = 2;
            ResetLFO3();
            bLFO32.BorderBrush = Brushes.Chartreuse;
            LFO3.CalLFO(Track);
            TestTon();
            LFO3.Zeichne(canvasLFO3, Track);            
        }

        private void bLFO33_Click(object sender, RoutedEventArgs e)
        {
            LFO3.Track = Track;
            LFO3.Wellenform[Track] = 3;
            ResetLFO3();
            bLFO33.BorderBrush = Brushes.Chartreuse;
            LFO3.CalLFO(Track);
            TestTon();
            LFO3.Zeichne(canvasLFO3, Track);
        }

        private void bLFO34_Click(object sender, RoutedEventArgs e)
        {
            LFO3.Track = Track;
            LFO3.Wellenform[Track] = 4;
            ResetLFO3();
            bLFO34.BorderBrush = Brushes.Chartreuse;
            LFO3.CalLFO(Track);
            TestTon();
            LFO3.Zeichne(canvasLFO3, Track);
        }


        /// <summary>
        /// Slider value divided by 5 gives the LFO1 frequency, so 10 gives 2.0. The curve and the
        /// oscilloscope are refreshed.
        /// </summary>
        private void sliderLFO1F_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO1.Track = Track;
            LFO1.Frequenz[Track] = sliderLFO1F.Value/5;
            LFO1.CalLFO(Track);
            LFO1.Zeichne(canvasLFO1, Track);
            UpdateOsz();
        }

        /// <summary>
        /// Slider value divided by 100 gives the LFO1 Pan value, so 50 gives 0.5.
        /// </summary>
        private void sliderLFO1S_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO1.Track = Track;
            LFO1.Pan[Track] = sliderLFO1S.Value / 100.0;
            LFO1.CalLFO(Track);
            LFO1.Zeichne(canvasLFO1, Track);
            UpdateOsz();

        }

        /// <summary>
        /// The same frequency mapping, applied to LFO2.
        /// </summary>
        private void sliderLFO2F_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO2.Track = Track;
            LFO2.Frequenz[Track] = sliderLFO2F.Value/5;
            LFO2.CalLFO(Track);
            LFO2.Zeichne(canvasLFO2, Track);
            UpdateOsz();
        }

        /// <summary>
        /// The same Pan mapping, applied to LFO2.
        /// </summary>
        private void sliderLFO2S_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO2.Track = Track;
            LFO2.Pan[Track] = sliderLFO2S.Value/100.0;
            LFO2.CalLFO(Track);
            LFO2.Zeichne(canvasLFO2, Track);
            UpdateOsz();
        }

        /// <summary>
        /// The same frequency mapping, applied to LFO3.
        /// </summary>
        private void sliderLFO3F_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO3.Track = Track;
            LFO3.Frequenz[Track] = sliderLFO3F.Value/5;
            LFO3.CalLFO(Track);
            LFO3.Zeichne(canvasLFO3, Track);
            UpdateOsz();
        }

        /// <summary>
        /// The same Pan mapping, applied to LFO3.
        /// </summary>
        private void sliderLFO3S_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LFO3.Track = Track;
            LFO3.Pan[Track] = sliderLFO3S.Value/100.0;
            LFO3.CalLFO(Track);
            LFO3.Zeichne(canvasLFO3, Track);
            UpdateOsz();
        }

        
        ////////////////////////////////////////////////////////////
        // Tastatur
        ////////////////////////////////////////////////////////////

        private void canTasten_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // TastenClick also stores the note in AktuelleNote.
            AktuelleNote = TastenClick(canTasten, sender, e);

            Freq[1] = Note[AktuelleNote];

            

            // In loop mode, the click only stores the new base frequency and raises Neu. No sound
            // is rendered here.
            if (Loop.ON == 1)
            {
                Loop.Grundton = Freq[1];
                Loop.Neu = 1;
            }

            else
            {
                TonDauer = 1000.0;

                if (RunAll == 1)
                {
                    // While everything is running, mouse input is handed to LookForMouse only
                    // after recording has started.
                    if (KeyRecorded > 0) // spiele per Maus 
                    {
                        LookForMouse();
                    }


                }


                else
                {

                    // A one-second note is rendered at full velocity, and Polyphon plays
                    // SamplesSecond frames, which is one second.
                    Window1.makeKlang(Track, Note[AktuelleNote], 1000, 1);
                    Polyphon(Track, SamplesSecond);
                    ZeichneOsz();
                    Adsr.Zeichne(canvasADSR, Track, 1);
                }
            }
        }

        // Maustest auf die Tasten
        // wird für Tastatur und Midityp 0 verwendet
        // da canKeyboard überlagert canKeys kommt Doppeldeutigkeit zustande

        private int TastenClick(Canvas canvas, object sender, MouseEventArgs e)
        {
            // Maps a click to a note number. The keyboard is 35 white keys wide. The upper half of
            // the canvas is treated as the black-key row and the lower half as the white-key row.
            int i = 0;
            int j;
            Point p = e.GetPosition(canvas);
            Tastaturhohe = (int)canvas.ActualHeight;
            Tastaturbreite = (int)canvas.ActualWidth;

            // ist schwarze Taste geklickt

            if (p.Y < (double)Tastaturhohe / 2)
            {
                i = 1;            // schwarze Tastaturhöhe
            }
            else
            {
                i = 0;           // weiße Tastaturhöhe
            }

            // reine, unverzogene Tastenbreite

            int wt = (int)(Tastaturbreite / 35.0f);

            // geklickte Taste x-Inkrement
            int dx = (int)(35 * p.X / Tastaturbreite);

            // weiße Taste:
            if (i == 0)     // untere Tastatur
            {
                // j counts the white-key steps that have no black key between them, two per
                // octave. With dx = 3 (F), j = 1 and the note is 36 + 6 - 1 = 41. With dx = 7 (the
                // next C), j = 2 and the note is 48.
                j = 0;          // dx-Offset
                // dx 0/7 bis 5/7 erhöhen bzw. 7/7 bis 10/7
                for (int k = 0; k < 5; k++)
                {
                    if (dx > 2 + k * 7) { j++; }
                    if (dx > 6 + k * 7) { j++; }

                }

                // Worked case: the leftmost white key, dx = 0, gives note 36.
                AktuelleNote = 36 + 2 * dx - j;

            }
            // schwarze Taste:
            else            // obere Tastatur
            {
                // The black-row index is shifted by half a key. A click at x = wt gives dx = 0 and
                // note 37. A click over the gap after the third white key gives dx = 2 and note
                // 41, the same note as the white key F.
                dx = (int)((p.X - wt / 2) / wt);
                j = 0;

                for (int k = 0; k < 5; k++)
                {
                    if (dx > 2 + k * 7) { j++; }
                    if (dx > 6 + k * 7) { j++; }
                }

                AktuelleNote = 36 + 2 * dx - j + i;
            }

            return AktuelleNote;
        }

        /// <summary>
        /// Redraws the Monitor canvas. It shows the oscillator trace, the effect trace and, when
        /// nothing is playing, a spectrum of mono, plus an info text shown once. Any exception ends
        /// the redraw quietly.
        /// </summary>
        public void ZeichneOsz()
        {
            try
            {
                int i;
                double Tonhohe = Monitor.ActualHeight;
                double Breite = Monitor.ActualWidth;
                Monitor.ClipToBounds = true;

                Polyline osz = new Polyline();
                Polyline jpost = new Polyline();
                Polyline spec = new Polyline();

                PointCollection mPC = new PointCollection();
                Point oo = new Point();
                // Each trace has 200 points spread evenly across the width.
                double delta = Breite / 200.0;
                double ho = Tonhohe * .20;

                double joff = .65 * Tonhohe;

                double oos = .25 * Tonhohe;



                // Text ausgeben

                TextBlock info = new TextBlock();
                info.FontSize = Size14;
                info.Text = Info;

                if (Stil == 1)
                {
                    info.Foreground = Brushes.Gold;
                }
            
                else
                {
                    info.Foreground = Brushes.White; 
                }

                Canvas.SetTop(info, Tonhohe / 40);
                Canvas.SetLeft(info, Breite * 0.3);

                // Graph ausgeben

                groupOsz.Header = "Oscillator : " + Freq[1].ToString("####") + " Hz" + "  " + LatenzInfo;


                // Only positive values count toward max. A trace that never rises above zero keeps
                // the fixed scale below.
                float max = 0;
                for (i = 1; i <= 200; i++)
                {
                    if (oszillator[590 + 2 * i] > max) { max = oszillator[590 + 2 * i]; }
                }



                if (max > 0)
                {
                    // With height 300 and max 10000, ho is 0.006, so the peak is drawn 60 px above
                    // the baseline at 75 px.
                    ho = Tonhohe * 0.2 / max;
                }
                else
                {
                    ho = Tonhohe * 0.2;
                }



                if (Stil == 1)
                {
                    osz.Stroke = Brushes.OrangeRed;
                }
                else
                {
                    osz.Stroke = Brushes.Silver;
                }

                osz.StrokeThickness = 2;

                for (i = 1; i <= 200; i++)
                {
                    oo.X = i * delta;
                    oo.Y = oos - (float)(ho * oszillator[590 + 2 * i]);
                    mPC.Add(oo);

                }
                osz.Points = mPC;


                // Überlagerungszeichnung solange noch auf 2. Spur s available


                if (Stil == 1)
                {
                jpost.Stroke = Brushes.Chartreuse;
                jpost.StrokeThickness = 2;
                }

                else
                {
                    jpost.Stroke = Brushes.White;
                    jpost.StrokeThickness = 1;

                }
                    PointCollection jPC = new PointCollection();

                // The effect trace is scaled by Amplitude and drawn around 65 percent of the
                // height.
                ho = Tonhohe * 0.1 / Amplitude;

                for (i = 1; i <= 200; i++)
                {
                    oo.X = i * delta;
                    oo.Y = joff - (float)(ho * effect[590 + 2 * i]);
                    jPC.Add(oo);
                }
                jpost.Points = jPC;


                // Spektrum-Analyse


                if (RunAll == 0 && Running == 0)
                {

                    for (i = 0; i <= 10192; i++)

  
                    {
                        // Samples 0 to 10192 of mono, scaled by 5000, are the input of the short
                        // Fourier analysis.
                        Wave.fourier[i] = (int)(5000 * mono[i]);
                    }

                    // Fourieranalyse wird für Pitch-Anzeige gemacht
                    Wave.ShortFourieranalyse();

                    joff = .98 * Tonhohe;

                    zeichneSpectrum(Breite, Tonhohe, joff, out spec);
                }


                // The canvas is cleared first, so only the latest frame is shown.
                Monitor.Children.Clear();
                Monitor.Children.Add(osz);
                Monitor.Children.Add(jpost);

                if (RunAll == 0 && Running == 0)
                {
                    Monitor.Children.Add(spec);

                }

                // Testmeldung

                if (Info.Length > 0)
                {
                    // Clearing Info after adding the text shows each message on one redraw only.
                    Monitor.Children.Add(info);
                    Info = "";
                }

                Monitor.UpdateLayout();

            }
            catch { }
        }
    



        /// <summary>
        /// Builds an 800-point polyline from column 1 of Wave.Spec. The largest peak reaches 80
        /// percent of the height above the baseline Basis.
        /// </summary>
        void zeichneSpectrum(double Breite, double Hohe, double Basis, out Polyline spec)
        {
            Point o = new Point();
            PointCollection pP = new PointCollection();

            double delta = Breite / 200.0;

            int i;
            double h;

            if (Wave.MaxPeak != 0)
            {
                // With no peak, a tiny fixed scale keeps the line near the baseline.
                h = (float)(Hohe * 0.8 / Wave.MaxPeak);
            }
            else
            {
                h = Hohe * 0.0001;
            }


            spec = new Polyline();

            spec.StrokeThickness = 2;

            if (Stil == 1)
            {
                spec.Stroke = Brushes.Gold;
            }
            else
            {
                spec.Stroke = Brushes.White;
            }

            // Read step through the spectrum bins, used when Freq[1] is zero.
            double MassTon = 122880.0 / SamplesSecond;
            delta = Breite / 800.0;
            if (Freq[1] != 0)
            {
                // The read step grows with the note frequency: 440 Hz at 44100 Hz gives 6.6 *
                // 0.74304 = 4.904, so point 799 reads bin 3918.
                MassTon = Freq[1] * 12 / 800 * (32768.0 / SamplesSecond);
            }

            int ch = 1;
            for (i = 0; i < 800; i++)
            {
                o.X = i * delta;

                o.Y = Basis - (float)(h * Wave.Spec[(int)(MassTon * i), ch]);
                pP.Add(o);
            }

            spec.Points = pP;
        }

        
        /// <summary>
        /// Sets the border of all eight bO buttons back to black.
        /// </summary>
        private void ResetButtons()
        {
            bO1.BorderBrush = Brushes.Black;
            bO2.BorderBrush = Brushes.Black;
            bO3.BorderBrush = Brushes.Black;
            bO4.BorderBrush = Brushes.Black;
            bO5.BorderBrush = Brushes.Black;
            bO6.BorderBrush = Brushes.Black;
            bO7.BorderBrush = Brushes.Black;
            bO8.BorderBrush = Brushes.Black;
           
        }

    }
}
