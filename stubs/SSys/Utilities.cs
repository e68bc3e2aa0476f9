// Stand-in for the maker's SSys library, which is not available: the thread, colour and visual
// tree helpers that the calculator calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SSys
{
	public static class STask
	{
		//アプリケーションのUIスレッドで実行する
		public static void RunOnUIThread(Action action)
		{
			Application.Current.Dispatcher.Invoke(action);
		}
	}

	public class SRGBA
	{
		private SRGBA(Color color)
		{
			Color = color;
		}

		public Color Color { get; private set; }

		public Brush Brush
		{
			get { return new SolidColorBrush(Color); }
		}

		//色、または色の文字列から作成する（不正な文字列は例外）
		public static SRGBA FromObject(object value)
		{
			if (value is Color color)
			{
				return new SRGBA(color);
			}
			return new SRGBA((Color)ColorConverter.ConvertFromString(value.ToString()));
		}

		//#AARRGGBB
		public override string ToString()
		{
			return Color.ToString();
		}
	}

	public static class SDrawing
	{
		public static SolidColorBrush ColorBrush(string color)
		{
			return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
		}
	}

	public static class VisualTreeUtil
	{
		//リストボックスの項目の中から名前かタグが一致する要素を探す
		public static FrameworkElement FindListBoxItemVisual(ListBox listBox, object item, string name)
		{
			var container = listBox.ItemContainerGenerator.ContainerFromItem(item) as DependencyObject;
			return container == null ? null : FindVisual(container, name);
		}

		private static FrameworkElement FindVisual(DependencyObject parent, string name)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child is FrameworkElement element && (element.Name == name || name.Equals(element.Tag)))
				{
					return element;
				}
				var found = FindVisual(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
