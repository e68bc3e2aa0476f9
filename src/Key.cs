/*
 * Draws a calculator button as a single bordered box whose corner shape and gradient fill come
 * from a key type and a colour array. It swaps between the normal and mouse-over gradients as the
 * pointer enters and leaves, and plays a shared click sound on each click. Update must be called
 * before the key shows any fill, because both brushes start as null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SxCalculator
{
	/// <summary>
	/// 計算機のキー
	/// </summary>
	public class Key : Button
	{
		//SettingsViewはこの順で一覧にしてインデックスをキャストする
		public enum KeyTypes
		{
			SquareGradient1,
			SquareGradient2,
			SquareGradient3,
			SquareGradient4,
			RoundCornerGradient1,
			RoundCornerGradient2,
			RoundCornerGradient3,
			RoundCornerGradient4,
		}

		/// <summary>
		/// One player is shared by every key, so a click on another key restarts the same sound
		/// instead of playing a second copy.
		/// </summary>
		private static readonly MediaPlayer _sound = new MediaPlayer();
		private readonly Border _border;
		private Brush _keyBrush;
		private Brush _mouseOverBrush;

		static Key()
		{
			_sound.Open(new Uri(System.IO.Path.Combine(AppContext.BaseDirectory, "Sounds", "key.wav")));
		}

		public Key()
		{
			//キーの見た目は枠だけ（角と色はUpdateで設定）
			var border = new FrameworkElementFactory(typeof(Border), "border");
			var content = new FrameworkElementFactory(typeof(ContentPresenter));
			content.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
			content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			border.AppendChild(content);
			Template = new ControlTemplate(typeof(Button)) { VisualTree = border };
			// Building the visual tree now is what lets FindName return the border inside the
			// constructor.
			ApplyTemplate();
			_border = (Border)Template.FindName("border", this);
			_border.BorderThickness = new Thickness(1);

			MouseEnter += (sender, e) => _border.Background = _mouseOverBrush;
			MouseLeave += (sender, e) => _border.Background = _keyBrush;
		}

		/// <summary>
		/// キーの種類と配色（9:キー、10:キーのテキスト、11:キーの枠、12:マウスオーバー）を反映する
		/// </summary>
		public void Update(KeyTypes type, Brush[] colors)
		{
			_keyBrush = Gradient(type, ((SolidColorBrush)colors[9]).Color);
			_mouseOverBrush = Gradient(type, ((SolidColorBrush)colors[12]).Color);
			// Choosing by IsMouseOver keeps the right brush when colours change while the pointer
			// is over the key.
			_border.Background = IsMouseOver ? _mouseOverBrush : _keyBrush;
			_border.BorderBrush = colors[11];
			// The four RoundCorner types follow the four Square types in the enum, so this
			// comparison gives 6-unit corners to exactly those four.
			_border.CornerRadius = new CornerRadius(type >= KeyTypes.RoundCornerGradient1 ? 6 : 0);
			Foreground = colors[10];
		}

		//キーの色のグラデーション（種類ごとに４通り）
		private static Brush Gradient(KeyTypes type, Color color)
		{
			var light = Mix(color, Colors.White, 0.5);
			var dark = Mix(color, Colors.Black, 0.3);
			// The remainder gives SquareGradientN and RoundCornerGradientN the same style:
			// RoundCornerGradient3 is 6, and 6 % 4 = 2 picks the 45-degree light-to-dark brush.
			switch ((int)type % 4)
			{
				case 0:
					return new LinearGradientBrush(light, color, 90);
				case 1:
					return new LinearGradientBrush(color, dark, 90);
				case 2:
					return new LinearGradientBrush(light, dark, 45);
				default:
					return new RadialGradientBrush(light, color);
			}
		}

		private static Color Mix(Color color, Color other, double rate)
		{
			// Each channel moves the given fraction toward the other colour, and alpha is kept
			// from the first. For example, R 200 mixed with white at 0.5 gives 200 + 55 * 0.5 =
			// 227.5, cast to 227.
			return Color.FromArgb(color.A, (byte)(color.R + (other.R - color.R) * rate), (byte)(color.G + (other.G - color.G) * rate), (byte)(color.B + (other.B - color.B) * rate));
		}

		//クリック音を鳴らす
		protected override void OnClick()
		{
			_sound.Volume = MainWindow.Settings.SeVolume;
			// Rewinding the shared player makes a repeated click replay the sound from its start.
			_sound.Position = TimeSpan.Zero;
			_sound.Play();
			base.OnClick();
		}
	}
}
