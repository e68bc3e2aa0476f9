using System.Windows;

namespace SxCalculator
{
	/// <summary>
	/// アプリケーション（MainWindowを開く）
	/// </summary>
	public partial class App : Application
	{
	}
}
