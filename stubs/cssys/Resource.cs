// Replacement for the maker's cssys library, which is not available: reading embedded text.
using System.IO;
using System.Reflection;
using System.Text;

namespace cssys
{
	public static class Resource
	{
		//埋め込みテキストリソースを読む（assemblyがnullならエントリアセンブリ）
		public static string ReadTextResource(string name, string encoding, Assembly assembly)
		{
			assembly = assembly ?? Assembly.GetEntryAssembly();
			using (var reader = new StreamReader(assembly.GetManifestResourceStream(name), Encoding.GetEncoding(encoding)))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
