/*
 * Precomputes one period of a sine wave and one of a triangle wave as 44100 integer samples each,
 * scaled to plus or minus Amplitude, and looks samples up by an angle in radians. Both lookups
 * reduce the angle to one period and scale it to a table index, using the shared fields m, Phase
 * and Index as scratch.
 */
using System;
using System.Windows;
using System.Windows.Controls;



namespace Synth
{
   public class Sinus
    {
        public int[] Welle=new int[44100];
        public int[] Drei = new int[44100];
        
        int m; 
        double Phase; 
        int Index;

        public int Amplitude = 10000;
        public double PI2 = 2 * System.Math.PI;

        public Sinus()
        {
          
            InitWelle();

        }
        private void InitWelle()
        {
            int i;
            double a, t;

            // Slope per sample of the triangle, which climbs from 0 to Amplitude over 11025
            // samples, a quarter period; with Amplitude 10000, a is about 0.907.
            a = Amplitude / 11025.0;
            t = PI2 / 44100.0;

            for (i = 0; i < 44100; i++)
            {
                Welle[i] = (int)(Amplitude * System.Math.Sin(t * i));
            }

            // Dreieck
            for (i = 0; i < 11025; i++)
            {
                Drei[i] = (int)(a * i); //anstieg t = 1
            }
            for (i = (11025); i < (11025 + 22050); i++)
            {
                Drei[i] = (int)(Amplitude - a * (i - 11025)); //abstieg t = 3  
            }
            for (i = (33075); i < 44100; i++)
            {
                Drei[i] = (int)(-Amplitude + (a * (i -33075 )));     //anstieg t = 1
            }

        }

        public int GetSinus(double Winkel)
        {

            m = (int)(Winkel / PI2);
            Phase = Winkel - m * PI2;

            // Example: Winkel = 3π gives m = 1, Phase = π and Index = 22050, which is half a
            // period.
            Index = (int)(44100.0 * Phase / PI2);

            return Welle[Index];
        }

        public int GetDreieck(double Winkel)
        {

            m = (int)(Winkel / PI2);
            Phase = Winkel - m * PI2;

            Index = (int)(44100.0 * Phase / PI2);

            return Drei[Index];
        }
    }
}
