// Replacement for the maker's RegisterStartup helper, which is not available: adds or removes a
// shortcut in the user's Startup folder through WScript.Shell (late-bound COM, Windows only).
//   RegisterStartup Reg <name> <target> <arguments> <description> <icon index>
//   RegisterStartup Unreg <name>
// Exits 0 on success, 1 on failure.
using System;
using System.IO;

namespace RegisterStartup
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), args[1] + ".lnk");
				if (args[0] == "Reg")
				{
					dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
					dynamic shortcut = shell.CreateShortcut(path);
					shortcut.TargetPath = args[2];
					shortcut.Arguments = args[3];
					shortcut.Description = args[4];
					shortcut.IconLocation = args[2] + "," + args[5];
					shortcut.WorkingDirectory = Path.GetDirectoryName(args[2]);
					shortcut.Save();
					return 0;
				}
				if (args[0] == "Unreg")
				{
					File.Delete(path);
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
