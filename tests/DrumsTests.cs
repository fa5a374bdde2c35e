/*
 * Tests that Drums loads WAV samples from the Drums folder under the user's documents. A file
 * named "036 Rock Kick" fills row 1 of ReDrum and LiDrum and gives Drumname[36]. A frequency
 * selects its drum's data through GetStereo, GetMono and GetIndex. 24-bit data and unknown chunks
 * are read correctly. Each test writes its files with WavDatei before it constructs Drums.
 */
using System.IO;
using Xunit;

namespace Synth.Tests
{
    public class DrumsTests
    {
        static readonly string Ordner = Path.Combine(WavDatei.Documents, "MusikLabor", "Waves", "Drums");

        [Fact]
        public void LaedtDieDrumSamplesAusDemDrumsOrdner()
        {
            WavDatei.Schreibe(Path.Combine(Ordner, "036 Rock Kick.wav"), new short[] { 100, -200, 300 });

            Drums drums = new Drums();

            // Only three samples are written, so the fourth value, 0, shows that the row is longer
            // than the file's data and is left at zero past it.
            Assert.Equal(new short[] { 100, -200, 300, 0 },
                new[] { drums.ReDrum[1, 0], drums.ReDrum[1, 1], drums.ReDrum[1, 2], drums.ReDrum[1, 3] });
            // LiDrum holds the same mono data as ReDrum.
            Assert.Equal(-200, drums.LiDrum[1, 1]);
            Assert.Equal("036 Rock Kick", drums.Drumname[36]);
        }

        [Fact]
        public void JederTonSpieltSeineEigeneTrommel()
        {
            WavDatei.Schreibe(Path.Combine(Ordner, "081 Open Triangle.wav"), new short[] { 81 });

            Drums drums = new Drums();
            short[] re, li;
            float[] mono;
            drums.GetStereo(880, out re, out li);
            drums.GetMono(880, out mono);

            Assert.Equal(81, re[0]);
            Assert.Equal(81, mono[0]);
            Assert.Equal(10, drums.GetIndex(110));
        }

        [Fact]
        public void LiestWav24BitUndUeberspringtFremdeChunks()
        {
            // 24 Bit 0x123456 ergibt 16 Bit 0x1234; der LIST-Chunk vor data ist kein Sample.
            WavDatei.Schreibe(Path.Combine(Ordner, "037 Side Stick.wav"), 24, new byte[0], new byte[] { 0x56, 0x34, 0x12 });
            // This is a complete 12-byte chunk: the tag LIST, its little-endian length 4, then
            // four payload bytes that must not reach ReDrum[3, 0].
            byte[] list = { (byte)'L', (byte)'I', (byte)'S', (byte)'T', 4, 0, 0, 0, 1, 2, 3, 4 };
            WavDatei.Schreibe(Path.Combine(Ordner, "038 Acoustic Snare.wav"), 16, list, new byte[] { 100, 0 });

            Drums drums = new Drums();

            Assert.Equal(0x1234, drums.ReDrum[2, 0]);
            Assert.Equal(100, drums.ReDrum[3, 0]);
        }
    }
}
