using System.IO;
using Xunit;

namespace Synth.Tests
{
    public class SamplePKGTests
    {
        [Fact]
        public void SpeichertInNeuenOrdnerUndLiestZurueck()
        {
            string ordner = Path.Combine(WavDatei.Documents, "MusikLabor", "SPTest");
            // Deleting any earlier folder forces SaveSamplePack to create it anew, which is the
            // case this test covers.
            if (Directory.Exists(ordner)) Directory.Delete(ordner, true);

            SamplePKG pack = new SamplePKG { GMNr = 42, Name = "Orgel", Copyright = "Test" };
            pack.SaveSamplePack("SPTest", "Orgel");

            SamplePKG gelesen = new SamplePKG();
            gelesen.LoadSamplePack(1, "Orgel", "SPTest");
            Assert.Equal(new object[] { 42, "Orgel", "Test" }, new object[] { gelesen.GMNr, gelesen.Name, gelesen.Copyright });
        }
    }
}
