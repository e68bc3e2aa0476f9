// Stand-in for the maker's SSys library, which is not available: a label that acts as a link.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SSys
{
	public class SHyperLink : Label
	{
		//クリックされた時の処理（引数は表示内容）
		public Action<string> OnClickLink { get; set; }

		public SHyperLink()
		{
			Foreground = Brushes.Blue;
			Cursor = Cursors.Hand;
			MouseLeftButtonUp += (sender, e) => OnClickLink?.Invoke(Content?.ToString());
		}
	}
}
