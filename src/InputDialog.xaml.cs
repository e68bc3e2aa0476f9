/*
 * Prompts for one line of text, starting from the given value fully selected, and exposes the
 * edited text through Input once OK has set a true DialogResult.
 */
using System.Windows;

namespace SxCalculator
{
	/// <summary>
	/// 文字列の入力ダイアログ
	/// </summary>
	public partial class InputDialog : SSys.SDialog
	{
		public InputDialog(string title, string message, string input)
		{
			InitializeComponent();

			this.IsMinimizeButtonEnabled = false;
			Title = title;
			_message.Content = message;
			_input.Text = input;
		}

		//入力された文字列
		public string Input
		{
			get { return _input.Text; }
		}

		private void Dialog_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();

			_ok.Content = MainWindow.GetStr("OK", "OK");
			_cancel.Content = MainWindow.GetStr("Cancel", "キャンセル");
			_input.Focus();
			// Selecting all lets typing replace the initial value outright.
			_input.SelectAll();
		}

		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
