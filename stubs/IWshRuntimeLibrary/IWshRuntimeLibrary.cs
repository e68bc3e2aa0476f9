// Replacement for the Windows Script Host interop assembly: the two dispatch interfaces of
// WScript.Shell that the settings window casts to.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	[ComImport]
	[Guid("41904400-BE18-11D3-A28B-00104BD35090")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface WshShell
	{
		[DispId(0x3EA)]
		object CreateShortcut(string PathLink);
	}

	[ComImport]
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWshShortcut
	{
		[DispId(0x3ED)]
		string TargetPath { get; }
	}
}
