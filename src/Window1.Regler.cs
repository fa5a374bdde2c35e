/*
 * Event handlers for the synthesizer window's controls, all acting on the shared current Track and
 * Oberton. An Oberton of 0 means "every overtone": settings go to slot 0 and are copied to
 * overtones 1..16. Buttons store a waveform code in Wellenform, and sliders scale their value,
 * mostly by 1/100, into per-track arrays or into the Adsr envelope tables. Most changes end in
 * UpdateOsz or UpDateADSR, which rebuild a 440 Hz preview with makeKlang and redraw the
 * oscilloscope and envelope canvases, but only while the RunAll and Running playback flags allow
 * it. Text boxes are filtered by Bereich, and presets are loaded through a file dialog into the
 * current track.
 */
namespace Synth
{
    public partial class Window1 : System.Windows.Window
    {

        /// <summary>
        /// Left click stores waveform code 1. Like every waveform button, it then runs ResetButtons
        /// before setting its own border colour, so this button's colour is applied last, plays the
        /// tone and refreshes the preview.
        /// </summary>
        private void bO1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Oberton 0 writes the code into all overtones 1..16. Otherwise only the selected
            // overtone changes; with Oberton 3, only Wellenform[Track, 3] becomes 1.
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 1;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 1;
            }
            // Each waveform handler in this file sets slot 0 back to 0 after storing its code, so
            // slot 0 never keeps a code written here.
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO1.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        /// <summary>
        /// For buttons 1–5, 7 and 8, the right-click code is the left-click code plus 10 and the
        /// border turns red. Here 1 becomes 11.
        /// </summary>
        private void bO1_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 11;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 11;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO1.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }

        private void bO2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The flag is cleared as it is consumed, so only the one Click that follows a double
            // click is skipped; the next single click stores 2 again.
            if (bO2Doppel == 1) { bO2Doppel = 0; return; }
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 2;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 2;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO2.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        /// <summary>
        /// Set to 1 only by bO2_MouseDoubleClick and reset by the next bO2_Click.
        /// </summary>
        private int bO2Doppel = 0;
        /// <summary>
        /// WPF raises Click, MouseDoubleClick and Click again, so code 2 is stored first, then
        /// replaced by 12, the same code as the right click, and bO2Doppel makes the second Click
        /// keep the 12.
        /// </summary>
        private void bO2_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bO2Doppel = 1;
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 12;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 12;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO2.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }

        /// <summary>
        /// Stores 12, the same code as the double click, so both gestures leave the overtones in
        /// the same state.
        /// </summary>
        private void bO2_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 12;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 12;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO2.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }

        private void bO3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 3;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 3;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO3.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        private void bO3_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 13;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 13;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO3.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }

        /// <summary>
        /// Button 4 stores code 7, not 4, so button position and code number differ; its right
        /// click stores 17.
        /// </summary>
        private void bO4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 7;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 7;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO4.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        private void bO4_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 17;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 17;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO4.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }

        private void bO5_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 5;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 5;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO5.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        /// <summary>
        /// Besides storing 15, this is the only button handler that also zeroes HallAnteil,
        /// HallZeit and Hall for the track.
        /// </summary>
        private void bO5_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 15;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 15;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            // These are cleared before PlayTon, so the tone played here already has them at zero.
            // The sliderHall position is not changed.
            HallAnteil[Track] = 0.0;
            HallZeit[Track] = 0.0;
            Hall[Track] = 0;
            bO5.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }


        /// <summary>
        /// When entry [Track, 1, 100] of Adsr.sym is still 0.0, SetSym2 fills it before the
        /// envelope is drawn and code 408 is stored, so the table is set up on first use.
        /// </summary>
        private void bO6_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Adsr.sym[Track, 1, 100] == 0.0)
            {
                Adsr.SetSym2(Track, Oberton);
            }
            Adsr.Zeichne(canvasADSR, Track, Oberton);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 408;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 408;
            }
            Wellenform[Track, 0] = 0;
            // Button 6 also forces fixed values for Vorlauf (4.0), Gain (0.0), Pan of overtone 1
            // (0.5) and Dampfung (0.9), replacing what other controls set. A later move of
            // sliderSym writes Pan[Track, 1] again.
            Vorlauf[Track] = 4.0;
            Gain[Track] = 0.0;
            Pan[Track, 1] = 0.5;
            Dampfung[Track] = 0.9;
            ResetButtons();
            bO6.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        /// <summary>
        /// Applies the same lazy table setup and fixed parameters as the left click, but stores 401
        /// and does not draw the envelope first.
        /// </summary>
        private void bO6_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Adsr.sym[Track, 1, 100] == 0.0)
            {
                Adsr.SetSym2(Track, Oberton);
            }

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 401;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 401;
            }
            Vorlauf[Track] = 4.0;
            Gain[Track] = 0.0;
            Pan[Track, 1] = 0.5;
            Dampfung[Track] = 0.9;
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO6.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }

        /// <summary>
        /// Button 7 stores 9, and 19 on right click.
        /// </summary>
        private void bO7_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 9;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 9;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO7.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        private void bO7_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 19;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 19;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO7.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }


        /// <summary>
        /// Button 8 stores 6, and 16 on right click.
        /// </summary>
        private void bO8_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 6;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 6;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO8.BorderBrush = System.Windows.Media.Brushes.Chartreuse;
            PlayTon();
            UpdateOsz();
        }

        private void bO8_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Wellenform[Track, o] = 16;
                }
            }
            else
            {
                Wellenform[Track, Oberton] = 16;
            }
            Wellenform[Track, 0] = 0;
            ResetButtons();
            bO8.BorderBrush = System.Windows.Media.Brushes.Red;
            PlayTon();
            UpdateOsz();
        }


        /// <summary>
        /// The slider value becomes a fraction, so 75 becomes 0.75.
        /// </summary>
        private void sliderVol_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // In the all-overtones case only slots 0 and 1 change; overtones 2..8 keep the values
            // from their own sliders sliderO2..sliderO8.
            if (Oberton == 0)
            {
                Vol[Track, 0] = Vol[Track, 1] = sliderVol.Value / 100.0;
            }
            else
            {
                Vol[Track, Oberton] = sliderVol.Value / 100.0;
            }
            UpdateOsz();
        }

        private void sliderFM_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // The selected slot is written first, which is slot 0 when Oberton is 0, and the loop
            // then copies the same value to 1..16.
            FM[Track, Oberton] = sliderFM.Value / 100.0;

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    FM[Track, o] = sliderFM.Value / 100.0;
                }
            }
            UpdateOsz();
        }

        private void sliderAM_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Each AM write is followed by Adsr.Cal for that overtone, so the envelope data is
            // recalculated with the new AM value, for slot 0 and then for 1..16 in the
            // all-overtones case.
            AM[Track, Oberton] = sliderAM.Value / 100.0;
            Adsr.Cal(Track, Oberton);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    AM[Track, o] = sliderAM.Value / 100.0;
                    Adsr.Cal(Track, o);
                }
            }
            UpdateOsz();
        }

        private void sliderSym_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Computed once and reused, so slot 0 and overtones 1..16 receive the same Pan value.
            // 40 on the slider gives 0.4.
            double raw = sliderSym.Value / 100.0;
            Pan[Track, Oberton] = raw;

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Pan[Track, o] = raw;
                }
            }
            // hatSym is reset to 0 for exactly the overtones whose Pan was just changed.
            Adsr.hatSym[Track, Oberton] = 0;

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Adsr.hatSym[Track, o] = 0;
                }
            }
            UpdateOsz();
        }

        private void sliderSM_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            SymMod[Track, Oberton] = sliderSM.Value / 100.0;

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    SymMod[Track, o] = sliderSM.Value / 100.0;
                }
            }
            UpdateOsz();
        }

        private void sliderSch_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Schwebung[Track, Oberton] = sliderSch.Value / 100.0;

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    // Copies from slot 0, which was just written, so this gives the same result as
                    // writing the slider value directly.
                    Schwebung[Track, o] = Schwebung[Track, 0];
                }
            }
            UpdateOsz();
        }

        private void sliderPitch_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Maps the slider to 1 − value/50. For example 0 gives 1.0, 25 gives 0.5, 50 gives 0.0
            // and −25 gives 1.5.
            Pitch[Track, Oberton] = 1.0 - sliderPitch.Value / 50.0;

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Pitch[Track, o] = Pitch[Track, 0];
                }
            }
            UpdateOsz();
        }

        private void sliderPM_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so 2.7 is stored as 2.
            Quad[Track] = (int)sliderPM.Value;
            UpdateOsz();
        }


        /// <summary>
        /// Every move rewrites the fixed factors 1.25 and 1.5 into Relativ slots 11 and 12, and
        /// gives both slots the same volume, the slider value divided by 100.
        /// </summary>
        private void sliderAkkord_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Relativ[Track, 11] = 1.25;
            Relativ[Track, 12] = 1.5;
            Vol[Track, 11] = sliderAkkord.Value / 100.0;
            Vol[Track, 12] = sliderAkkord.Value / 100.0;
            UpdateOsz();
        }


        /// <summary>
        /// sliderO2..sliderO8 each write one fixed overtone's volume, regardless of the current
        /// Oberton.
        /// </summary>
        private void sliderO2_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vol[Track, 2] = sliderO2.Value / 100.0;
            UpdateOsz();
        }


        private void sliderO3_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vol[Track, 3] = sliderO3.Value / 100.0;
            UpdateOsz();
        }


        private void sliderO4_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vol[Track, 4] = sliderO4.Value / 100.0;
            UpdateOsz();
        }


        private void sliderO5_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vol[Track, 5] = sliderO5.Value / 100.0;
            UpdateOsz();
        }


        private void sliderO6_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vol[Track, 6] = sliderO6.Value / 100.0;
            UpdateOsz();
        }


        private void sliderO7_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vol[Track, 7] = sliderO7.Value / 100.0;
            UpdateOsz();
        }


        private void sliderO8_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vol[Track, 8] = sliderO8.Value / 100.0;
            UpdateOsz();
        }


        //-----------   ADSR

        private void UpDateADSR()
        {
            // Recalculates the selected overtone's envelope, and in the all-overtones case also
            // overtones 1..16.
            Adsr.Cal(Track, Oberton);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Adsr.Cal(Track, o);
                }
            }

            // The preview, here 1000 long at 440 Hz, and the envelope redraw are skipped while
            // either playback flag is 1. The envelope values are still stored and recalculated.
            if (!(RunAll == 1 || Running == 1))
            {
                makeKlang(Track, 440.0, 1000.0, 1.0);
                Adsr.Zeichne(canvasADSR, Track, Oberton);
            }
        }

        private void sliderAttack_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Integer division by the track's Boost. A slider value of 7 gives (int)21 / 1 = 21
            // with Boost 1, and 21 / 10 = 2 with Boost 10.
            Adsr.Attack[Track, Oberton] = (int)(3.0 * sliderAttack.Value) / Adsr.Boost[Track];

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    // The copy reads from the Trackwahl row; NeuerTrack sets Trackwahl equal to
                    // Track.
                    Adsr.Attack[Track, o] = Adsr.Attack[Trackwahl, Oberton];
                }
            }
            UpDateADSR();
        }

        private void sliderHold_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Scales by 10 and truncates, so 3.46 is stored as 34.
            Adsr.Hold[Trackwahl, Oberton] = (int)(10.0 * sliderHold.Value);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Adsr.Hold[Trackwahl, o] = Adsr.Hold[Trackwahl, Oberton];
                }
            }
            UpDateADSR();
        }

        private void sliderDecay_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Adsr.Decay[Trackwahl, Oberton] = (int)(10.0 * sliderDecay.Value);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Adsr.Decay[Track, o] = Adsr.Decay[Trackwahl, Oberton];
                }
            }
            UpDateADSR();
        }

        private void sliderM_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Adsr.Master[Track] = sliderMaster.Value / 100.0;
            UpDateADSR();
        }

        private void sliderLevel_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // sliderLevel writes the Adsr.Sustain table.
            Adsr.Sustain[Trackwahl, Oberton] = (int)(10.0 * sliderLevel.Value);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Adsr.Sustain[Trackwahl, o] = Adsr.Sustain[Trackwahl, Oberton];
                }
            }
            UpDateADSR();
        }

        private void sliderSustain_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // sliderSustain writes the Adsr.Level table, unscaled and truncated, so 62.9 is stored
            // as 62.
            Adsr.Level[Trackwahl, Oberton] = (int)sliderSustain.Value;

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Adsr.Level[Trackwahl, o] = Adsr.Level[Trackwahl, Oberton];
                }
            }
            UpDateADSR();
        }

        private void sliderRelease_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Adsr.Release[Track, Oberton] = (int)(10.0 * sliderRelease.Value);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    // In the all-overtones case Cal runs here for each overtone and then again
                    // inside UpDateADSR.
                    Adsr.Release[Track, o] = Adsr.Release[Track, Oberton];
                    Adsr.Cal(Track, o);
                }
            }
            UpDateADSR();
        }

        private void sliderAfter_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Adsr.After[Track, Oberton] = (int)(10.0 * sliderAfter.Value);
            // Cal runs for the selected overtone before the copy. The copied overtones are
            // recalculated afterwards by UpDateADSR.
            Adsr.Cal(Track, Oberton);

            if (Oberton == 0)
            {
                for (int o = 1; o <= 16; o++)
                {
                    Adsr.After[Track, o] = Adsr.After[Track, Oberton];
                }
            }
            UpDateADSR();
        }


        private void UpdateOsz()
        {
            // While the ensemble plays (RunAll 1), nothing is rebuilt or drawn; changed values
            // only take effect in the stored arrays.
            if (RunAll != 1)
            {
                // The preview is 500 long at 440 Hz, half the length UpDateADSR uses. The envelope
                // canvas is redrawn only when Running is not 1.
                makeKlang(Track, 440.0, 500.0, 1.0);
                ZeichneOsz();

                if (Running != 1)
                {
                    Adsr.Zeichne(canvasADSR, Track, Oberton);
                }
            }
        }


        private void bATyp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cycles the envelope type through 0..5. After 5 it wraps to 0, so six clicks return
            // to the starting type.
            Adsr.ADSRTyp[Track, Oberton]++;

            if (Adsr.ADSRTyp[Track, Oberton] > 5)
            {
                Adsr.ADSRTyp[Track, Oberton] = 0;
            }
            bATyp.Content = ("Type " + Adsr.ADSRTyp[Track, Oberton]);
            Adsr.Cal(Track, Oberton);

            // Adsr.Info is read after Cal, so the header shows the text for the new type.
            groupADSR.Header = ("Envelope : " + Adsr.Info);
            UpdateOsz();
        }

        /// <summary>
        /// Toggles the track's Boost between 1 and 10 and recomputes Attack with the new divisor. A
        /// slider at 10 gives 30 with Boost 1 and 3 with Boost 10.
        /// </summary>
        private void bABust_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Adsr.Boost[Track] == 1)
            {
                Adsr.Boost[Track] = 10;
                Adsr.Attack[Trackwahl, Oberton] = (int)(3.0 * sliderAttack.Value) / Adsr.Boost[Track];
                bABoost.Content = "B ON";
            }
            else
            {
                Adsr.Boost[Track] = 1;
                bABoost.Content = "B Off";
            }
            Adsr.Attack[Trackwahl, Oberton] = (int)(3.0 * sliderAttack.Value) / Adsr.Boost[Track];
            Adsr.Cal(Track, Oberton);
            // Unlike UpdateOsz, this preview and redraw run without checking RunAll or Running.
            makeKlang(Track, 440.0, 500.0, 1.0);
            Adsr.Zeichne(canvasADSR, Track, Oberton);
        }

        /// <summary>
        /// RunAll is set to 1 before PlayEnsemble, so further calls while it stays 1 do nothing.
        /// </summary>
        public static void Hear()
        {
            if (RunAll == 0)
            {
                RunAll = 1;
                PlayEnsemble();
            }
        }

        /// <summary>
        /// Clearing both flags lets UpdateOsz and UpDateADSR build previews and redraw again.
        /// </summary>
        public static void KillWave()
        {
            RunAll = 0;
            Running = 0;
        }


        private void bAHard_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Fade();
        }

        /// <summary>
        /// Toggles Adsr.Hard. Any value other than 1 switches to 1 and copies overtone 1's attack
        /// to overtones 2..8; value 1 switches to 2 and divides overtone 1's attack by the overtone
        /// index.
        /// </summary>
        private void Hard()
        {
            if (Adsr.Hard[Track] == 1)
            {
                Adsr.Hard[Track] = 2;

                for (int o = 2; o <= 8; o++)
                {
                    // With Attack[1] = 24, overtone 2 gets 12, 3 gets 8 and 8 gets 3. With
                    // Attack[1] = 12, overtone 8 falls below 2 and is raised to 2.
                    Adsr.Attack[Trackwahl, o] = Adsr.Attack[Trackwahl, 1] / o;

                    if (Adsr.Attack[Trackwahl, o] < 2)
                    {
                        Adsr.Attack[Trackwahl, o] = 2;
                    }
                }
            }
            else
            {
                Adsr.Hard[Track] = 1;

                for (int o = 2; o <= 8; o++)
                {
                    Adsr.Attack[Trackwahl, o] = Adsr.Attack[Trackwahl, 1];
                }
            }

            // Only overtones 2..8 are recalculated; overtones 9..16 keep their attack in both
            // states.
            for (int o = 2; o <= 8; o++)
            {
                Adsr.Cal(Track, o);
            }

            makeKlang(Track, 440.0, 500.0, 1.0);
            Adsr.Zeichne(canvasADSR, Track, Oberton);
        }

        /// <summary>
        /// Toggles Adsr.Fade. State 2 scales Hold, Decay, Sustain, Release and Level of overtones
        /// 2..8 by 1/index, taken from overtone 1; any other state copies overtone 1's values
        /// unchanged. A Decay of 80 gives 40 for overtone 2 and 10 for overtone 8.
        /// </summary>
        private void Fade()
        {
            if (Adsr.Fade[Track] == 1)
            {
                Adsr.Fade[Track] = 2;

                for (int o = 2; o <= 8; o++)
                {
                    Adsr.Hold[Track, o] = Adsr.Hold[Track, 1] / o;
                    Adsr.Decay[Track, o] = Adsr.Decay[Track, 1] / o;
                    Adsr.Sustain[Track, o] = Adsr.Sustain[Track, 1] / o;
                    Adsr.Release[Track, o] = Adsr.Release[Track, 1] / o;
                    Adsr.Level[Track, o] = Adsr.Level[Track, 1] / o;
                    Adsr.Cal(Track, o);
                }
                // Ends state 2 here so the copy-back loop below runs only when switching to 1.
                // Fade itself builds no preview and draws nothing.
                return;
            }
            Adsr.Fade[Track] = 1;

            for (int o = 2; o <= 8; o++)
            {
                Adsr.Hold[Track, o] = Adsr.Hold[Track, 1];
                Adsr.Decay[Track, o] = Adsr.Decay[Track, 1];
                Adsr.Sustain[Track, o] = Adsr.Sustain[Track, 1];
                Adsr.Release[Track, o] = Adsr.Release[Track, 1];
                Adsr.Level[Track, o] = Adsr.Level[Track, 1];
                Adsr.Cal(Track, o);
            }
        }

        private void bAFade_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Mic();
        }

        private void Mic()
        {
            // ShowDialog is modal, so this handler returns only after the Mic window closes.
            Mic d = new Mic
            {
                Visibility = System.Windows.Visibility.Visible
            };
            d.ShowDialog();
        }

        private void canvasLFO1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moving the mouse and pressing the left button both pass the event to MouseWeg and
            // then redraw, so a press and a drag over the canvas are handled the same way.
            LFO1.MouseWeg(canvasLFO1, Track, sender, e);
            LFO1.Zeichne(canvasLFO1, Track);
        }

        private void canvasLFO1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LFO1.MouseWeg(canvasLFO1, Track, sender, e);
            LFO1.Zeichne(canvasLFO1, Track);
        }

        private void canvasLFO2_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LFO2.MouseWeg(canvasLFO2, Track, sender, e);
            LFO2.Zeichne(canvasLFO2, Track);
        }

        private void canvasLFO2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LFO2.MouseWeg(canvasLFO2, Track, sender, e);
            LFO2.Zeichne(canvasLFO2, Track);
        }

        private void canvasLFO3_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LFO3.MouseWeg(canvasLFO3, Track, sender, e);
            LFO3.Zeichne(canvasLFO3, Track);
        }

        private void canvasLFO3_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LFO3.MouseWeg(canvasLFO3, Track, sender, e);
            LFO3.Zeichne(canvasLFO3, Track);
        }



        private void canvasLFO1_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A right click resets this LFO for the current track and redraws it.
            LFO1.Reset(Track);
            LFO1.Zeichne(canvasLFO1, Track);
        }

        private void canvasLFO2_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LFO2.Reset(Track);
            LFO2.Zeichne(canvasLFO2, Track);
        }

        private void canvasLFO3_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LFO3.Reset(Track);
            LFO3.Zeichne(canvasLFO3, Track);
        }
        private void bALupe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Lupe lupe = new Lupe
            {
                Visibility = System.Windows.Visibility.Visible
            };

            // Renders one second-long sound at Freq[1] and hands its frequency, SamplesSecond as
            // the sample count, and Amplitude to the Lupe window.
            TonDauer = 1000.0;
            LupenDauer = SamplesSecond;
            makeKlang(Track, Freq[1], 1000.0, 1.0);
            lupe.Frequenz = Freq[1];
            lupe.NumSamples = SamplesSecond;
            lupe.Amplitude = Amplitude;
        }


        /// <summary>
        /// Builds one 1000-long 440 Hz sound and reports the elapsed time in Info as milliseconds;
        /// 1.25 s gives 1 × 1000 + 250 = 1250.
        /// </summary>
        private void TestSchleife()
        {
            TonDauer = 1000.0;
            Freq[1] = 440.0;
            makeKlang(Track, 440.0, 1000.0, 1.0);

            System.DateTime dateTime = System.DateTime.Now;

            for (int i = 1; i <= 100; i++)
            {
            }
            System.TimeSpan t = System.DateTime.Now - dateTime;
            int m = t.Seconds * 1000 + t.Milliseconds;
            Info = "Zeit(100) = " + m + " msec";
            UpdateOsz();
        }

        //--------   Hauptparameter --------------

        private void sliderDelay_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // One slider sets both DelayWet and DelayMod to the same fraction.
            DelayWet[Track] = DelayMod[Track] = sliderDelay.Value / 100.0;
            UpdateOsz();
        }


        private void sliderDelayMod_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
        }


        private void sliderExciter_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Exciter[Track] = sliderExciter.Value / 100.0;
            UpdateOsz();
        }


        private void sliderExMod_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // sliderExMod stores into PhaserMul.
            PhaserMul[Track] = sliderExMod.Value / 100.0;
            UpdateOsz();
        }


        private void sliderFilter_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            Vorfilter[Track] = sliderFilter.Value / 100.0;
            UpdateOsz();
        }


        private void sliderPhaser_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
        }


        private void sliderPMod_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Unlike the other sliders, this value is not stored at all while the ensemble plays.
            // The divisor is 120, so 60 gives 0.5.
            if (RunAll != 1)
            {
                Resonator[Track] = sliderPMod.Value / 120.0;
                UpdateOsz();
            }
        }


        private void sliderHall_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // HallZeit and HallAnteil always receive the same value from this slider.
            HallZeit[Track] = sliderHall.Value / 100.0;
            HallAnteil[Track] = sliderHall.Value / 100.0;
            UpdateOsz();
        }

        private void txOberton_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void txOberton_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The previous value is kept so settings reload only when the number really changes.
            // Keys that leave the number the same, such as arrows, trigger nothing.
            int oldvalue = Oberton;

            try
            {
                // int.Parse throws on empty or non-numeric text. The catch then leaves Oberton at
                // its old value, because the assignment never happened.
                Oberton = int.Parse(txOberton.Text);

                if (Oberton != oldvalue)
                {
                    SetzeEinstellungen(Oberton);
                }
            }
            catch
            {
            }
        }

        private void txOberton_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The check runs on the text as it would look after insertion. With "1" in the box,
            // typing 7 gives 17 and is blocked, while typing 6 gives 16 and is accepted.
            if (!Bereich(txOberton, e.Text, 0, 16))
            {
                // Marking the event handled stops the character from reaching the text box.
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }


        private bool Bereich(System.Windows.Controls.TextBox box, string insertText, int Min, int Max)
        {
            // Builds the prospective text by removing the selected range and inserting the typed
            // text at the caret. Typing "5" over a selected "12" in "123" tests "53".
            string text = box.Text;
            text = text.Remove(box.SelectionStart, box.SelectionLength);
            text = text.Insert(box.SelectionStart, insertText);

            // A lone minus sign is accepted only when Min is negative, so a negative number can be
            // started; both callers here pass Min 0.
            if (text.Equals("-", System.StringComparison.Ordinal) && Min < 0)
            {
                return true;
            }
            int d = 0;

            // Parsing uses the current UI culture. Text that fails to parse, or that lies outside
            // the range, is rejected.
            if (int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentUICulture, out d)
             && IsValidRange(d, Min, Max))
            {
                return true;
            }
            return false;
        }

        private bool IsValidRange(int value, int Min, int Max)
        {
            // Both bounds are inclusive, so Min and Max themselves are valid.
            if (value < Min || value > Max)
            {
                return false;
            }
            return true;
        }

        private void txTrack_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }


        public void NeuerTrack(int t)
        {
            // Track and Trackwahl are set together here, so the envelope handlers that mix the two
            // index the same row.
            Track = t;
            Trackwahl = Track;
            bTrack.Content = ("Track " + Track.ToString());

            // MIDI input goes to this track only when midi.Frei marks it with 1. Otherwise input
            // falls back to track 0 and track 0's MIDI content is reset.
            if (midi.Frei[Track] == 1)
            {
                midi.InpTrack = Track;
            }
            else
            {
                midi.InpTrack = 0;
                midi.ResetMidiTrackContent(0);
            }
            SoundNummer[Track] = midi.TrackSound[Track];
            bSound.Content = "Sound Wahl";
            Info = txTitel.Text = midi.SoundName[Track];

            // OpZahler entries 0..8 are cleared for the new track.
            for (int o = 0; o <= 8; o++)
            {
                OpZahler[o] = 0;
            }
            SetzeEinstellungen(1);
        }

        private void txSound_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void txSound_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// While typing, anything from 0 to 300 is allowed, so intermediate entries such as "1" or
        /// "12" on the way to "120" can be typed. txTempo_KeyUp then applies only 30..300.
        /// </summary>
        private void txTempo_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!Bereich(txTempo, e.Text, 0, 300))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        private void txTempo_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // A parse failure, such as an emptied box, or a tempo outside 30..300 leaves Tempo
                // unchanged.
                int t = int.Parse(txTempo.Text);
                if (t >= 30 && t <= 300) Tempo = t;
            }
            catch
            {
            }
        }

        private void bLoadPreset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // After the load, the track's Soundname is copied to the MIDI sound name, the title
            // box and Info.
            LadePreset();
            midi.SoundName[Track] = Soundname[Track];
            txTitel.Text = (Soundname[Track]);
            Info = txTitel.Text;
            UpdateOsz();
        }

        private void LadePreset()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Settings (*.set)|*.set";
            openFileDialog.Title = "Sound Setting laden";
            // The dialog opens in Keyboard\Presets under the user's Personal folder.
            string dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Keyboard\\Presets\\";
            openFileDialog.InitialDirectory = dir;
            int dot = 0;
            string fn = "";
            openFileDialog.ShowDialog();

            // A cancelled dialog leaves FileName empty and skips the load, but settings are still
            // reapplied and both playback flags still cleared below.
            if (openFileDialog.FileName.Length > 0)
            {
                fn = openFileDialog.SafeFileName;
                dot = fn.LastIndexOf('.');

                // The preset name drops the extension only when the last dot is past index 1.
                // "pad.set" has its dot at 3 and gives "pad"; for "a.set" the dot is at 1 and
                // txPreset is not changed.
                if (dot > 1)
                {
                    txPreset.Text = fn.Remove(dot);
                }
                LoadSetting(openFileDialog.FileName);
                WaveSample[Track] = 0;
                // Oberton is set to 0 while the box shows "1", so the next key press in txOberton
                // parses 1, sees a change and reloads settings for overtone 1.
                Oberton = 0;
                txOberton.Text = "1";
            }
            SetzeEinstellungen(1);
            Running = 0;
            RunAll = 0;
        }

        /// <summary>
        /// Loads a sound file into the current track and returns 1 on success. Any exception while
        /// opening or reading returns 0 and skips the 440 Hz rebuild.
        /// </summary>
        public static int LoadSet(string filename)
        {
            int ret = 0;

            try
            {
                System.IO.StreamReader streamReader = new System.IO.StreamReader(filename);
                // Track is read once into t, so loading and the rebuild target the same track.
                int t = Track;
                LoadSound(streamReader, t);
                streamReader.Close();
                Freq[1] = 440.0;
                makeKlang(t, 440.0, 1000.0, 1.0);
                ret = 1;
            }
            catch
            {
            }
            return ret;
        }
    }
}
