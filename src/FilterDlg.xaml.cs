/*
 * Lets the user edit one track's prefilter settings and see their effect on the sound. Sliders and
 * radio buttons write straight into the shared static arrays on Window1 at track index t. A curve
 * drawn with the mouse is stored as 22 values in Window1.Alpha[t,16,·]. After most changes,
 * UpdateScreen renders a sound through Window1.makeKlang, copies it into Window1.Wave for a
 * short-time Fourier analysis, and then ZeichneFilter redraws the canvas. While the mouse is
 * dragged only the canvas is redrawn, so the waveform and spectrum keep showing the last rendered
 * sound until the next click or control change.
 */
namespace Synth
{
    /// <summary>
    /// Interaktionslogik für FilterDlg.xaml
    /// </summary>
    public partial class FilterDlg 
    {
        // Zeiger für die Kurvenbearbeitung mit geclickten Kurven
        int AlterIndex;
        /// <summary>
        /// Track index used for every Window1 array access in this dialog; it is read at
        /// construction and again in Window_Loaded, and later changes to Window1.Track do not reach
        /// it.
        /// </summary>
        int t=Window1.Track;
        /// <summary>
        /// The canvas background depends on Window1.Stil: style 0 gets a dim-gray to black band
        /// with a thin dim-gray edge at the bottom, and any other style gets a yellow to gold fade.
        /// Both brushes run top to bottom because their end points are (0,0) and (0,1).
        /// </summary>
        public FilterDlg()
        {
            InitializeComponent();
            if (Window1.Stil == 0)
            {
                System.Windows.Media.LinearGradientBrush brush = new System.Windows.Media.LinearGradientBrush();
                brush.StartPoint = new System.Windows.Point(0, 0);
                brush.EndPoint = new System.Windows.Point(0, 1); //ohne das brauch man im fileevent die colorstops nicht weiter verändern
                brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.DimGray, 0.0));
                brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Black, 0.90));
                brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Black, 0.98));
                brush.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.DimGray, 1.0));
                this.canvasFilter.Background = brush;
            }
            else
            {
                System.Windows.Media.LinearGradientBrush brush2 = new System.Windows.Media.LinearGradientBrush();
                brush2.StartPoint = new System.Windows.Point(0, 0);
                brush2.EndPoint = new System.Windows.Point(0, 1); //ohne das brauch man im fileevent die colorstops nicht weiter verändern
                brush2.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Yellow, 0.0));
                brush2.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Gold, 1.0));
                this.canvasFilter.Background = brush2;
            }
        }       

        /// <summary>
        /// Redraws on every move, but MouseAlpha only edits while the left button is held; the
        /// sound is not re-rendered here.
        /// </summary>
        private void canvasExciter_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseAlpha(canvasFilter, sender, e);
            ZeichneFilter();
        }

        /// <summary>
        /// A click edits the point and then re-renders the sound and spectrum, which a move does
        /// not do.
        /// </summary>
        private void canvasExciter_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MouseAlpha(canvasFilter, sender, e);
            UpdateScreen();
        }

        /// <summary>
        /// Maps the mouse to one of 21 curve points and sets its height, then fills the points
        /// between the last edited index and this one with a straight line.
        /// </summary>
        public void MouseAlpha(System.Windows.Controls.Canvas canvas, object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point mausPosition = e.GetPosition(canvas);
            double scrw = canvas.ActualWidth;
            double scrh = canvas.ActualHeight;
            double s = 0;
            int index; // x Punkt im Array=Index für den Tiefpaßpunkt
            // r is half the grid spacing, so adding it before truncation rounds to the nearest
            // point. With width 400, r is 10: x=105 gives 20*115/400=5.75, which becomes 5, and
            // x=115 gives 6.25, which becomes 6.
            int r = (int)(scrw / 40);
            index = (int)(20 * (mausPosition.X + r) / scrw);
            double diff = 0;
            if ((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
          && ((index >= 0) && (index <= 20)))
            {
                // Height is a fraction from the bottom, clamped to 0..1, so the top edge means 1.
                s = (scrh - mausPosition.Y) / scrh;
                if (s > 1) { s = 1; }
                if (s < 0) { s = 0; }
                Window1.Alpha[t,16, index] = s;
                // zeichneAlpha reads index i+1 up to 21, so the last point is mirrored into slot
                // 21.
                if (index == 20)
                { Window1.Alpha[t,16, index + 1] = s; }

                // Kurvenstückung
                if (AlterIndex < 0) { AlterIndex = 0; }
                int i;
                // Linear fill from the previous point. With AlterIndex 2 holding 0.2, index 5 and
                // s=0.8, diff is 0.2, so points 3, 4 and 5 become 0.4, 0.6 and 0.8. At
                // i=AlterIndex the value is rewritten unchanged, so reading Alpha[AlterIndex]
                // inside the loop stays stable.
                if (AlterIndex < index)
                {
                    diff = (s - Window1.Alpha[t,16, AlterIndex]) / (index - AlterIndex);
                    for (i = AlterIndex; i <= index; i++)
                    { Window1.Alpha[t,16, i] = Window1.Alpha[t,16, AlterIndex] + diff * (i - AlterIndex); }
                }
                // Same fill walking downward; diff and (i-AlterIndex) are both negative-signed
                // relative to the start, so the line still runs from the old point to s.
                if (AlterIndex > index)
                {
                    diff = (s - Window1.Alpha[t,16, AlterIndex]) / (index - AlterIndex);
                    for (i = AlterIndex; i >= index; i--)
                    { Window1.Alpha[t,16, i] = Window1.Alpha[t,16, AlterIndex] + diff * (i - AlterIndex); }
                }

                // AlterIndex is only updated here and never cleared on release, so a new click
                // links by a line to the last point edited in any earlier drag.
                AlterIndex = index;
                // Passes the edited plane 16 of this track to Window1.CalAlpha after each edit and
                // before any redraw.
                Window1.CalAlpha(t, 16);
            }

        }

        /// <summary>
        /// A right click restores the curve through Reset and re-renders.
        /// </summary>
        private void canvasExciter_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        { Reset(); UpdateScreen(); }

        private void Reset()
        {
            // Asks Window1 to set plane 16 of this track to level 1.
            Window1.SetAlphaLevel(t, 16, 1);
        }


        /// <summary>
        /// Builds all three shapes first and only then replaces the canvas children. If an
        /// exception is thrown before Clear, the canvas keeps its previous content, because the
        /// exception is swallowed.
        /// </summary>
        private void ZeichneFilter()
        {
            System.Windows.Controls.Canvas canvas = canvasFilter;
            try
            {
                double scrh = canvas.ActualHeight;
                double scrw = canvas.ActualWidth;
                canvas.ClipToBounds = true;
                System.Windows.Shapes.Path pEnv = new System.Windows.Shapes.Path();
                zeichneAlpha(scrw, scrh, out pEnv);
                double mitte = scrh * 0.5;
                System.Windows.Shapes.Polyline linFilter = new System.Windows.Shapes.Polyline();
                // The waveform is red in style 1 and silver in any other style.
                if (Window1.Stil == 1)
                {
                    zeichneLinie(scrw, scrh, mitte, Window1.mono, 1, out linFilter);
                }
                else
                {
                    zeichneLinie(scrw, scrh, mitte, Window1.mono, 7, out linFilter);
                }

                // The spectrum is drawn upward from a baseline just above the bottom edge.
                mitte = 0.99 * scrh;
                System.Windows.Shapes.Polyline linSpektrum = new System.Windows.Shapes.Polyline();
              
                    zeichneSpectrum(scrw, scrh, mitte, out linSpektrum);
               

                // Children are added in drawing order, so the spectrum covers the waveform and the
                // waveform covers the curve.
                canvas.Children.Clear();
                canvas.Children.Add(pEnv);
                canvas.Children.Add(linFilter);
                canvas.Children.Add(linSpektrum);
                canvas.UpdateLayout();
            }
            catch { }
        }







        //die Hüllkurve zeichnen
        private void zeichneAlpha(double Breite, double Hohe, out System.Windows.Shapes.Path path)
        {
            int i;
            System.Windows.Point pStrecke;
            pStrecke = new System.Windows.Point();
            // There are 20 intervals across the width for point indices 0..20.
            double skal = Breite / 20;
            System.Windows.Media.QuadraticBezierSegment bezier = new System.Windows.Media.QuadraticBezierSegment();
            System.Windows.Media.PathSegmentCollection LinesList1 = new System.Windows.Media.PathSegmentCollection();
            // Eleven quadratic segments: each even index is a control point and the following odd
            // index is the end point. The curve therefore passes through odd-indexed values and is
            // only pulled toward even ones, and the last segment ends at x=21*skal, past the
            // width, where ClipToBounds cuts it off.
            for (i = 0; i <= 20; i += 2)
            {
                bezier = new System.Windows.Media.QuadraticBezierSegment(new System.Windows.Point(skal * i, Hohe - Hohe * Window1.Alpha[t,16, i]), 
                    new System.Windows.Point(skal * (i + 1), Hohe - Hohe * Window1.Alpha[t,16, i + 1]),true);
                LinesList1.Add(bezier);
            }
            System.Windows.Media.PathFigure myPathFigure = new System.Windows.Media.PathFigure();
            myPathFigure.Segments = LinesList1;

            pStrecke.X = 0;
            // The figure starts at the left edge at the height of point 0; a value of 1 maps to
            // y=0, the top.
            pStrecke.Y = Hohe - Hohe * Window1.Alpha[t,16,0];
                myPathFigure.StartPoint = new System.Windows.Point(pStrecke.X, pStrecke.Y);
            System.Windows.Media.PathFigureCollection PathFigures1 = new System.Windows.Media.PathFigureCollection();
            PathFigures1.Add(myPathFigure);
            System.Windows.Media.PathGeometry path1 = new System.Windows.Media.PathGeometry();
            path1.Figures = PathFigures1;
            path = new System.Windows.Shapes.Path();
            path.Data = path1;
            path.Stroke = System.Windows.Media.Brushes.Blue;
            path.StrokeThickness = 2;
        }

        private void zeichneLinie(double Breite, double Hohe, double Mitte, float[] Fkt, int Farbe, out System.Windows.Shapes.Polyline lin)
        {
            int i;
            System.Windows.Point pStrecke;
            pStrecke = new System.Windows.Point();
            System.Windows.Media.PointCollection PunkteList1 = new System.Windows.Media.PointCollection();
            double skal1 = Breite / 200;
            double skalFkt;

            // The default scale comes from Window1.Amplitude and is used only when no positive
            // sample is found.
            skalFkt = Hohe/2*0.7/Window1.Amplitude;
            lin = new System.Windows.Shapes.Polyline();
            // A Farbe outside 1..7 leaves Stroke unset.
            switch (Farbe)
            {
                case 1: lin.Stroke = System.Windows.Media.Brushes.Red;
                    break;
                case 2:
                    lin.Stroke = System.Windows.Media.Brushes.Green;
                    break;
                case 3:
                    lin.Stroke = System.Windows.Media.Brushes.Blue;
                    break;
                case 4:
                    lin.Stroke = System.Windows.Media.Brushes.Gold;
                    break;
                case 5:
                    lin.Stroke = System.Windows.Media.Brushes.Chartreuse;
                    break;
                case 6:
                    lin.Stroke = System.Windows.Media.Brushes.Black;
                    break;
                case 7:
                    lin.Stroke = System.Windows.Media.Brushes.Silver;
                    break;
            }
            lin.StrokeThickness = 2;
            float s = 0; // der Maximalwert der Funktion Fkt wird ermittelt
            // Only the positive maximum of samples 590..990 is measured, so negative peaks are not
            // bounded by this scale.
            for (i = 590; i <= 990; i++)
            { if (Fkt[i] > s) { s = Fkt[i]; } }
            // With height 300 and a maximum of 0.5, skalFkt is 150*0.7/0.5=210, so the peak sits
            // 105 pixels above the middle line.
            if (s > 0) { skalFkt = Hohe /2* 0.7 / s; } // ist die Amplitude zu groß, wird sie geändert, damit sie ins Fenster passt
            // 200 points spread over the width, taking every second sample from 592 to 990.
            for (i = 1; i <= 200; i++)
            {
                pStrecke.X = i * skal1;
                pStrecke.Y = Mitte - (float)(skalFkt * Fkt[590 + 2 * i]);
                PunkteList1.Add(pStrecke);
            }
            lin.Points = PunkteList1;
        }

        private void zeichneSpectrum(double Breite, double Hohe, double Basis, out System.Windows.Shapes.Polyline spec)
        {
            int i ;
            System.Windows.Point pStrecke;
            pStrecke = new System.Windows.Point();
            System.Windows.Media.PointCollection PunkteList = new System.Windows.Media.PointCollection();
            double skal=Breite/200;
            double skalFFT;

                // The largest peak reaches 90% of the height above the baseline; a zero MaxPeak
                // falls back to a tiny fixed scale.
                if (Window1.Wave.MaxPeak!=0)
                { skalFFT = (float)(Hohe*0.9 / Window1.Wave.MaxPeak); }
                else { skalFFT = 0.0001*Hohe; }
            spec = new System.Windows.Shapes.Polyline();
            spec.StrokeThickness = 2;
            if (Window1.Stil == 1)
            { spec.Stroke = System.Windows.Media.Brushes.Black; }
            else { spec.Stroke = System.Windows.Media.Brushes.Gold; }
            // Spreads 799 screen steps over the spectrum bins. The highest bin read is
            // (int)(4096/1470*799)=2226, always from column 1 of Spec.
            double fak=(double)4096/1470;

            // This replaces the width/200 step set above, giving 800 steps across the width.
            skal=Breite/800;
            int dim=1;
            for (i = 1; i <800; i++)
            {
                pStrecke.X =i*skal;
                  pStrecke.Y = Basis-(float)(skalFFT * Window1.Wave.Spec[(int)(fak*i),dim]);
                PunkteList.Add(pStrecke);
            }
            spec.Points = PunkteList;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Re-reads the track before the controls are filled, so they show the current track.
            t = Window1.Track;
            SetSliders();
            UpdateScreen();
        }
       
        /// <summary>
        /// The order matters: render first, then copy the samples, then analyse, then draw, because
        /// each step reads what the previous one wrote.
        /// </summary>
        private void UpdateScreen()
        {
            // These writes to Window1's shared Freq[1] and Dauer stay in place after this call.
            Window1.Freq [1]= 220;
            Window1.Dauer = 500;
            Window1.makeKlang(t,220,500,1);
            // Copies 22051 samples (0..22050 inclusive), scaled by 5000 and truncated toward zero
            // to int.
            for (int i = 0; i <= 22050; i++)
            {
                Window1.Wave.fourier[i] = (int)(5000 * Window1.mono[i]);
            }
            Window1.Wave.ShortFourieranalyse();
            ZeichneFilter();
        }

        /// <summary>
        /// Unlike the other canvas handler, this one edits and redraws only while the left button
        /// is held.
        /// </summary>
        private void canvasFilter_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)

            {
                MouseAlpha(canvasFilter, sender, e);
                ZeichneFilter();
            }
        }

        /// <summary>
        /// A click edits, then re-renders the sound and spectrum.
        /// </summary>
        private void canvasFilter_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MouseAlpha(canvasFilter, sender, e);
            UpdateScreen();
        }

        /// <summary>
        /// A right click resets the curve and re-renders.
        /// </summary>
        private void canvasFilter_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        { Reset(); UpdateScreen(); }

        /// <summary>
        /// Copies the track's stored values into the controls.
        /// </summary>
        private void SetSliders()
        {
            sliderLFO.Value=Window1.VorfilterModulation[t];
            sliderRes.Value = Window1.VorfilterResonanz[t];
            sliderResMod.Value = Window1.VorfilterResMod[t];
            sliderFilter.Value = Window1.Vorfilter[t];
            // Type codes 1..5 select one radio button each; any other value leaves the buttons as
            // they are.
            switch ((int) Window1.VorfilterTyp[t])
            {
                case 1: BtRund.IsChecked=true;
                break;
                case 2: BtTief.IsChecked = true;
                break;
                case 3: BtBand.IsChecked = true;
                break;
                case 4: BtAll.IsChecked = true;
                break;
                case 5: BtHochpass.IsChecked = true;
                break;
            }
            // Source codes 0, 1, 2, 3 and 16 each select a button; code 16 matches the Alpha plane
            // this dialog edits.
            switch ((int)Window1.VorfilterQuelle[t])
            {
                case 1: BtQADSR.IsChecked = true;
                break;
                case 2: BtQSym.IsChecked = true;
                break;
                case 3: BtLaut.IsChecked = true;
                break;
                case 16: BtQFilter.IsChecked = true;
                break;
                case 0: BtQKeine.IsChecked = true;
                break;
            }

        }

        private void radioButton1_Checked(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Each type button stores its code for the track and re-renders, so the displayed sound
        /// follows the choice.
        /// </summary>
        private void BtRund_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterTyp[t] = 1;
            UpdateScreen();
        }



        private void BtTief_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterTyp[t] = 2;
            UpdateScreen();
        }

        private void BtBand_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterTyp[t]=3;
            UpdateScreen();
        }

        private void BtAll_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterTyp[t]=4;
            UpdateScreen();
        }

        private void BtHochpass_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterTyp[t]=5;
            UpdateScreen();
        }

        /// <summary>
        /// The source buttons store codes 1, 2, 3, 16 and 0 in the same way and re-render.
        /// </summary>
        private void BtQADSR_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterQuelle[t]=1;
            UpdateScreen();
        }

        private void BtQSym_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterQuelle[t]=2;
            UpdateScreen();
        }

        private void BtLaut_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterQuelle[t]=3;
            UpdateScreen();
        }

        private void BtQFilter_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterQuelle[t]=16;
            UpdateScreen();
        }

        private void BtQKeine_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Window1.VorfilterQuelle[t]=0;
            UpdateScreen();
        }

        /// <summary>
        /// Each slider writes its value into the track's prefilter array and re-renders on every
        /// change.
        /// </summary>
        private void sliderLFO_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.VorfilterModulation[t]=sliderLFO.Value;
            UpdateScreen();
        }

        private void sliderRes_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.VorfilterResonanz[t] = sliderRes.Value;
            UpdateScreen();
        }

        private void sliderResMod_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.VorfilterResMod[t] = sliderResMod.Value;
            UpdateScreen();
        }

        private void sliderFilter_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Window1.Vorfilter[t] = sliderFilter.Value;
            UpdateScreen();
        }
    }
}
