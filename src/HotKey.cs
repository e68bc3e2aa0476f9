/*
 * Parses a gesture string such as "Ctrl+Alt+C" into a key and modifiers and registers it with
 * Windows against the main window's handle under one fixed id. When the matching WM_HOTKEY message
 * reaches WndProc, the main window's visibility is toggled. WndProc has to be hooked into the
 * window's message loop, and Register does nothing until that window has a handle. A HotKey built
 * earlier therefore stays unregistered until Register is called again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace SxCalculator
{
	/// <summary>
	/// 計算機の表示・非表示を切り替えるホットキー
	/// </summary>
	public class HotKey
	{
		/// <summary>
		/// One id serves every HotKey instance, so the main window holds at most one such hotkey at
		/// a time.
		/// </summary>
		private const int HotKeyId = 1;
		private const int WM_HOTKEY = 0x0312;

		[DllImport("user32.dll")]
		private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

		[DllImport("user32.dll")]
		private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		private readonly KeyGesture _gesture;

		/// <summary>
		/// 「Ctrl+Alt+C」のような文字列から作成する（使えない文字列は例外）
		/// </summary>
		/// <param name="register">trueなら表示切り替えのホットキーとして登録する</param>
		public HotKey(string key, bool register = true)
		{
			_gesture = (KeyGesture)new KeyGestureConverter().ConvertFromInvariantString(key);
			// A gesture whose key is Key.None is rejected with the same exception type as text
			// that cannot be used.
			if (_gesture.Key == System.Windows.Input.Key.None)
			{
				throw new ArgumentException(key);
			}
			Key = key;

			if (register)
			{
				Register();
			}
		}

		public string Key { get; private set; }

		/// <summary>
		/// メインウインドウにこのホットキーを登録する（前のホットキーは解除）
		/// </summary>
		/// <remarks>ウインドウのハンドルがまだない時は何もしない。Windowsに断られても例外にしない</remarks>
		internal void Register()
		{
			var hwnd = MainWindow.Self == null ? IntPtr.Zero : new WindowInteropHelper(MainWindow.Self).Handle;
			if (hwnd == IntPtr.Zero)
			{
				return;
			}
			// Unregistering the fixed id first lets the new gesture replace whatever was
			// registered before under it.
			UnregisterHotKey(hwnd, HotKeyId);
			// ModifierKeys has the same bit values as RegisterHotKey's MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN.
			RegisterHotKey(hwnd, HotKeyId, (uint)_gesture.Modifiers, (uint)KeyInterop.VirtualKeyFromKey(_gesture.Key));
		}

		/// <summary>
		/// メインウインドウのメッセージ処理：ホットキーで表示を切り替える
		/// </summary>
		internal static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// wParam carries the id of the hotkey that fired; other ids and other messages fall
			// through with handled left false.
			if (msg == WM_HOTKEY && wParam.ToInt32() == HotKeyId)
			{
				MainWindow.Self.IsShow = !MainWindow.Self.IsShow;
				handled = true;
			}
			return IntPtr.Zero;
		}
	}
}
