/*
 * Checks two helper behaviours: OldC.sprintf's width, zero-padding and literal-percent output, and
 * FileUtil.FindFirstFile's listing of a folder's files in name order, stopping as soon as the
 * callback returns Break.
 */
using System.Collections.Generic;
using System.IO;
using cssys;
using Xunit;

namespace SxCalculator.Tests
{
	// The skin names of the Skins tab and the script list of the Scripts tab.
	public class FileRulesTests
	{
		[Fact]
		public void SkinNamesAreNumberedWithThreeDigits()
		{
			Assert.Equal("dir\\skin_007.skn", OldC.sprintf("%s\\skin_%03d.skn", "dir", 7));
			// Traced: -7 becomes "-7" and, because of the 0 flag, the sign stays in front while
			// "7" is zero-padded to width 3 minus one, giving "-07"; %3s pads "x" with two spaces
			// on the left, and %% gives one percent sign.
			Assert.Equal("-07|  x|100%", OldC.sprintf("%03d|%3s|%d%%", -7, "x", 100));
		}

		[Fact]
		public void ScriptListHoldsTheFolderFilesUntilBreak()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			// The files are written b before a, so the expected order a, b shows the listing is
			// sorted by name rather than by creation order.
			File.WriteAllText(Path.Combine(dir, "b.js"), "");
			File.WriteAllText(Path.Combine(dir, "a.js"), "");
			// With the third argument false only files are listed, so this subfolder must not
			// appear in either result.
			Directory.CreateDirectory(Path.Combine(dir, "sub"));

			var names = new List<string>();
			FileUtil.FindFirstFile(dir, false, false, (path, kind) =>
			{
				names.Add(path.Name);
				return FindFirstFileReturn.Continue;
			});
			var first = new List<string>();
			FileUtil.FindFirstFile(dir, false, false, (path, kind) =>
			{
				first.Add(path.Name);
				// Returning Break from the first callback stops the walk after one entry, so only
				// the first name in sorted order is collected.
				return FindFirstFileReturn.Break;
			});

			Assert.Equal(new[] { "a.js", "b.js" }, names);
			Assert.Equal(new[] { "a.js" }, first);
			Directory.Delete(dir, true);
		}
	}
}
