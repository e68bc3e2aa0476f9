// Replacement for the maker's cssys library, which is not available: listing a folder's entries
// through a callback.
using System;
using System.IO;

namespace cssys
{
	public enum FileKind { File, Directory }

	public enum FindFirstFileReturn { Continue, Break }

	public class SPath
	{
		internal SPath(string path)
		{
			Name = Path.GetFileName(path);
		}

		//ファイル名
		public string Name { get; private set; }
	}

	public static class FileUtil
	{
		//フォルダの項目ごとにコールバックを呼ぶ（Breakが返るまで）
		public static void FindFirstFile(string dir, bool recursive, bool directories, Func<SPath, FileKind, FindFirstFileReturn> callback)
		{
			var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			var entries = directories ? Directory.GetFileSystemEntries(dir, "*", option) : Directory.GetFiles(dir, "*", option);
			Array.Sort(entries, StringComparer.OrdinalIgnoreCase);
			foreach (var entry in entries)
			{
				var kind = Directory.Exists(entry) ? FileKind.Directory : FileKind.File;
				if (callback(new SPath(entry), kind) == FindFirstFileReturn.Break)
				{
					break;
				}
			}
		}
	}
}
