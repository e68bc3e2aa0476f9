// Replacement for the maker's cssys library, which is not available: text file writing.
using System.IO;

namespace cssys
{
	public static class SFiles
	{
		//テキストファイルを書き込む（appendなら追記）
		public static void WriteTextFile(string path, string text, bool append)
		{
			if (append)
			{
				File.AppendAllText(path, text);
			}
			else
			{
				File.WriteAllText(path, text);
			}
		}
	}
}
