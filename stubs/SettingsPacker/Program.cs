// Replacement for the maker's SettingsPacker helper, which is not available: packs the settings
// folder into one file (a signature, then a zip of the folder) and unpacks it again.
//   SettingsPacker pack <signature> <dir> <file>
//   SettingsPacker unpack <signature> <file> <dir>
// Exits 0 on success, non-zero on any failure.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace SettingsPacker
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				var signature = Encoding.ASCII.GetBytes(args[1]);
				if (args[0] == "pack")
				{
					using (var file = File.Create(args[3]))
					{
						file.Write(signature, 0, signature.Length);
						ZipFile.CreateFromDirectory(args[2], file);
					}
					return 0;
				}
				if (args[0] == "unpack")
				{
					using (var file = File.OpenRead(args[2]))
					{
						var head = new byte[signature.Length];
						if (file.Read(head, 0, head.Length) != head.Length || !head.SequenceEqual(signature))
						{
							return 2;
						}
						ZipFile.ExtractToDirectory(file, args[3], true);
					}
					return 0;
				}
				return 1;
			}
			catch (Exception)
			{
				return 1;
			}
		}
	}
}
