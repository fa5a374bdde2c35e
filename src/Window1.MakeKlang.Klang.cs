/*
 * Renders one note of voice t into shared sample buffers. makeKlang and makeMelodyKlang clear
 * mono, mix up to 16 enveloped partials (or one whole-voice program when Wellenform[t,0] is
 * non-zero), optionally pre-filter and peak-normalize, then run a fixed chain of effects, after
 * which ReRaw and LiRaw are normalized as right and left channels. The remaining methods are
 * static helpers that rewrite mono, ReRaw or LiRaw in place up to a given sample count, so the
 * call order in the two render methods decides what each stage sees. All stages share
 * voice-indexed parameter arrays such as Vol, Wellenform and Adsr, and Echo and StereoHall take
 * the note length by ref. Most methods catch exceptions themselves, often with empty catch blocks.
 */
using System;
using Microsoft.DirectX.DirectSound;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Win32;           //Für Registry
using System.IO;				//Für StreamWriter
using System.IO.Ports;				//Für Seriell Port


namespace Synth
{  
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>

public partial class Window1 : System.Windows.Window
{
	public partial class MakeKlang	//Klang-Routinen
	{
         /// <summary>
         /// Renders voice t at frequency F for Dauer milliseconds, then fills oszillator with the
         /// dry signal and effect with the processed right channel; Velocity scales the final
         /// level. It returns without touching any buffer when the clamped length gives zero
         /// samples or F lies outside 20..5000 Hz.
         /// </summary>
         public void makeKlang(int t, double F, double Dauer, double Velocity) //Klang für einzelne Anzeige 
	 {    
            int a,z,sv = 0;
            DateTime vs = DateTime.Now; 	//Uhrzeitvergleich
            TimeSpan vd;
            // Length is capped at 2000 ms, converted to samples and capped again at the buffer
            // size Samples; e.g. 500 ms with a SamplesSecond of 44100 gives 22050 samples.
            if (Dauer >2000) Dauer = 2000;
            int SampleDauer = (int)(SamplesSecond * Dauer/1000);
            if (SampleDauer > Samples) SampleDauer = Samples;
            if (SampleDauer == 0) return;
            int lat;
            
           
            
	    try
	    {

	     // An out-of-range pitch leaves every buffer as the previous note left it.
	     if (F < 20 || F > 5000) return;
		        if (Dauer >2000) Dauer = 2000;
                // Freq[1] keeps the note frequency for later stages such as AutoShape, the chorus
                // and the filters that scale their cutoff by 440/Freq[1].
                Freq[1] = F;

            // mono must be cleared first because partials are summed into it with +=.
            for (z = 0; z < NumSamples; z++)
	    {
      		mono[z] = 0;
	    }

            WellenLange = SamplesSecound/F;

            // Each of the 16 partial slots is rendered only when its volume is positive.
            for(a = 1; a <= 16; a++)
            {
		//--------------------
		if (Vol[t,a] > 0)
		{
		  // Oktav[t] transposes the whole voice, e.g. 2 with F = 440 gives 880 Hz; the next line
		  // skips any partial whose F1 * Relativ[t,a] exceeds 8000 Hz, e.g. 880 Hz with Relativ
		  // 10.
		  F1 = Oktav[t]*F;
		  //--------------------
                if (F1 * Relativ[t,a] > 8000) continue;
                // A zero in Wellenform[t,0] selects per-partial synthesis, where each slot a picks
                // its own generator from Wellenform[t,a]; any other value selects one whole-voice
                // program rendered only on slot 1.
                if (Wellenform[t,0] == 0)
                {
                    int Wf = Wellenform[t,a];
                    // Codes not listed here call no generator, so the mix below uses whatever row
                    // a of sample already holds. Codes 401 to 408 all route to Karplus.
                    switch(Wf)
                    {
                        case 0: Cosinus(t, F1, a, SampleDauer); break;
                        case 1: Sinus   (t, F1, a, SampleDauer); break;
                        case 2: Rechteck(t, F1, a, SampleDauer); break;
                        case 3: Dreieck (t, F1, a, SampleDauer); break;
                        case 5: Absolut (t, F1, a, SampleDauer); break;
                        case 6: FMAkkord(t, F1, a, SampleDauer); break;
                        case 7: Sinuid  (t, F1, a, SampleDauer); break;
                        case 9: RingOdd (t, F1, a, SampleDauer); break;
                        case 11: Cirp   (t, F1, a, SampleDauer); break;
                        case 12: TransientPuls (t, F1, a, SampleDauer); break;
                        case 13: Saw    (t, F1, a, SampleDauer); break;
                        case 15: Break  (t, F1, a, SampleDauer); break;
                        case 16: FMOdd  (t, F1, a, SampleDauer); break;
                        case 17: Quarter(t, F1, a, SampleDauer); break;
                        case 19: RingEven (t, F1, a, SampleDauer); break;
                        case 30: makeNoise(t,F1,a,SampleDauer); break;
                        case 51: makeEx(t,F1,a,SampleDauer); break;
                        case 301: makeWave(t,F1,a,SampleDauer); break;
                        case 401: Karplus  (t, F1, a, SampleDauer); break;
                        case 402: Karplus  (t, F1, a, SampleDauer); break;
                        case 403: Karplus  (t, F1, a, SampleDauer); break;
                        case 404: Karplus  (t, F1, a, SampleDauer); break;
                        case 405: Karplus  (t, F1, a, SampleDauer); break;
                        case 406: Karplus  (t, F1, a, SampleDauer); break;
                        case 407: Karplus  (t, F1, a, SampleDauer); break;
                        case 408: Karplus  (t, F1, a, SampleDauer); break;

                        case 501: makeWavetableKlang   (t,F1,a,SampleDauer); break;
                        case 502: makeWavetableKlang2  (t,F1,a,SampleDauer); break;
                        case 505: makeWavetableKlang5  (t,F1,a,SampleDauer); break;
                        case 520: makeWavetableKlang20 (t,F1,a,SampleDauer); break;
                        // The drum gets the raw note frequency F instead of F1, and the length is
                        // then forced to 44100 samples regardless of Dauer, so the envelope step
                        // and the mix below cover that length.
                        case 701: makeDrum (t,SampleDauer, F); SampleDauer = 44100; break;
                        case 801: makeSPK (t,F1,a,SampleDauer); break;

                    }
                    // Bit crushing, tuning and beating act on the partial before its envelope and
                    // volume are applied.
                    if (Quad[t] > 0) BitCruncher(t,SampleDauer,a);
                    TuneWave(t, F1, SampleDauer, a);
                    if (Schwebung[t, a] > 0)		//Schwebung
                    {
	    	     makeSchwebung(t, F1, SampleDauer, a);  //Soundprogramm 
                    }

                    // Xf maps a sample index onto the 0..9999 envelope table; e.g. with 20000
                    // samples Xf is about 0.5, so sample 19999 reads entry 9998.
                    double Xf = 9999.0/SampleDauer;   // Envelope-Schritt

		    A = Vol[t,a];
		    AMod = AM[t,a];
		    // sv delays this partial's start by a share of the note set by PM, e.g. PM 0.5 on
		    // 20000 samples starts it at sample 5000. Each active partial overwrites sv, so only
		    // the last one's offset is added to the length after the loop.
		    sv = (int)(SampleDauer * PM[t,a]/2); 

		    // The attack length in samples is 10 * Attack * SampleDauer / 9999, so the ramp ends
		    // at envelope index 10 * Attack; e.g. Attack 50 on 9999 samples gives a 500-sample
		    // ramp.
		    AttackLange = (float)(10 * Adsr.Attack[t,a]/Xf);
		    Attack   = (int)AttackLange;

		    if (AttackLange > 0)
		    {
		     // During the attack the stored envelope is replaced by a straight ramp from 0 up to
		     // the envelope value at the ramp's end, with Sannstieg the rise per sample.
		     AttackPegel = (float)Adsr.adsr[t,a,(int)(Xf*AttackLange)];
		     Sannstieg = AttackPegel/AttackLange;
		     for (z =0; z < Attack; z++)
		     {
                     // Each sample is scaled by the volume, by the tremolo factor 1 + AMod * LFO2
                     // and by the ramp, and is added at the shifted position z+sv.
                     mono[z+sv] += (float)(A * (1 + AMod * LFO2.sample[t,z]) * z*Sannstieg *  sample[a,z]);
		     }
		    }
		    // After the ramp the stored ADSR curve takes over at the matching table index.
		    for (z = Attack; z < SampleDauer; z++)
		    {                    
		    	   mono[z+sv] += (float)(A * (1 + AMod * LFO2.sample[t,z]) * Adsr.adsr[t,a,(int)(Xf*z)] * sample[a,z]);
                    }
              }
	      else if (a == 1)
		{
                    	// Whole-voice programs run once, on slot 1; the other slots reach neither
                    	// branch and add nothing.
                    	FDigital = F1;
                    int Wd = Wellenform[t,0];
                    switch(Wd)
                    {
                        case 101: FMParallel (t, F1, a,SampleDauer); break;
                        case 102: RingAll    (t, F1, a,SampleDauer); break;
                        case 103: FMKaskade  (t, F1, a,SampleDauer); break;
                        case 104: makeMorph  (t, F1, a,SampleDauer); break;
                        case 105: makeRing   (t, F1, a,SampleDauer); break;

                        case 201: FMKlang(t, F1, a,SampleDauer); break;
                        // An unknown whole-voice code skips mixing entirely, so mono stays silent
                        // for this note.
                        default: continue;

                    }

		    // Whole-voice programs use row 0 of sample, so tuning and beating get index 0.
		    TuneWave(t, F1, SampleDauer, 0);
		    // Only the makeSchwebung call depends on this if; the braced block below runs in every
		    // case.
		    if (Schwebung[t,1]>0)		//Schwebung
	    	    	makeSchwebung(t, F1, SampleDauer, 0);  //Soundprogramm 

		    {
                    	double Xf = 9999.0/SampleDauer;   // Envelope-Schritt
		    	A = Vol[t,1];
		    	AMod = AM[t,1];
                    for (z =0; z < SampleDauer; z++)
                    {
                   	 // This path assigns instead of adding, uses slot 1's volume, tremolo and
                   	 // envelope, and has no start offset and no attack ramp.
                   	 mono[z] = (float)(A * (1 + AMod * LFO2.sample[t,z]) * Adsr.adsr[t,1,(int)(Xf*z)] * sample[0,z]);
	            }
		    }
		}

		}
            }
            // The note grows by the last partial's offset so that its delayed tail is processed
            // too.
            SampleDauer += sv;

	    //----VorFilter--------
	    if (Vorfilter[t] > 0)
		VorFilter(t,SampleDauer);
            //--------
	    AmplitudenNormierung(t,SampleDauer,Velocity);
	    }
	    catch
	    {
	      // A failure in synthesis only increments stop; the oscillator copy and the effect chain
	      // below still run on whatever mono holds.
	      stop++;
	    }
	    //------
	    for (z = 0; z <= LupenDauer; z++)
	    {
	      // The oscillator display gets samples 0 to LupenDauer, even after a failure.
	      oszillator[z] = mono[z];
	    }
            //--------------

	    //-------Effekte------**Wichtige Phasen-Effekte vt,sc,vw,lw,di,tl,dl,vu,at,lp,kp,ga,nk,if,rs vorher verlängern
            //----------------A-D-S-R-LFO1-2-3--Retro1-2,--DynSA,PN,Master-----------------------bm,Vowel, Tiefpass,
            //--DynTiefpass,Hochpass,WahWah,Phaser, Resonator--drsi-ImpulseShift2,Shepard, Equalizer ,Formant -Echo -Chor
            try
            {

		// Effects run in this fixed order; Echo and StereoHall take SampleDauer by ref and may
		// enlarge it, so every stage after them processes the longer tail.
		Pegeleffekte(t,SampleDauer);

		if (ExWet[t] > 0)Excite(t,SampleDauer);
		if (Fil[t] > 0) FilEffect(t,SampleDauer);	//Hauptverlängerung
                  if (Filter[t] > 0) FilterEffect(t,SampleDauer);
                  if (Tiefpass[t] > 0) TiefpassFilter(t,SampleDauer);
                  if (DynTiefR[t] > 0) DynTiefpassFilter(t,SampleDauer);
                  if (Hochpass[t] > 0) HochpassFilter(t,SampleDauer);
                  if (WTiefe[t] > 0) WahWah(t,SampleDauer);
                  if (PhaserMul[t] > 0) PhaserFM(t,SampleDauer);
                  if (PhaseAdd[t] > 0) Phaser(t,SampleDauer);
		if (Resonator[t] > 0) ResonatorEffect(t,SampleDauer);
		if (Resonator2[t] > 0) ResonatorEffect2(t,SampleDauer);
		if (Resonator3[t] > 0) ResonatorEffect3(t,SampleDauer);
		if (Resonator4[t] > 0) ResonatorEffect4(t,SampleDauer);
		if (Resonator5[t] > 0) ResonatorEffect5(t,SampleDauer);
		if (Resonator6[t] > 0) ResonatorEffect6(t,SampleDauer);
		if (Shift2[t] > 0) ShiftEffect(t,SampleDauer);
                if (DelayWet[t] > 0) DelayEffect(t,SampleDauer);
                if (SollShape == 1)  AutoShape(t,Freq[1],SampleDauer);
		if (Echo[t] > 0) EchoEff(t,ref SampleDauer);	//Hinter Verlängerung
		// Stereo is called once, after all the mono-buffer effects and before chorus and reverb.
		Stereo(t, SampleDauer);			//vor HAL-Eingabe
                if (Chor[t] > 0)
                  makeStereoChor(t,Freq[1],SampleDauer);	//Chor reicht!	
		if (HallAnteil[t] > 0)
		  StereoHall(t, ref SampleDauer);		//StereoHall SollHallbreite = 0.05
		// A second reverb pass is added when the reverb time exceeds 0.6.
		if (HallAnteil[t] > 0 && HallZeit[t] > 0.6)
		  StereoHall(t, ref SampleDauer);		//StereoHall SollHallbreite = 0.05

            // Both channels are normalized to the master level after the effect chain; only the
            // optional bass boost follows.
            AmplitudenStereoEinstellung(t,SampleDauer,Velocity);
		if (WOff[t] > 0) StereoBassBoost(t, SampleDauer);

	    for (z = 0; z < LupenDauer; z++)
	    {
	      // Only the first LupenDauer samples of the right channel reach effect, one fewer than
	      // the inclusive copy into oszillator.
	      effect[z] = ReRaw[z];
	    }

            vd = DateTime.Now - vs;   
            // Latency is the wall-clock time of the whole render, built from only the seconds and
            // milliseconds parts of the span.
            lat = vd.Seconds*1000 + vd.Milliseconds;
            LatenzInfo = lat.ToString() + " msec";

          } 
	    catch
	    {
	    }
	 }
         
	 // ---------- Melodie --------------
         public void makeMelodyKlang(int t, double F, double Dauer, double Velocity) //Klang für Tonchen Anzeige 
	 {        
		// Same synthesis as makeKlang with these differences: code 51 is absent, the whole-voice
		// path gets a start offset and a shorter attack ramp, Resonator2..6 and AutoShape are not
		// called, the delay runs when any of its amounts is positive, no latency is measured, and
		// any failure clears the buffers.
		int a,z,sv = 0;

            if (Dauer >2000) Dauer = 2000;
            int SampleDauer = (int)(SamplesSecond * Dauer/1000);
            if (SampleDauer > Samples) SampleDauer = Samples;
            if (SampleDauer == 0) return;
            
            try
            {
                if (F < 20 || F > 5000) return;
                if (Dauer >2000) Dauer = 2000;
                Freq[1] = F;

            for (a = 0; a < NumSamples; a++)
	    {
      		mono[a] = 0;
	    }

            WellenLange = SamplesSecound/F;

            for(a = 1; a <= 16; a++)
            {

		if (Vol[t,a] > 0)
		{
		  F1 = Oktav[t]*F;
		
                if (F1 * Relativ[t,a] > 8000) continue;
                if (Wellenform[t,0] == 0)
                {
                    int Wf = Wellenform[t,a];
                    switch(Wf)
                    {
                        case 0: Cosinus(t, F1, a, SampleDauer); break;
                        case 1: Sinus   (t, F1, a, SampleDauer); break;
                        case 2: Rechteck(t, F1, a, SampleDauer); break;
                        case 3: Dreieck (t, F1, a, SampleDauer); break;
                        case 5: Absolut (t, F1, a, SampleDauer); break;
                        case 6: FMAkkord(t, F1, a, SampleDauer); break;
                        case 7: Sinuid  (t, F1, a, SampleDauer); break;
                        case 9: RingOdd (t, F1, a, SampleDauer); break;
                        case 11: Cirp   (t, F1, a, SampleDauer); break;
                        case 12: TransientPuls (t, F1, a, SampleDauer); break;
                        case 13: Saw    (t, F1, a, SampleDauer); break;
                        case 15: Break  (t, F1, a, SampleDauer); break;
                        case 16: FMOdd  (t, F1, a, SampleDauer); break;
                        case 17: Quarter(t, F1, a, SampleDauer); break;
                        case 19: RingEven (t, F1, a, SampleDauer); break;
                        case 30: makeNoise(t,F1,a,SampleDauer); break;
                        case 301: makeWave(t,F1,a,SampleDauer); break;
                        case 401: Karplus  (t, F1, a, SampleDauer); break;
                        case 402: Karplus  (t, F1, a, SampleDauer); break;
                        case 403: Karplus  (t, F1, a, SampleDauer); break;
                        case 404: Karplus  (t, F1, a, SampleDauer); break;
                        case 405: Karplus  (t, F1, a, SampleDauer); break;
                        case 406: Karplus  (t, F1, a, SampleDauer); break;
                        case 407: Karplus  (t, F1, a, SampleDauer); break;
                        case 408: Karplus  (t, F1, a, SampleDauer); break;

                        case 501: makeWavetableKlang   (t,F1,a,SampleDauer); break;
                        case 502: makeWavetableKlang2  (t,F1,a,SampleDauer); break;
                        case 505: makeWavetableKlang5  (t,F1,a,SampleDauer); break;
                        case 520: makeWavetableKlang20 (t,F1,a,SampleDauer); break;
                        // Freq[1] was set to F above, so the drum receives the same frequency as
                        // in makeKlang.
                        case 701: makeDrum (t,SampleDauer,Freq[1]); SampleDauer = 44100; break;
                        case 801: makeSPK (t,F1,a,SampleDauer); break;

                    }
                    if (Quad[t] > 0) BitCruncher(t,SampleDauer,a);
                    TuneWave(t, F1, SampleDauer, a);
                    if (Schwebung[t, a] > 0)		//Schwebung
                    {
	    	     makeSchwebung(t, F1, SampleDauer, a);  //Soundprogramm 
                    }

                    double Xf = 9999.0/SampleDauer;   // Envelope-Schritt

		    A = Vol[t,a];
		    AMod = AM[t,a];
		    sv = (int)(SampleDauer * PM[t,a]/2); 

    		    	AttackLange = (float)(10 * Adsr.Attack[t,a]/Xf);	     
		     Attack   = (int)AttackLange;

		    if (AttackLange > 0)
		    {
		     AttackPegel = (float)Adsr.adsr[t,a,(int)(Xf*AttackLange)];
		     Sannstieg = AttackPegel/AttackLange;
		     for (z =0; z < Attack; z++)
		     {
                     mono[z+sv] += (float)(A * (1 + AMod * LFO2.sample[t,z]) * z*Sannstieg * sample[a,z]);
		     }
		    }
		    for (z = Attack; z < SampleDauer; z++)
		    {                    
		    	   mono[z+sv] += (float)(A * (1 + AMod * LFO2.sample[t,z]) * Adsr.adsr[t,a,(int)(Xf*z)] * sample[a,z]);
                    }
              }
	      else if (a == 1)
		{
                    	FDigital = F1;
                    int Wd = Wellenform[t,0];
                    switch(Wd)
                    {
                        case 101: FMParallel (t, F1, a,SampleDauer); break;
                        case 102: RingAll    (t, F1, a,SampleDauer); break;
                        case 103: FMKaskade  (t, F1, a,SampleDauer); break;
                        case 104: makeMorph  (t, F1, a,SampleDauer); break;
                        case 105: makeRing   (t, F1, a,SampleDauer); break;

                        case 201: FMKlang(t, F1, a,SampleDauer); break;
                        default: continue;

                    }


                    TuneWave(t, F1, SampleDauer, 0);
		    if (Schwebung[t,1]>0)		//Schwebung
	    	    	makeSchwebung(t, F1, SampleDauer, 0);  //Soundprogramm 

		    {
                    	double Xf = 9999.0/SampleDauer;   // Envelope-Schritt
		    	A = Vol[t,1];
		    	AMod = AM[t,1];
		     // Unlike makeKlang, the whole-voice result is shifted by sv taken from PM[t,1], since
		     // a is 1 here.
		     sv = (int)(SampleDauer * PM[t,a]/2); 

		    	// The factor 5 gives half the ramp length of the per-partial path for the same
		    	// Attack value.
		    	AttackLange = (float)(5 * Adsr.Attack[t,a]/Xf);	     
		     Attack   = (int)AttackLange;

		    if (AttackLange > 0)
		    {
		     AttackPegel = (float)Adsr.adsr[t,a,(int)(Xf*AttackLange)];
		     Sannstieg = AttackPegel/AttackLange;
		     for (z =0; z < Attack; z++)
		     {
                     mono[z+sv] += (float)(A * (1 + AMod * LFO2.sample[t,z]) * z*Sannstieg * sample[0,z]);
		     }
		    }
		    for (z = Attack; z < SampleDauer; z++)
                    {
                   	 // After the ramp this loop assigns instead of adding, so the added ramp
                   	 // region and the rest of the note meet without mixing.
                   	 mono[z+sv] = (float)(A * (1 + AMod * LFO2.sample[t,z]) * Adsr.adsr[t,1,(int)(Xf*z)] * sample[0,z]);
	            }
		    }
		}

		}
            }
            SampleDauer += sv;

	    if (Vorfilter[t] > 0)
		VorFilter(t,SampleDauer);
			//--------
	    AmplitudenNormierung(t,SampleDauer,Velocity);

	    //------
	    for (z = 0; z <= LupenDauer; z++)
	    {
	      oszillator[z] = mono[z];
	    }
            //--------------

	    //-------Effekte------**Wichtige Phasen-Effekte vt,sc,vw,lw,di,tl,dl,vu,at,lp,kp,ga,nk,if,rs vorher verlängern
            //----------------A-D-S-R-LFO1-2-3--Retro1-2,--DynSA,PN,Master-----------------------bm,Vowel, Tiefpass,
            //--DynTiefpass,Hochpass,WahWah,Phaser, Resonator--drsi-ImpulseShift2,Shepard, Equalizer ,Formant -Echo -Chor

		Pegeleffekte(t,SampleDauer);
		if (ExWet[t] > 0)Excite(t,SampleDauer);
            	if (Fil[t] > 0) FilEffect(t,SampleDauer);	//Hauptverlängerung
                  	if (Filter[t] > 0) FilterEffect(t,SampleDauer);
                  	if (Tiefpass[t] > 0) TiefpassFilter(t,SampleDauer);
                  	if (DynTiefR[t] > 0) DynTiefpassFilter(t,SampleDauer);
                  	if (Hochpass[t] > 0) HochpassFilter(t,SampleDauer);
                  	if (WTiefe[t] > 0) WahWah(t,SampleDauer);
                  if (PhaserMul[t] > 0) PhaserFM(t,SampleDauer);
                  if (PhaseAdd[t] > 0) Phaser(t,SampleDauer);
		if (Resonator[t] > 0) ResonatorEffect(t,SampleDauer);
		if (Shift2[t] > 0) ShiftEffect(t,SampleDauer);
		// The delay runs when any of its three amounts is positive, not only the wet level.
		if (Delay[t] > 0 || DelayMod[t] > 0 || DelayEnv[t] > 0) DelayEffect(t,SampleDauer);	
		if (Echo[t] > 0) EchoEff(t,ref SampleDauer);	//Hinter Verlängerung
		Stereo(t, SampleDauer);			//vor HAL-Eingabe
                if (Chor[t] > 0)
                  makeStereoChor(t,Freq[1],SampleDauer);	//Chor reicht!	
		if (HallAnteil[t] > 0)
		  StereoHall(t, ref SampleDauer);		//StereoHall SollHallbreite = 0.05
		// The second reverb pass starts at a lower threshold here than in makeKlang: above 0.5.
		if (HallAnteil[t] > 0 && HallZeit[t] > 0.5)
		  StereoHall(t, ref SampleDauer);		//StereoHall SollHallbreite = 0.05
            AmplitudenStereoEinstellung(t,SampleDauer,Velocity);
		if (WOff[t] > 0) StereoBassBoost(t, SampleDauer);

	    for (z = 0; z < LupenDauer; z++)
	    {
	      effect[z] = ReRaw[z];
	    }

          } 
	    catch
	    {
	      // On any failure the right, left and mono buffers are zeroed over Samples, so a broken
	      // note plays as silence.
	      for (z = 0; z < Samples; z++)
	      {
      	  	ReRaw[z] = LiRaw[z] = mono[z] = 0;
	      }

		  }
	 }
         
        //-------------------------
        
        //--------------------------------------------------
	// ------Filter--------------------------------
        //--------------------------------------------------
	
	public static void VorFilter(int t,int SampleDauer)
	{
       // The pre-filter is chosen by VorfilterTyp[t] truncated to an integer; any value other than
       // 1 to 5 leaves mono unchanged.
       switch ((int)VorfilterTyp[t])
	    {

        	case 1: Abrundungsfilter (t, SampleDauer); break;
        	case 2: DynTiefpass (t, SampleDauer); break;
        	case 3: Bandpass (t, SampleDauer); break;
        	case 4: Allpass (t, SampleDauer); break;
        	case 5: DynHochpass (t, SampleDauer); break;
        
	    }
	}  

	//------------------

	public static void AmplitudenEinstellung(int t,int SampleDauer, double Velocity)
	{
	  try
	  {
      // Peak normalization: the largest absolute value in mono is found, then mono is scaled so
      // that peak becomes Amplitude * Master.
      var max = 0f;
	  float Master; 

	    // Master grows with the square of the master setting and linearly with velocity; e.g. 0.5
	    // and 0.8 give 0.2, so a peak of 4 gets a gain of 0.05 before Amplitude.
	    Master = (float)(Adsr.Master[t]*Adsr.Master[t]*Velocity);
	    float Amp = 1;
	    //------

	    for(i = 0;i < SampleDauer; i++)
	    {
	    if (mono[i] > max) max = mono[i];
	    if (-mono[i] > max) max = -mono[i];
	    }
	    // A silent buffer keeps gain 1, which avoids dividing by a zero peak.
	    if (max > 0)
	      Amp = Master/max;
            else
                Amp = 1;
       
	    Amp = Amplitude * Amp;

        for(i = 0;i < SampleDauer; i++)
	    {
	    mono[i] = Amp * mono[i];
	    }

	  }
	  catch
	  {
	  }
	}

	//------

	public static void AmplitudenStereoEinstellung(int t,int SampleDauer, double Velocity)
	{
	  try
	  {
		// Right and left channels are normalized separately, each to Amplitude * Master, so their
		// peaks end up equal even if one was louder.
		var max = 0f;
		var max2 = 0f;
	    float Master; 

	    Master = (float)(Adsr.Master[t]*Adsr.Master[t]*Velocity);
	    float Amp2 = 1;
	    float Amp = 1;

	    //------
	    for(i = 0;i < SampleDauer; i++)
	    {
	    if (ReRaw[i] > max2) max2 = ReRaw[i];
	    if (-ReRaw[i] > max2) max2 = -ReRaw[i];
	    }
	    if (max2 > 0)
	      Amp2 = Master/max2;
            else
                Amp2 = 1;
       
	    Amp2 = Amplitude * Amp2;

	    // mono is scaled by the right channel's gain, not by its own peak.
	    for(i = 0;i < SampleDauer; i++)
	    {
	    mono[i] = Amp2 * mono[i];
	    }
	    for(i = 0;i < SampleDauer; i++)
	    {
	    ReRaw[i] = Amp2 * ReRaw[i];
	    }

	    //------
	    for(i = 0;i < SampleDauer; i++)
	    {
	    if (LiRaw[i] > max) max = LiRaw[i];
	    if (-LiRaw[i] > max) max = -LiRaw[i];
	    }
	    if (max > 0)
	      Amp = Master/max;
            else
                Amp = 1;
       
	    Amp = Amplitude * Amp;

	    for(i = 0;i < SampleDauer; i++)
	    {
	    LiRaw[i] = Amp * LiRaw[i];
	    }

	  }
	  catch
	  {
	  }
	}

	//------

	public static void AmplitudenNormierung(int t,int SampleDauer, double Velocity)
	{
	  try
	  {
		// Same peak normalization as AmplitudenEinstellung but without the Amplitude factor; the
		// render methods call it before the effects so they receive a signal of known peak.
		var max = 0f;
		float Master;

	    Master = (float)(Adsr.Master[t]*Adsr.Master[t]*Velocity);
	    float Amp = 1;
	    //------

	    for(i = 0;i < SampleDauer; i++)
	    {
	    if (mono[i] > max) max = mono[i];
	    if (-mono[i] > max) max = -mono[i];
	    }
	    if (max > 0)
	      Amp = Master/max;
            else
                Amp = 1;

	    // InfoWert keeps the peak measured before scaling.
	    InfoWert = max; 

	    for(i = 0;i < SampleDauer; i++)
	    {
	    mono[i] = Amp * mono[i];
	    }
	  }
	  catch
	  {
	  }
	}
	//------

	public static void Integral(int t, int SampleDauer)
	{      
		// Feedback accumulation: each sample adds Cut times the already updated previous sample,
		// so with Cut near 1 the signal is summed over time; e.g. a constant input of 1 with Cut
		// 0.5 settles at 2.
		try
		{
		double Ff = Freq[1]/440;

    	        int i;
                float Cut = (float)Adsr.sym[t,1,0];
		    
		    // Xf maps samples onto the 0..998 range of the symmetric envelope, which is sampled
		    // again every 256 samples.
		    double Xf = 999.0/SampleDauer;   // Envelope-Schritt


	        i = 1;
                while(i < SampleDauer)
		{
		if (i % 256 == 0) Cut = (float)Adsr.sym[t,1,(int)(Xf*i)];
		mono[i] += Cut * mono[i-1]; 
		i++;
		}

	}
	catch
	  {
	  }
	}

	//------

	public static void Abrundungsfilter(int t, int SampleDauer)
	{      
	        // One-pole low-pass whose smoothing follows pitch: y[i] = (x[i] + Cut*y[i-1])/(Cut+1)
	        // passes a constant input unchanged, and a larger Cut smooths more.
	        try
		{
		double Breite;
                int Modulator;
                int ModQuelle;
                int i;

                    // Breite is 32 raised to Vorfilter[t]; e.g. 0 gives 1, 0.5 about 5.66 and 1
                    // gives 32.
                    Breite = Math.Exp(Math.Log(32)*Vorfilter[t]);          //Breite
                    // Returns before filtering when no note frequency is set, since Cut divides by
                    // it.
                    if (Freq[1] == 0) return;
                    Modulator = (int)VorfilterQuelle[t];

                    double HuellTiefe = 0.95;
                    double ModulierteMenge = 0.95 * VorfilterModulation[t];         // CutoffModulation
                    ModQuelle = (int)VorfilterModQuelle[t];
                    
                    //--------------

                    double Xf = Alphafaktor / SampleDauer;
                    double Mod = 1.0;       //Am Anfang
                    // Modulator chooses the cutoff modulation: above 3 a row of the alpha table, 1
                    // the ADSR curve, 2 the symmetric envelope, 0 none and 3 velocity; Xf is set
                    // to match the chosen table's length.
                    if (Modulator > 3)
                    {
                        Mod = (1 + ModulierteMenge * LFO3.sample[t, 0]) * (1 - HuellTiefe * alpha[t,Modulator,0]);
                    }
                    else
                    {
                        if (Modulator == 1)
                        {
                            Xf = 9999.0/SampleDauer;
                            Mod = (1 + ModulierteMenge * LFO3.sample[t, 0]) * (1 - HuellTiefe * Adsr.adsr[t, 1, 0]);
                        }
                        if (Modulator == 2)
                        {
                            Xf = 999.0 / SampleDauer;
                            Mod = (1 + ModulierteMenge * LFO3.sample[t, 0]) * (1 - HuellTiefe * Adsr.sym[t, 1, 0]);
                        }
                        if (Modulator == 0)
                        {
                            Mod = 1.0;
                        }
                        if (Modulator == 3)
                        {
                            // Velocity is not a parameter here but a value this static method can
                            // reach; a higher velocity gives a smaller Cut and so less smoothing.
                            Mod = (1 - Velocity * 0.9);
                        }

                    }

		    // E.g. Breite 1, Freq 440 and Mod 1 give Cut 1, so each output is the mean of the
		    // input and the previous output; at 880 Hz Cut falls to 0.5 and smooths less.
		    float Cut = (float)(Breite*440/Freq[1] * Mod);   
		    float Dif = Cut + 1;

        	  //--------------
		    mono[0] = 0;
		    // mono[0] was zeroed just above, so the recursion starts from silence.
		    i = 1;
                    while(i < SampleDauer)
		    {
			// Modulation is recomputed only every 256 samples, so Cut stays constant within each
			// block.
			if (i % 256 == 0)
                    		{
                                    if (Modulator > 3)
                                    {
                                        Xf = Alphafaktor / SampleDauer;
                                        Mod = (1 + ModulierteMenge * LFO3.sample[t, i]) * (1 - HuellTiefe * alpha[t,Modulator,(int)(Xf*i)]);
                                    }
                                    else
                                    {
                                        if (Modulator == 1)
                                        {
                                            Mod = (1 + ModulierteMenge * LFO3.sample[t, i]) * (1 - HuellTiefe * Adsr.adsr[t, 1, (int)(Xf*i)]);
                                        }
                                        if (Modulator == 2)
                                        {
                                            Mod = (1 + ModulierteMenge * LFO3.sample[t, i]) * (1 - HuellTiefe * Adsr.sym[t, 1, (int)(Xf * i)]);
                                        }
                                        if (Modulator == 0)
                                        {
                                            Mod = 1.0;
                                        }
                                        if (Modulator == 3)
                                        {
                                            Mod = (1 - Velocity * 0.9);
                                        }
                                    }
		      		    Cut = (float)(Breite*440/Freq[1]* Mod);   
		     		    Dif = Cut + 1;
                    		}

                        mono[i] = (mono[i] + Cut * mono[i-1])/Dif;
                        i++;
                        }
		 }
	        catch
	         {
	         }
	}

	//------

	public static void ExciteKompakt(int t, int SampleDauer)
	{  
	   // Exciter: a low-passed copy of mono is differentiated to get its high-frequency content,
	   // which is mixed back with a wet share that moves with LFO3.
	   try
	     {
		int i;
		// Low weights the effect toward low notes as 0.1 + 110/F, capped at 1; e.g. 220 Hz gives
		// 0.6 and 55 Hz gives 1.
		double Low = 0.1 + 110/Freq[1];
		if (Low > 1) Low = 1;
		double ExWetLevel = 100 * ExWet[t] * Low;		
		// The input filter uses the same one-pole recursion as Abrundungsfilter, with Cut = 7040/F
		// * ExFilter[t].
		float Cut = (float)(7040/Freq[1] * ExFilter[t]);   	//Input-Filter
		float Dif = Cut + 1;

		kopie[0] = mono[0];

		i = 1;
		while(i < SampleDauer)
		{
		kopie[i] = (float)((mono[i] + Cut * kopie[i-1])/Dif); 
		i++;
		}

		i = 1;
		while(i < SampleDauer)
		{
		// The first difference keeps only changes between samples, which stresses high
		// frequencies; y1[0] is not written here.
		y1[i] = kopie[i] - kopie[i-1];
		i++;
		}
				

		// Dry starts at 1 and wet at 0, so samples 10 to 49 pass unchanged until the first update
		// at sample 50, and samples 0 to 9 are never touched.
		float ExDry = 1;
		float ExWet2 = 1-ExDry;

                i = 10;
		while(i < SampleDauer)
		{
		if (i % 50 == 0)
		    {
			// The dry share is half of ExWet scaled by LFO3, and the wet share is ExWetLevel times
			// the rest; both are recomputed every 50 samples.
			ExDry = (float)(ExWet[t]*(1 + ExMod[t] * LFO3.sample[t,i])/2);
			ExWet2 = (float)ExWetLevel*(1f-ExDry);
		    }
               	 mono[i] = ExDry * mono[i] + ExWet2 * y1[i];
		i++;
		}
	      i = 0;

	 }
	   catch
	  {
	  }
	}
	//------
	}
}

}
