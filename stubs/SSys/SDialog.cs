// Stand-in for the maker's SSys library, which is not available: the base class of the
// calculator's dialogs.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SSys
{
	public class SDialog : Window
	{
		private const int GWL_STYLE = -16;
		private const int WS_MINIMIZEBOX = 0x20000;

		[DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		//最小化ボタンを表示するか
		public bool IsMinimizeButtonEnabled { get; set; } = true;

		//Escキーで閉じるか（ShowDialogはfalseを返す）
		public bool DefaultReturnFalse { get; set; } = true;

		public SDialog()
		{
			PreviewKeyDown += (sender, e) =>
			{
				if (DefaultReturnFalse && e.Key == Key.Escape)
				{
					Close();
				}
			};
		}

		//Loadedの最初に呼ばれる初期化
		public virtual void Initialize()
		{
			if (!IsMinimizeButtonEnabled)
			{
				var hwnd = new WindowInteropHelper(this).Handle;
				SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MINIMIZEBOX);
			}
		}
	}
}
