/*
 * Saves a preset to a temporary file and checks that it reads back as UTF-16 lines: a version
 * header, then the three bell times.
 */
using System.IO;
using System.Text;
using Xunit;

namespace DalvoLio.Tests {
	public class PresetHappyoTests {
		[Fact]
		public void SaveWritesTheVersionedDataset() {
			string file = Path.GetTempFileName();
			PresetHappyo preset = new PresetHappyo { File = file, Bell1 = 10, Bell2 = 12.5, Bell3 = 5 };
			preset.Save();
			string[] lines = File.ReadAllLines(file, Encoding.Unicode);
			// Deleting the file before asserting means a failed assertion still leaves no
			// temporary file behind.
			File.Delete(file);
			Assert.Equal(new[] { "#Dataset for " + Properties.Resources.Version, "BelTime=10", "PrTime=" + 12.5.ToString(), "QATime=5" }, lines);
			Assert.Contains("1.41", Properties.Resources.Version);
		}
	}
}
