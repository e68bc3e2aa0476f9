// Plain stand-in for the maker's display type box (SCalcTextBox library), which is not
// available: shows its text and lets the user pick the result's display mode.
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SCalcTextBox
{
	public class SCalcTypeBox : DockPanel
	{
		public delegate void DisplayModeChangedEventHandler(object sender, SCalcTextBox.DisplayMode mode);

		private readonly TextBlock _text = new TextBlock();
		private readonly ComboBox _mode = new ComboBox();

		public event DisplayModeChangedEventHandler SelectionChanged;

		public SCalcTypeBox()
		{
			_mode.ItemsSource = Enum.GetNames(typeof(SCalcTextBox.DisplayMode));
			_mode.SelectionChanged += (sender, e) => SelectionChanged?.Invoke(this, (SCalcTextBox.DisplayMode)_mode.SelectedIndex);
			// The selection of the mode list must not reach the containers (the settings' tabs).
			AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((sender, e) => e.Handled = true));
			Children.Add(_text);
			Children.Add(_mode);
			Loaded += (sender, e) => Update();
		}

		public string Text { get; set; }

		//trueならマウスを透過する
		public bool Penetrable
		{
			get { return !IsHitTestVisible; }
			set { IsHitTestVisible = !value; }
		}

		public Brush[] SystemColors { get; set; }

		public void Update()
		{
			_text.Text = Text;
			if (SystemColors != null)
			{
				_text.Foreground = SystemColors[8];
				_mode.Foreground = SystemColors[8];
			}
		}
	}
}
