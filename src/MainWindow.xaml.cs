/*
 * Builds the calculator's main window and the state other windows share through static members:
 * the data folder, the loaded settings, a few images and this instance. The constructor fixes the
 * order: AppDataFolder must exist before Settings is created, and settings, variables, histories
 * and scripts load before colours are applied. Its buttons open the settings, variables, output
 * and help windows. The output dialog is kept as a single instance that follows this window.
 * Scripts from the scripts folder run in one JavaScript engine, whose print calls fill the output
 * list and whose functions join the autocomplete names.
 */
using CsCalcLib;
using Jint;
using Jint.Runtime;
using SSys;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SxCalculator
{
	/// <summary>
	/// 計算機のメインウインドウ（ダイアログを開くキーと履歴）
	/// </summary>
	public partial class MainWindow : Window
	{
		//--------------------------------------------------------------------
		// Static members.
		//--------------------------------------------------------------------

		//UIの反映を待つ時間
		public const int UIWaitTimeInMilliSeconds = 100;

		//スキンのキャプチャ前に待つ時間
		public const int SkinSaveWaitTimeInMilliSeconds = 500;

		/// <summary>
		/// Created in the constructor; Key reads its sound volume and the other windows read their
		/// values through it, so none of them works before a MainWindow exists.
		/// </summary>
		public static Settings Settings { get; private set; }

		/// <summary>
		/// HotKey and Settings.LoadSkin reach the window through this, so it is assigned before
		/// anything else in the constructor.
		/// </summary>
		public static MainWindow Self { get; private set; }

		public static Dictionary<string, ImageSource> Images { get; private set; } = new Dictionary<string, ImageSource>();

		//%APPDATA%\SxCalculator
		public static string AppDataFolder { get; private set; }

		//UIの言語が日本語ならja、それ以外はen
		public static string GetStr(string en, string ja)
		{
			// A Japanese UI culture returns the ja text; every other culture, including the
			// invariant one, returns the en text.
			return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? ja : en;
		}

		//--------------------------------------------------------------------
		// Fields.
		//--------------------------------------------------------------------

		private OutputDialog _outputDialog;
		private List<string> _scriptFunctions = new List<string>();

		//計算機が補完する名前
		private List<string> _autoCompleteNames = new List<string>();

		//OutputDialogがこのウインドウを動かしている間true
		internal bool IsLocationChanging = false;

		public MainWindow()
		{
			// Self and AppDataFolder are set before Settings is created because the Settings
			// constructor builds its folders from AppDataFolder.
			Self = this;
			AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SxCalculator");
			Directory.CreateDirectory(AppDataFolder);
			Settings = new Settings();
			// A hotkey stored in the settings file is created here while the window still has no
			// handle, so it only gets registered later, in OnSourceInitialized.
			Settings.LoadSettings();
			foreach (var name in new[] { "settings", "varicon", "error", "output" })
			{
				// Each image is stored under its bare name and loaded from the application's
				// resources.
				Images[name] = new BitmapImage(new Uri("pack://application:,,,/Images/" + name + ".png"));
			}

			InitializeComponent();

			_settingsKey.Content = GetStr("Settings", "設定");
			_variablesKey.Content = GetStr("Variables", "変数");
			_outputKey.Content = GetStr("Output", "出力");

			LoadVariables();
			LoadHistories();
			LoadScripts();
			// The autocomplete list is built only after both variables and scripts have loaded,
			// because it joins their names.
			SetupAutoComplete();
			UpdateColorsAndSettings();
		}

		//--------------------------------------------------------------------
		// Properties.
		//--------------------------------------------------------------------

		//計算エンジン
		public CalcMain Calc { get; private set; } = new CalcMain();

		//最後のLoadScriptsのエラー
		public string[] Errors { get; private set; } = new string[0];

		//trueで表示してアクティブに、falseで非表示に
		public bool IsShow
		{
			get { return IsVisible; }
			set
			{
				if (value)
				{
					// Topmost is reapplied on every show so that a changed setting takes effect
					// the next time the window appears.
					Topmost = Settings.TopMostWindow;
					Show();
					Activate();
				}
				else
				{
					Hide();
				}
			}
		}

		private string VariablesPath
		{
			get { return Path.Combine(AppDataFolder, "variables.txt"); }
		}

		//スクリプトフォルダ
		internal static string ScriptsDir
		{
			get { return Path.Combine(AppDataFolder, "script\\scripts"); }
		}

		//--------------------------------------------------------------------
		// Event handlers.
		//--------------------------------------------------------------------

		//ハンドルができたらホットキーを登録
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The hook goes in before Register so that the WM_HOTKEY message has a receiver as
			// soon as the hotkey exists.
			HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(HotKey.WndProc);
			Settings.ShowHotKey.Register();
		}

		private void SettingsKey_Click(object sender, RoutedEventArgs e)
		{
			new SettingsView() { Owner = this }.ShowDialog();
		}

		private void VariablesKey_Click(object sender, RoutedEventArgs e)
		{
			new Variables() { Owner = this, Calc = Calc }.ShowDialog();
		}

		private void OutputKey_Click(object sender, RoutedEventArgs e)
		{
			// Only one output dialog exists at a time; OnCloseOutputDialog clears the field so
			// that the next click creates a fresh one.
			if (_outputDialog == null)
			{
				_outputDialog = new OutputDialog() { Owner = this };
				_outputDialog.Show();
			}
			_outputDialog.Activate();
		}

		//仕様書を開く
		private void HelpKey_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo()
			{
				FileName = GetStr("https://www.vendor.example/SxCalculator_en.html", "https://www.vendor.example/SxCalculator.html"),
				UseShellExecute = true,
			});
		}

		//出力ダイアログを一緒に動かす（右端に１ピクセル重ねる）
		private void Window_LocationChanged(object sender, EventArgs e)
		{
			// The move is skipped when the output dialog itself is moving this window, so the two
			// windows do not keep moving each other.
			if (IsLocationChanging || _outputDialog == null)
			{
				return;
			}

			// The dialog's own flag is raised for the duration of the move, the counterpart of the
			// guard above.
			_outputDialog.IsLocationChanging = true;
			// For example, Left 100 and Width 300 put the dialog at 399, one pixel over this
			// window's right edge.
			_outputDialog.Left = Left + Width - 1;
			_outputDialog.Top = Top;
			_outputDialog.IsLocationChanging = false;
		}

		//出力ダイアログが閉じられた
		public void OnCloseOutputDialog()
		{
			_outputDialog = null;
		}

		//--------------------------------------------------------------------
		// Settings, variables and histories.
		//--------------------------------------------------------------------

		//設定をこのウインドウに反映
		public void UpdateColorsAndSettings()
		{
			var colors = Settings.SystemColors;
			Topmost = Settings.TopMostWindow;

			//背景（画像の時はオーバーカラーを重ねる）
			_border.Background = Settings.HasBgBrush ? Settings.BgBrush : colors[0];
			// The over colour applies only over an image background; a plain colour, or no
			// background brush, leaves the layer empty.
			_overColor.Background = (Settings.HasBgBrush && Settings.HasBgOverColor && Settings.BgBrush is ImageBrush) ? SDrawing.ColorBrush(Settings.BgOverColor) : null;
			_border.BorderBrush = colors[17];

			foreach (var key in new[] { _settingsKey, _variablesKey, _outputKey, _helpKey })
			{
				// Key.Update reads indices 9 to 12 of this same colour array.
				key.Update(Settings.KeyType, colors);
			}
			_helpKey.Visibility = Settings.DisplayHelpButton ? Visibility.Visible : Visibility.Collapsed;

			_history.Background = colors[13];
			_history.Foreground = colors[14];
			_history.Resources["HistorySelectedBackground"] = colors[15];
			_history.Resources["HistorySelectedText"] = colors[16];
		}

		//変数を「名前 = 値」の行で保存
		public void SaveVariables()
		{
			// Each value is written as its String text, which LoadVariables reads back by
			// splitting at the first '='.
			File.WriteAllLines(VariablesPath, Calc.AssignedVariables.Select(v => v.Key + " = " + v.Value.String));
		}

		//保存した変数を読み込み（不正な行は読み飛ばす）
		private void LoadVariables()
		{
			if (!File.Exists(VariablesPath))
			{
				return;
			}

			// The lite edition allows at most one variable, as in the Variables dialog.
			foreach (var line in File.ReadAllLines(VariablesPath).Take(1))
			{
				try
				{
					// For example, "x = 5" splits into "x " and " 5", which are then trimmed. A
					// line without '=' gives one part, so pair[1] throws and that line is skipped
					// like any other failure.
					var pair = line.Split('=', 2);
					Calc.AddVariable(pair[0].Trim(), new SCValue(pair[1].Trim()), false);
				}
				catch (Exception)
				{
					//Nop
				}
			}
		}

		//履歴を読み込み（最後のHistoryMaxCount個）
		public void LoadHistories()
		{
			var path = Path.Combine(Settings.SettingsDir, "history.txt");
			var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
			// With 25 stored lines and a maximum of 20, the first 5 are skipped; with fewer lines
			// than the maximum, nothing is skipped.
			_history.ItemsSource = lines.Skip(Math.Max(0, lines.Length - Settings.HistoryMaxCount)).ToList();
		}

		//このウインドウの画像を「path.jpeg」に保存
		public void SaveWindowCaptureImage(string path)
		{
			// At 96 DPI one device-independent unit is one pixel, so the image has the window's
			// layout size.
			var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(this);
			var encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			// The extension is appended here, so callers pass the path without it.
			using (var stream = File.Create(path + ".jpeg"))
			{
				encoder.Save(stream);
			}
		}

		//--------------------------------------------------------------------
		// Scripts.
		//--------------------------------------------------------------------

		//スクリプトフォルダのすべてのスクリプトを１つのエンジンで実行
		public void LoadScripts()
		{
			Directory.CreateDirectory(ScriptsDir);
			// A new engine is made on every call, so functions from an earlier load disappear
			// unless their script still defines them.
			var engine = new Engine(options =>
			{
				options.TimeoutInterval(TimeSpan.FromSeconds(Settings.ScriptTimeoutInSeconds));
				if (Settings.DebugMode)
				{
					// A "debugger;" statement breaks into an attached .NET debugger.
					options.DebuggerStatementHandling(Jint.Runtime.Debugger.DebuggerStatementHandling.Clr);
				}
			});
			// The globals present before any script runs are recorded so that only the names added
			// by scripts count as script functions.
			var builtIns = engine.Global.GetOwnPropertyKeys().Select(k => k.ToString()).ToList();

			// The print delegate captures this variable, and it is reset before each file runs, so
			// every printed line is credited to the file being executed.
			string scriptName = null;
			engine.SetValue("print", new Action<string>(text =>
			{
				// The first place of the stack trace is the print call: "at delegate (name:line:column)".
				var line = Regex.Match(engine.Advanced.StackTrace, @":(\d+):\d+\)");
				Settings.Output.Add(new Settings.ScriptOutputLine(text, scriptName, line.Success ? int.Parse(line.Groups[1].Value) : 0));
				_outputDialog?.GoLastLine();
			}));

			var errors = new List<string>();
			cssys.FileUtil.FindFirstFile(ScriptsDir, false, false, (cssys.SPath path, cssys.FileKind kind) =>
			{
				scriptName = path.Name;
				try
				{
					engine.Execute(File.ReadAllText(Path.Combine(ScriptsDir, path.Name)), path.Name);
				}
				catch (JavaScriptException e)
				{
					// The column is shown one-based by adding 1 to the reported start column.
					errors.Add($"'{path.Name}'({e.Location.Start.Line}:{e.Location.Start.Column + 1}) : {e.Message}");
				}
				catch (Exception e)
				{
					errors.Add(e.Message);
				}
				// Continuing after a failure lets the remaining scripts still run.
				return cssys.FindFirstFileReturn.Continue;
			});
			// Errors is replaced on each call, so it holds only the failures from this load.
			Errors = errors.ToArray();

			//スクリプトで定義された関数
			_scriptFunctions = engine.Global.GetOwnPropertyKeys().Select(k => k.ToString())
				.Where(k => !builtIns.Contains(k) && k != "print" && engine.Global.Get(k) is Jint.Native.Function.Function).ToList();
		}

		//補完する名前（変数とスクリプトの関数）を作りなおす
		public void SetupAutoComplete()
		{
			// Variable names come first, then script functions; a name found in both appears
			// twice.
			_autoCompleteNames = Calc.AssignedVariables.Select(v => v.Key).Concat(_scriptFunctions).ToList();
		}
	}
}
