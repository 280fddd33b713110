/*
 * Checks that each of the three embedded chimes begins with a WAV file header.
 */
using System.IO;
using System.Text;
using Xunit;

namespace DalvoLio.Tests {
	public class ResourcesTests {
		[Fact]
		public void ChimesAreWaveStreams() {
			foreach (Stream chime in new Stream[] { Properties.Resources.firstbell, Properties.Resources.secondbell, Properties.Resources.thirdbell }) {
				byte[] head = new byte[12];
				chime.Read(head, 0, 12);
				// Bytes 0–3 must read RIFF and bytes 8–11 must read WAVE; bytes 4–7 hold the chunk
				// size and are not checked.
				Assert.Equal("RIFF", Encoding.ASCII.GetString(head, 0, 4));
				Assert.Equal("WAVE", Encoding.ASCII.GetString(head, 8, 4));
			}
		}
	}
}
