using System;
using System.IO;

namespace Synth.Tests
{
    /// <summary>
    /// Schreibt eine 16-Bit-Mono-WAV-Datei mit 44-Byte-Kopf, wie sie Drums und SamplePKG lesen.
    /// </summary>
    static class WavDatei
    {
        public static string Documents
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }

        public static void Schreibe(string pfad, short[] samples)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(pfad));
            using (BinaryWriter w = new BinaryWriter(File.Create(pfad)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + 2 * samples.Length);
                w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
                w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(88200);
                w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(2 * samples.Length);
                foreach (short s in samples) w.Write(s);
            }
        }
    }
}
