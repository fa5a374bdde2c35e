/*
 * Builds the window's entire control tree in code. It makes a tab control with Synth and Sequencer
 * tabs plus two header-only tabs, fills them with group boxes whose contents are laid out in wrap
 * panels, stores each control in a field and hooks its events to this class's handler methods.
 * Place and Flow are the two helpers every section uses. The fields stay null until
 * InitializeComponent has run, so no handler may touch them earlier.
 */
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using System.Windows.Threading;
using Wpf = System.Windows.Controls;

namespace Synth
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Set to this at the start of InitializeComponent. It is the object whose Loaded and
        /// Closing events are hooked.
        /// </summary>
        internal Window1 TopWindow;
        internal Wpf.Grid grid1;
        internal Wpf.TabControl tabControl;
        internal Wpf.TabItem tabSynth;
        internal Wpf.Grid GridSynth;

        /// <summary>
        /// Has no Header. Each of its 24 sliders, labels and buttons is 100 wide, and the group is
        /// 840 wide, so at most eight fit on a row. The wrap panel therefore stacks the labels
        /// under the sliders and the buttons under the labels, in matching order.
        /// </summary>
        internal Wpf.GroupBox groupOsz;
        internal Wpf.Slider sliderVol;
        internal Wpf.Slider sliderFM;
        internal Wpf.Slider sliderAM;
        internal Wpf.Slider sliderSym;
        internal Wpf.Slider sliderSM;
        internal Wpf.Slider sliderSch;
        internal Wpf.Slider sliderPitch;
        internal Wpf.Slider sliderPM;
        internal Wpf.Label label7;
        internal Wpf.Label label8;
        internal Wpf.Label label9;
        internal Wpf.Label label10;
        internal Wpf.Label label11;
        internal Wpf.Label label12;
        internal Wpf.Label label13;
        internal Wpf.Label label14;
        internal Wpf.Button bO1;
        internal Wpf.Button bO2;
        internal Wpf.Button bO3;
        internal Wpf.Button bO4;
        internal Wpf.Button bO5;
        internal Wpf.Button bO6;
        internal Wpf.Button bO7;
        internal Wpf.Button bO8;
        internal Wpf.Canvas canvasOsz;

        /// <summary>
        /// Laid out like groupOsz, but the shown texts do not follow the field names. labelSustain
        /// reads "Level", labelLevel reads "Sustain", labelDauer reads "After", bAHard reads "Fade"
        /// and bAFade reads "Mikrofon". bABoost is wired to bABust_Click.
        /// </summary>
        internal Wpf.GroupBox groupADSR;
        internal Wpf.Slider sliderAttack;
        internal Wpf.Slider sliderHold;
        internal Wpf.Slider sliderDecay;
        internal Wpf.Slider sliderSustain;
        internal Wpf.Slider sliderRelease;
        internal Wpf.Slider sliderAfter;
        internal Wpf.Slider sliderLevel;
        internal Wpf.Slider sliderMaster;
        internal Wpf.Label labelAttack;
        internal Wpf.Label labelHold;
        internal Wpf.Label labelDecay;
        internal Wpf.Label labelSustain;
        internal Wpf.Label labelRel;
        internal Wpf.Label labelDauer;
        internal Wpf.Label labelLevel;
        internal Wpf.Label labelMaster;
        internal Wpf.Button bATyp;
        internal Wpf.Button bABoost;
        internal Wpf.Button bAHard;
        internal Wpf.Button bAFade;
        internal Wpf.Button bASym;
        internal Wpf.Button bAReSym;
        internal Wpf.Button bALupe;
        internal Wpf.Button bAReset;
        internal Wpf.Canvas canvasADSR;

        /// <summary>
        /// LFO 2 and LFO 1 repeat this layout. Each frequency and symmetry slider is set as the
        /// Content of its own GroupBox, not added with Place. Their start values (35 and 50) are
        /// set before ValueChanged is subscribed, so no handler runs for them.
        /// </summary>
        internal Wpf.GroupBox groupLFO3;
        internal Wpf.Grid grid2;
        internal Wpf.Button bLFO31;
        internal Wpf.Button bLFO32;
        internal Wpf.Button bLFO33;
        internal Wpf.Button bLFO34;
        internal Wpf.Canvas canvasLFO3;
        internal Wpf.GroupBox groupLFO3F;
        internal Wpf.Slider sliderLFO3F;
        internal Wpf.GroupBox groupLFO3S;
        internal Wpf.Slider sliderLFO3S;

        internal Wpf.GroupBox groupLFO2;
        internal Wpf.Grid grid3;
        internal Wpf.Button bLFO21;
        internal Wpf.Button bLFO22;
        internal Wpf.Button bLFO23;
        internal Wpf.Button bLFO24;
        internal Wpf.Canvas canvasLFO2;
        internal Wpf.GroupBox groupLFO2F;
        internal Wpf.Slider sliderLFO2F;
        internal Wpf.GroupBox groupLFO2S;
        internal Wpf.Slider sliderLFO2S;

        internal Wpf.GroupBox groupLFO1;
        internal Wpf.Grid grid4;
        internal Wpf.Button bLFO11;
        internal Wpf.Button bLFO12;
        internal Wpf.Button bLFO13;
        internal Wpf.Button bLFO14;
        internal Wpf.Canvas canvasLFO1;
        internal Wpf.GroupBox groupLFO1F;
        internal Wpf.Slider sliderLFO1F;
        internal Wpf.GroupBox groupLFO1S;
        internal Wpf.Slider sliderLFO1S;

        /// <summary>
        /// labelO2 to labelO8 are created without text.
        /// </summary>
        internal Wpf.GroupBox groupObertone;
        internal Wpf.Label label1;
        internal Wpf.Label labelO2;
        internal Wpf.Label labelO3;
        internal Wpf.Label labelO4;
        internal Wpf.Label labelO5;
        internal Wpf.Label labelO6;
        internal Wpf.Label labelO7;
        internal Wpf.Label labelO8;
        internal Wpf.Slider sliderAkkord;
        internal Wpf.Slider sliderO2;
        internal Wpf.Slider sliderO3;
        internal Wpf.Slider sliderO4;
        internal Wpf.Slider sliderO5;
        internal Wpf.Slider sliderO6;
        internal Wpf.Slider sliderO7;
        internal Wpf.Slider sliderO8;

        /// <summary>
        /// sliderBalance runs from -1 to 1 and sliderPMod up to 120; the rest run from 0 to 100.
        /// The tooltips name sliderExMod "Phaser" and sliderFilterMod "Chor".
        /// </summary>
        internal Wpf.GroupBox groupEffekte;
        internal Wpf.Slider sliderDelay;
        internal Wpf.Slider sliderBalance;
        internal Wpf.Slider sliderExciter;
        internal Wpf.Slider sliderExMod;
        internal Wpf.Slider sliderFilter;
        internal Wpf.Slider sliderFilterMod;
        internal Wpf.Slider sliderPMod;
        internal Wpf.Slider sliderHall;
        internal Wpf.Button btFilter;
        internal Wpf.Button btExciter;
        internal Wpf.Button btHall;
        internal Wpf.Button btPhaser;
        internal Wpf.Button btReson;
        internal Wpf.Button btDelay;
        internal Wpf.Button btStereo;
        internal Wpf.Button btChor;

        internal Wpf.Canvas canTasten;

        /// <summary>
        /// bTrack and bSound get no Content here.
        /// </summary>
        internal Wpf.GroupBox groupTrack;
        internal Wpf.Label label35;
        internal Wpf.TextBox txTempo;
        internal Wpf.Button bTrack;
        internal Wpf.Button bSound;

        /// <summary>
        /// bExp, bExport and bExpSpk are appended to this panel at the end of InitializeComponent,
        /// so they appear after the three text boxes.
        /// </summary>
        internal Wpf.GroupBox groupFiles;
        internal Wpf.Button bLoadPreset;
        internal Wpf.Button bLoadProject;
        internal Wpf.Button bLoadMidi;
        internal Wpf.Button bSavePreset;
        internal Wpf.Button bSaveProject;
        internal Wpf.Button bSaveWave;
        internal Wpf.TextBox txPreset;
        internal Wpf.TextBox txProject;
        internal Wpf.TextBox txMIDI;

        /// <summary>
        /// These four sit directly in the Synth tab's wrap panel, not in a group. bStart is
        /// labelled "Stop".
        /// </summary>
        internal Wpf.Button bHelp;
        internal Wpf.Button bStTrack;
        internal Wpf.Button bStart;
        internal Wpf.Button bPlay;

        internal Wpf.GroupBox groupOber;
        internal Wpf.Label label36;
        internal Wpf.TextBox txOberton;
        internal Wpf.Button bCopyOber;
        internal Wpf.Button bResetOber;
        internal Wpf.Button bSynthese;

        internal Wpf.GroupBox groupSet;
        internal Wpf.Button bLoop;
        internal Wpf.Button bOktave;
        internal Wpf.Button bRes;

        internal Wpf.GroupBox groupCopyright;
        internal Wpf.Label label213;
        internal Wpf.Label label214;
        internal Wpf.TextBox txTitel;
        internal Wpf.TextBox txAutor;

        /// <summary>
        /// The tab indices are 0 Synth, 1 Sequencer, 2 Hilfe and 3 Ende. canvasPiano (60 by 560)
        /// sits beside canvasNoten (1000 by 560).
        /// </summary>
        internal Wpf.TabItem tabSeq;
        internal Wpf.Grid gridSeq;
        internal Wpf.Button bQTrack;
        internal Wpf.Button bQTakt;
        internal Wpf.Button bQGrid;
        internal Wpf.Button bQNote;
        internal Wpf.Button bQVel;
        internal Wpf.Button bQKey;
        internal Wpf.Canvas canvasPiano;
        internal Wpf.Canvas canvasNoten;
        internal Wpf.Button bQBack;
        internal Wpf.Button bQStop;
        internal Wpf.Button bQStart;
        internal Wpf.Button bQSkip;
        internal Wpf.Button bSeqSave;
        internal Wpf.Button bSeqHelp;
        internal Wpf.Button bRecord;

        /// <summary>
        /// These are created last but placed into panels built earlier (files, effekte, obertone,
        /// adsr, settings, track), so each comes after that group's other children. bKeyboard
        /// copies entries 1 to 16 of midi.NumNotes and midi.SoundName; index 0 is not copied.
        /// </summary>
        internal Wpf.Button bExp;
        internal Wpf.Button bExport;
        internal Wpf.Button bExpSpk;
        internal Wpf.Button bEffReset;
        internal Wpf.Button bMHard1;
        internal Wpf.Button bADSR;
        internal Wpf.Button bMidiIn;
        internal Wpf.Button bKeyboard;

        /// <summary>
        /// Adds the element to the panel and returns it with its own type, so creating, placing and
        /// storing a control fits in one expression.
        /// </summary>
        private static T Place<T>(Wpf.Panel parent, T element) where T : UIElement
        {
            parent.Children.Add(element);
            return element;
        }

        /// <summary>
        /// Adds a new WrapPanel as a child of the given panel. Children placed in it flow left to
        /// right and wrap at the parent's width.
        /// </summary>
        private static Wpf.Panel Flow(Wpf.Panel parent)
        {
            Wpf.WrapPanel panel = new Wpf.WrapPanel();
            parent.Children.Add(panel);
            return panel;
        }

        /// <summary>
        /// Replaces the control's Content with a new WrapPanel, so any earlier content is dropped.
        /// A GroupBox's Header is left as it is.
        /// </summary>
        private static Wpf.Panel Flow(Wpf.ContentControl parent)
        {
            Wpf.WrapPanel panel = new Wpf.WrapPanel();
            parent.Content = panel;
            return panel;
        }

        /// <summary>
        /// The order of steps matters. A section's local panel must exist before the closing block
        /// appends to it. A slider must be created with its Value set before ValueChanged is
        /// hooked, otherwise the handler would run while the window is still half built.
        /// </summary>
        private void InitializeComponent()
        {
            TopWindow = this;
            Title = "Synth";
            TopWindow.Loaded += Window_Loaded;
            TopWindow.Closing += Window_Closing;

            grid1 = new Wpf.Grid();
            Content = grid1;

            tabControl = Place(grid1, new Wpf.TabControl());
            tabControl.SelectionChanged += tabControl_SelectionChanged;

            tabSynth = new Wpf.TabItem { Header = "Synth" };
            tabControl.Items.Add(tabSynth);
            GridSynth = new Wpf.Grid();
            tabSynth.Content = GridSynth;
            Wpf.Panel synth = Flow(GridSynth);

            // Oscillator
            groupOsz = Place(synth, new Wpf.GroupBox { Width = 840 });
            Wpf.Panel osz = Flow(groupOsz);
            sliderVol = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderVol.ValueChanged += sliderVol_ValueChanged;
            sliderFM = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderFM.ValueChanged += sliderFM_ValueChanged;
            sliderAM = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderAM.ValueChanged += sliderAM_ValueChanged;
            sliderSym = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderSym.ValueChanged += sliderSym_ValueChanged;
            sliderSM = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderSM.ValueChanged += sliderSM_ValueChanged;
            sliderSch = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderSch.ValueChanged += sliderSch_ValueChanged;
            sliderPitch = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderPitch.ValueChanged += sliderPitch_ValueChanged;
            sliderPM = Place(osz, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderPM.ValueChanged += sliderPM_ValueChanged;
            label7 = Place(osz, new Wpf.Label { Content = "Vol", Width = 100 });
            label8 = Place(osz, new Wpf.Label { Content = "FM", Width = 100 });
            label9 = Place(osz, new Wpf.Label { Content = "AM", Width = 100 });
            label10 = Place(osz, new Wpf.Label { Content = "Sym", Width = 100 });
            label11 = Place(osz, new Wpf.Label { Content = "SymMod", Width = 100 });
            label12 = Place(osz, new Wpf.Label { Content = "Schwebung", Width = 100 });
            label13 = Place(osz, new Wpf.Label { Content = "Pitch", Width = 100 });
            label14 = Place(osz, new Wpf.Label { Content = "Bitcrush", Width = 100 });
            bO1 = Place(osz, new Wpf.Button { Content = "Sinus", Width = 100 });
            bO1.Click += bO1_Click;
            bO1.MouseRightButtonDown += bO1_MouseRightButtonDown;
            bO2 = Place(osz, new Wpf.Button { Content = "Rechteck", Width = 100 });
            bO2.Click += bO2_Click;
            bO2.MouseDoubleClick += bO2_MouseDoubleClick;
            bO2.MouseRightButtonDown += bO2_MouseRightButtonDown;
            bO3 = Place(osz, new Wpf.Button { Content = "Dreieck", Width = 100 });
            bO3.Click += bO3_Click;
            bO3.MouseRightButtonDown += bO3_MouseRightButtonDown;
            bO4 = Place(osz, new Wpf.Button { Content = "Sinuid", Width = 100 });
            bO4.Click += bO4_Click;
            bO4.MouseRightButtonDown += bO4_MouseRightButtonDown;
            bO5 = Place(osz, new Wpf.Button { Content = "Abs", Width = 100 });
            bO5.Click += bO5_Click;
            bO5.MouseRightButtonDown += bO5_MouseRightButtonDown;
            bO6 = Place(osz, new Wpf.Button { Content = "Karplus", Width = 100 });
            bO6.Click += bO6_Click;
            bO6.MouseRightButtonDown += bO6_MouseRightButtonDown;
            bO7 = Place(osz, new Wpf.Button { Content = "Ring", Width = 100 });
            bO7.Click += bO7_Click;
            bO7.MouseRightButtonDown += bO7_MouseRightButtonDown;
            bO8 = Place(osz, new Wpf.Button { Content = "FM Akkord", Width = 100 });
            bO8.Click += bO8_Click;
            bO8.MouseRightButtonDown += bO8_MouseRightButtonDown;
            canvasOsz = Place(osz, new Wpf.Canvas { Width = 800, Height = 150, Background = System.Windows.Media.Brushes.Black });
            canvasOsz.MouseMove += canvasOsz_MouseMove;

            // Envelope
            groupADSR = Place(synth, new Wpf.GroupBox { Header = "Envelope", Width = 840 });
            Wpf.Panel adsr = Flow(groupADSR);
            sliderAttack = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderAttack.ValueChanged += sliderAttack_ValueChanged;
            sliderHold = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderHold.ValueChanged += sliderHold_ValueChanged;
            sliderDecay = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderDecay.ValueChanged += sliderDecay_ValueChanged;
            sliderSustain = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderSustain.ValueChanged += sliderSustain_ValueChanged;
            sliderRelease = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderRelease.ValueChanged += sliderRelease_ValueChanged;
            sliderAfter = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderAfter.ValueChanged += sliderAfter_ValueChanged;
            sliderLevel = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderLevel.ValueChanged += sliderLevel_ValueChanged;
            sliderMaster = Place(adsr, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderMaster.ValueChanged += sliderM_ValueChanged;
            labelAttack = Place(adsr, new Wpf.Label { Content = "Attack", Width = 100 });
            labelHold = Place(adsr, new Wpf.Label { Content = "Hold", Width = 100 });
            labelDecay = Place(adsr, new Wpf.Label { Content = "Decay", Width = 100 });
            labelSustain = Place(adsr, new Wpf.Label { Content = "Level", Width = 100 });
            labelRel = Place(adsr, new Wpf.Label { Content = "Release", Width = 100 });
            labelDauer = Place(adsr, new Wpf.Label { Content = "After", Width = 100 });
            labelLevel = Place(adsr, new Wpf.Label { Content = "Sustain", Width = 100 });
            labelMaster = Place(adsr, new Wpf.Label { Content = "Master", Width = 100 });
            bATyp = Place(adsr, new Wpf.Button { Content = "Type", Width = 100 });
            bATyp.Click += bATyp_Click;
            bABoost = Place(adsr, new Wpf.Button { Content = "Boost", Width = 100 });
            bABoost.Click += bABust_Click;
            bAHard = Place(adsr, new Wpf.Button { Content = "Fade", Width = 100 });
            bAHard.Click += bAHard_Click;
            bAFade = Place(adsr, new Wpf.Button { Content = "Mikrofon", Width = 100 });
            bAFade.Click += bAFade_Click;
            bASym = Place(adsr, new Wpf.Button { Content = "Sym", Width = 100 });
            bASym.Click += bASym_Click;
            bAReSym = Place(adsr, new Wpf.Button { Content = "Reset Sym", Width = 100 });
            bAReSym.Click += bAReSym_Click;
            bALupe = Place(adsr, new Wpf.Button { Content = "Lupe", Width = 100 });
            bALupe.Click += bALupe_Click;
            bAReset = Place(adsr, new Wpf.Button { Content = "Einstellungen", Width = 100 });
            bAReset.Click += bAReset_Click;
            canvasADSR = Place(adsr, new Wpf.Canvas { Width = 800, Height = 150, Background = System.Windows.Media.Brushes.Black });
            canvasADSR.MouseMove += canvasADSR_MouseMove;
            canvasADSR.MouseLeftButtonDown += canvasADSR_MouseLeftButtonDown;
            canvasADSR.MouseRightButtonDown += canvasADSR_MouseRightButtonDown;

            // LFO 3
            groupLFO3 = Place(synth, new Wpf.GroupBox { Header = "LFO 3", Width = 360 });
            grid2 = new Wpf.Grid();
            groupLFO3.Content = grid2;
            Wpf.Panel lfo3 = Flow(grid2);
            bLFO31 = Place(lfo3, new Wpf.Button { Content = "Sinus", Width = 80 });
            bLFO31.Click += bLFO31_Click;
            bLFO32 = Place(lfo3, new Wpf.Button { Content = "Rechteck", Width = 80 });
            bLFO32.Click += bLFO32_Click;
            bLFO33 = Place(lfo3, new Wpf.Button { Content = "Dreieck", Width = 80 });
            bLFO33.Click += bLFO33_Click;
            bLFO34 = Place(lfo3, new Wpf.Button { Content = "Noise", Width = 80 });
            bLFO34.Click += bLFO34_Click;
            canvasLFO3 = Place(lfo3, new Wpf.Canvas { Width = 320, Height = 100, Background = System.Windows.Media.Brushes.Black });
            canvasLFO3.MouseMove += canvasLFO3_MouseMove;
            canvasLFO3.MouseLeftButtonDown += canvasLFO3_MouseLeftButtonDown;
            canvasLFO3.MouseRightButtonDown += canvasLFO3_MouseRightButtonDown;
            groupLFO3F = Place(lfo3, new Wpf.GroupBox { Header = "Frequenz", Width = 160 });
            sliderLFO3F = new Wpf.Slider { Maximum = 100, Value = 35 };
            groupLFO3F.Content = sliderLFO3F;
            sliderLFO3F.ValueChanged += sliderLFO3F_ValueChanged;
            groupLFO3S = Place(lfo3, new Wpf.GroupBox { Header = "Symmetrie", Width = 160 });
            sliderLFO3S = new Wpf.Slider { Maximum = 100, Value = 50 };
            groupLFO3S.Content = sliderLFO3S;
            sliderLFO3S.ValueChanged += sliderLFO3S_ValueChanged;

            // LFO 2
            groupLFO2 = Place(synth, new Wpf.GroupBox { Header = "LFO 2", Width = 360 });
            grid3 = new Wpf.Grid();
            groupLFO2.Content = grid3;
            Wpf.Panel lfo2 = Flow(grid3);
            bLFO21 = Place(lfo2, new Wpf.Button { Content = "Sinus", Width = 80 });
            bLFO21.Click += bLFO21_Click;
            bLFO22 = Place(lfo2, new Wpf.Button { Content = "Rechteck", Width = 80 });
            bLFO22.Click += bLFO22_Click;
            bLFO23 = Place(lfo2, new Wpf.Button { Content = "Dreieck", Width = 80 });
            bLFO23.Click += bLFO23_Click;
            bLFO24 = Place(lfo2, new Wpf.Button { Content = "Noise", Width = 80 });
            bLFO24.Click += bLFO24_Click;
            canvasLFO2 = Place(lfo2, new Wpf.Canvas { Width = 320, Height = 100, Background = System.Windows.Media.Brushes.Black });
            canvasLFO2.MouseMove += canvasLFO2_MouseMove;
            canvasLFO2.MouseLeftButtonDown += canvasLFO2_MouseLeftButtonDown;
            canvasLFO2.MouseRightButtonDown += canvasLFO2_MouseRightButtonDown;
            groupLFO2F = Place(lfo2, new Wpf.GroupBox { Header = "Frequenz", Width = 160 });
            sliderLFO2F = new Wpf.Slider { Maximum = 100, Value = 35 };
            groupLFO2F.Content = sliderLFO2F;
            sliderLFO2F.ValueChanged += sliderLFO2F_ValueChanged;
            groupLFO2S = Place(lfo2, new Wpf.GroupBox { Header = "Symmetrie", Width = 160 });
            sliderLFO2S = new Wpf.Slider { Maximum = 100, Value = 50 };
            groupLFO2S.Content = sliderLFO2S;
            sliderLFO2S.ValueChanged += sliderLFO2S_ValueChanged;

            // LFO 1
            groupLFO1 = Place(synth, new Wpf.GroupBox { Header = "LFO 1", Width = 360 });
            grid4 = new Wpf.Grid();
            groupLFO1.Content = grid4;
            Wpf.Panel lfo1 = Flow(grid4);
            bLFO11 = Place(lfo1, new Wpf.Button { Content = "Sinus", Width = 80 });
            bLFO11.Click += bLFO11_Click;
            bLFO12 = Place(lfo1, new Wpf.Button { Content = "Rechteck", Width = 80 });
            bLFO12.Click += bLFO12_Click;
            bLFO13 = Place(lfo1, new Wpf.Button { Content = "Dreieck", Width = 80 });
            bLFO13.Click += bLFO13_Click;
            bLFO14 = Place(lfo1, new Wpf.Button { Content = "Noise", Width = 80 });
            bLFO14.Click += bLFO14_Click;
            canvasLFO1 = Place(lfo1, new Wpf.Canvas { Width = 320, Height = 100, Background = System.Windows.Media.Brushes.Black });
            canvasLFO1.MouseMove += canvasLFO1_MouseMove;
            canvasLFO1.MouseLeftButtonDown += canvasLFO1_MouseLeftButtonDown;
            canvasLFO1.MouseRightButtonDown += canvasLFO1_MouseRightButtonDown;
            groupLFO1F = Place(lfo1, new Wpf.GroupBox { Header = "Frequenz", Width = 160 });
            sliderLFO1F = new Wpf.Slider { Maximum = 100, Value = 35 };
            groupLFO1F.Content = sliderLFO1F;
            sliderLFO1F.ValueChanged += sliderLFO1F_ValueChanged;
            groupLFO1S = Place(lfo1, new Wpf.GroupBox { Header = "Symmetrie", Width = 160 });
            sliderLFO1S = new Wpf.Slider { Maximum = 100, Value = 50 };
            groupLFO1S.Content = sliderLFO1S;
            sliderLFO1S.ValueChanged += sliderLFO1S_ValueChanged;

            // Overtones
            groupObertone = Place(synth, new Wpf.GroupBox { Header = "Obertöne", Width = 840 });
            Wpf.Panel obertone = Flow(groupObertone);
            label1 = Place(obertone, new Wpf.Label { Content = "Akkord", Width = 100 });
            labelO2 = Place(obertone, new Wpf.Label { Width = 100 });
            labelO3 = Place(obertone, new Wpf.Label { Width = 100 });
            labelO4 = Place(obertone, new Wpf.Label { Width = 100 });
            labelO5 = Place(obertone, new Wpf.Label { Width = 100 });
            labelO6 = Place(obertone, new Wpf.Label { Width = 100 });
            labelO7 = Place(obertone, new Wpf.Label { Width = 100 });
            labelO8 = Place(obertone, new Wpf.Label { Width = 100 });
            sliderAkkord = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderAkkord.ValueChanged += sliderAkkord_ValueChanged;
            sliderO2 = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderO2.ValueChanged += sliderO2_ValueChanged;
            sliderO3 = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderO3.ValueChanged += sliderO3_ValueChanged;
            sliderO4 = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderO4.ValueChanged += sliderO4_ValueChanged;
            sliderO5 = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderO5.ValueChanged += sliderO5_ValueChanged;
            sliderO6 = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderO6.ValueChanged += sliderO6_ValueChanged;
            sliderO7 = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderO7.ValueChanged += sliderO7_ValueChanged;
            sliderO8 = Place(obertone, new Wpf.Slider { Maximum = 100, Width = 100 });
            sliderO8.ValueChanged += sliderO8_ValueChanged;

            // Effects
            groupEffekte = Place(synth, new Wpf.GroupBox { Header = "Effekte", Width = 840 });
            Wpf.Panel effekte = Flow(groupEffekte);
            sliderDelay = Place(effekte, new Wpf.Slider { Maximum = 100, Width = 100, ToolTip = "Delay" });
            sliderDelay.ValueChanged += sliderDelay_ValueChanged;
            sliderBalance = Place(effekte, new Wpf.Slider { Minimum = -1, Maximum = 1, Width = 100, ToolTip = "Balance" });
            sliderBalance.ValueChanged += sliderBalance_ValueChanged;
            sliderExciter = Place(effekte, new Wpf.Slider { Maximum = 100, Width = 100, ToolTip = "Exciter" });
            sliderExciter.ValueChanged += sliderExciter_ValueChanged;
            sliderExciter.MouseRightButtonDown += sliderExciter_MouseRightButtonDown;
            sliderExMod = Place(effekte, new Wpf.Slider { Maximum = 100, Width = 100, ToolTip = "Phaser" });
            sliderExMod.ValueChanged += sliderExMod_ValueChanged;
            sliderFilter = Place(effekte, new Wpf.Slider { Maximum = 100, Width = 100, ToolTip = "Filter" });
            sliderFilter.ValueChanged += sliderFilter_ValueChanged;
            sliderFilter.MouseRightButtonDown += sliderFilter_MouseRightButtonDown;
            sliderFilterMod = Place(effekte, new Wpf.Slider { Maximum = 100, Width = 100, ToolTip = "Chor" });
            sliderFilterMod.ValueChanged += sliderFilterMod_ValueChanged;
            sliderPMod = Place(effekte, new Wpf.Slider { Maximum = 120, Width = 100, ToolTip = "Resonator" });
            sliderPMod.ValueChanged += sliderPMod_ValueChanged;
            sliderHall = Place(effekte, new Wpf.Slider { Maximum = 100, Width = 100, ToolTip = "Hall" });
            sliderHall.ValueChanged += sliderHall_ValueChanged;
            btFilter = Place(effekte, new Wpf.Button { Content = "Filter", Width = 100 });
            btFilter.Click += btFilter_Click;
            btExciter = Place(effekte, new Wpf.Button { Content = "Exciter", Width = 100 });
            btExciter.Click += btExciter_Click;
            btHall = Place(effekte, new Wpf.Button { Content = "Hall", Width = 100 });
            btHall.Click += btHall_Click;
            btPhaser = Place(effekte, new Wpf.Button { Content = "Phaser", Width = 100 });
            btPhaser.Click += btPhaser_Click;
            btReson = Place(effekte, new Wpf.Button { Content = "Resonator", Width = 100 });
            btReson.Click += btReson_Click;
            btDelay = Place(effekte, new Wpf.Button { Content = "Delay", Width = 100 });
            btDelay.Click += btDelay_Click;
            btStereo = Place(effekte, new Wpf.Button { Content = "Stereo", Width = 100 });
            btStereo.Click += btStereo_Click;
            btChor = Place(effekte, new Wpf.Button { Content = "Chor", Width = 100 });

            // Keys
            canTasten = Place(synth, new Wpf.Canvas { Width = 700, Height = 100, Background = System.Windows.Media.Brushes.White });
            canTasten.MouseLeftButtonDown += canTasten_MouseLeftButtonDown;

            // Track
            groupTrack = Place(synth, new Wpf.GroupBox { Header = "Track" });
            Wpf.Panel track = Flow(groupTrack);
            label35 = Place(track, new Wpf.Label { Content = "Tempo" });
            txTempo = Place(track, new Wpf.TextBox { Width = 50 });
            txTempo.PreviewTextInput += txTempo_PreviewTextInput;
            txTempo.KeyUp += txTempo_KeyUp;
            txTempo.TextChanged += txTempo_TextChanged;
            bTrack = Place(track, new Wpf.Button());
            bTrack.Click += bTrack_Click;
            bTrack.MouseDoubleClick += bTrack_MouseDoubleClick;
            bTrack.MouseRightButtonDown += bTrack_MouseRightButtonDown;
            bSound = Place(track, new Wpf.Button());
            bSound.Click += bSound_Click;

            // Files
            groupFiles = Place(synth, new Wpf.GroupBox { Header = "Dateien" });
            Wpf.Panel files = Flow(groupFiles);
            bLoadPreset = Place(files, new Wpf.Button { Content = "Preset laden" });
            bLoadPreset.Click += bLoadPreset_Click;
            bLoadProject = Place(files, new Wpf.Button { Content = "Projekt laden" });
            bLoadProject.Click += bLoadProject_Click;
            bLoadMidi = Place(files, new Wpf.Button { Content = "MIDI laden" });
            bLoadMidi.Click += bLoadMidi_Click;
            bSavePreset = Place(files, new Wpf.Button { Content = "Preset speichern" });
            bSavePreset.Click += bSavePreset_Click;
            bSaveProject = Place(files, new Wpf.Button { Content = "Projekt speichern" });
            bSaveProject.Click += bSaveProject_Click;
            bSaveWave = Place(files, new Wpf.Button { Content = "Wavefile" });
            bSaveWave.Click += bSaveWave_Click;
            bSaveWave.PreviewMouseRightButtonDown += bSaveWave_PreviewMouseRightButtonDown;
            txPreset = Place(files, new Wpf.TextBox { Width = 120 });
            txProject = Place(files, new Wpf.TextBox { Width = 120 });
            txMIDI = Place(files, new Wpf.TextBox { Width = 120 });

            bHelp = Place(synth, new Wpf.Button { Content = "Hilfe" });
            bHelp.Click += bHelp_Click;
            bStTrack = Place(synth, new Wpf.Button { Content = "Start Track" });
            bStTrack.Click += bStTrack_Click;
            bStTrack.MouseDoubleClick += bStTrack_MouseDoubleClick;
            bStTrack.MouseRightButtonDown += bStTrack_MouseRightButtonDown;
            bStart = Place(synth, new Wpf.Button { Content = "Stop" });
            bStart.Click += bStart_Click;
            bPlay = Place(synth, new Wpf.Button { Content = "Play" });
            bPlay.Click += bPlay_Click_3;
            bPlay.MouseRightButtonDown += bPlay_MouseRightButtonDown_2;

            // Overtone synthesis
            groupOber = Place(synth, new Wpf.GroupBox { Header = "Synthese" });
            Wpf.Panel ober = Flow(groupOber);
            label36 = Place(ober, new Wpf.Label { Content = "Oberton" });
            txOberton = Place(ober, new Wpf.TextBox { Width = 40 });
            txOberton.KeyUp += txOberton_KeyUp;
            txOberton.PreviewTextInput += txOberton_PreviewTextInput;
            bCopyOber = Place(ober, new Wpf.Button { Content = "Kopieren" });
            bCopyOber.Click += bCopyOber_Click;
            bResetOber = Place(ober, new Wpf.Button { Content = "Reset" });
            bResetOber.Click += bResetOber_Click;
            bSynthese = Place(ober, new Wpf.Button());
            bSynthese.Click += bSynthese_Click;

            // Settings
            groupSet = Place(synth, new Wpf.GroupBox { Header = "Einstellungen" });
            Wpf.Panel settings = Flow(groupSet);
            bLoop = Place(settings, new Wpf.Button { Content = "Loop" });
            bLoop.Click += bLoop_Click;
            bOktave = Place(settings, new Wpf.Button());
            bOktave.MouseRightButtonDown += bOktave_MouseRightButtonDown;
            bOktave.Click += bOktave_Click;
            bRes = Place(settings, new Wpf.Button { Content = "Grundeinstellung" });
            bRes.Click += bRes_Click;

            // Title and author
            groupCopyright = Place(synth, new Wpf.GroupBox { Header = "Copyright" });
            Wpf.Panel copyright = Flow(groupCopyright);
            label213 = Place(copyright, new Wpf.Label { Content = "Titel" });
            label214 = Place(copyright, new Wpf.Label { Content = "Autor" });
            txTitel = Place(copyright, new Wpf.TextBox { Width = 150 });
            txTitel.TextChanged += txTitel_TextChanged;
            txAutor = Place(copyright, new Wpf.TextBox { Width = 150 });
            txAutor.TextChanged += txAutor_TextChanged;

            // Sequencer
            tabSeq = new Wpf.TabItem { Header = "Sequencer" };
            tabControl.Items.Add(tabSeq);
            // Indices 2 and 3 are handled in tabControl_SelectionChanged: help and exit.
            tabControl.Items.Add(new Wpf.TabItem { Header = "Hilfe" });
            tabControl.Items.Add(new Wpf.TabItem { Header = "Ende" });
            gridSeq = new Wpf.Grid();
            tabSeq.Content = gridSeq;
            gridSeq.GotFocus += gridSeq_GotFocus;
            Wpf.Panel seq = Flow(gridSeq);
            bQTrack = Place(seq, new Wpf.Button { Content = "Track" });
            bQTrack.Click += bQTrack_Click;
            bQTakt = Place(seq, new Wpf.Button { Content = "4/4 Takt" });
            bQTakt.Click += bQTakt_Click;
            bQGrid = Place(seq, new Wpf.Button { Content = "Einfügen" });
            bQGrid.Click += bQGrid_Click;
            bQNote = Place(seq, new Wpf.Button { Content = "1/4 Note" });
            bQNote.Click += bQNote_Click;
            bQVel = Place(seq, new Wpf.Button { Content = "Vel 100" });
            bQVel.Click += bQVel_Click;
            bQVel.MouseRightButtonDown += bQVel_MouseRightButtonDown;
            bQKey = Place(seq, new Wpf.Button { Content = "Octave 3" });
            bQKey.Click += bQKey_Click;
            canvasPiano = Place(seq, new Wpf.Canvas { Width = 60, Height = 560, Background = System.Windows.Media.Brushes.White });
            canvasNoten = Place(seq, new Wpf.Canvas { Width = 1000, Height = 560, Background = System.Windows.Media.Brushes.Black });
            canvasNoten.MouseLeftButtonDown += canvasNoten_MouseLeftButtonDown;
            canvasNoten.MouseLeftButtonUp += canvasNoten_MouseLeftButtonUp;
            bQBack = Place(seq, new Wpf.Button { Content = "Zurück" });
            bQBack.Click += bQBack_Click;
            bQStop = Place(seq, new Wpf.Button { Content = "Stop" });
            bQStop.Click += bQStop_Click;
            bQStart = Place(seq, new Wpf.Button { Content = "Start" });
            bQStart.Click += bQStart_Click;
            bQSkip = Place(seq, new Wpf.Button { Content = "Vor" });
            bQSkip.Click += bQSkip_Click;
            bSeqSave = Place(seq, new Wpf.Button { Content = "MIDI speichern" });
            bSeqSave.Click += bSeqSave_Click;
            bSeqHelp = Place(seq, new Wpf.Button { Content = "Hilfe" });
            bSeqHelp.Click += bSeqHelp_Click;
            bRecord = Place(seq, new Wpf.Button { Content = "Aufnahme" });
            bRecord.Click += bRecord_Click;

            // Exports, editor windows and loop dialog, each in its group
            bExp = Place(files, new Wpf.Button { Content = "Ton WAV" });
            bExp.Click += bExp_Click;
            bExport = Place(files, new Wpf.Button { Content = "Ton Stereo" });
            bExport.Click += bExport_Click;
            bExpSpk = Place(files, new Wpf.Button { Content = "Sample Pack" });
            bExpSpk.Click += bExpSpk_Click;
            bExpSpk.MouseRightButtonDown += bExpSpk_MouseRightButtonDown;
            bEffReset = Place(effekte, new Wpf.Button { Content = "Effekte Reset" });
            bEffReset.Click += bEffReset_Click;
            bMHard1 = Place(obertone, new Wpf.Button { Content = "Hard" });
            bMHard1.PreviewMouseLeftButtonDown += bMHard1_MouseLeftButtonDown;
            bADSR = Place(adsr, new Wpf.Button { Content = "ADSR Editor" });
            bADSR.Click += (s, e) => CallADSR(Oberton);
            bMidiIn = Place(settings, new Wpf.Button { Content = "MIDI In" });
            bMidiIn.Click += (s, e) => MidiEinstellung();
            bKeyboard = Place(track, new Wpf.Button { Content = "Keyboard" });
            bKeyboard.Click += (s, e) =>
            {
                Keyboard k = new Keyboard { Trackvorgabe = Track };
                for (int i = 1; i <= 16; i++) { k.Num[i] = midi.NumNotes[i]; k.Instrument[i] = midi.SoundName[i]; }
                k.Show();
            };
            bLoop.MouseDoubleClick += bLoop_MouseDoubleClick;
            bLoop.MouseRightButtonDown += bLoop_MouseRightButtonDown;
        }
    }
}
