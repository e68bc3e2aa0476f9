// Plain stand-in for the maker's calculator text box (SCalcTextBox), which is not available: it
// draws the Colors tab's preview of an expression or a result in the set colours.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SCalcTextBox
{
	public class SCalcTextBox : Border
	{
		public enum DisplayMode { Decimal, Hexadecimal, Octal, Binary }

		// Numbers, names, brackets, operators, spaces and any other character, in that order.
		private static readonly Regex Token = new Regex(@"(\d+(\.\d+)?)|([A-Za-z_]\w*)|([()])|([-+*/""'^%])|(\s+)|(.)");

		private readonly TextBlock _block = new TextBlock();
		private DisplayMode _resultDisplayMode = DisplayMode.Decimal;

		public SCalcTextBox()
		{
			Child = _block;
			Loaded += (sender, e) => Update();
		}

		public string Text { get; set; }

		//計算結果の表示形式（ReadOnlyの時）
		public DisplayMode ResultDisplayMode
		{
			get { return _resultDisplayMode; }
			set
			{
				_resultDisplayMode = value;
				Update();
			}
		}

		public bool ReadOnly { get; set; }

		//trueならマウスを透過する
		public bool Penetrable
		{
			get { return !IsHitTestVisible; }
			set { IsHitTestVisible = !value; }
		}

		public Brush[] SystemColors { get; set; }

		//「"」を「×」、「'」を「÷」で表示する
		public bool SpecialMulDivChar { get; set; }

		public SCalcTextBox CalcTextBox { get; set; }

		//色を付けて描き直す
		public void Update()
		{
			_block.Inlines.Clear();
			if (SystemColors == null || Text == null)
			{
				return;
			}

			if (ReadOnly)
			{
				_block.Inlines.Add(new Run(FormatResult(Text.Trim(), _resultDisplayMode)) { Foreground = SystemColors[7] });
				return;
			}

			var matches = Token.Matches(Text);
			for (int i = 0; i < matches.Count; i++)
			{
				var match = matches[i];
				var text = match.Value;
				int color = 1;
				if (match.Groups[1].Success)
				{
					color = 2;
				}
				else if (match.Groups[3].Success)
				{
					// A name followed by '(' is a function, any other name a variable.
					var next = i + 1 < matches.Count && matches[i + 1].Groups[6].Success ? i + 2 : i + 1;
					color = next < matches.Count && matches[next].Value == "(" ? 4 : 5;
				}
				else if (match.Groups[4].Success)
				{
					color = 6;
				}
				else if (match.Groups[5].Success)
				{
					color = 3;
					if (SpecialMulDivChar)
					{
						text = text.Replace("\"", "×").Replace("'", "÷");
					}
				}
				_block.Inlines.Add(new Run(text) { Foreground = SystemColors[color] });
			}
		}

		//数値を表示形式の文字列にする（整数でなければそのまま）
		private static string FormatResult(string text, DisplayMode mode)
		{
			if (mode == DisplayMode.Decimal || !long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
			{
				return text;
			}
			var radix = mode == DisplayMode.Hexadecimal ? 16 : mode == DisplayMode.Octal ? 8 : 2;
			return Convert.ToString(value, radix).ToUpperInvariant();
		}
	}
}
