/*
 * A test helper that writes mono 44.1 kHz PCM WAV files. The short-array overload packs the
 * samples into 16-bit bytes and passes them to the general writer. That writer emits the RIFF
 * header, the fmt chunk, any extra chunks, and then the data chunk.
 */
using System;
using System.IO;

namespace Synth.Tests
{
    /// <summary>
    /// Schreibt eine Mono-WAV-Datei mit 44-Byte-Kopf, wie sie Drums und SamplePKG lesen.
    /// </summary>
    static class WavDatei
    {
        public static string Documents
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }

        public static void Schreibe(string pfad, short[] samples)
        {
            byte[] daten = new byte[2 * samples.Length];
            Buffer.BlockCopy(samples, 0, daten, 0, daten.Length);
            Schreibe(pfad, 16, new byte[0], daten);
        }

        /// <summary>
        /// vorDaten (ganze Chunks samt Kopf) stehen zwischen fmt- und data-Chunk.
        /// </summary>
        public static void Schreibe(string pfad, short bits, byte[] vorDaten, byte[] daten)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(pfad));
            // Bytes per frame for one channel: 2 for 16 bits and 3 for 24. It serves as the block
            // align, and times 44100 as the byte rate.
            short block = (short)(bits / 8);
            using (BinaryWriter w = new BinaryWriter(File.Create(pfad)))
            {
                // The RIFF size counts everything after this field: 4 bytes for WAVE, 24 for the
                // fmt chunk and 8 for the data header make the 36, plus the extra chunks and the
                // data. For example, three 16-bit samples give 36 + 0 + 6 = 42.
                w.Write("RIFF".ToCharArray()); w.Write(36 + vorDaten.Length + daten.Length);
                w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
                // Format tag 1 (PCM), one channel, 44100 samples per second.
                w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(44100 * block);
                w.Write(block); w.Write(bits);
                w.Write(vorDaten);
                w.Write("data".ToCharArray()); w.Write(daten.Length);
                w.Write(daten);
            }
        }
    }
}
