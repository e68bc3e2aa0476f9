// Replacement for the maker's ColorDialog library, which is not available: a colour picker
// through Windows Forms' ColorDialog, and an image picker for the background.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SSys;

namespace ColorDialog
{
	public class ColorDialog
	{
		public SRGBA Color { get; set; }

		//色を選ぶ（アルファ値は元のまま）
		public bool? ShowDialog()
		{
			var color = Color.Color;
			using (var dialog = new System.Windows.Forms.ColorDialog())
			{
				dialog.FullOpen = true;
				dialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return false;
				}
				Color = SRGBA.FromObject(System.Windows.Media.Color.FromArgb(color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B));
				return true;
			}
		}
	}

	public class BrushDialog
	{
		public Brush ColorBrush { get; set; }

		//画像ファイルを選んで画像ブラシにする
		public bool? ShowDialog()
		{
			var dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Filter = "Image (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
			if (dialog.ShowDialog() != true)
			{
				return false;
			}
			ColorBrush = new ImageBrush(new BitmapImage(new Uri(dialog.FileName))) { Stretch = Stretch.UniformToFill };
			return true;
		}
	}
}
