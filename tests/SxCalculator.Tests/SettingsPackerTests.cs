/*
 * Calls the SettingsPacker helper's Main in-process with the same arguments as its command line.
 * The first test packs a temporary settings folder, unpacks it elsewhere and compares the files
 * byte for byte. The second test feeds a file without the signature and expects a non-zero exit
 * code and no target folder.
 */
using System.IO;
using Xunit;

namespace SxCalculator.Tests
{
	// Settings export and import through the SettingsPacker helper.
	public class SettingsPackerTests
	{
		[Fact]
		public void PackThenUnpackGivesBackTheSameFiles()
		{
			var root = Directory.CreateTempSubdirectory().FullName;
			var settings = Directory.CreateDirectory(Path.Combine(root, "settings")).FullName;
			File.WriteAllText(Path.Combine(settings, "settings.txt"), "KeyType=RoundCornerGradient2\n");
			// Bytes 0 and 255 make sure binary content, not just text, survives the zip round trip
			// unchanged.
			File.WriteAllBytes(Path.Combine(settings, "history.txt"), new byte[] { 0, 1, 2, 255 });
			var file = Path.Combine(root, "out.set");
			var restored = Path.Combine(root, "restored");

			// Pack takes the mode, signature, source folder and output file; unpack takes the
			// signature, then the packed file, then the target folder.
			Assert.Equal(0, SettingsPacker.Program.Main(new[] { "pack", "SXCL", settings, file }));
			Assert.Equal(0, SettingsPacker.Program.Main(new[] { "unpack", "SXCL", file, restored }));

			Assert.Equal(File.ReadAllBytes(Path.Combine(settings, "settings.txt")), File.ReadAllBytes(Path.Combine(restored, "settings.txt")));
			Assert.Equal(File.ReadAllBytes(Path.Combine(settings, "history.txt")), File.ReadAllBytes(Path.Combine(restored, "history.txt")));
			Directory.Delete(root, true);
		}

		[Fact]
		public void FileWithoutTheSignatureIsRefused()
		{
			var root = Directory.CreateTempSubdirectory().FullName;
			var file = Path.Combine(root, "other.set");
			File.WriteAllText(file, "not a settings file");

			// Main reads the first four bytes, "not ", and they differ from the ASCII of SXCL, so
			// it returns 2 before any extraction.
			Assert.NotEqual(0, SettingsPacker.Program.Main(new[] { "unpack", "SXCL", file, Path.Combine(root, "settings") }));
			// Because the signature is checked before ExtractToDirectory runs, the target folder
			// is never created.
			Assert.False(Directory.Exists(Path.Combine(root, "settings")));
			Directory.Delete(root, true);
		}
	}
}
