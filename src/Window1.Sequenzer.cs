/*
 * Draws and edits a piano-roll sequencer, sets the window's colour scheme, resets envelope, effect
 * and interval tables, and starts, stops and records playback. zeichneNoten paints the note canvas
 * from the midi object's current track, starting at Zeitposition and spanning 16 beats, and
 * zeichnePiano paints the matching 35-row keyboard. A left mouse press on the note canvas stores
 * SeqTon and SeqZeit. The release reads them back, then moves, inserts or deletes a note according
 * to InsertMode, redraws, and plays the released pitch. The handlers share the fields Track,
 * Zeitposition, RunAll, Running and KeyRecorded with the midi object's TaktStart, Oktave, InpTrack
 * and Record, and most of them stop running playback before starting new playback.
 */
namespace Synth
{
    /// <summary>
    /// Interaktionslogik für Window1.xaml
    /// </summary>
    public partial class Window1 : System.Windows.Window
    {

        /// <summary>
        /// The three if blocks test distinct values of Stil, so at most one of them runs; any other
        /// value leaves the colours unchanged. The LFO and envelope curves for the current Track
        /// are redrawn in every case, and the envelope is drawn for overtone 1.
        /// </summary>
        private void SetFarbschema()
        {
            if (Stil == 0)
            {    // Graublau
                // StartPoint (0,0) and EndPoint (0,1) are relative to the filled area, so the
                // gradient runs top to bottom: DimGray at both edges and a solid Black band from
                // 0.33 to 0.66. The five canvases share this one brush object.
                System.Windows.Media.LinearGradientBrush gradient_1 = new System.Windows.Media.LinearGradientBrush();
                gradient_1.StartPoint = new System.Windows.Point(0, 0);
                gradient_1.EndPoint = new System.Windows.Point(0, 1);
                gradient_1.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.DimGray, 0));
                gradient_1.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Black, 0.33));
                gradient_1.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Black, 0.66));
                gradient_1.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.DimGray, 1.0));
                canvasOsz.Background  = gradient_1;
                canvasADSR.Background = gradient_1;
                canvasLFO1.Background = gradient_1;
                canvasLFO2.Background = gradient_1;
                canvasLFO3.Background = gradient_1;
                // The `as` cast yields null when the resource is not a Style, and the button then
                // falls back to its default look.
                bSound.Style    = System.Windows.Application.Current.Resources["GradBlack"] as System.Windows.Style;
                bSound.BorderBrush                = System.Windows.Media.Brushes.Blue;
                bStTrack.Style  = System.Windows.Application.Current.Resources["GradBlack"] as System.Windows.Style;
                bStTrack.BorderBrush              = System.Windows.Media.Brushes.Blue;
                bStart.Style    = System.Windows.Application.Current.Resources["GradBlack"] as System.Windows.Style;
                bStart.BorderBrush                = System.Windows.Media.Brushes.Red;
                bStart.Foreground = System.Windows.Media.Brushes.Black;
                bPlay.Style     = System.Windows.Application.Current.Resources["GradBlack"] as System.Windows.Style;
                bPlay.BorderBrush                 = System.Windows.Media.Brushes.Green;
                bPlay.Foreground = System.Windows.Media.Brushes.Black;
                bLoadProject.Style = System.Windows.Application.Current.Resources["GradBlack"] as System.Windows.Style;
                bLoadProject.BorderBrush                 = System.Windows.Media.Brushes.Green;
                bRes.Style      = System.Windows.Application.Current.Resources["GradBlack"] as System.Windows.Style;
                bRes.BorderBrush                  = System.Windows.Media.Brushes.Red;

            }
            if (Stil == 1)
            {    // Blau
                // Scheme 1 gives the oscillator canvas a blue-to-dark-blue gradient and gives the
                // envelope and the three LFO canvases a yellow-green one.
                System.Windows.Media.LinearGradientBrush gradient_1 = new System.Windows.Media.LinearGradientBrush();
                gradient_1.StartPoint = new System.Windows.Point(0, 0);
                gradient_1.EndPoint = new System.Windows.Point(0, 1);
                gradient_1.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Blue, 0.0));
                gradient_1.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.DarkBlue, 1));
                canvasOsz.Background = gradient_1;

                System.Windows.Media.LinearGradientBrush gradient_0 = new System.Windows.Media.LinearGradientBrush();
                gradient_0.StartPoint = new System.Windows.Point(0, 0);
                gradient_0.EndPoint = new System.Windows.Point(0, 1);
                gradient_0.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.YellowGreen, 0.0));
                gradient_0.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Chartreuse, 1));
                canvasADSR.Background = gradient_0;
                canvasLFO1.Background = gradient_0;
                canvasLFO2.Background = gradient_0;
                canvasLFO3.Background = gradient_0;


                System.Windows.Media.LinearGradientBrush gradient_2 = new System.Windows.Media.LinearGradientBrush();
                gradient_2.StartPoint = new System.Windows.Point(0, 0);
                gradient_2.EndPoint = new System.Windows.Point(0, 1);
                gradient_2.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.BlueViolet, 0.0));
                gradient_2.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Indigo, 1));
                System.Windows.Media.LinearGradientBrush gradient_9 = new System.Windows.Media.LinearGradientBrush();
                gradient_9.StartPoint = new System.Windows.Point(0, 0);
                gradient_9.EndPoint = new System.Windows.Point(0, 1);
                gradient_9.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.SteelBlue, 0.0));
                gradient_9.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Blue, 1));
                bSound.Style = System.Windows.Application.Current.Resources["GradBlue"] as System.Windows.Style;
                bSound.BorderBrush = System.Windows.Media.Brushes.Blue;
                bStTrack.Style = System.Windows.Application.Current.Resources["GradBlue"] as System.Windows.Style;
                bStTrack.BorderBrush = System.Windows.Media.Brushes.Blue;
                bStart.Style = System.Windows.Application.Current.Resources["GradRed"] as System.Windows.Style;
                bStart.BorderBrush = System.Windows.Media.Brushes.Red;
                bStart.Foreground = System.Windows.Media.Brushes.Black;
                bPlay.Style = System.Windows.Application.Current.Resources["GradGreen"] as System.Windows.Style;
                bPlay.BorderBrush = System.Windows.Media.Brushes.Green;
                bPlay.Foreground = System.Windows.Media.Brushes.Black;
                bLoadProject.Style = System.Windows.Application.Current.Resources["GradGreen"] as System.Windows.Style;
                bLoadProject.BorderBrush = System.Windows.Media.Brushes.Green;
                bRes.Style = System.Windows.Application.Current.Resources["GradRed"] as System.Windows.Style;
                bRes.BorderBrush = System.Windows.Media.Brushes.Red;
            }
            // Synthfarben
            if (Stil == 2)
            {
                // Scheme 2 only blackens the canvas backgrounds, so the button styles and borders
                // stay as the previous scheme left them.
                canvasOsz.Background  = System.Windows.Media.Brushes.Black;
                canvasADSR.Background = System.Windows.Media.Brushes.Black;
                canvasLFO1.Background = System.Windows.Media.Brushes.Black;
                canvasLFO2.Background = System.Windows.Media.Brushes.Black;
                canvasLFO3.Background = System.Windows.Media.Brushes.Black;
            }
            LFO1.Zeichne(canvasLFO1, Track);
            LFO2.Zeichne(canvasLFO2, Track);
            LFO3.Zeichne(canvasLFO3, Track);
            Adsr.Zeichne(canvasADSR, Track,1);
        }
        //======================================= 
        private void ResetADSR()
        {
            // Defaults are first written to overtone slot 1 because the loop below copies slot 1
            // into every slot from 0 to 16. The arrays therefore need at least 17 columns per
            // track.
            Adsr.ADSRTyp[Track, 1] = 1;
            Adsr.Attack[Track, 1] = 20;
            Adsr.Hold[Track, 1] = 30;
            Adsr.Decay[Track, 1] = 600;
            Adsr.Sustain[Track, 1] = 300;
            Adsr.Release[Track, 1] = 50;
            Adsr.Level[Track, 1] = 40;
            Adsr.Master[Track] = 1;

            // The loop also rewrites slot 1 with its own values, and it sets Vol to 0 in all 17
            // slots, slot 1 included, so after a reset every overtone is silent.
            for (int i = 0; i <= 16; i++)  // Resonanzpfeiffen
            {
                Adsr.ADSRTyp[Track, i] = 1;
                Adsr.Attack[Track, i] = Adsr.Attack[Track, 1];
                Adsr.Hold[Track, i] = Adsr.Hold[Track, 1];
                Adsr.Decay[Track, i] = Adsr.Decay[Track, 1];
                Adsr.Sustain[Track, i] = Adsr.Sustain[Track, 1];
                Adsr.Release[Track, i] = Adsr.Release[Track, 1];
                Adsr.Level[Track, i] = Adsr.Level[Track, 1];
                Adsr.Vol[Track, i] = 0;
                Adsr.ResetSym(Track, i);
            }

            // After the reset, the envelope canvas and the controls are redrawn for the overtone
            // currently selected in Oberton, not for slot 1.
            Adsr.Zeichne(canvasADSR, Track,Oberton);
            SetzeEinstellungen(Oberton);
        }

        /// <summary>
        /// These four helpers only change button captions. StopAllButton and PlayAllButton reset
        /// the wave-file caption alone.
        /// </summary>
        private void StartTrackButton()
        {
            bStTrack.Content = "Stop Track";
            bSaveWave.Content = "Wavefile";
        }
        
        private void StopTrackButton()
        {
            bStTrack.Content = "Start Track";
            bSaveWave.Content = "Wavefile";
        }
        
        private void StopAllButton()
        {
            bSaveWave.Content = "Wavefile";
        }
        
        private void PlayAllButton()
        {
            bSaveWave.Content = "Wavefile";
        }
        //----------------------------------------------------------------------------------------------------------
        // Darstellungsprozeduren
        public static void zeichneAlpha(int t, int n, double Breite, double Hohe, out System.Windows.Shapes.Path path)
        {  int a;
           // Builds a curve from the table alpha[t, n, k], reading every fifth entry. The x step w
           // is one twentieth of Breite, and y is Hohe - Hohe*alpha, so an alpha of 0 lies on the
           // bottom edge and 1 on the top; with Hohe 100, an alpha of 0.25 gives y = 75.
           System.Windows.Point sp = new System.Windows.Point();
           System.Windows.Point p1 = new System.Windows.Point();
           System.Windows.Point p2 = new System.Windows.Point();
           double w = Breite / 20.0;
           System.Windows.Media.QuadraticBezierSegment Q1 = new System.Windows.Media.QuadraticBezierSegment();
           System.Windows.Media.PathSegmentCollection segments = new System.Windows.Media.PathSegmentCollection();
            // The double increment makes a = 0, 2, 4, …, 20, which gives eleven segments and reads
            // alpha indexes 0 to 105, so the third dimension must hold at least 106 entries.
            for (a = 0; a <= 20; a++, a++)
            {
                p1.X = w * a; p1.Y = Hohe - Hohe * alpha[t, n, 5 * a];
                p2.X = w * (a+1); p2.Y = Hohe - Hohe * alpha[t, n, 5 * (a+1)];
                // In this constructor p1 is the control point and p2 the end point. The curve
                // therefore passes through the start point and through the samples at odd a+1,
                // while the samples at even a only bend it. The first control point coincides with
                // the start point.
                Q1 = new System.Windows.Media.QuadraticBezierSegment(p1, p2, true);
                segments.Add(Q1);
            }
            System.Windows.Media.PathFigure fig = new System.Windows.Media.PathFigure();
            fig.Segments = segments;
            sp.X = 0;
            sp.Y = Hohe-Hohe * alpha[t, n, 0];
            fig.StartPoint = new System.Windows.Point(sp.X, sp.Y);

            System.Windows.Media.PathFigureCollection figures = new System.Windows.Media.PathFigureCollection();
            figures.Add(fig);

            System.Windows.Media.PathGeometry pathgeo = new System.Windows.Media.PathGeometry();
            pathgeo.Figures = figures;

            path = new System.Windows.Shapes.Path();
            path.Data = pathgeo;  
            // The method is static, so it reads the shared Stil field. The dark blue stroke is
            // chosen only for scheme 1.
            if( Stil == 1)
              path.Stroke = System.Windows.Media.Brushes.DarkBlue;
            else
              path.Stroke = System.Windows.Media.Brushes.RoyalBlue;
            path.StrokeThickness = 2;
          }
        //----------------------------------------------------------
        private void ResetEff()
        {
            // ResetEffecte runs first so that the four alpha settings that follow are not
            // overwritten by the general reset.
            ResetEffecte(Track);
            SetAlphaLevel(Track, 5, 0.2);
            SetAlpha(Track, 6);
            SetAlphaLevel(Track, 7, 1);
            SetAlpha(Track, 8);
        }

        private void bEffReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetEff();
        }
        //Grundreinstellungen
        private void sliderFilterMod_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is scaled down by 100, so a slider at 50 stores 0.5 for the current
            // track. The oscillator and envelope displays are then refreshed to show the change.
            Chor[Track] = sliderFilterMod.Value / 100.0;
            UpdateOsz();
            Adsr.Zeichne(canvasADSR, Track, Oberton);
        }

        //--------------------------------------------------------------------------------------
        //Mheltime

        public void zeichneNoten()
        {
            // The whole drawing sits in a try block with an empty catch, so any exception leaves
            // the canvas as far as it had been drawn when the exception occurred.
            System.Windows.Controls.Canvas can = canvasNoten;
            try
            {
                // Hohe and Breite are fields rather than locals. zeichnePiano overwrites them with
                // the keyboard canvas size, so their value depends on which method ran last.
                Hohe = can.ActualHeight;
                Breite = can.ActualWidth;
                can.ClipToBounds = true;
                int i;
                System.Windows.Shapes.Line[] linien = new System.Windows.Shapes.Line[35];
                System.Windows.Shapes.Line[] beats = new System.Windows.Shapes.Line[6];
                System.Windows.Shapes.Line[] sechzehntel = new System.Windows.Shapes.Line[65];
                System.Windows.Shapes.Line[] noten = new System.Windows.Shapes.Line[2000];
                for (i = 0; i < 35; i++)
                {
                    linien[i] = new System.Windows.Shapes.Line();
                    linien[i].Stroke = System.Windows.Media.Brushes.White;
                    linien[i].StrokeThickness = 1;
                    linien[i].X1 = 0;
                    linien[i].X2 = Breite;
                    linien[i].Y1 = i * Hohe / 35;
                    linien[i].Y2 = i * Hohe / 35;
                }
                // In 3/4 time a bar is 12 sixteenths, so the bar lines fall at 0, 12, 24, 36, 48
                // and 60 of the 64 sixteenth columns. In 4/4 they fall every quarter width, and
                // the sixth line at 1.25 × Breite is cut off by ClipToBounds.
                if (midi.TaktNom == 3)
                {
                    for (i = 0; i <= 5; i++)
                    {
                        beats[i] = new System.Windows.Shapes.Line();
                        beats[i].Stroke = System.Windows.Media.Brushes.White;
                        beats[i].StrokeThickness = 6;
                        beats[i].X1 = i * Breite * 12 / 64;
                        beats[i].X2 = i * Breite * 12 / 64;
                        beats[i].Y1 = 0;
                        beats[i].Y2 = Hohe;
                    }
                }
                else
                {
                    for (i = 0; i <= 5; i++)
                    {
                        beats[i] = new System.Windows.Shapes.Line();
                        beats[i].Stroke = System.Windows.Media.Brushes.DarkRed;
                        beats[i].StrokeThickness = 6;
                        beats[i].X1 = i * Breite / 4;
                        beats[i].X2 = i * Breite / 4;
                        beats[i].Y1 = 0;
                        beats[i].Y2 = Hohe;
                    }
                }
                // 65 lines (0 to 64) cover both edges of the 64 sixteenth columns. The loop below
                // thickens indexes 0, 4, …, 60 as beat lines, and index 64 stays thin.
                for (i = 0; i < 65; i++)
                {
                    sechzehntel[i] = new System.Windows.Shapes.Line();
                    sechzehntel[i].Stroke = System.Windows.Media.Brushes.Silver;
                    sechzehntel[i].StrokeThickness = 1;
                    sechzehntel[i].X1 = i * Breite / 64;
                    sechzehntel[i].X2 = i * Breite / 64;
                    sechzehntel[i].Y1 = 0;
                    sechzehntel[i].Y2 = Hohe;
                }
                for (i = 0; i < 16; i++)
                {    //Viervierteltakt stärker betonen
                    sechzehntel[4 * i].Stroke = System.Windows.Media.Brushes.White;
                    sechzehntel[4 * i].StrokeThickness = 2;
                }
                can.Background = System.Windows.Media.Brushes.Black;
                // The canvas is cleared before anything is added. The notes go in first and the
                // grid lines after them, so the grid is painted over the note bars.
                can.Children.Clear();
                //Noten sind Klänge, deren Start im betrachteten Zeitintervall beginnt
                midi.Track = Track;
                midi.SucheErsteNote();
                double ausgabeT = midi.Taktlange * midi.TaktStart;
                // ton1 is the pitch of the bottom row: with Oktave 2 it is 54, and the 35 rows
                // then reach up to pitch 88.
                int ton1 = 30 + 12 * midi.Oktave;
                double y0 = Hohe / 70;
                // msd is milliseconds per beat; at tempo 120 it is 500 ms, so the visible window
                // of 16 beats lasts 8000 ms.
                double msd = 60000.0 / midi.Tempo;
                double dauerT;
                int j = 0;
                int dicke = (int)(Hohe / 60);
                // The bound ni is inclusive. Only events with status 144, the MIDI note-on status
                // on the first channel, are drawn.
                for (i = 0; i <= midi.ni[Track]; i++)
                {
                    if (midi.Event[Track, i] == 144)
                    {   // nicht zu große Töne:
                        // Start and Dauer are kept in beats and converted here to milliseconds.
                        // Notes that begin before Zeitposition are skipped.
                        ausgabeT = msd * midi.Start[Track, i];
                        if (ausgabeT < Zeitposition) continue;
                        dauerT = msd * midi.Dauer[Track, i];
                        // This break gives the right set of notes only if events are ordered by
                        // start. Drawing stops at the first note starting 16 beats or more after
                        // Zeitposition, or after 64 notes. j is raised before use, so noten[0]
                        // stays empty and noten[64] is the last one filled.
                        if ((ausgabeT >= Zeitposition + msd * 16) || (j >= 64)) break;
                        j++;
                        noten[j] = new System.Windows.Shapes.Line();
                        noten[j].Stroke = System.Windows.Media.Brushes.Chartreuse;
                        noten[j].StrokeThickness = dicke;
                        // x is the number of beats after Zeitposition times one sixteenth of the
                        // width. At msd 500, a note starting 1000 ms after Zeitposition is 2 beats
                        // in, so X1 = Breite/8.
                        noten[j].X1 = (ausgabeT - Zeitposition) / msd * Breite / 16;
                        noten[j].X2 = (ausgabeT + dauerT - Zeitposition) / msd * Breite / 16;
                        // This lowers midi.Oktave itself, not a local copy, so one low note
                        // changes the octave used by the mouse handlers and by the next redraw;
                        // bQKey's label follows below, and there is no lower limit.
                        while (midi.Ton[Track, i] < ton1)
                        {
                            midi.Oktave--;
                            ton1 = 30 + 12 * midi.Oktave;
                        }
                        // Each pitch step is one row of Hohe/35, and y0 shifts the bar by half a
                        // row. With Hohe 350, ton1 54 and pitch 60, Y = 350 - 60 + 5 = 295.
                        // Pitches more than 35 above ton1 get negative y and are clipped.
                        noten[j].Y1 = Hohe - ((midi.Ton[Track, i] - ton1) * Hohe / 35) + y0;
                        noten[j].Y2 = noten[j].Y1;
                        can.Children.Add(noten[j]);
                    }
                }
                bQKey.Content = "Octave " + midi.Oktave;
                for (i = 0; i < 35; i++)
                    can.Children.Add(linien[i]);
                // Both branches add the same six beat lines; only their positions and colour were
                // set differently above.
                if (midi.TaktNom == 3)
                {
                    for (i = 0; i <= 5; i++)
                        can.Children.Add(beats[i]);
                }
                else
                {
                    for (i = 0; i <= 5; i++)
                        can.Children.Add(beats[i]);
                }
                for (i = 0; i < 65; i++)
                    can.Children.Add(sechzehntel[i]);
                can.UpdateLayout();
            }
            catch { }
        }
        //-----------------------------------------------------------------------------------------------------------
        // Klaviaturzeichnen
        private void zeichnePiano()
        {

            // Draws the keyboard strip beside the note canvas, using the same 35 equal rows so
            // that each key lines up with a note row.
            System.Windows.Controls.Canvas can = canvasPiano;
            Hohe = can.ActualHeight;
            Breite = can.ActualWidth;
            can.ClipToBounds = true;
            int i;
            System.Windows.Shapes.Line[] weiss = new System.Windows.Shapes.Line[35];
            System.Windows.Shapes.Line[] taste = new System.Windows.Shapes.Line[35];
            // An entry of 1 marks a row drawn as a black key. Only the first 35 entries are read.
            int[] schwarz = new int[] {0,0,1,0,1,0,0,1,0,1,0,1,0,0,
                                                    1,0,1,0,0,1,0,1,0,1,0,0,
                                                    1,0,1,0,0,1,0,1,0,1,0,0,
                                                    1,0,1,0,0,1,0,1,0,1,0,0,
                                                    1,0,1,0,0,1,0,1,0,1,0,0};         //angezeigt werden 35 Zeilen
            // Each key is a line as thick as one row (dy), centred half a row below the row's top
            // edge, so it fills the whole row.
            double dy = Hohe / 35;
            double zy = dy / 2;
            for (i = 0; i < 35; i++)
            {
                weiss[i] = new System.Windows.Shapes.Line();
                weiss[i].Stroke = System.Windows.Media.Brushes.Black;
                weiss[i].StrokeThickness = 3;
                weiss[i].X1 = 0;
                weiss[i].X2 = Breite;
                weiss[i].Y1 = i * Hohe / 35;
                weiss[i].Y2 = i * Hohe / 35;
            }
            for (i = 0; i < 35; i++)
            {
                taste[i] = new System.Windows.Shapes.Line();
                if (schwarz[i] == 1)
                    taste[i].Stroke = System.Windows.Media.Brushes.Black;
                else
                    taste[i].Stroke = System.Windows.Media.Brushes.White;
                taste[i].StrokeThickness = dy;
                taste[i].X1 = 0;
                taste[i].X2 = Breite;
                taste[i].Y1 = i * Hohe / 35 + zy;
                taste[i].Y2 = i * Hohe / 35 + zy;
            }
            can.Background = System.Windows.Media.Brushes.White;
            can.Children.Clear();
            // Each black separator line is added just before its key bar, and that key bar then
            // covers the lower half of the separator.
            for (i = 0; i < 35; i++)
            {
                can.Children.Add(weiss[i]);
                can.Children.Add(taste[i]);
            }
            can.UpdateLayout();
        }
        //--------------------------------------------------------------------------------------
        //Proceduren Melventime
        private void InitSeq()
        {
            // Shows the track number, then redraws the note canvas and the keyboard.
            bQTrack.Content = "Track " + Track;
            zeichneNoten();
            zeichnePiano();
        }
        private void gridSeq_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Merck[Track, 9] is a per-track flag. A value of 0 triggers the initial drawing and
            // is then set to 1 so that later focus events skip it; a value of 2 is turned into 0,
            // which forces a redraw on this focus.
            if (Merck[Track, 9] == 2) Merck[Track, 9] = 0;
            if (Merck[Track, 9] == 0)
            {
                Merck[Track, 9] = 1;
                InitSeq();
            }
        }

        //Melodie
        private void bQTrack_Click(object sender, System.Windows.RoutedEventArgs e)
        {   
            // `Track` here names the dialog type, not the Track field. Tracks 1 to 16 are filled
            // with their note counts and instrument names before the modal ShowDialog call returns
            // the chosen track in edlg.t.
            Track edlg = new Track();
            edlg.Visibility = System.Windows.Visibility.Visible;
            edlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            //Afühlen Tonspuren
            for (int i = 1; i <= 16; i++)
            {
                edlg.Num[i] = midi.NumNotes[i];
                edlg.Instrument[i] = midi.GetInstrument(midi.TrackSound[i]);
            }
            edlg.ShowDialog();
            // The chosen track becomes both the edited track and Trackwahl before NeuerTrack loads
            // it and the note canvas is redrawn.
            Track = edlg.t;
            Trackwahl = Track;
            bQTrack.Content = "Track " + Track;
            NeuerTrack(Track);
            zeichneNoten();
        }

        private void bQBack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps back four bars and clamps at bar 0: TaktStart 6 becomes 2, and 4 or 3 becomes
            // 0. Zeitposition is then the bar start in milliseconds.
            if (midi.TaktStart > 4) midi.TaktStart = midi.TaktStart - 4;
            else midi.TaktStart = 0;
            Zeitposition = midi.TaktStart * midi.Taktlange;
            zeichneNoten();
        }

        private void bQSkip_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps forward four bars. There is no upper limit.
            midi.TaktStart = midi.TaktStart + 4;
            Zeitposition = midi.TaktStart * midi.Taktlange;
            zeichneNoten();
        }

        private void bQTakt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toggles between 3/4 and 4/4 time. Any value other than 4 becomes 4, and zeichneNoten
            // then places its bar lines to match.
            if (midi.TaktNom == 4)
            {
                midi.TaktNom = 3;
                bQTakt.Content = "3/4 Takt";
                zeichneNoten();
            }
            else
            {
                midi.TaktNom = 4;
                bQTakt.Content = "4/4 Takt";
                zeichneNoten();
            }
        }

        private void bQNote_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cycles the insert length 1 → 2 → 4 → 0 → 1, in beats. Zero means the length is taken
            // from the mouse drag. Any other value is left unchanged.
            if (midi.Notenlange == 1)
            {
                midi.Notenlange = 2;
                bQNote.Content = "1/2 Note";
            }
            else
                if (midi.Notenlange == 2)
            {
                midi.Notenlange = 4;
                bQNote.Content = "1/1 Note";
            }
            else
                    if (midi.Notenlange == 4)
            {
                midi.Notenlange = 0;
                bQNote.Content = "Note";
            }
            else
                        if (midi.Notenlange == 0)
            {
                midi.Notenlange = 1;
                bQNote.Content = "1/4 Note";
            }
        }

        private void bQVel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Adds 20 while the velocity is at most 100, so starting from 20 it runs 20, 40, …,
            // 120 and then wraps back to 20.
            if (midi.Velocity <= 100) midi.Velocity += 20;
            else midi.Velocity = 20;
            bQVel.Content = "Vel " + midi.Velocity;
        }
        private void bQVel_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lowers the velocity by 20 only while it is above 20. Values that are not multiples
            // of 20, such as 30, can still drop below 20.
            if (midi.Velocity > 20)
                midi.Velocity = midi.Velocity - 20;
            bQVel.Content = "Vel " + midi.Velocity;
        }
        private void bQKey_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cycles the displayed octave through 1 to 5. zeichneNoten can lower it below 1, and
            // the next click then just adds 1.
            if (midi.Oktave < 5)
                midi.Oktave += 1;
            else
                midi.Oktave = 1;
            bQKey.Content = "Octave " + midi.Oktave;
            zeichneNoten();
        }

        private void bQStart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stops ensemble playback first, so that only the single-track synth runs afterwards.
            if (RunAll == 1)
                StopMelody();
            StartSynth();
        }

        private void bRecord_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            while ((midi.Frei[Track] != 1) && (Track < 16)) Track++;
            // If no track up to 16 is free, track 0 takes the recording, as for bPlay's right click.
            if (midi.Frei[Track] != 1) Track = 0;
            // The search starts at the current Track, so a current track that is already free is
            // kept. The chosen track becomes the MIDI input track and is emptied before input
            // restarts.
            midi.InpTrack = Track;
            Trackwahl = Track;
            midi.EventNummer[midi.InpTrack] = 1;
            midi.ResetMidiTrackContent(Track);
            midi.Record = 1;

            midi.EventNummer[midi.InpTrack] = 0;
            midi.MidiInRestart();
            midi.MidiInStarte = 2;
            // KeyRecorded 2 tells bStart_Click to recompute the recorded track's note starts and
            // lengths when recording stops.
            KeyRecorded = 2;
            zeichneNoten();
        }

        private void bQStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (RunAll == 1)
                StopMelody();
            // Clearing InpTrack makes the next right click on bPlay look for a fresh free track
            // instead of reusing this one.
            midi.InpTrack = 0;
            StopSynth();
        }
        private void canvasNoten_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Taktlange is the length of one 4-beat bar in milliseconds from the window's Tempo;
            // tempo 120 gives 2000 ms.
            midi.Taktlange = 4 * 60000.0 / Tempo;
            System.Windows.Point pos=e.GetPosition(canvasNoten);
            double H =canvasNoten.ActualHeight;
            double Br = canvasNoten.ActualWidth;
            // The top edge maps to pitch 66 + 12*Oktave and the bottom to 31 + 12*Oktave. The x
            // position maps the canvas width to four bars after TaktStart: with Taktlange 2000 and
            // TaktStart 2, the middle gives 4000 + 4000 = 8000 ms.
            SeqTon = (int)(66 + 12 * midi.Oktave - 35 * pos.Y / H);
            SeqZeit = midi.TaktStart * midi.Taktlange + midi.Taktlange * 4 * (pos.X / Br);
        }

        private void canvasNoten_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point pos = e.GetPosition(canvasNoten);
            double H = canvasNoten.ActualHeight;
            double Br = canvasNoten.ActualWidth;
            double SeqZeit2 = midi.TaktStart * midi.Taktlange + midi.Taktlange * 4 * (pos.X / Br);
            // The length is the drag distance in milliseconds between press and release. A fixed
            // Notenlange of 1, 2 or 4 beats replaces it; at tempo 120, a value of 2 gives 1000 ms.
            double TonDauer = SeqZeit2 - SeqZeit;
            switch (midi.Notenlange)
            {
                case 1: TonDauer = 1 * 60000 / Tempo; break;
                case 2: TonDauer = 2 * 60000 / Tempo; break;
                case 4: TonDauer = 4 * 60000 / Tempo; break;
                case 0: break;
            }
            int Tonh = (int)(66 + 12 * midi.Oktave - 35 * pos.Y / H);
            // A leftward drag would give a negative length, so it becomes a quarter bar. A click
            // without any drag keeps a length of 0.
            if (TonDauer < 0) TonDauer = midi.Taktlange / 4;
            midi.Track = Track;
            // Mode 0 moves the note found at the pressed pitch and time to the released pitch,
            // mode 1 inserts a note at the pressed position, and mode 2 deletes a note.
            if (InsertMode == 0) midi.SuchEvent(SeqTon, SeqZeit, Tonh);
            if (InsertMode == 1) midi.InsertTon(Track, SeqTon, SeqZeit, TonDauer);
            if (InsertMode == 2) midi.DelNote(SeqTon, SeqZeit, Tonh);
            zeichneNoten();
            // The preview uses the pitch under the release point, the static TonDauer field and a
            // fixed velocity of 100/127, and it builds the sound before Polyphon plays it.
            Freq[1] = Note[Tonh];
            Window1.TonDauer = TonDauer;
            Velocity = 100.0 / 127.0;
            makeKlang(Track, Freq[1], TonDauer, 1);
            Polyphon(Track, SamplesSecond);
        }

        private void bQGrid_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cycles the mouse mode 0 → 1 → 2 → 0, which the release handler uses to choose
            // between moving, inserting and deleting a note.
            if (InsertMode == 0)
            {
                InsertMode = 1;
                bQGrid.Content = "Einfügen";
            }
            else
                if (InsertMode == 1)
            {
                InsertMode = 2;
                bQGrid.Content = "Löschen";
            }
            else
                    if (InsertMode == 2)
            {
                InsertMode = 0;
                bQGrid.Content = "Verschieben";
            }
        }

        //----------------------------------------------------------------------------------
        private void ResetRelativ(int t)
        {
            // Entries 1 to 8 hold the integers 1 to 8, entry 0 holds 1, and entries 9 to 16 hold
            // fractions. Each fraction has a double operand, so none is truncated by integer
            // division (5/4 alone would give 1).
            for (int i = 1; i <= 8; i++)
                Relativ[t, i] = i;
            Relativ[t, 0] = 1.0;
            Relativ[t, 9] = 6.0 / 5.0;
            Relativ[t, 10] = 4.0 / 3.0;
            Relativ[t, 11] = 5 / 4.0;
            Relativ[t, 12] = 3 / 2.0;
            Relativ[t, 13] = 8 / 5.0;
            Relativ[t, 14] = 5 / 3.0;
            Relativ[t, 15] = 1 / 2.0;
            Relativ[t, 16] = 1 / 4.0;
        }

        public static int TestMidi()
        {
            int i;
            // The return value of TesteTracks is ignored here. The event counts of tracks Von to
            // Bis are summed, and a total of 0 shows a Windows Forms message box and returns 0.
            int a = 0; TesteTracks();
            for (i = Von; i <= Bis; i++)
                a = a + midi.ni[i];
            if (a == 0) { System.Windows.Forms.MessageBox.Show("Es ist noch kein Midi geladen worden.", "Was soll ich abspielen?"); return 0; }
            return 1;
        }

        private void bPlay_Click_3(object sender, System.Windows.RoutedEventArgs e)
        {
            StartMelody();
        }
        //--------------------------------------------------------------------------------------
        private void StartMelody()
        {
            // Does nothing while an ensemble is already running or when TesteTracks reports no
            // tracks.
            if (RunAll == 1) return;
            if (TesteTracks() == 0) return;
            // Note starts and lengths are recomputed only for free tracks that hold notes, before
            // any playback starts.
            for (int i = 1; i <= 16; i++)
                if ((midi.Frei[i]==1)&&(midi.NumNotes[i]>0) )
                midi.BestimmeStartDauerNeu(i);
            // Recording is switched off and any running melody and synth are stopped before RunAll
            // is set. Otherwise PlayEnsemble would start while the old playback was still active.
            KeyRecorded = 0;
            midi.Record = 0;
            StopMelody();
            StopSynth();
            // The title window is shown only when TitelDisplay is 1, and it gets the user and song
            // names.
            if (TitelDisplay == 1)
            {
                TitelDlg = new EndeDlg();
                TitelDlg.Autor = User;
                TitelDlg.Song = Song;
                TitelDlg.Show();
            }
            RunAll = 1;
            bPlay.Content = "Play";
            bPlay.UpdateLayout(); // Wiederherstellung nach RecKey
            // The key event counter starts again at zero for this run.
            TastenEventNummer = 0;
            PlayEnsemble();
        }


        private void bPlay_MouseRightButtonDown_2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Starts playback while recording live input; it is ignored while an ensemble is
            // already running. The 20 ms key timer is shorter than the 50 ms that bStart_Click
            // restores after recording with bRecord.
            if (RunAll == 1) return;
            bPlay.Content = "R E C";
            bPlay.UpdateLayout();
            StopMelody();
            StopSynth(); 
            KeyRecorded = 1;
            KeyTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 20);
            TesteTracks();
            // With no input track yet, the first free track after Bis gets the preset P000.set
            // from Program Files\QuasaNo\Keyboard\Presets and the sound name "Keyboard". If no such
            // track is free, InpTrack stays 0 and recording uses track 0.
            if (midi.InpTrack == 0)
            {
                for (int i = Bis + 1; i <= 16; i++)
                    if (midi.Frei[i] == 1)
                    { 
                        midi.InpTrack = i;
                        string laden = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\QuasaNo\\Keyboard\\Presets\\P000.set";
                        Track = midi.InpTrack;
                        LoadSetting(laden);
                        midi.SoundName[Track] = Soundname[Track] = "Keyboard";
                        makePiano();
                        break;
                    }
            }
            // If InpTrack was already set by an earlier recording, that same track is reused and
            // its content is wiped below.
            Track = midi.InpTrack;
            bTrack.Content = "REC " + midi.InpTrack;
            bTrack.UpdateLayout();
            midi.ResetMidiTrackContent(midi.InpTrack);
            midi.EventNummer[midi.InpTrack] = 0;
            midi.MidiInRestart();
            midi.MidiInStarte = 2;
            // The sound name is forced to "Keyboard" even for a reused track whose preset was not
            // reloaded.
            Soundname[Track] = "Keyboard";
            midi.SoundName[Track] = Soundname[Track];
            // RunAll and Record are both set before PlayEnsemble, so the ensemble starts with
            // recording already enabled.
            RunAll = 1; midi.Record = 1;
            PlayEnsemble();
        }

        private void bPlay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each of these bPlay handlers only copies the current track into Trackwahl.
            Trackwahl = Track;
        }

        private void bPlay_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Trackwahl = Track;
        }

        private void bPlay_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Trackwahl = Track;
        }

        private void bPlay_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Trackwahl = Track;
        }

        private void bPlay_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Trackwahl = Track;
        }

        private void bStTrack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Works as a toggle for the single-track synth. Ensemble playback is stopped first;
            // then the synth starts, after recomputing the track's timing if the track is free, or
            // stops if it was already running.
            if (RunAll == 1)
                StopMelody();
            if (Running == 0)
            {   
                if (midi.Frei[Track] == 1)
                    midi.BestimmeStartDauerNeu(Track);
                StartSynth();
            }
            else StopSynth();
        }
        //Einstellungen
        private void bRes_Click(object sender, System.Windows.RoutedEventArgs e)
        {   
            // Resets the track, the sustain setting and the three LFOs. Oberton is set to 0 before
            // it is used as an index, so slot 0 receives the volume, symmetry and aftertouch
            // defaults.
            ResetTrack(Track);
            Adsr.SetDauerton(Track, 0);
            LFO1.Reset(Track);
            LFO2.Reset(Track);
            LFO3.Reset(Track);
            Vol[Track, 1] = 1;
            Oberton = 0;
            Wellenform[Track, 0] = 0;
            Vol[Track, Oberton] = 1;
            Adsr.SetSym(Track, Oberton);
            Adsr.After[Track, Oberton] = 0;
            Info = "Grundeinstellung";
            // Refreshes all controls for slot 0 after the reset.
            SetzeEinstellungen(Oberton);
        }
        //-----------------------------------------------------------------
        //Komponisten
        //------------------------------------
        private void bStart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only a recording started with bRecord sets KeyRecorded 2. In that case the input
            // track's timing is finalised and the key timer goes back to 50 ms.
            if (KeyRecorded == 2)
            {
                if (midi.Frei[midi.InpTrack] == 1)
                    midi.BestimmeStartDauerNeu(midi.InpTrack);  
                KeyTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 50);
            }
            midi.Record = 0;
            bPlay.Content = "Play";
            bPlay.UpdateLayout();
            StopMelody();
            // Exceptions from stopping the timer and the media player are swallowed, so the
            // remaining stop steps still run.
            try { PlayTimer.Stop(); }
            catch { }
            StopSynth();
            
            try
            {
                myPlayer.Stop();
            }
            catch { }
            
        }
        public static void StoppAll()
        {
            // Static stop that clears RunAll and Running but does not call StopSynth.
            StopMelody();
            RunAll = 0;
            Running = 0;
        }

        private void button2_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        private void bRPlayAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes straight to PlayAll.
            PlayAll();
        }
        private void txAutor_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Autor = Copyright = txAutor.Text;
        }
    }
}
