// Stand-in for the maker's SSys library, which is not available: message boxes shown through
// System.Windows.MessageBox.
using System.Windows;

namespace SSys
{
	public class SMessageBox
	{
		private readonly string _text;
		private readonly string _title;
		private readonly MessageBoxButton _button;
		private readonly MessageBoxImage _image;

		private SMessageBox(string text, string title, MessageBoxButton button, MessageBoxImage image)
		{
			_text = text;
			_title = title ?? string.Empty;
			_button = button;
			_image = image;
		}

		public static SMessageBox Info(string text, string title = null)
		{
			return new SMessageBox(text, title, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public static SMessageBox Error(string text, string title = null)
		{
			return new SMessageBox(text, title, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		public static SMessageBox YesNo(string text, string title = null)
		{
			return new SMessageBox(text, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
		}

		//OKかYesでtrue、それ以外はfalse
		public bool? ShowDialog()
		{
			var result = MessageBox.Show(_text, _title, _button, _image);
			return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
		}
	}
}
