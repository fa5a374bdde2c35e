/*
 * Builds envelope curves for each track and overtone of a synthesizer and draws them in a window.
 * Parameter arrays indexed [track, overtone] are turned by Cal into a 10001-point curve in adsr,
 * with the shape picked by ADSRTyp; CalAlt and CalMoog are alternative builders, and CalMoog works
 * on a 1001-point scale. The slider handlers write parameters for the current Track and Oberton,
 * then call Cal and Zeichne. Zeichne plots the curve, a peak trace of Window1.mono, and the sym
 * curve that CalSym interpolates from the 21 control points in Sym. Cal, CalAlt, CalMoog, CalSym,
 * the slider handlers and the SetSym family treat overtone 0 as a master slot and copy from it to
 * overtones 1 to 16.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Synth
{
    /// <summary>
    /// Interaktionslogik für ADSR.xaml
    /// </summary>
    public partial class ADSR : Window
    {
        /// <summary>
        /// Counts the exceptions caught in Cal.
        /// </summary>
        private int stop=0;
        /// <summary>
        /// Track and Oberton are the track and overtone that the slider and button handlers act on.
        /// Zeichne sets both to the pair it draws.
        /// </summary>
        public int Track = 1;
        public int Oberton = 1;
        public int NumTracks = 17;
        public int NumOber = 17;
        public int Samples = 44100;
        public int SamplesSecond = 44100;
        public int Amplitude = 10000;

        //Werte
        public int[,] Attack = new int[18,17];
        /// <summary>
        /// The parameter arrays are indexed [track, overtone], with overtones 0 to 16, and Init
        /// fills tracks 0 to 16. Cal scales them into curve steps: Attack and Decay count 10 steps
        /// per unit, Hold and Release 10/3 steps per unit, and Level divided by 100 is the sustain
        /// height.
        /// </summary>
        public int[,] Decay = new int[18,17];
        public int[,] Hold = new int[18,17];
        public int[,] Sustain = new int[18,17];
        public int[,] Release = new int[18,17];
        public int[,] After = new int[18,17];
        public int[,] Level = new int[18,17];
        public double[,] TauFaktor = new double[18,17]; 
        /// <summary>
        /// Per-track gain taken from the master slider as value/100. CalMoog multiplies its
        /// finished curve by it, and the type 5 ramp in CalAlt starts at half of it.
        /// </summary>
        public double[] Master = new double[18];

        //ADSR-Kurvendefinitionen
        public int[,] ADSRTyp = new int[18,17];
        public int[,] Zeitfaktor = new int[18,17]; 
        /// <summary>
        /// Per-overtone volume; OpVolume caps it at 1.0. Zeichne draws it as a bar for overtones
        /// above 1.
        /// </summary>
        public double[,] Vol = new double[18,17]; 
        /// <summary>
        /// Envelope curves as [track, overtone, step]. Cal and CalAlt fill steps 0 to 10000,
        /// CalMoog fills steps 0 to 1000, and Zeichne samples every 50th step.
        /// </summary>
        public double[,,] adsr = new double[18,17,12001];

        // uebersetzer
        public double[,,] sym = new double[18,21,2001];
        /// <summary>
        /// Symmetry control points as [track, point 0..20, overtone], with the overtone as the last
        /// index. The interpolated curve in sym is indexed [track, overtone, step], with the
        /// overtone in the middle.
        /// </summary>
        public double[,,] Sym = new double[18,21,17];
        /// <summary>
        /// Set to 1 once a SetSym-style method has filled the points. CalSym returns at once while
        /// it is 0.
        /// </summary>
        public int[,] hatSym = new int[18,21];
        /// <summary>
        /// Canvas height and width, refreshed from ActualHeight and ActualWidth at each Zeichne
        /// call.
        /// </summary>
        private double Hohe = 135, Breite = 303;
        /// <summary>
        /// Per-track divisor between the attack slider and Attack. Init sets it to 10, and bABust
        /// toggles it between 1 and 5.
        /// </summary>
        public int[] Boost = new int[17];
        /// <summary>
        /// Per-track toggle state, 1 or 2, of the Hard and Fade buttons.
        /// </summary>
        public int[] Hard = new int[17];
        public int[] Fade = new int[17];
        /// <summary>
        /// Window title and group header, applied in Window_Loaded.
        /// </summary>
        public string Uberschrift = "ADSR";
        public string Header = "Envelope ADSR-Generator";
        /// <summary>
        /// Text drawn on the canvas: the type name from GetInfo, or the message of an exception
        /// caught in Cal.
        /// </summary>
        public string Info = "";

        /// <summary>
        /// Resets tracks 0 to 16 to defaults, which also computes their curves. It then picks the
        /// canvas background from Window1.Stil: 0 gives a dark vertical gradient and any other
        /// value a green one.
        /// </summary>
        public ADSR()
        {
            InitializeComponent();
            for (int j=0; j<=16; j++) 
                this.Init(j);

            if (Window1.Stil == 0)
            {
                // Stops at 0.9 and 0.98 keep a black band that ends in a thin dim-gray edge at the
                // bottom.
                LinearGradientBrush brswb = new LinearGradientBrush();
                brswb.StartPoint = new Point(0, 0);
                brswb.EndPoint = new Point(0, 1);
                brswb.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.DimGray, 0));
                brswb.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.Black, 0.9));
                brswb.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.Black, 0.98));
                brswb.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.DimGray, 1.0));
                canvasADSR.Background = brswb;
            }
            else
            {
                LinearGradientBrush brswb = new LinearGradientBrush();
                brswb.StartPoint = new Point(0, 0);
                brswb.EndPoint = new Point(0, 1);
                brswb.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.YellowGreen, 0));
                brswb.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.Chartreuse, 1.0));
                canvasADSR.Background = brswb;
            }

        }

        private void Freigeben () {
         }

        public void Reset (int t) {
            this.Init( t);
        }
        
        /// <summary>
        /// Sets defaults for overtones 0 to 16 of track t and rebuilds each curve with Cal. With
        /// these values Cal's type 1 gets an attack of 300 steps, a hold of 166, a decay of 6000, a
        /// release of 333 and a sustain height of 0.8. Boost, Master, Hard and Fade are set per
        /// track after the loop.
        /// </summary>
        public void Init (int t)
        {
            for (int j = 0; j <= 16; j++)
            {
                this.Attack[t,j] = 30;
                Level[t, j] = 80;
                this.Decay[t,j] = 600;
                this.Release[t,j] = 100;
                this.After[t,j] = 250;
                this.Sustain[t,j] = 300;
                this.Hold[ t,j] = 50;
                this.ADSRTyp[ t,j] = 1;
                this.Zeitfaktor[ t,j] = 2;
                // For j = 0, Cal also copies its curve to overtones 1 to 16. The later passes then
                // recompute each of those overtones from its own values, which are the same
                // defaults.
                this.Cal( t,j);
            }
            Boost[t] = 10;
            this.Master[ t] = 1.0;
            Hard[t] = 1;
            Fade[t] = 1;

        }
        

        /// <summary>
        /// Moves the sliders to the parameters of [t, n]. Each assignment that changes a slider's
        /// value raises its ValueChanged handler. That handler writes the rescaled value back to
        /// [Track, Oberton], recomputes the curve and redraws. Any exception is swallowed, so a
        /// failing slider leaves the rest unset.
        /// </summary>
        public void SetValues(int t, int n)
        {
            try
            {
                // This is the inverse of sliderAttack_ValueChanged. With Boost 10 and Attack 30 it
                // gives 10·30/3 = 100, and the handler maps 3·100/10 back to 30. Results above 100
                // are cut to 100.
                int att = Boost[this.Track] * this.Attack[t, n] / 3;
                if (att > 100)
                    att = 100;
                this.sliderAttack.Value = att;
                this.sliderDecay.Value = Decay[t, n] / 10;
                this.sliderHold.Value = Hold[t, n] / 3;
                this.sliderSustain.Value = Level[t, n];
                this.sliderRelease.Value = Release[t, n] / 10;
                // The Level slider shows Sustain/10 and the Sustain slider shows Level. The
                // handlers below map them back the same way.
                this.sliderLevel.Value = Sustain[t, n] / 10;
                this.sliderAfter.Value = After[t, n] / 10;
                this.sliderMaster.Value = (int)(100 * Master[t]);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds adsr[Track, Ober, 0..10000] from the parameters, with the shape chosen by
        /// ADSRTyp: 0 is linear attack, full level and release; 1 is exponential attack, hold,
        /// decay toward Level and release; 2 is linear ADSR; 3 is attack then open decay; 4 is
        /// quadratic ADSR; 5 is a ramp; 6 is a linear rise and fall; 7 is a normalised rise and
        /// decay. The parameter Track hides the field of the same name.
        /// </summary>
        public void Cal(int Track, int Ober)
        {
            int i;
            int att, sus, rel, decs, decl;
            double sl, v, h;


            // Converts parameters into steps of the 10001-point curve: Attack 30 gives att 300.
            att = 10 * this.Attack[Track, Ober];
            sus = 10000 - att;
            if (sus < 0)
                sus = 0;

            // Hold and Release count 10/3 steps per unit, so Hold 50 gives 166 and Release 100
            // gives 333 after truncation. Decay counts 10 steps per unit.
            decs = (int)(10.0 / 3.0 * Hold[Track, Ober]);
            decl = 10 * this.Decay[Track, Ober];
            rel = (int)(10.0 / 3.0 * this.Release[Track, Ober]);
            // Sustain height as a fraction: Level 80 gives 0.8.
            sl = Level[Track, Ober] / 100.0;

            int before = 0;
            int after = 0;
            // ------- Abbau --------------------------------------------------------
            try
            {
                // Linear rise over att steps, level 1 up to step 10000 - rel, then a straight fall
                // that reaches 0 at step 10000.
                if (ADSRTyp[Track, Ober] == 0)
                {
                    if (att > 0)
                        for (i = 0; i <= att; i++)
                            adsr[Track, Ober, i] = (1.0 * i / att);
                    for (i = att; i < 10000 - rel; i++)
                    {
                        adsr[Track, Ober, i] = 1;
                    }
                    before = (10000 - rel);
                    for (i = before; i <= before + rel; i++)
                    {
                        adsr[Track, Ober, i] = 1.0 - (1.0 * (i - before) / rel);
                    }
                }

                if (ADSRTyp[Track, Ober] == 1) //AHDSR
                {
                    double tau = 1;
                    double facs = 1;

                    // The attack follows 1 - e^(-i/tau) with tau = att/3, and facs rescales it so
                    // step att lands exactly on 1. For att 300, tau is 100 and facs = 1/(1 -
                    // e^-3), about 1.052.
                    if (att > 0)
                    {
                        // Attack - Up
                        tau = att / 3;
                        facs = 1.0 / (1.0 - Math.Exp(-att / tau));

                        for (i = 0; i <= att; i++)
                        {
                            adsr[Track, Ober, i] = facs * (1 - Math.Exp(-1.0 / tau * i));
                        }
                    }

                    // Hold phase: full level for decs steps after the attack.
                    for (i = att; i <= att + decs; i++)
                        adsr[Track, Ober, i] = 1.0;

                    // Decay - Down

                    before = att + decs;

                    // The decay is at least 10 steps long, which keeps tau below at 3 or more.
                    if (decl < 10)
                        decl = 10;
                    if (decl > 1)
                    {
                        tau = decl / 3;
                        // facs = e^(1/tau) cancels the one-step offset, so the first decay step,
                        // before + 1, is exactly 1. The curve then falls toward sl and runs to
                        // step 9999. With decl 6000, tau is 2000.
                        facs = 1 / Math.Exp(-1 / tau);
                        after = decl;
                        for (i = before + 1; i < 10000; i++)
                        {
                            adsr[Track, Ober, i] = sl + (1 - sl) * facs * Math.Exp(-(i - before) / tau);
                        }

                    }
                    else
                    {
                        for (i = before + 1; i < 10000; i++)
                        {
                            adsr[Track, Ober, i] = 1.0;
                        }
                    }

                    // Lifts any value between the hold's end and step 9999 that lies under sl back
                    // up to sl.
                    before = att + decs;
                    for (i = before; i < 10000; i++)
                    {
                        if (adsr[Track, Ober, i] < sl)
                            adsr[Track, Ober, i] = sl;
                    }

                    // Release - Down

                    before = 10000 - rel;
                    // The release covers the last rel steps as sl·facs·e^(-(i - before)/tau), with
                    // tau = rel/3 and facs still the decay factor. Subtracting corr, which is the
                    // same term at i = 10000, shifts the curve down so it would reach 0 at step
                    // 10000. For rel 333, tau is 111.
                    after = 10000;
                    tau = rel / 3;
                    double corr = sl * facs * Math.Exp(-(after - before) / tau);

                    for (i = before; i < after; i++)
                    {
                        adsr[Track, Ober, i] = sl * facs * Math.Exp(-(i - before) / tau) - corr;

                    }
                    v = adsr[Track, Ober, after - 1];
                    if (after < 9950) 
                    {
                        for (i = after; i < after + 50; i++)
                            adsr[Track, Ober, i] = v * (1 - (i - after) / 50.0);
                        for (i = after + 50; i < 10000; i++)
                            adsr[Track, Ober, i] = 0.0;
                    }
                    else
                    {
                        // Steps 9950 to 10000 are replaced by a straight line from the value at
                        // 9950 down to exactly 0 at step 10000.
                        v = adsr[Track, Ober, 9950];
                        before = 9950;
                        for (i = before; i <= 10000; i++)
                            adsr[Track, Ober, i] = v * (1 - (i - before) / 50.0);
                    }


                }

                // Linear ADSR: rise to 1 over att, straight fall to sl over decl, hold at sl, then
                // a straight release to 0 over the last rel steps. Steps that att + decl pushes
                // past 10000 are left out.
                if (ADSRTyp[Track, Ober] == 2)
                {
                    if (att > 0)
                        for (i = 0; i < att; i++)
                            adsr[Track, Ober, i] = 1.0 * i / att;
                    // With the defaults att 300, decl 6000 and sl 0.8, the fall passes 0.9 at step
                    // 3300 and reaches 0.8 at step 6300.
                    for (i = att; i <= att + decl && i <= 10000; i++)
                        adsr[Track, Ober, i] = 1.0 - (i - att) * (1.0 - sl) / decl;
                    before = att + decl;
                    for (i = before; i < 10000; i++)
                        adsr[Track, Ober, i] = sl;
                    // The release overwrites the last rel steps, including any decay still running
                    // there, with a straight fall from sl to 0.
                    before = 10000 - rel;
                    for (i = before; i <= before + rel; i++)
                    {
                        adsr[Track, Ober, i] = sl - (1.0 * (i - before) / rel) * sl;
                    }
                    // Because before + rel is 10000, this loop sets only the last step to 0.
                    for (i = (before + rel); i <= 10000; i++)
                    {
                        adsr[Track, Ober, i] = 0;
                    }
                }

                if (ADSRTyp[Track, Ober] == 7) //AHDSR
                {
                    double v1 = 0, v2 = att, h1, v3, v4, v5=0;

                    // v2 is the rise length: att when it is below decl, otherwise decl - 10. With
                    // the defaults, v2 is 300, h1 = 3/6000 = 0.0005 and v3 = 2.2/300, about
                    // 0.0073.
                    if (att < decl)
                        v2 = att;
                    else
                        v2 = decl - 10;


                    // The shape is (1 - e^(i·(h1 - v3))) · e^(-i·h1): a rise at rate v3 less the
                    // decay rate, damped by the decay. Steps 0 to 10000 are computed, and v5
                    // records the peak.
                    h1 = 3.0 / decl;
                    v3 = 2.2 / v2;
                    v4 = h1 - v3; // dm

                    for (i = 0; i <= 10000; i++)
                    {
                        v1 = i * v4;
                        h = -i * h1;
                        adsr[Track, Ober, i] = (1 - Math.Exp(v1)) * Math.Exp(h);
                        if (adsr[Track, Ober, i] > v5) v5 = adsr[Track, Ober, i];
                    }

                    // Dividing by the peak v5 scales the curve so its highest step is exactly 1.
                    for (i = 0; i <= 10000; i++)
                    {
                        adsr[Track, Ober, i] = adsr[Track, Ober, i] / v5;
                    }

                }



                // Quadratic counterpart of type 2. The attack is (i/att)², so halfway through the
                // attack the value is 0.25. The decay is 1 - (i - att)²(1 - sl)/decl², followed by
                // a flat sl and a release of sl(1 - (i - before)²/rel²) over the last rel steps.
                if (ADSRTyp[Track, Ober] == 4)
                {
                    if (att > 0)
                        for (i = 0; i <= att; i++)
                            adsr[Track, Ober, i] = 1.0 * i * i / att / att;
                    for (i = att; i <= att + decl && i <= 10000; i++)
                        adsr[Track, Ober, i] = 1.0 - (i - att) * (i - att) * (1.0 - sl) / decl / decl;
                    before = att + decl;
                    for (i = before; i < 10000; i++)
                        adsr[Track, Ober, i] = sl;
                    before = 10000 - rel;
                    for (i = before; i < 10000; i++)
                    {
                        adsr[Track, Ober, i] = sl - 1.0 * (i - before) * (i - before) / rel / rel * sl;
                    }
                    // Only step 10000 is left for this loop, since before + rel is 10000.
                    for (i = (before + rel); i <= 10000; i++)
                    {
                        adsr[Track, Ober, i] = 0;
                    }
                }

                // Exponential attack to 1 as in type 1, then from step att an exponential fall
                // toward 0 that runs to step 10000, with no hold, sustain or release. facs =
                // e^(1/tau) makes step att start slightly above 1, about 1.0005 for decl 6000.
                if (ADSRTyp[Track, Ober] == 3)
                {
                    double tau = 1;
                    double facs = 1;

                    if (att > 0)
                    {
                        tau = att / 3;
                        facs = 1.0 / (1.0 - Math.Exp(-att / tau));
                        for (i = 0; i <= att; i++)
                        {
                            adsr[Track, Ober, i] = facs * (1 - Math.Exp(-1.0 / tau * i));
                        }
                    }

                    if (decl < 10)
                        decl = 10;
                    tau = decl / 3;
                    facs = 1 / Math.Exp(-1 / tau);
                    for (i = att; i <= 10000; i++)
                    {
                        adsr[Track, Ober, i] = facs * Math.Exp(-(i  - att) / tau);
                    }

                }


                // Straight rise from 0 to 1 over 10000 - rels steps, then a straight fall to 0 at
                // step 10000. rels counts 10 steps per Release unit with a 50-step minimum:
                // Release 100 gives rels 1000, so the peak is at step 9000.
                if (ADSRTyp[Track, Ober] == 6) //ADSR
                {
                    int rels = 10 * Release[Track, Ober];
                    if (rels < 50) rels = 50;
                    before = 10000 - rels;

                    h = 1.0 / (before);
                    for (i = 0; i <= before; i++)
                    {
                        adsr[Track, Ober, i] = h * i;
                    }

                    h = -1.0 / (rels);
                    for (i = before; i <= 10000; i++)
                        adsr[Track, Ober, i] = 1+h * (i - before);


                }

                for (i = 0; i <= 10000; i++)
                    adsr[Track, Ober, i] = adsr[Track, Ober, i];

                // Straight ramp from Hold/1000 at step 0 to sl at step 10000, ignoring the other
                // phases. The defaults give 0.05 rising to 0.8.
                if (ADSRTyp[Track, Ober] == 5)
                {
                    double sta = Hold[Track, Ober] / 1000.0;
                    double dm = (sl - sta) / 10000.0;
                    for (i = 0; i <= 10000; i++)
                        adsr[Track, Ober, i] = sta + dm * i;
                }

                // Overtone 0 is the master: its type and finished curve are copied to overtones 1
                // to 16, overwriting their own curves.
                if (Ober == 0)
                {
                    for (int k = 1; k <= 16; k++)
                    {
                        ADSRTyp[Track, k] = ADSRTyp[Track, Ober];
                        for (i = 0; i <= 10000; i++)
                            adsr[Track, k, i] = adsr[Track, Ober, i];
                    }
                }

            }
            catch ( Exception ex)
            {
                // A failure leaves the curve partly rewritten. The message lands in Info and the
                // count in stop.
                Info = ex.Message;
                stop++;
            }

        }

        /// <summary>
        /// Variant of Cal in which the hold, decay, sustain and release lengths share the steps
        /// after the attack in proportion to Hold, Decay, Sustain and Release. It writes the same
        /// adsr row with the same shape numbers, adds an explicit sustain phase of sus steps, and
        /// lets exceptions reach the caller.
        /// </summary>
        public void CalAlt(int Track, int Ober)
        {
            int i;
            int att, sus, rel, decs, decl, number;
            double sl, v, h;

            // If all four phases are 0, the curve becomes all zeros and nothing else runs.
            number = 10 * Hold[Track, Ober] + 10 * Decay[Track, Ober] + 10 * Sustain[Track, Ober] + 10 * Release[Track, Ober];
            if (number == 0)
            {
                for (i = 0; i <= 10000; i++)
                {
                    adsr[Track, Ober, i] = 0;
                }
                return;
            }

            att = 10 * this.Attack[Track, Ober];
            sus = (10000 - att);
            // number is the divisor that scales each phase. When the phases sum to less than the
            // steps left after the attack, number becomes 10000, so each phase shrinks only by
            // (10000 - att)/10000; otherwise the phases are squeezed into those steps. With the
            // defaults, number 10500 ≥ 9700 gives decs 461, decl 5542, sus 2771 and rel 923, which
            // with att 300 add up to 9997.
            if (number < (10000 - att))
                number = 10000;

            decs = (sus * 10 * Hold[Track, Ober]) / number;
            decl = (sus * 10 * Decay[Track, Ober]) / number;
            // The decay gets at least 100 steps before the fitting checks below.
            if (decl < 100)
                decl = 100;
            sus = (sus * 10 * Sustain[Track, Ober]) / number;
            rel = ((10000 - att) * 10 * Release[Track, Ober]) / number;
            sl = Level[Track, Ober] / 100.0;

            int before = 0;

            int after = 0;

            // Later phases are cut so that att + decl + sus + rel stays within 10000. The decay
            // and sustain keep at least one step each.
            if (att + decl > 10000) decl = 10000 - att;
            if (decl < 1) decl = 1;
            if (att + decl + sus > 10000) sus = 10000 - att - decl;
            if (sus < 1) sus = 1;
            if (att + sus + decl + rel > 10000) rel = 10000 - att - sus - decl;
            // A release squeezed to 0 gets 50 steps taken from the decay. If the decay has fewer,
            // the two become 5 and 45.
            if (rel == 0)
            {
                rel = 50;
                decl = decl - 50;
                if (decl < 0)
                {
                    decl = 5;
                    rel = 45;
                }
            }

            // ------- Abbau --------------------------------------------------------
            if (ADSRTyp[Track, Ober] == 0)
            {
                if (att > 0)
                    for (i = 0; i <= att; i++)
                        adsr[Track, Ober, i] = (1.0 * i / att);
                for (i = att; i < 10000 - rel; i++)
                {
                    adsr[Track, Ober, i] = 1;
                }
                before = (10000 - rel);
                for (i = before; i <= before + rel; i++)
                {
                    adsr[Track, Ober, i] = 1.0 - (1.0 * (i - before) / rel);
                }
            }

            // As in Cal's type 1, except that the decay runs only decl steps, and only when Decay
            // exceeds 5; otherwise that span stays at 1. The value reached is then held for sus
            // steps before the release.
            if (ADSRTyp[Track, Ober] == 1) //AHDSR
            {
                double tau = 1;
                double vcb = 0;
                double facs = 1;

                if (att > 0)
                {
                    // Attack - Up
                    tau = att / 3;
                    facs = 1.0 / (1.0 - Math.Exp(-att / tau));

                    for (i = 0; i <= att; i++)
                    {
                        adsr[Track, Ober, i] = facs * (1 - Math.Exp(-1.0 / tau * i));
                    }
                }

                for (i = att; i <= att + decs; i++)
                    adsr[Track, Ober, i] = 1.0;

                // Decay - Down

                before = att + decs;

                if (Decay[Track, Ober] > 5)
                {
                    tau = decl / 3;
                    facs = 1 / Math.Exp(-1 / tau);
                    after = att + decs + decl;
                    for (i = before + 1; i <= after; i++)
                    {
                        adsr[Track, Ober, i] = sl + (1 - sl) * facs * Math.Exp(-(i - before) / tau);
                    }

                }
                else
                {
                    for (i = before + 1; i <= before + decl; i++)
                    {
                        adsr[Track, Ober, i] = 1.0;
                    }
                }
                // vcb is the level at the end of the decay, carried into the sustain and the
                // release.
                vcb = adsr[Track, Ober, before + decl];
                before = att + decs + decl;
                after = before + sus;
                if (after > 10000)
                    after = 10000;
                for (i = before; i <= after; i++)
                {
                    adsr[Track, Ober, i] = vcb;
                }
                // The release starts after all four earlier phases. corr makes it end at exactly 0
                // on step after.
                before = att + sus + decs + decl;
                after = before + rel;
                tau = rel / 3;
                double corr = vcb * facs * Math.Exp(-(after - before) / tau);
                for (i = before; i <= after; i++)
                {
                    adsr[Track, Ober, i] = vcb * facs * Math.Exp(-(i - before) / tau) - corr;
                }
                v = adsr[Track, Ober, after];
                // A 50-step straight fade follows the release, and the rest of the curve is 0.
                // When the release ends at or past step 9950, the last 50 steps are faded instead.
                if (after < 9950)
                {
                    for (i = after; i <= after + 50; i++)
                        adsr[Track, Ober, i] = v * (1 - (i - after) / 50.0);
                    for (i = after + 50; i < 10000; i++)
                        adsr[Track, Ober, i] = 0;
                }
                else
                {
                    v = adsr[Track, Ober, 9950];
                    before = 9950;
                    for (i = before; i <= 10000; i++)
                        adsr[Track, Ober, i] = v * (1 - (i - before) / 50.0);
                }


            }

            // Linear ADSR with an explicit sustain of sus steps. The release starts at att + decl
            // + sus, and every step after it is 0.
            if (ADSRTyp[Track, Ober] == 2)
            {
                if (att > 0)
                    for (i = 0; i < att; i++)
                        adsr[Track, Ober, i] = 1.0 * i / att;
                for (i = att; i <= att + decl; i++)
                    adsr[Track, Ober, i] = 1.0 - (i - att) * (1.0 - sl) / decl;
                before = att + decl;
                for (i = before; i < before + sus; i++)
                    adsr[Track, Ober, i] = sl;
                before = att + sus + decl;
                for (i = before; i <= before + rel; i++)
                {
                    adsr[Track, Ober, i] = sl - 1.0 * (i - before) / rel * sl;
                }
                for (i = (before + rel); i <= 10000; i++)
                {
                    adsr[Track, Ober, i] = 0;
                }
            }

            // Same normalised rise-and-decay curve as Cal's type 7, built from the proportional
            // decl.
            if (ADSRTyp[Track, Ober] == 7) //AHDSR
            {
                double v1 = 0, v2 = att, h1, v3, v4, v5=0;

                if (att < decl)
                    v2 = att;
                else
                    v2 = decl - 10;


                h1 = 3.0 / decl;
                v3 = 2.2 / v2;
                v4 = h1 - v3; // dm

                for (i = 0; i <= 10000; i++)
                {
                    v1 = i * v4;
                    h = -i * h1;
                    adsr[Track, Ober, i] = (1 - Math.Exp(v1)) * Math.Exp(h);
                    if (adsr[Track, Ober, i] > v5) v5 = adsr[Track, Ober, i];
                }

                for (i = 0; i <= 10000; i++)
                {
                    adsr[Track, Ober, i] = adsr[Track, Ober, i] / v5;
                }

            }



            // Quadratic ADSR with an explicit sustain of sus steps, using the same formulas as
            // Cal's type 4.
            if (ADSRTyp[Track, Ober] == 4)
            {
                if (att > 0)
                    for (i = 0; i <= att; i++)
                        adsr[Track, Ober, i] = 1.0 * i * i / att / att;
                for (i = att; i <= att + decl; i++)
                    adsr[Track, Ober, i] = 1.0 - (i - att) * (i - att) * (1.0 - sl) / decl / decl;
                before = att + decl;
                for (i = before; i < before + sus; i++)
                    adsr[Track, Ober, i] = sl;
                before = att + sus + decl;
                for (i = before; i <= before + rel; i++)
                {
                    adsr[Track, Ober, i] = sl - 1.0 * (i - before) * (i - before) / rel / rel * sl;
                }
                for (i = (before + rel); i <= 10000; i++)
                {
                    adsr[Track, Ober, i] = 0;
                }
            }

            if (ADSRTyp[Track, Ober] == 3)
            {
                double tau = 1;
                double facs = 1;

                if (att > 0)
                {
                    tau = att / 3;
                    facs = 1.0 / (1.0 - Math.Exp(-att / tau));
                    for (i = 0; i <= att; i++)
                    {
                        adsr[Track, Ober, i] = facs * (1 - Math.Exp(-1.0 / tau * i));
                    }
                }

                if (decl < 10)
                    decl = 10;
                tau = decl / 3;
                facs = 1 / Math.Exp(-1 / tau);
                for (i = att; i <= 10000; i++)
                {
                    adsr[Track, Ober, i] = facs * Math.Exp(-(i  - att) / tau);
                }

            }


            // Same shape as Cal's type 6. rels again counts 10 steps per Release unit rather than
            // using the proportional rel.
            if (ADSRTyp[Track, Ober] == 6) //ADSR
            {
                double dm;

                int rels = 10 * Release[Track, Ober];
                if (rels < 50) rels = 50;
                after = 10000-rels;

                dm = 1.0 / (after);
                for (i = 0; i <= after; i++)
                {
                    adsr[Track, Ober, i] =  dm*i;
                }

                dm = -1.0 / (rels);
                for (i = after; i <= 10000; i++)
                    adsr[Track, Ober, i] = 1 + dm * (i-after);
                

            }

            for (i = 0; i <= 10000; i++)
                adsr[Track, Ober, i] = adsr[Track, Ober, i];

            // Ramp from Master/2 at step 0 to sl at step 10000, where Cal starts it at Hold/1000
            // instead.
            if (ADSRTyp[Track, Ober] == 5)
            {
                double sta = Master[Track] / 2.0;
                double dm = (sl - sta) / 10000.0;
                for (i = 0; i <= 10000; i++)
                    adsr[Track, Ober, i] = sta + dm * i;
            }

            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                {
                    ADSRTyp[Track, k] = ADSRTyp[Track, Ober];
                    for (i = 0; i <= 10000; i++)
                        adsr[Track, k, i] = adsr[Track, Ober, i];
                }
            }

        }

        /// <summary>
        /// Builds the curve on a 1001-point scale, steps 0 to 1000, using the parameters unscaled:
        /// Attack is the attack length in steps, and Decay, Sustain and Release share the rest.
        /// There is no hold phase. After the shape is built, the curve is multiplied by
        /// Master[Track]. Any exception is swallowed, leaving the row partly rewritten.
        /// </summary>
        public void CalMoog(int Track, int Ober)
        {
            try
            {

                int i;
                int att, sus, rel, eb, sb, number;
                double sl, h;

                number = Decay[Track, Ober] + Sustain[Track, Ober] + Release[Track, Ober];

                if (number == 0)
                {
                    for (i = 0; i <= 1000; i++)
                    {
                        adsr[Track, Ober, i] = 0;
                    }
                    return;
                }

                att = Attack[Track, Ober];
                sus = 1000 - att;
                // Uses the same fitting rule as CalAlt on this scale. The defaults give number
                // 1000, eb 582, sb 291 and rel 97, which with att 30 fill exactly 1000 steps.
                if (number < (1000 - Attack[Track, Ober]))
                    number = 1000;


                eb = (sus * Decay[Track, Ober]) / number;
                sb = (sus * Sustain[Track, Ober]) / number;
                rel = (sus * Release[Track, Ober]) / number;
                sl = Level[Track, Ober] / 100.0;

                int before = 0;

                int after = 0;

                if (att + eb > 1000) eb = 1000 - att;
                if (eb < 1) eb = 1;
                if (att + eb + sb > 1000) sb = 1000 - att - eb;
                if (sb < 1) sb = 1;
                if (att + sb + eb + rel > 1000) rel = 1000 - att - sb - eb;
                // A release squeezed to 0 takes 20 % of the decay, and the decay keeps the other
                // 80 %; for eb 100 that gives rel 20 and eb 80.
                if (rel == 0)
                {
                    rel = (int)(0.2 * eb);
                    eb = (int)(0.8 * eb);
                }

                // ------- Abbau --------------------------------------------------------
                if (ADSRTyp[Track, Ober] == 0)
                {

                    for (i = 0; i < att; i++)
                        adsr[Track, Ober, i] = 1.0 * i / att;
                    for (i = att; i < 1000 - rel; i++)
                    {
                        adsr[Track, Ober, i] = 1;
                    }
                    before = (1000 - rel);
                    for (i = before; i <= before + rel; i++)
                    {
                        adsr[Track, Ober, i] = 1 - (1.0 * (i - before) / rel);
                    }
                }

                // Exponential attack and decay as in Cal, but with no hold phase. The release is
                // not shifted by a correction term. Instead, a 20-step straight fade follows it,
                // with divisor 19, so the value reaches 0 on the fade's 20th step.
                if (ADSRTyp[Track, Ober] == 1) //AHDSR
                {
                    double tau = att / 3;
                    double facs = 1.0 / (1 - Math.Exp(-att / tau));
                    double vcb = 0;

                    // Attack - Up
                    for (i = 0; i <= att; i++)
                    {
                        adsr[Track, Ober, i] = facs * (1 - Math.Exp(-1.0 / tau * i));
                    }

                    if (Decay[Track, Ober] > 5)
                    {
                        tau = eb / 3;
                        facs = 1 / Math.Exp(-1 / tau);
                        for (i = att + 1; i <= att + eb; i++)
                        {
                            adsr[Track, Ober, i] = sl + (1 - sl) * facs * Math.Exp(-(i - att) / tau);
                        }

                    }
                    else
                    {
                        for (i = att + 1; i <= att + eb; i++)
                        {
                            adsr[Track, Ober, i] = 1.0;
                        }
                    }


                    vcb = adsr[Track, Ober, att + eb];
                    before = att + eb;
                    after = before + sb;
                    if (after > 1000)
                        after = 1000;
                    for (i = before; i <= after; i++)
                    {
                        adsr[Track, Ober, i] = vcb;
                    }
                    before = att + eb + sb;
                    after = before + rel;
                    tau = rel / 3;
                    for (i = before; i <= after; i++)
                    {
                        adsr[Track, Ober, i] = vcb * facs * Math.Exp(-(i - before) / tau);
                    }
                    vcb = adsr[Track, Ober, after];
                    if (after < 980)
                    {
                        for (i = after; i < after + 20; i++)
                            adsr[Track, Ober, i] = vcb * (1 - (i - after) / 19.0);
                        for (i = after + 20; i < 1000; i++)
                            adsr[Track, Ober, i] = 0;
                    }
                    else
                    {
                        vcb = adsr[Track, Ober, 980];
                        before = 980;
                        for (i = before; i <= 1000; i++)
                            adsr[Track, Ober, i] = vcb * (1 - (i - before) / 19.0);
                    }
                }

                if (ADSRTyp[Track, Ober] == 2)
                {
                    for (i = 0; i < att; i++)
                        adsr[Track, Ober, i] = 1.0 * i / att;
                    for (i = att; i <= att + eb; i++)
                        adsr[Track, Ober, i] = 1.0 - (i - att) * (1.0 - sl) / eb;
                    before = att + eb;
                    for (i = before; i < before + sb; i++)
                        adsr[Track, Ober, i] = sl;
                    before = att + sb + eb;
                    for (i = before; i <= before + rel; i++)
                    {
                        adsr[Track, Ober, i] = sl - 1.0 * (i - before) / rel * sl;
                    }
                    for (i = (before + rel); i <= 1000; i++)
                    {
                        adsr[Track, Ober, i] = 0;
                    }

                }

                if (ADSRTyp[Track, Ober] == 7) //AHDSR
                {
                    double v1 = 0, v2 = att, h1, v3, v4, v5=0;

                    if (att < eb)
                        v2 = att;
                    else
                        v2 = eb - 10;


                    h1 = 3.0 / eb;
                    v3 = 2.2 / v2;
                    v4 = h1 - v3; // dm

                    for (i = 0; i <= 1000; i++)
                    {
                        v1 = i * v4;
                        h = -i * h1;
                        adsr[Track, Ober, i] = (1 - Math.Exp(v1)) * Math.Exp(h);
                        if (adsr[Track, Ober, i] > v5) v5 = adsr[Track, Ober, i];
                    }

                    for (i = 0; i <= 1000; i++)
                    {
                        adsr[Track, Ober, i] = adsr[Track, Ober, i] / v5;
                    }

                }



                if (ADSRTyp[Track, Ober] == 4)
                {
                    for (i = 0; i <= att; i++)
                        adsr[Track, Ober, i] = 1.0 * i * i / att / att;
                    for (i = att + 1; i <= att + eb; i++)
                        adsr[Track, Ober, i] = 1.0 - (i - att) * (i - att) * (1.0 - sl) / eb / eb;
                    before = att + eb;
                    for (i = before; i < before + sb; i++)
                        adsr[Track, Ober, i] = sl;
                    before = att + sb + eb;
                    for (i = before; i <= before + rel; i++)
                    {
                        adsr[Track, Ober, i] = sl - 1.0 * (i - before) * (i - before) / rel / rel * sl;
                    }
                    for (i = (before + rel); i <= 1000; i++)
                    {
                        adsr[Track, Ober, i] = 0;
                    }
                }

                // Unlike Cal's type 3, both the attack and the decay are multiplied by sl, so the
                // peak is about sl rather than 1.
                if (ADSRTyp[Track, Ober] == 3)
                {
                    double tau = att / 3;
                    double facs = 1.0 / (1.0 - Math.Exp(-att / tau));
                    for (i = 0; i <= att; i++)
                    {
                        adsr[Track, Ober, i] = sl * facs * (1 - Math.Exp(-1.0 / tau * i));
                    }

                    if (eb < 10)
                        eb = 10;
                    tau = eb / 3;
                    facs = 1 / Math.Exp(-1 / tau);
                    for (i = att + 1; i <= 1000; i++)
                    {
                        adsr[Track, Ober, i] = sl * facs * Math.Exp(-(i - att) / tau);
                    }

                }


                // Scales every shape built above by the track's master gain.
                for (i = 0; i <= 1000; i++)
                    adsr[Track, Ober, i] = Master[Track] * adsr[Track, Ober, i];

                // The ramp is written after the scaling, so it is not multiplied by Master; it
                // starts at Master at step 0 and reaches sl at step 1000.
                if (ADSRTyp[Track, Ober] == 5)
                {
                    double sta = Master[Track] / 1.0;
                    double dm = (sl - sta) / 1000.0;
                    for (i = 0; i <= 1000; i++)
                        adsr[Track, Ober, i] = sta + dm * i;
                }


                // Copies only the 1001 steps this scale uses to overtones 1 to 16.
                if (Ober == 0)
                {
                    for (int k = 1; k <= 16; k++)
                    {
                        ADSRTyp[Track, k] = ADSRTyp[Track, Ober];
                        for (i = 0; i <= 1000; i++)
                            adsr[Track, k, i] = adsr[Track, Ober, i];
                    }
                }
            }
            catch
            { }

        }
        /// <summary>
        /// Redraws canvas with, in order, the envelope of overtone Ober, a zigzag trace, the sym
        /// curve, a volume bar for overtones above 1, and the Info text. All shapes are built first
        /// and the canvas is cleared only just before they are added, so an exception during
        /// building, which is swallowed, leaves the old drawing in place.
        /// </summary>
        public void Zeichne(Canvas canvas, int t, int Ober)
        {
            try
            {
                Hohe = canvas.ActualHeight;
                Breite = canvas.ActualWidth;
                canvas.ClipToBounds = true;
                int i;

                Polyline myPolyline = new Polyline();
                Polyline myfrequ = new Polyline();
                Line line = new Line();
                PointCollection myPointCollection = new PointCollection();
                Point Point1 = new Point();

                // The envelope has 201 points across the width, each reading every 50th curve step
                // from 0 to 10000. y = Hohe - 0.8·Hohe·value puts the value 1 at 20 % from the top
                // and 0 on the bottom edge.
                double d_x = Breite / 200.0;
                double d_y = -Hohe * 0.8;
                double y0 = Hohe * 0.5;
                double dsamp = 50;

                // Makes t and Ober the current pair for the slider and button handlers.
                Track = t;
                Oberton = Ober;
                // GetInfo runs before Cal, so if Cal fails, its message replaces the type name in
                // Info and is what the text shows.
                GetInfo();
                Cal(t, Ober);
                TextBlock tt = new TextBlock();
                tt.FontSize = Window1.Size12;
                if (Window1.Stil == 1)
                    tt.Foreground = System.Windows.Media.Brushes.DarkBlue;
                else
                    tt.Foreground = System.Windows.Media.Brushes.White;
                tt.Text = Info;
                Canvas.SetTop(tt, Hohe / 60.0);
                Canvas.SetLeft(tt, Breite * 0.25);

                //wave zeichnen

                switch (Window1.Stil)
                {
                    case 0:
                        myPolyline.Stroke = System.Windows.Media.Brushes.White;
                        break;
                    case 1:
                        myPolyline.Stroke = System.Windows.Media.Brushes.Red;
                        break;
                }


                myPolyline.StrokeThickness = 2;
                for (i = 0; i <= 200; i++)
                {
                    Point1.X = i * d_x;
                    Point1.Y = Hohe + d_y * adsr[t, Ober, (int)(i * dsamp)];
                    myPointCollection.Add(Point1);
                }
                myPolyline.Points = myPointCollection;

                float ma, mma;
                float[] max = new float[201];
                int j;

                // Splits Window1.mono into 101 blocks of 440 samples (44440 samples in all). It
                // keeps each block's largest value in max and the overall largest in mma.
                ma = 0;
                mma = 0;
                for (j = 0; j <= 100; j++)
                {
                    ma = 0;
                    for (i = 0; i < 440; i++)
                    {
                        if (Window1.mono[j * 440 + i] > ma)
                            ma = Window1.mono[j * 440 + i];
                    }
                    max[j] = ma;
                    if (ma > mma)
                        mma = ma;
                }

                //wave zeichnen
                if (Window1.Stil == 1)
                    myfrequ.Stroke = System.Windows.Media.Brushes.Blue;
                else
                    myfrequ.Stroke = System.Windows.Media.Brushes.Silver;
                myfrequ.StrokeThickness = 1;
                myPointCollection = new PointCollection();
                // For overtone 1 the trace alternates sign at each point around the middle line
                // y0. It draws the block peaks scaled so that mma reaches 0.4·Hohe. Points i = 1
                // and i = 2 use max[0] and max[1], with signs - and +.
                d_y = -Hohe * 0.4 / mma;
                int si = 1;
                d_x = Breite / 200.0;
                if (Ober == 1)
                {
                    for (i = 1; i <= 200; i++)
                    {
                        Point1.X = i * d_x;
                        if (si == 1) si = -1;
                        else si = 1;
                        Point1.Y = y0 + d_y * si * max[(int)(i / 2.0)];
                        myPointCollection.Add(Point1);
                    }
                    myfrequ.Points = myPointCollection;
                }
                else
                {
                    // Other overtones get the same zigzag built from their own envelope, read at
                    // every 50th step, reaching up to 0.4·Hohe on either side.
                    d_y = -Hohe * 0.4;
                    for (i = 1; i <= 200; i++)
                    {
                        Point1.X = i * d_x;
                        if (si == 1) si = -1;
                        else si = 1;
                        Point1.Y = y0 + d_y * si * adsr[t, Ober, (int)(i * dsamp)];
                        myPointCollection.Add(Point1);
                    }
                    myfrequ.Points = myPointCollection;
                }

                // Symmetriekurve

                Polyline mySymmetry = new Polyline();
                switch (Window1.Stil)
                {
                    case 0:
                        mySymmetry.Stroke = System.Windows.Media.Brushes.Gray;
                        break;
                    case 1:
                        mySymmetry.Stroke = System.Windows.Media.Brushes.Green;
                        break;
                }

                mySymmetry.StrokeThickness = 2;
                myPointCollection = new PointCollection();
                // The sym curve is sampled at every 5th step, 0 to 1000, with value 1 at the top
                // of the canvas and 0 at the bottom.
                d_y = -Hohe;
                dsamp = 5;
                for (i = 0; i <= 200; i++)
                {
                    Point1.X = i * d_x;
                    Point1.Y = Hohe + d_y * sym[t, Ober, (int)(i * dsamp)];
                    myPointCollection.Add(Point1);
                }
                mySymmetry.Points = myPointCollection;


                //
                // Lautstärke
                //
                if (Vol[t, Ober] > 0 && Ober > 1)
                {
                    // A bar 16 units wide at 80 % of the width rises from the bottom by
                    // 0.8·Hohe·Vol. For Vol 0.5 its top is at y = 0.6·Hohe.
                    line.Stroke = System.Windows.Media.Brushes.MidnightBlue;
                    line.StrokeThickness = 16;
                    line.X1 = 0.8 * Breite;
                    line.X2 = 0.8 * Breite;
                    line.Y1 = Hohe;
                    line.Y2 = Hohe - 0.8 * Hohe * Vol[t, Ober];
                }
                // Children added later draw over earlier ones, so the text lies on top. The line
                // is added for every overtone above 1; when Vol is 0 or less, its coordinates keep
                // their default values.
                canvas.Children.Clear();
                canvas.Children.Add(myPolyline);
                canvas.Children.Add(myfrequ);
                canvas.Children.Add(mySymmetry);
                if (Ober > 1)
                    canvas.Children.Add(line);
                canvas.Children.Add(tt);
                canvas.UpdateLayout();
            }
            catch
            { }

        }


        private void ADSR_Load(object sender, EventArgs e)
        {
            // Rebuilds the curve of overtone 1 of the current track.
            Cal(Track, 1);
        }

        /// <summary>
        /// Loads a type 1 preset into one overtone. Cal turns it into an attack of 50 steps, a hold
        /// of 16, a decay of 7900 and a release of 333 at sustain height 0.9. For overtone 0 the
        /// preset values are copied to overtones 1 to 16 and each curve is recomputed.
        /// </summary>
        public void SetDauerton(int t, int Ober)
        {

            ADSRTyp[t, Ober] = 1;
            Attack[t, Ober] = 5;
            Hold[t, Ober] = 5;
            Decay[t, Ober] = 790;
            Sustain[t, Ober] = 100;
            Release[t, Ober] = 100;
            Level[t, Ober] = 90;
            Master[t] = 1.0;
            Cal(t, Ober);
            if (Ober == 0)
            {
                for (int i = 1; i <= 16; i++)
                {
                    ADSRTyp[t, i] = ADSRTyp[t, Ober];
                    Attack[t, i] = Attack[t, Ober];
                    Hold[t, i] = Hold[t, Ober];
                    Decay[t, i] = Decay[t, Ober];
                    Sustain[t, i] = Sustain[t, Ober];
                    Release[t, i] = Release[t, Ober];
                    Level[t, i] = Level[t, Ober];
                    Cal(t, i);
                }
            }
        }

        private void picADSR_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        //##################################################################################
        //
        //   Symmetrie
        //
        //##################################################################################
        //

        public void CalSym(int t, int Ober)
        {
            // Interpolates the 21 control points Sym[t, 0..20, Ober] linearly into sym[t, Ober,
            // ...] at 50 steps per segment, so point i lands on step 50·i and point 20 on step
            // 1000. Each segment writes 8 steps past its end; the next segment overwrites them,
            // and the last segment extends the line to step 1008. For example, points 0.85 and
            // 0.84 give 0.845 at step 25.
            int i, j, k;
            double cv, cm;
            int rastj = 50;


            if (hatSym[t, Ober] == 0)
                return;

            for (i = 0; i < 20; i++)
            {
                cm = (Sym[t, i + 1, Ober] - Sym[t, i, Ober]) / rastj;
                for (j = 0; j <= rastj + 8; j++)
                {
                    cv = Sym[t, i, Ober] + j * cm;
                    sym[t, Ober, i * rastj + j] = cv;
                }
            }
            // Transfer for other overtones
            if (Ober == 0)
            {
                // Overtone 0 passes its hatSym flag and all 21 points to overtones 1 to 16, and
                // each of them is then interpolated the same way.
                for (k = 1; k <= 16; k++)
                {
                    hatSym[t, k] = hatSym[t, Ober];
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = Sym[t, i, Ober];
                }

                for (k = 1; k <= 16; k++)
                {
                    for (i = 0; i < 20; i++)
                    {
                        cm = (Sym[t, i + 1, k] - Sym[t, i, k]) / rastj;
                        for (j = 0; j <= rastj + 8; j++)
                        {
                            cv = Sym[t, i, k] + j * cm;
                            sym[t, k, i * rastj + j] = cv;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the control points of one overtone to 0 and clears its hatSym. For overtone 0 this
        /// covers all overtones 0 to 16 of the track.
        /// </summary>
        public void ResetSym(int t, int Ober)
        {
            int i;
            for (i = 0; i <= 20; i++)
                Sym[t, i, Ober] = 0;

            if (Ober == 0)
            {
                for (int k = 0; k <= 16; k++)
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = 0;
            }
            hatSym[t, Ober] = 0;
            if (Ober == 0)
            {
                for (int k = 0; k <= 16; k++)
                    hatSym[t, k] = 0;
            }

            CalSym(t, Ober);
            if (Ober == 0)
            {
                for (int k = 0; k <= 16; k++)
                    CalSym(t, k);
            }
        }

        /// <summary>
        /// Works as ResetSym does, but sets every control point to 0.5.
        /// </summary>
        public void ResetSym0(int t, int Ober)
        {
            int i;
            for (i = 0; i <= 20; i++)
                Sym[t, i, Ober] = 0.5;

            if (Ober == 0)
            {
                for (int k = 0; k <= 16; k++)
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = 0.5;
            }
            hatSym[t, Ober] = 0;
            if (Ober == 0)
            {
                for (int k = 0; k <= 16; k++)
                    hatSym[t, k] = 0;
            }


            CalSym(t, Ober);
            if (Ober == 0)
            {
                for (int k = 0; k <= 16; k++)
                    CalSym(t, k);
            }
        }

        /// <summary>
        /// Flattens the symmetry curve to Value and marks it active. For overtone 0 the same points
        /// and flag go to overtones 1 to 16, and each is then interpolated.
        /// </summary>
        public void SetSymValue(int t, int Ober, double Value)
        {
            int i;

            hatSym[t, Ober] = 1;
            for (i = 0; i <= 20; i++)
                Sym[t, i, Ober] = Value;

            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = Sym[t, i, Ober];
            }
            CalSym(t, Ober);
            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                {
                    hatSym[t, k] = 1;
                    CalSym(t, k);
                }
            }
        }

        /// <summary>
        /// Preset falling line: the points run from 0.85 at point 0 down to 0.65 at point 20, 0.01
        /// per point.
        /// </summary>
        public void SetSym(int t, int Ober)
        {
            int i;
            hatSym[t, Ober] = 1;
            for (i = 0; i <= 20; i++)
                Sym[t, i, Ober] = 0.85 - i * 0.01;

            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = Sym[t, i, Ober];
            }

            CalSym(t, Ober);
            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                {
                    hatSym[t, k] = 1;
                    CalSym(t, k);
                }
            }
        }

        /// <summary>
        /// Preset falling line from 0.7 at point 0 down to 0.5 at point 20.
        /// </summary>
        public void SetSym2(int t, int Ober)
        {
            int i;
            hatSym[t, Ober] = 1;
            for (i = 0; i <= 20; i++)
                Sym[t, i, Ober] = 0.7 - i * 0.01;

            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = Sym[t, i, Ober];
            }

            CalSym(t, Ober);
            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                {
                    hatSym[t, k] = 1;
                    CalSym(t, k);
                }
            }
        }

        /// <summary>
        /// Preset falling line from 1.0 at point 0 down to 0.0 at point 20, 0.05 per point.
        /// </summary>
        public void SetSym3(int t, int Ober)
        {
            int i;
            hatSym[t, Ober] = 1;
            for (i = 0; i <= 20; i++)
                Sym[t, i, Ober] = 1.0 - i * 0.05;


            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = Sym[t, i, Ober];
            }

            CalSym(t, Ober);
            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                {
                    hatSym[t, k] = 1;
                    CalSym(t, k);
                }
            }
        }


        /// <summary>
        /// Preset falling line from 0.65 at point 0 down to 0.25 at point 20, 0.02 per point.
        /// </summary>
        public void SetSym4(int t, int Ober)
        {
            int i;
            hatSym[t, Ober] = 1;

            for (i = 0; i <= 20; i++)
                Sym[t, i, Ober] = 0.65 - i * 0.02;


            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                    for (i = 0; i <= 20; i++)
                        Sym[t, i, k] = Sym[t, i, Ober];
            }

            CalSym(t, Ober);
            if (Ober == 0)
            {
                for (int k = 1; k <= 16; k++)
                {
                    hatSym[t, k] = 1;
                    CalSym(t, k);
                }
            }
        }


        
        /// <summary>
        /// Copies the parameters of overtone 1 to overtones 2 to 16 of track t. The curves in adsr
        /// are left as they are; they change only when Cal runs for those overtones.
        /// </summary>
        public void CopyADSR(int t)
        {

            for (int k = 2; k <= 16; k++)
            {
                this.ADSRTyp[t, k] = this.ADSRTyp[t, 1];
                this.Attack[t, k] = this.Attack[t, 1];
                this.Hold[t, k] = this.Hold[t, 1];
                this.Decay[t, k] = this.Decay[t, 1];
                this.Level[t, k] = this.Level[t, 1];
                this.Sustain[t, k] = this.Sustain[t, 1];
                this.Release[t, k] = this.Release[t, 1];
                this.After[t, k] = this.After[t, 1];
            }

        }

        /// <summary>
        /// Sets Vol of overtones 2 to 8 of the current Track from overtone 1 by the rule z picks:
        /// negative z shrinks with k, 0 copies, and positive z grows with k; any result above 1.0
        /// is cut to 1.0. For z = -3 and Vol 0.9, overtone 4 gets 0.225; for z = 4, overtone 2 gets
        /// Vol/16 and overtone 8 gets Vol. Other z values leave Vol as it was, apart from the cap.
        /// </summary>
        public void OpVolume(int z)
        {
            int tr = this.Track;

            for (int k = 2; k <= 8; k++)
            {
                switch (z)
                {
                    case -1:
                        this.Vol[tr, k] = this.Vol[tr, 1] / (1.0 + k / 8.0);
                        break;
                    case -2:
                        this.Vol[tr, k] = this.Vol[tr, 1] / (1.0 + k / 3.0);
                        break;
                    case -3:
                        this.Vol[tr,k] = this.Vol[tr,1] / k;
                        break;
                    case -4:
                        this.Vol[tr, k] = this.Vol[tr, 1] / k / k;
                        break;
                    case 0:
                        this.Vol[tr,k] = this.Vol[tr,1];
                        break;
                    case 1:
                        this.Vol[tr,k] = (1.0 + k / 8.0) * this.Vol[tr,1] / 2.0;
                        break;
                    case 2:
                        this.Vol[tr,k] = (1.0 + k / 3.0) * this.Vol[tr,1] / 4.0;
                        break;
                    case 3:
                        this.Vol[tr,k] = k * this.Vol[tr,1] / 8.0;
                        break;
                    case 4:
                        this.Vol[tr,k] = k * k * this.Vol[tr,1] / 8.0 / 8.0;
                        break;
                }
                if (this.Vol[tr, k] > 1.0)
                    this.Vol[tr,k] = 1.0;
            }

        }


        /// <summary>
        /// Applies the same scheme to Attack of overtones 2 to 8 of track t, truncating results to
        /// int and capping them at 500. With z = 2 and Attack 30, overtone 6 gets (1 + 2)·30 = 90.
        /// Curves are not recomputed here.
        /// </summary>
        public void OpAttack(int t, int z)
        {

            for (int k = 2; k <= 8; k++)
            {
                switch (z)
                {
                    case -1:
                        this.Attack[t, k] = (int)(this.Attack[t, 1] / (1.0 + k / 8.0));
                        break;
                    case -2:
                        this.Attack[t, k] = (int)(this.Attack[t, 1] / (1.0 + k / 3.0));
                        break;
                    case -3:
                        this.Attack[t,k] = this.Attack[t,1] / k;
                        break;
                    case -4:
                        this.Attack[t, k] = this.Attack[t, 1] / k / k;
                        break;
                    case 0:
                        this.Attack[t,k] = this.Attack[t,1];
                        break;
                    case 1:
                        this.Attack[t,k] = (int)((1.0 + k / 8.0) * this.Attack[t, 1]);
                        break;
                    case 2:
                        this.Attack[t,k] = (int)((1.0 + k / 3.0) * this.Attack[t, 1]);
                        break;
                    case 3:
                        this.Attack[t, k] = k * this.Attack[t, 1];
                        break;
                }
                if (this.Attack[t, k] > 500)
                    this.Attack[t, k] = 500;
            }
        }
        /// <summary>
        /// Works as OpAttack does, for Decay, capped at 1000 and with no z = -4 case. With z = -1
        /// and Decay 600, overtone 8 gets (int)(600/2) = 300.
        /// </summary>
        public void OpDecay(int t, int z)
        {
            for (int k =2; k <= 8; k++)
            {
                switch (z)
                {
                    case -1:
                        this.Decay[t, k] = (int)(this.Decay[t, 1] / (1.0 + k / 8.0));
                        break;
                    case -2:
                        this.Decay[t, k] = (int)(this.Decay[t, 1] / (1.0 + k / 3.0));
                        break;
                    case -3:
                        this.Decay[t,k] = this.Decay[t,1] / k;
                        break;
                    case 0:
                        this.Decay[t,k] = this.Decay[t,1];
                        break;
                    case 1:
                        this.Decay[t, k] = (int)((1.0 + k / 8.0) * this.Decay[t, 1]);
                        break;
                    case 2:
                        this.Decay[t, k] = (int)((1.0 + k / 3.0) * this.Decay[t, 1]);
                        break;
                    case 3:
                        this.Decay[t,k] = k * this.Decay[t,1];
                        break;
                }
                if (this.Decay[t, k] > 1000)
                    this.Decay[t, k] = 1000;
            }
        }

        /// <summary>
        /// Works as OpDecay does, for Sustain, capped at 1000. With z = 3 and Sustain 300, overtone
        /// 4 gets 1200, which is cut to 1000.
        /// </summary>
        public void OpSustain(int t, int z)
        {
            for (int k = 2; k <= 8; k++)
            {
                switch (z)
                {
                    case -1:
                        this.Sustain[t, k] = (int)(this.Sustain[t, 1] / (1.0 + k / 8.0));
                        break;
                    case -2:
                        this.Sustain[t, k] = (int)(this.Sustain[t, 1] / (1.0 + k / 3.0));
                        break;
                    case -3:
                        this.Sustain[t,k] = this.Sustain[t,1] / k;
                        break;
                    case 0:
                        this.Sustain[t,k] = this.Sustain[t,1];
                        break;
                    case 1:
                        this.Sustain[t, k] = (int)((1.0 + k / 8.0) * this.Sustain[t, 1]);
                        break;
                    case 2:
                        this.Sustain[t, k] = (int)((1.0 + k / 3.0) * this.Sustain[t, 1]);
                        break;
                    case 3:
                        this.Sustain[t,k] = k * this.Sustain[t,1];
                        break;
                }
                if (this.Sustain[t, k] > 1000)
                    this.Sustain[t, k] = 1000;
            }
        }

        /// <summary>
        /// Works as OpDecay does, for Release, capped at 1000. With z = -2 and Release 100,
        /// overtone 6 gets (int)(100/3) = 33.
        /// </summary>
        public void OpRelease(int t, int z)
        {
            for (int j = 2; j <= 8; j++)
            {
                switch (z)
                {
                    case -1:
                        this.Release[t, j] = (int)(this.Release[t, 1] / (1.0 + j / 8.0));
                        break;
                    case -2:
                        this.Release[t, j] = (int)(this.Release[t, 1] / (1.0 + j / 3.0));
                        break;
                    case -3:
                        this.Release[t, j] = this.Release[t, 1] / j;
                        break;
                    case 0:
                        this.Release[t, j] = this.Release[t, 1];
                        break;
                    case 1:
                        this.Release[t, j] = (int)((1.0 + j / 8.0) * this.Release[t, 1]);
                        break;
                    case 2:
                        this.Release[t, j] = (int)((1.0 + j / 3.0) * this.Release[t, 1]);
                        break;
                    case 3:
                        this.Release[t, j] = j * this.Release[t, 1];
                        break;
                }
                if (this.Release[t, j] > 1000)
                    this.Release[t, j] = 1000;
            }
        }

        /// <summary>
        /// Works as OpDecay does, for Level, capped at 100, which keeps the sustain height Cal
        /// derives at 1.0 or below. With z = 1 and Level 80, overtone 8 gets 160, which is cut to
        /// 100.
        /// </summary>
        public void OpLevel(int t, int z)
        {
            for (int j = 2; j <= 8; j++)
            {
                switch (z)
                {
                    case -1:
                        this.Level[t, j] = (int)(this.Level[t, 1] / (1.0 + j / 8.0));
                        break;
                    case -2:
                        this.Level[t, j] = (int)(this.Level[t, 1] / (1.0 + j / 3.0));
                        break;
                    case -3:
                        this.Level[t,j] = this.Level[t,1] / j;
                        break;
                    case 0:
                        this.Level[t,j] = this.Level[t,1];
                        break;
                    case 1:
                        this.Level[t, j] = (int)((1.0 + j / 8.0) * this.Level[t, 1]);
                        break;
                    case 2:
                        this.Level[t, j] = (int)((1.0 + j / 3.0) * this.Level[t, 1]);
                        break;
                    case 3:
                        this.Level[t,j] = j * this.Level[t,1];
                        break;
                }
                if (this.Level[t, j] > 100)
                    this.Level[t, j] = 100;
            }
        }







        //                        SCHREIBEN / LESEN - DATEI - USERFILE - Speicher
        //
        //##################################################################################
        public static void Schreib(StreamWriter sw, int t, int i)
        {
        }

        public static void Lese(StreamReader sr, int t, int i)
        {

        }


        private void sliderAttack_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Inverse of the SetValues mapping: Attack = 3·value/Boost, so value 100 with Boost 10
            // gives 30. For overtone 0 the value is copied to overtones 1 to 16 before Cal runs,
            // and Cal then copies the curve as well; Zeichne redraws.
            Attack[this.Track,this.Oberton] = (int)( 3 * this.sliderAttack.Value/Boost[this.Track]);
            if (Oberton == 0)
            {
                for (int i = 1; i <= 16; i++)
                    Attack[this.Track, i] = Attack[this.Track, Oberton];
            }
            this.Cal(this.Track ,this.Oberton );
            Zeichne(canvasADSR, Track, Oberton);


        }

        private void sliderHold_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // Same pattern as the attack slider, with Hold = 3·value.
            this.Hold[this.Track,this.Oberton] = (int)( 3 * this.sliderHold.Value);
            if (Oberton == 0)
            {
                for (int i = 1; i <= 16; i++)
                    Hold[this.Track, i] = Hold[this.Track, Oberton];
            }
            this.Cal(this.Track,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }

        private void sliderDecay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // Same pattern, with Decay = 10·value.
            this.Decay[this.Track,this.Oberton] = (int)(10 * this.sliderDecay.Value);
            if (Oberton == 0)
            {
                for (int i = 1; i <= 16; i++)
                    Decay[this.Track, i] = Decay[this.Track, Oberton];
            }
            this.Cal(this.Track,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }

        private void sliderSustain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // This slider sets Level, which Cal reads as the sustain height: value 80 gives 0.8.
            this.Level[this.Track, this.Oberton] = (int)(this.sliderSustain.Value);
            if (Oberton == 0)
            {
                for (int i = 1; i <= 16; i++)
                    Level[this.Track, i] = Level[this.Track, Oberton];
            }
            this.Cal(this.Track,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }

        private void sliderRelease_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // Same pattern, with Release = 10·value.
            this.Release[this.Track, this.Oberton] = (int)(10 * this.sliderRelease.Value);
            if (Oberton == 0)
            {
                for (int i = 1; i <= 16; i++)
                    Release[this.Track, i] = Release[this.Track, Oberton];
            }
            this.Cal(this.Track,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }

        private void sliderAfter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // Same pattern, with After = 10·value.
            this.After[this.Track,this.Oberton] = (int)(10 * this.sliderAfter.Value);
            if (Oberton == 0)
            {
                for (int i = 1; i <= 16; i++)
                    After[this.Track, i] = After[this.Track, Oberton];
            }
            this.Cal(this.Track ,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }

        private void sliderLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // Same pattern, with Sustain = 10·value.
            this.Sustain[this.Track, this.Oberton] = (int)(10 * this.sliderLevel.Value);
            if (Oberton == 0)
            {
                for (int i = 1; i <= 16; i++)
                    Sustain[this.Track, i] = Sustain[this.Track, Oberton];
            }
            this.Cal(this.Track,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }

        private void sliderMaster_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Master
            this.Master[this.Track] = this.sliderMaster.Value / 100.0;
            // Master is per track, so this handler has no copy to other overtones.
            this.Cal(this.Track,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }

 
 

        private void bATyp_Click(object sender, RoutedEventArgs e)
        {
            // Steps the current overtone through shapes 0 to 7, wrapping back to 0, and shows the
            // number on the button.
            ADSRTyp[this.Track,this.Oberton]++;
            if (ADSRTyp[this.Track,this.Oberton]>7)
                ADSRTyp[this.Track,this.Oberton] = 0;
            this.bATyp.Content = "Typ " + ADSRTyp[this.Track,this.Oberton].ToString();
            this.Cal(this.Track,this.Oberton);
            GetInfo();
            Zeichne(canvasADSR, Track, Oberton);

        }

        /// <summary>
        /// Toggles Boost between 1 and 5 for the current track; starting from Init's 10, the first
        /// click sets 1. Attack is then derived again from the slider: value 100 gives (int)300/1 =
        /// 300 or 300/5 = 60.
        /// </summary>
        private void bABust_Click(object sender, RoutedEventArgs e)
        {
            if (Boost[this.Track] == 1)
            {
                Boost[this.Track] = 5;
                this.Attack[this.Track, this.Oberton] = (int)(3 * this.sliderAttack.Value) / Boost[this.Track];
                bABust.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                Boost[this.Track] = 1;
                bABust.Background = System.Windows.Media.Brushes.Gainsboro;
            }
            this.Attack[this.Track, this.Oberton] = (int)(3 * this.sliderAttack.Value) / Boost[this.Track];
            this.Cal(this.Track,this.Oberton);
            Zeichne(canvasADSR, Track, Oberton);

        }


        /// <summary>
        /// Hard 2 divides overtone 1's Attack by the overtone number for overtones 2 to 8, so
        /// Attack 30 gives 15 for overtone 2 and 3 for overtone 8; Hard 1 copies the value. The
        /// current overtone's Attack is then reset from the slider before overtones 2 to 8 are
        /// recomputed.
        /// </summary>
        private void bAHard_Click(object sender, RoutedEventArgs e)
        {
            int i;
            
            if (Hard[Track]==1)
            {
                Hard[Track] = 2;
                for (i = 2; i <= 8; i++)
                    Attack[Track, i] = Attack[Track, 1] / i;
                bAHard.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                Hard[Track] = 1;
                for (i = 2; i <= 8; i++)
                    Attack[Track, i] = Attack[Track, 1];
                bAHard.Background = System.Windows.Media.Brushes.Gainsboro;
            }
            Attack[Track, this.Oberton] = (int)(3 * this.sliderAttack.Value) / Boost[this.Track];
            for (i = 2; i <= 8; i++)
                this.Cal(this.Track, i);

            Zeichne(canvasADSR, Track, Oberton);
            }

        /// <summary>
        /// Fade 2 divides Decay, Sustain and Release of overtones 2 to 8 by the overtone number,
        /// and Fade 1 copies them from overtone 1. No curve is recomputed or redrawn here.
        /// </summary>
        private void bAFade_Click(object sender, RoutedEventArgs e)
        {
            int i;
            if (Fade[Track] == 1)
                {
                Fade[Track] = 2;
                for (i = 2; i <= 8; i++)
                {
                    Decay[Track, i] = Decay[Track, 1] / i;
                    Sustain[Track, i] = Sustain[Track, 1] / i;
                    Release[Track, i] = Release[Track, 1] / i;
                }
                bAFade.Background = System.Windows.Media.Brushes.Red;
                }
            else
                {
                Fade[Track] = 1;
                for (i = 2; i <= 8; i++)
                {
                    Decay[Track, i] = Decay[Track, 1];
                    Sustain[Track, i] = Sustain[Track, 1];
                    Release[Track, i] = Release[Track, 1];
                }
                bAFade.Background = System.Windows.Media.Brushes.Gainsboro;
            }
        }

        /// <summary>
        /// Preset for overtone 1 only. With no attack or hold and Level 100, sl is 1, so Cal's type
        /// 1 decay stays at 1. The curve holds full level until a release of (int)(10/3·20) = 66
        /// steps, followed by the final 50-step fade.
        /// </summary>
        public void SetDauerton(int t)
        {
            ADSRTyp[t, 1] = 1;
            Attack[t, 1] = 0;
            Hold[t, 1] = 0;
            Decay[t, 1] = 1000;
            Sustain[t, 1] = 1000;
            Release[t, 1] = 20;
            Level[t, 1] = 100;
            Master[t] = 1.0;
            Cal(t, 1);
        }


        /// <summary>
        /// Shows overtone 1 of the current track. Zeichne makes it the current pair, so the slider
        /// events raised by SetValues write back to overtone 1.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            Height = 500;
            Width = 500;
            this.Cal(Track, 1);
            this.Zeichne(canvasADSR, Track, 1);
            Title = Uberschrift;
            this.groupADSR.Header = Header;
            GetInfo();
            this.SetValues(Track, 1);

        }

        private void GetInfo()
        {
            // Names the current shape for the canvas text. Type 7 and any other number leave Info
            // empty.
            switch (this.ADSRTyp[Track, Oberton])
            {
                case 0:
                    Info = "Dauerton";
                    break;
                case 1:
                    Info = "AHDSR-Generator";
                    break;
                case 2:
                    Info = "ADSR-Generator";
                    break;
                case 3:
                    Info = "Attack-Decay-Generator";
                    break;
                case 4:
                    Info = "Increasing ADSR";
                    break;
                case 5:
                    Info = "Sample Extension Hold-Sustain";
                    break;
                case 6:
                    Info = "Attack-Release Generator";
                    break;
                default:
                    Info = "";
                    break;
            }

        }

        private void canvasADSR_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void bASym_Click(object sender, RoutedEventArgs e)
        {
            // Applies the SetSym preset to the current pair; nothing is redrawn here.
            this.SetSym(this.Track,this.Oberton);
        }

        private void bAReSym_Click(object sender, RoutedEventArgs e)
        {
            // Resets the symmetry points of the current pair without redrawing.
            this.ResetSym(this.Track, this.Oberton);
        }

        private void bAReset_Click(object sender, RoutedEventArgs e)
        {
            // Restores the defaults for the whole current track and rebuilds its curves, without
            // redrawing.
            this.Init(this.Track);
        }

        private void bALupe_Click(object sender, RoutedEventArgs e)
        {
            // Switches the current overtone to the ramp shape 5, then redraws overtone 1, which
            // Zeichne recomputes and makes the current overtone.
            ADSRTyp[this.Track, this.Oberton] = 5;
            Zeichne(canvasADSR, Track, 1);

        }

    }
}
