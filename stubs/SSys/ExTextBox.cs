// Stand-in for the maker's SSys library, which is not available: a text box that validates its
// text on each change.
using System.Windows.Controls;
using System.Windows.Media;

namespace SSys
{
	//エラーの文字列を返す（正常ならnull）
	public delegate string ValidationEventHandler(object sender, string text);

	public class ExTextBox : TextBox
	{
		public event ValidationEventHandler Validation;

		//エラーをこのテキストボックス自身で表示するか
		public bool ErrorHandling { get; set; }

		public ExTextBox()
		{
			// Text set while the box is being built (for example by a binding) is not validated.
			TextChanged += (sender, e) =>
			{
				if (IsLoaded && Validation != null)
				{
					Validate();
				}
			};
		}

		private void Validate()
		{
			var error = Validation(this, Text);
			if (!ErrorHandling)
			{
				return;
			}

			if (error != null)
			{
				BorderBrush = Brushes.Red;
				ToolTip = error;
			}
			else
			{
				ClearValue(BorderBrushProperty);
				ClearValue(ToolTipProperty);
			}
		}
	}
}
