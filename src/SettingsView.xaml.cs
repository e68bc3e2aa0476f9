/*
 * Code-behind for a five-tab settings dialog that edits the Settings object taken from MainWindow:
 * general options, colors with a live calculator preview, background, scripts and skins.
 * Page_Loaded fills localized labels, combo items and tooltips, binds the dialog to the settings
 * and loads page 1. Each later tab is set up when Tab_SelectionChanged selects it, and that
 * handler redirects to the color or script tab while invalid colors or script errors remain.
 * Validation callbacks and click handlers record error state in fields that Settings_Closing
 * checks before it writes page 1 values back and saves. Settings export/import and skin capture
 * run on worker threads and hold _noClose until they report back on the UI thread.
 */
using ColorDialog;
using cssys;
using Microsoft.Win32;
using SSys;
using SCalcTextBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SxCalculator
{
	public partial class SettingsView : SDialog
	{
		//--------------------------------------------------------------------
		// Fields.
		//--------------------------------------------------------------------

		private string _scriptsDir;
		/// <summary>
		/// Settings object read from MainWindow.Settings in the constructor; the DataContext, every
		/// handler and Settings_Closing read and write through this reference.
		/// </summary>
		private Settings _settings;

		/// <summary>
		/// Points at the most recently constructed dialog so other code can reach it statically.
		/// </summary>
		public static SettingsView Self { get; set; }

		/// <summary>
		/// True while the last Hotkey_Validation call rejected the text; Settings_Closing refuses
		/// to close while it is set.
		/// </summary>
		private bool _hotkeyError = false;
		/// <summary>
		/// Color text boxes whose current text failed Color_Validation. While non-empty, closing is
		/// refused and Tab_SelectionChanged sends any other tab back to the color tab.
		/// </summary>
		private HashSet<ExTextBox> _errorColors = new HashSet<ExTextBox>();
		/// <summary>
		/// Set by the editor-path validator when the path names no existing file; unlike the other
		/// error flags it only makes Settings_Closing ask for confirmation.
		/// </summary>
		private bool _hasTextEditorPathError = false;
		/// <summary>
		/// Raised while a worker-thread dialog or window capture is in progress; Settings_Closing
		/// silently cancels closing while it is set, and each path of that work clears it again
		/// when it finishes or the user cancels.
		/// </summary>
		private bool _noClose = false;

		/// <summary>
		/// Set true once AddSkin_Click opens its AddSkinWindow; while it is true, further
		/// AddSkin_Click calls return at once.
		/// </summary>
		internal bool IsAddSkinShow { get; set; } = false;

		/// <summary>
		/// Makes SetupControlersPage5 attach the skin-tab tooltips only on the first visit.
		/// </summary>
		private bool _hasPage5Tips = false;
		/// <summary>
		/// Created lazily by SetHotKeyToolTip and reused for every element passed to it.
		/// </summary>
		private ToolTip _hotkeyTip = null;

		/// <summary>
		/// Only takes the settings and scripts directory from MainWindow and publishes this
		/// instance through Self; controls are filled later in Page_Loaded.
		/// </summary>
		public SettingsView()
		{
			InitializeComponent();

			_settings = MainWindow.Settings;
			DefaultReturnFalse = false;

			SettingsView.Self = this;

			_scriptsDir = MainWindow.ScriptsDir;
		}

		//--------------------------------------------------------------------
		// Event handlers.
		//--------------------------------------------------------------------

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();
			Icon = MainWindow.Images["settings"];

			//ダイアログのタイトルを設定
			Title = MainWindow.GetStr("Settings", "設定");

			//ページ1
			_hotkeyp.Content = MainWindow.GetStr("Hotkey", "ホットキー");
			// Each Validation callback here returns null when it accepts the text and a localized
			// message otherwise.
			_hotkey.Validation += this.Hotkey_Validation;
			_programmerp.Content = MainWindow.GetStr("'×' and '÷' notation", "「×」、「÷」表記");
			_displayhelpp.Content = MainWindow.GetStr("Display the specifications display button", "仕様書表示ボタン表示");
			_historyCountP.Content = MainWindow.GetStr("History maximum count", "履歴最大個数");
			// History counts 1 to 100, so item index i stands for i + 1 entries;
			// SetupControlersPage1 and Settings_Closing convert with that offset (index 19 means
			// 20).
			for (int i = 1; i <= 100; i++)
			{
				_historyCount.Items.Add(i.ToString());
			};
			_topmostP.Content = MainWindow.GetStr("Display in the top most foreground", "メインウィンドウを最前面で表示");
			_exportSettingsP.Text = MainWindow.GetStr("Export the settings", "設定のエクスポート");
			_importSettingsP.Text = MainWindow.GetStr("Import the settings", "設定のインポート");
			_startupp.Content = MainWindow.GetStr("Registering to startup", "スタートアップに登録する");
			_seVolumep.Content = MainWindow.GetStr("SE volume", "効果音音量");
			_close.Content = MainWindow.GetStr("Close", "閉じる");

			//ページ4
			for (int i = 6; i <= 10; i++)
			{
				// Items run 60 to 100 seconds in steps of 10 (i = 6 to 10), so index n means (n +
				// 6) * 10 seconds; index 2 is 80 seconds, matching Settings_Closing and
				// SetupControlersPage4.
				this._scriptTimeout.Items.Add((i * 10).ToString() + MainWindow.GetStr("seconds", "秒"));
			}
			this._specification.Content = MainWindow.GetStr("Script specification", "スクリプト仕様書");

			//テキストにリンク機能を追加
			this._specification.OnClickLink = (url) =>
			{
				// The handler ignores the clicked url and opens a fixed page chosen by language;
				// UseShellExecute hands it to the shell's registered handler.
				var info = new ProcessStartInfo()
				{
					FileName = MainWindow.GetStr("https://www.vendor.example/SxCalculator_en.html", "https://www.vendor.example/SxCalculator.html"),
					UseShellExecute = true,
				};

				Process.Start(info);
			};

			//SEの音量を表示
			this._seVolume.Value = _settings.SeVolume;

			//ホットキーの説明を追加
			{
				// Each block below builds one tooltip and attaches it with a 50 ms initial delay,
				// usually to both a label and its control.
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Input the hotkey to toggle the display of the calculator.", "計算機の表示・非表示を切り替えるホットキーを入力してください。");
				ToolTipService.SetInitialShowDelay(this._hotkeyp, 50);
				ToolTipService.SetToolTip(this._hotkeyp, tip);
				// The hotkey box itself gets the longer help text from SetHotKeyToolTip, while its
				// label keeps the short tip above.
				SetHotKeyToolTip(this._hotkey);
			}

			//プログラマ表記の説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("If you check the box, '*' will be displayed as '×' and '/' will be displayed as '÷'. You can enter '÷' using the '\\' key.", "チェックをオンにすると、「*」は「×」に「/」は「÷」に表記され、「÷」は「\\」キーで入力します。");
				ToolTipService.SetInitialShowDelay(this._programmerp, 50);
				ToolTipService.SetToolTip(this._programmerp, tip);
				ToolTipService.SetInitialShowDelay(this._programmer, 50);
				ToolTipService.SetToolTip(this._programmer, tip);
			}

			//履歴最大個数の説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Specify the maximum number of entries in the calculation result history.", "計算結果の履歴の最大個数を指定します。");
				ToolTipService.SetInitialShowDelay(this._historyCountP, 50);
				ToolTipService.SetToolTip(this._historyCountP, tip);
				ToolTipService.SetInitialShowDelay(this._historyCount, 50);
				ToolTipService.SetToolTip(this._historyCount, tip);
			}

			//背景が画像の時の色身の明説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("If you check the option, you can set the color overlay when the background is an image.", "もしチェックをオンにすると、背景が画像の時に色身を設定できます。");
				ToolTipService.SetInitialShowDelay(this._overColorP, 50);
				ToolTipService.SetToolTip(this._overColorP, tip);
				ToolTipService.SetInitialShowDelay(this._overColor, 50);
				ToolTipService.SetToolTip(this._overColor, tip);
			}

			//テキストエディタパスの説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Specify the executable file path for the text editor used to edit scripts.\nYou can drag and drop executable files or shortcuts.", "スクリプトを編集するテキストエディタの実行ファイルパスを指定してください。\n実行ファイルやショートカットをドラッグ＆ドロップできます。");
				ToolTipService.SetInitialShowDelay(this._textEditorP, 50);
				ToolTipService.SetToolTip(this._textEditorP, tip);
			}

			//テキストエディタのコマンドラインオプションの説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Input the command-line option to specify the line numbers to display in the text editor.\nUse the \"$\" symbol to represent the line number.\nFor example, you can use options like \"/l $\", \"/jump $\", or \"/ln=$\".", "テキストエディタで表示する行番号を指定するコマンドラインオプションを入力してください。\n「$」文字が行番号に変換されます。\n例えば「/l $, /jump $, /ln=$」のように記述します。");
				ToolTipService.SetInitialShowDelay(this._textEditorOptionP, 50);
				ToolTipService.SetToolTip(this._textEditorOptionP, tip);
			}

			//スクリプトの追加の説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Add new script file.", "新規にスクリプトファイルを追加します。");
				ToolTipService.SetInitialShowDelay(this._addScript, 50);
				ToolTipService.SetToolTip(this._addScript, tip);
			}

			//スクリプトの名前の変更の説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Rename the seleced script file name.", "選択中のスクリプトファイル名を変更します。");
				ToolTipService.SetInitialShowDelay(this._renameScript, 50);
				ToolTipService.SetToolTip(this._renameScript, tip);
			}

			//スクリプトの削除の説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Delete the seleced script file name.", "選択中のスクリプトファイルを削除します。");
				ToolTipService.SetInitialShowDelay(this._delScript, 50);
				ToolTipService.SetToolTip(this._delScript, tip);
			}

			//デバッグモードのチェックの説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Enabling this option allows you to debug the script. \nRemember to press the \"Reload Script\" button after changing the checkbox state to reload the script.", "チェックをオンにすると、スクリプトをデバッグできるようになります。\nチェック状態を変更したら「スクリプト読み込み」ボタンを押してスクリプトを読み込みなおしてください。");
				ToolTipService.SetInitialShowDelay(this._debugMode, 50);
				ToolTipService.SetToolTip(this._debugMode, tip);
			}

			//スクリプトの読み込みの説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("To reload the script file, press this button after editing scripts.", "スクリプトファイルを再読み込みします。スクリプトを編集したらこのボタンを押してください。");
				ToolTipService.SetInitialShowDelay(this._loadScripts, 50);
				ToolTipService.SetToolTip(this._loadScripts, tip);
			}

			//スクリプトのダブルクリックの説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Double-clicking on a script item allows you to edit the script file using the text editor specified above.", "スクリプトアイテムをダブルクリックするとスクリプトファイルを上の設定のエディタで編集できます。");
				ToolTipService.SetInitialShowDelay(this._scriptList, 50);
				ToolTipService.SetToolTip(this._scriptList, tip);
			}

			//エラーのダブルクリックの説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Double-clicking on an error allows you to display the error line in the script file using the text editor specified above.", "エラーをダブルクリックするとスクリプトファイルのエラー行を上の設定のエディタで表示します。");
				ToolTipService.SetInitialShowDelay(this._scriptOut, 50);
				ToolTipService.SetToolTip(this._scriptOut, tip);
			}

			//スクリプトの実行時のタイムアウト時間の説明を追加
			{
				ToolTip tip = new ToolTip();
				tip.Content = MainWindow.GetStr("Specify the timeout duration in seconds for script execution.", "スクリプトの実行時のタイムアウト時間を秒で指定します。");
				ToolTipService.SetInitialShowDelay(this._scriptTimeoutP, 50);
				ToolTipService.SetToolTip(this._scriptTimeoutP, tip);
			}

			// Both editor validators write the typed value into _settings as a side effect, so the
			// setting changes even when the text is rejected.
			_textEditor.Validation += this.TextEditor_Validation;
			_textEditorOption.Validation += this.TextEditorOption_Validation;

			// Makes _settings the source for the dialog's XAML bindings; page 1's checkboxes and
			// history combo are instead copied in SetupControlersPage1 and copied back in
			// Settings_Closing.
			DataContext = _settings;

			// Runs last so the history combo already holds its 100 items when its SelectedIndex is
			// set.
			SetupControlersPage1();
		}

		/// <summary>
		/// Unlike the other page 1 options, the SE volume is written to the settings on every
		/// slider change rather than at close.
		/// </summary>
		private void Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			_settings.SeVolume = (float)_seVolume.Value;
		}

		/// <summary>
		/// Only changes the preview result box; the chosen mode is not stored in the settings here.
		/// </summary>
		private void CalcTypeBox_SelectionChanged(object sender, SCalcTextBox.SCalcTextBox.DisplayMode mode)
		{
			//計算結果の表示タイプが変更された時
			this._calcResultBox.ResultDisplayMode = mode;
		}

		/// <summary>
		/// Checks run in a fixed order: pending background work cancels silently, then invalid
		/// colors, an invalid hotkey and script errors each show an error and cancel, and an
		/// invalid editor path only asks. Only when all pass are the page 1 controls written back,
		/// the settings saved and the main window refreshed.
		/// </summary>
		private void Settings_Closing(object sender, CancelEventArgs e)
		{
			if (this._noClose)
			{
				e.Cancel = true;
				return;
			}

			//カラーでエラーがある場合は終了させない
			if (_errorColors.Count > 0)
			{
				SMessageBox.Error(MainWindow.GetStr("Some colors have errors, and can not close.", "カラーにエラーがあるため閉じられません。")).ShowDialog();

				e.Cancel = true;
				return;
			}

			//ショートカットキーの設定でエラーがある場合は終了させない
			if (this._hotkeyError)
			{
				SMessageBox.Error(MainWindow.GetStr("The hotkey has an error, and can not close.", "ホットキーにエラーがあるため閉じられません。")).ShowDialog();

				e.Cancel = true;
				return;
			}


			//エラーの場合は終了させない
			if (MainWindow.Self.Errors.Length > 0)
			{
				SMessageBox.Error(MainWindow.GetStr("The script has an error, and can not close.", "スクリプトにエラーがあるため閉じられません。")).ShowDialog();

				e.Cancel = true;
				return;
			}

			//テキストエディタのパスのエラーがある場合は確認する
			if (this._hasTextEditorPathError)
			{
				if (SMessageBox.YesNo(MainWindow.GetStr("Although the text editor path is not accurately configured, are you sure to close the settings window?", "テキストエディタのパスが的確に設定されていませんが、本当に設定画面を閉じますか？")).ShowDialog() == false)
				{
					e.Cancel = true;
					return;
				}
			}

			//ショートカットを再設定
			_settings.ShowHotKey = new HotKey(_hotkey.Text);

			//値を書き戻し
			_settings.DisplayForProgrammer = (_programmer.IsChecked == false);
			// The line above stores the inverse of the programmer checkbox, matching
			// SetupControlersPage1's !DisplayForProgrammer, so a checked box means
			// DisplayForProgrammer is false.
			_settings.DisplayHelpButton = _displayhelp.IsChecked.Value;
			// Index to count: index 0 gives 1 and index 99 gives 100.
			_settings.HistoryMaxCount = _historyCount.SelectedIndex + 1;
			_settings.TopMostWindow = _topmost.IsChecked.Value;
			// Index to seconds: (index + 6) * 10, so index 0 is 60 and index 4 is 100.
			_settings.ScriptTimeoutInSeconds = (this._scriptTimeout.SelectedIndex + 6) * 10;
			_settings.SaveSettings();

			MainWindow.Self.UpdateColorsAndSettings();
		}

		/// <summary>
		/// Runs the save dialog and the external packer on a separate STA thread, which file
		/// dialogs need, so WaitForExit never blocks the UI thread; _noClose keeps the dialog open
		/// until the result message has been shown.
		/// </summary>
		private void ExportSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			this._noClose = true;

			var thread = new Thread(() =>
			{
				// A WPF SaveFileDialog is created on a new STA thread here. Its ShowDialog is
				// called there, not on the UI thread.
				var dialog = new SaveFileDialog();

				dialog.DefaultExt = ".txt";
				dialog.Title = MainWindow.GetStr("Export the settings", "設定をエクスポート");
				dialog.Filter = MainWindow.GetStr("The settings file (*.set)", "設定ファイル (*.set)") + "|*.set";

				var result = dialog.ShowDialog();
				if (result == true)
				{
					var outPath = dialog.FileName;

					var proc = new Process();
					// The packer is looked up next to the entry assembly and called with the pack
					// verb, a fixed tag, the settings directory and the output path; exit code 0
					// counts as success.
					var myPath = System.Reflection.Assembly.GetEntryAssembly().Location;
					myPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myPath), "SettingsPacker.exe");
					try
					{
						proc.StartInfo.FileName = myPath;
						proc.StartInfo.Arguments = $"pack SXCL \"{_settings.SettingsDir}\" \"{outPath}\"";
						proc.StartInfo.UseShellExecute = true;
						proc.Start();
						// Blocks only this worker thread until the packer exits, so ExitCode is
						// valid below.
						proc.WaitForExit();

						if (proc.ExitCode == 0)
						{
							STask.RunOnUIThread(() =>
							{
								SMessageBox.Info(MainWindow.GetStr("Exported the settings file '" + outPath + "'.", "設定ファイル\"" + outPath + "\"をエクスポートしました。")).ShowDialog();

								this._noClose = false;
							});
						}
						else
						{
							// A non-zero exit code goes into the same catch as a failed start, so
							// both show one failure message.
							throw new Exception();
						}
					}
					catch (Exception)
					{
						STask.RunOnUIThread(() =>
						{
							SMessageBox.Error(MainWindow.GetStr("Failure to export the settings file.", "設定ファイルのエクスポートに失敗しました。"), MainWindow.GetStr("Error", "エラー")).ShowDialog();

							this._noClose = false;
						});
					}
				}
				else
				{
					// The dialog was cancelled, so there is nothing to report and the flag is
					// cleared directly on the worker thread.
					this._noClose = false;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		/// <summary>
		/// Mirrors the export flow with the unpack verb, writing the chosen file into the settings
		/// directory; on exit code 0 the settings are reloaded from disk and pushed to page 1, the
		/// main window and its history list.
		/// </summary>
		private void ImportSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			this._noClose = true;

			var thread = new Thread(() =>
			{
				var dialog = new OpenFileDialog();
				dialog.DefaultExt = ".txt";
				dialog.Title = MainWindow.GetStr("Import the settings", "設定をインポート");
				dialog.Filter = MainWindow.GetStr("The settings file (*.set)", "設定ファイル (*.set)") + "|*.set";

				var result = dialog.ShowDialog();
				if (result == true)
				{
					var inPath = dialog.FileName;

					var proc = new Process();
					var myPath = System.Reflection.Assembly.GetEntryAssembly().Location;
					myPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myPath), "SettingsPacker.exe");
					try
					{
						proc.StartInfo.FileName = myPath;
						proc.StartInfo.Arguments = $"unpack SXCL \"{inPath}\" \"{_settings.SettingsDir}\"";
						proc.StartInfo.UseShellExecute = true;
						proc.Start();
						proc.WaitForExit();

						// ExitCode is read inside the UI-thread callback; the process has already
						// exited because WaitForExit returned.
						STask.RunOnUIThread(() =>
						{
							if (proc.ExitCode == 0)
							{
								// The reload must come before SetupControlersPage1 so the controls
								// show the imported values rather than the old ones.
								_settings.LoadSettings();
								SetupControlersPage1();
								MainWindow.Self.UpdateColorsAndSettings();
								MainWindow.Self.LoadHistories();

								SMessageBox.Info(MainWindow.GetStr("Imported the settings file '" + inPath + "'.", "設定ファイル\"" + inPath + "\"をインポートしました。")).ShowDialog();
							}
							else
							{
								SMessageBox.Error(MainWindow.GetStr("The imported the settings file is corrupted.", "インポートした設定ファイルが壊れています。"), MainWindow.GetStr("Error", "エラー")).ShowDialog();
							}

							this._noClose = false;
						});
					}
					catch (Exception)
					{
						STask.RunOnUIThread(() =>
						{
							SMessageBox.Error(MainWindow.GetStr("Failure to inport the settings file.", "設定ファイルのインポートに失敗しました。"), MainWindow.GetStr("Error", "エラー")).ShowDialog();

							this._noClose = false;
						});
					}
				}
				else
				{
					this._noClose = false;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Building a HotKey serves only as a parse check: the instance is discarded, and only
		/// whether the constructor throws decides the result and _hotkeyError.
		/// </summary>
		private string Hotkey_Validation(object sender, string text)
		{
			try
			{
				new HotKey(text, false);

				_hotkeyError = false;
				return null;
			}
			catch (Exception)
			{
				_hotkeyError = true;
				return MainWindow.GetStr("Illegal hot key.", "不正なホットキーです。");
			}
		}

		/// <summary>
		/// Parses the text with SRGBA.FromObject. On success it clears this box's error, stores the
		/// text in the matching ColorSet, repaints its swatch and the preview boxes, and refreshes
		/// the main window. Any exception, including GetColorSetFromTextBox finding no match, marks
		/// the box as erroneous instead.
		/// </summary>
		private string Color_Validation(object sender, string text)
		{
			var textBox = (SSys.ExTextBox)sender;

			try
			{
				//カラーの正当性をチェック
				SRGBA.FromObject(text);
				if (_errorColors.Contains(textBox))
				{
					_errorColors.Remove(textBox);
				}

				//テキストから設定カラーを取得
				var colorSet = GetColorSetFromTextBox(textBox);
				colorSet.Color = text;
				// The swatch is the element named colorBlock inside the list item generated for
				// this ColorSet.
				var border = (Border)VisualTreeUtil.FindListBoxItemVisual(this._colorSetList, colorSet, "colorBlock");
				border.Background = SDrawing.ColorBrush(text);

				//すべてのテキストボックスに色を設定
				this._calcTypeBox.SystemColors = _settings.CalcTextColors;
				// The preview boxes are given CalcTextColors again and re-rendered with Update so
				// the new color shows at once.
				this._calcTypeBox.Update();
				this._calcTextBox.SystemColors = _settings.CalcTextColors;
				this._calcTextBox.Update();
				this._calcResultBox.SystemColors = _settings.CalcTextColors;
				this._calcResultBox.Update();

				// SystemColors entries 0 and 17 feed the preview frame's background and border,
				// the same indices SetupCalcDisplay uses.
				_calcBorder.Background = _settings.SystemColors[0];
				_calcBorder.BorderBrush = _settings.SystemColors[17];

				//設定を即時反映
				MainWindow.Self.UpdateColorsAndSettings();

				return null;
			}
			catch (Exception)
			{
				_errorColors.Add(textBox);
				return MainWindow.GetStr("Illegal color text.", "不正なカラーです。");
			}
		}

		//カラーボタンクリック
		private void ColorButton_Click(object sender, RoutedEventArgs e)
		{
			// Maps the clicked button back to its ColorSet through the list item visuals, then
			// seeds the color dialog with that set's current color.
			var button = (Button)sender;
			var colorSet = GetColorSetFromButton(button);
			var color = SSys.SRGBA.FromObject(colorSet.Color);

			//色の選択ダイアログを表示
			var dialog = new ColorDialog.ColorDialog();
			dialog.Color = color;
			var result = dialog.ShowDialog();
			// On OK the chosen color is written to the ColorSet, its swatch and the row's text
			// box, so the text box and the model agree.
			if (result.Value)
			{
				var colorText = dialog.Color.ToString();

				//選択カラーを配色に設定とプレビューの色を変更
				colorSet.Color = colorText;
				var border = (Border)VisualTreeUtil.FindListBoxItemVisual(this._colorSetList, colorSet, "colorBlock");
				border.Background = SDrawing.ColorBrush(colorText);
				var textBox = (SSys.ExTextBox)VisualTreeUtil.FindListBoxItemVisual(this._colorSetList, colorSet, "color");
				textBox.Text = colorText;

				//プレビューの表示を変更
				this._calcTypeBox.SystemColors = _settings.CalcTextColors;
				this._calcTypeBox.Update();
				this._calcTextBox.SystemColors = _settings.CalcTextColors;
				this._calcTextBox.Update();
				this._calcResultBox.SystemColors = _settings.CalcTextColors;
				this._calcResultBox.Update();

				_calcBorder.Background = _settings.SystemColors[0];
				_calcBorder.BorderBrush = _settings.SystemColors[17];

				//設定を即時反映
				MainWindow.Self.UpdateColorsAndSettings();
			}
		}


		/// <summary>
		/// Runs after a tab is selected and may override the choice: pending color errors send any
		/// tab other than the color tab to index 1, and script errors send tabs 0, 1, 2 and 4 to
		/// index 3. Changing SelectedIndex here raises this handler again for the target tab; tab 0
		/// has no setup of its own.
		/// </summary>
		private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			switch (this._tab.SelectedIndex)
			{
				case 0:
					//ページ1->
					//カラーにエラーがある場合
					if (this._errorColors.Count > 0)
					{
						//ページ2を表示
						this._tab.SelectedIndex = 1;
						break;
					}

					//スクリプトエラーがある場合
					if (MainWindow.Self.Errors.Length > 0)
					{
						//ページ4を表示
						this._tab.SelectedIndex = 3;
						break;
					}

					break;

				// The color tab skips the color-error check so bad entries can be fixed here, but
				// it still yields to script errors.
				case 1:
					//ページ2-> 
					//スクリプトエラーがある場合
					if (MainWindow.Self.Errors.Length > 0)
					{
						//ページ4を表示
						this._tab.SelectedIndex = 3;
						break;
					}

					SetupControlersPage2();

					break;

				case 2:
					//ページ3->
					//カラーでエラーがある場合
					if (_errorColors.Count > 0)
					{
						//ページ2を表示
						this._tab.SelectedIndex = 1;
						break;
					}

					//スクリプトエラーがある場合
					if (MainWindow.Self.Errors.Length > 0)
					{
						//ページ4を表示
						this._tab.SelectedIndex = 3;
						break;
					}

					SetupControlersPage3();

					break;

				// The script tab skips the script-error check so errors can be fixed and reloaded
				// here.
				case 3:
					//ページ4->
					//カラーでエラーがある場合
					if (_errorColors.Count > 0)
					{
						//ページ2を表示
						this._tab.SelectedIndex = 1;
						break;
					}

					SetupControlersPage4();

					break;

				case 4:
					//ページ5->
					//カラーでエラーがある場合
					if (_errorColors.Count > 0)
					{
						//ページ2を表示
						this._tab.SelectedIndex = 1;
						break;
					}

					//スクリプトエラーがある場合
					if (MainWindow.Self.Errors.Length > 0)
					{
						//ページ4を表示
						this._tab.SelectedIndex = 3;
						break;
					}

					SetupControlersPage5();

					break;
			}
		}

		//履歴最大個数
		private void HistoryCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged is a bubbling routed event; marking it handled keeps this combo's
			// change from reaching Tab_SelectionChanged, which would treat it as a tab switch.
			e.Handled = true;
		}

		//色セットリスト
		private void ColorSetList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Handled for the same reason as HistoryCount_SelectionChanged.
			e.Handled = true;
		}

		//スクリプトのタイムアウト時間
		private void ScriptTimeout_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Handled for the same reason as HistoryCount_SelectionChanged.
			e.Handled = true;
		}

		//キータイプ
		private void KeyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Acts only when the event came from _keyType itself; events from other selectors are
			// still marked handled below.
			if (sender == this._keyType)
			{
				//キーのスタイルを設定
				if (_keyType.SelectedIndex >= 0)
				{
					// The index is cast straight to Key.KeyTypes, so the item order in
					// SetupControlersPage2 must follow the enum values; -1 (no selection) is
					// skipped.
					_settings.KeyType = (Key.KeyTypes)this._keyType.SelectedIndex;

					//設定を即時反映
					MainWindow.Self.UpdateColorsAndSettings();
				}
			}
			e.Handled = true;
		}

		//背景を有効化
		private void HasBg_Click(object sender, RoutedEventArgs e)
		{
			//設定を有効化
			_settings.HasBgBrush = _hasBg.IsChecked.Value;
			// Recomputes which background controls are enabled, since the overlay options depend
			// on this flag.
			SetupControlerEnablesPage3();
		}

		//背景の設定
		private void SetBg_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new ColorDialog.BrushDialog();
			dialog.ColorBrush = _settings.BgBrush;

			var result = dialog.ShowDialog();
			if (result.Value)
			{
				// The brush is stored and shown in the preview border; the enable state is
				// recomputed because only an ImageBrush unlocks the overlay options.
				_settings.BgBrush = dialog.ColorBrush;
				_bg.Background = dialog.ColorBrush;
				SetupControlerEnablesPage3();

				//設定を即時反映
				MainWindow.Self.UpdateColorsAndSettings();
			}
		}

		//背景のオーバーカラー設定
		private void SetBgOvercolor_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new ColorDialog.ColorDialog();
			dialog.Color = SSys.SRGBA.FromObject(this._settings.BgOverColor);
			var result = dialog.ShowDialog();
			if (result.Value)
			{
				//オーバーカラーをが設定
				_overColorB.Background = dialog.Color.Brush;
				// Stored as the color's string form, the text that SDrawing.ColorBrush reads back
				// in SetupControlersPage3.
				_settings.BgOverColor = dialog.Color.ToString();

				//設定を即時反映
				MainWindow.Self.UpdateColorsAndSettings();
			}
		}

		//オーバー色を有効化
		private void OverColor_Click(object sender, RoutedEventArgs e)
		{
			//設定を有効化
			_settings.HasBgOverColor = _overColor.IsChecked.Value;
			SetupControlerEnablesPage3();
		}

		//スタートアップ登録
		private async void Startup_Click(object sender, RoutedEventArgs e)
		{
			// RegisterToStartup only reports whether the helper process could be started; on false
			// the checkbox is reset from whether the startup shortcut file exists.
			var result = await RegisterToStartup(_startup.IsChecked.Value);
			if (result == false)
			{
				// レジスト変更失敗したらチェックを元に戻す
				_startup.IsChecked = await IsRegisteredStartup();
			}
		}

		// デバッグモードの変更
		private void DebugMode_Click(object sender, RoutedEventArgs e)
		{
			// Only stores the flag; nothing here reloads the scripts.
			_settings.DebugMode = _debugMode.IsChecked.Value;
		}

		//スクリプトの読み込み
		private void LoadScript_Click(object sender, RoutedEventArgs e)
		{
			//スクリプトを読み込む
			MainWindow.Self.LoadScripts();
			// Called after LoadScripts; the output list is then rebuilt from
			// MainWindow.Self.Errors.
			MainWindow.Self.SetupAutoComplete();

			//出力にスクリプトのエラーを出力
			this.OutputScriptErrors();
		}

		//出力にスクリプトのエラーを出力
		private void OutputScriptErrors()
		{
			//エラーを出力
			Regex errorFile = new Regex(@"'(.+)'\(([^:]+):[^\)]+\) :");
			Regex errorFileOnly = new Regex(@"'(.+)'\(([^:]+)\) :");
			var errors = MainWindow.Self.Errors;
			// The output is rebuilt from scratch on every call, so repeated loads never accumulate
			// lines.
			_settings.ScriptOutput.Clear();
			foreach (var err in errors)
			{
				var match = errorFile.Match(err);
				if (!match.Success)
				{
					match = errorFileOnly.Match(err);
				}
				if (match.Success)
				{
					//ファイルとエラーが検索できた場合
					var outLine = new Settings.ScriptOutputLine(null, match.Groups[1].Value, int.Parse(match.Groups[2].Value.Trim()));
					// Substring(match.Length) keeps only the text after the matched prefix, and
					// the rebuilt prefix drops the part after the colon, so "(12:5)" is shown as
					// "(12)".
					var text = $"'{outLine.Name}'({outLine.LineNumber}) : {err.Substring(match.Length)}";
					outLine.Line = text;
					_settings.ScriptOutput.Add(outLine);
				}
				else
				{
					// Messages that match neither pattern are listed verbatim, with no file or
					// line number.
					_settings.ScriptOutput.Add(new Settings.ScriptOutputLine(err));
				}
			}

			//終了メッセージを出力
			if (errors.Length > 0)
			{
				// Summary line: 1 error gives "1 error has been occurred." and 3 give "3 errors
				// have been occurred."
				_settings.ScriptOutput.Add(new Settings.ScriptOutputLine(errors.Length.ToString() + " error" + (errors.Length == 1 ? " has" : "s have") + " been occurred."));
			}
			else
			{
				_settings.ScriptOutput.Add(new Settings.ScriptOutputLine("Loard script completed successfully."));
			}
		}

		//ドラッグして重なった時
		private void TextEditor_DragOver(object sender, DragEventArgs e)
		{
			// Only a drag of exactly one .exe or .lnk file, with the extension compared in lower
			// case, shows the link cursor; everything else is refused.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				//ファイルの場合３
				var paths = (string[])e.Data.GetData(DataFormats.FileDrop);

				//ファイルが１つの場合
				if (paths.Length == 1)
				{
					var ext = System.IO.Path.GetExtension(paths[0]).ToLower();
					if (ext == ".exe" || ext == ".lnk")
					{
						//.exeか.lnkファイルの場合
						e.Effects = DragDropEffects.Link;
						e.Handled = true;
						return;
					}
				}
			}

			//上記以外は受付ない
			e.Effects = DragDropEffects.None;
			e.Handled = true;
		}

		//テキストエディタのドロップ
		private void TextEditor_Drop(object sender, DragEventArgs e)
		{
			// Takes the first dropped path, since DragOver refuses anything but a single .exe or
			// .lnk; a shortcut is resolved to its target before the path is stored.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				//ファイルの場合３
				var paths = (string[])e.Data.GetData(DataFormats.FileDrop);
				var path = paths[0];

				var ext = System.IO.Path.GetExtension(path).ToLower();
				if (ext == ".lnk")
				{
					// Creates a COM object from the class id and casts it to WshShell, whose
					// CreateShortcut opens the existing .lnk so that TargetPath can be read.
					var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

					//ショートカットのリンク先を読み込み＜.lnk＞
					var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(path);
					path = shortcut.TargetPath.ToString();
				}

				//テキストボックスにパスを設定
				this._textEditor.Text = path;
				this._settings.TextEditorPath = path;
			}
		}

		//テキストエディタを開く
		private void OpenEditor_Click(object sender, RoutedEventArgs e)
		{
			// Starts the file dialog in the folder of the current editor path when that path has a
			// directory part; otherwise the dialog's own default folder is used.
			var fileDialog = new OpenFileDialog();
			fileDialog.Multiselect = false;
			fileDialog.Title = MainWindow.GetStr("Select the text editor executable file", "テキストエディタ実行ファイル選択");
			fileDialog.Filter = MainWindow.GetStr("Excutable file (*.exe)|*.exe", "実行ファイル (*.exe)|*.exe");

			//ファイルダイアログで初期のフォルダを選択フォルダに
			var dir = System.IO.Path.GetDirectoryName(_textEditor.Text);
			if (!string.IsNullOrEmpty(dir))
			{
				fileDialog.InitialDirectory = dir;
			}

			//ファイルダイアログを表示
			var result = fileDialog.ShowDialog();
			if (result == true)
			{
				//実行ファイルパスを取得
				var path = fileDialog.FileName;

				//テキストボックスにパスを設定
				this._textEditor.Text = path;
				this._settings.TextEditorPath = path;
			}
		}

		//テキストエディタの変更
		private string TextEditor_Validation(object sender, string newText)
		{
			//値を書き戻し
			_settings.TextEditorPath = newText;

			//ファイルの存在チェック
			if (System.IO.File.Exists(newText) == false)
			{
				// Only file existence is checked. The path was already saved above, and this flag
				// makes Settings_Closing ask rather than refuse.
				_hasTextEditorPathError = true;
				return MainWindow.GetStr("Illegal texteditor path.", "不正なテキストエディタパスです。");
			}

			_hasTextEditorPathError = false;
			return null;
		}

		//テキストエディタのオプションの変更
		private string TextEditorOption_Validation(object sender, string newText)
		{
			//値を書き戻し
			_settings.TextEditorCommandLineOption = this._textEditorOption.Text;

			//オプションチェック
			if (newText.IndexOf('$') < 0)
			{
				// The setting was already written from the text box above. Text without a '$',
				// such as "/l", is still reported, while "/l $" passes.
				return MainWindow.GetStr("Without the use of the '$' character in the options.", "オプションに「$」文字が使われていません。");
			}

			return null;
		}

		//スクリプトの追加
		private void AddScript_Click(object sender, RoutedEventArgs e)
		{
			//新規にスクリプトを追加
			var inputDialog = new InputDialog(MainWindow.GetStr("Add script", "スクリプト追加"), MainWindow.GetStr("Input the script name.", "スクリプトの名前を入力してください。"), string.Empty);
			// The name must pass ValidateScriptName and is combined with the scripts directory. An
			// existing file is reported instead of overwritten; otherwise an empty file is written
			// and the script tab is rebuilt.
			var result1 = inputDialog.ShowDialog();
			if (result1.Value)
			{
				if (!ValidateScriptName(inputDialog.Input, out var safeName))
				{
					SMessageBox.Error(MainWindow.GetStr("The script name is invalid.", "スクリプト名が不正です。")).ShowDialog();
					return;
				}

				var path = System.IO.Path.Combine(this._scriptsDir, safeName);
				if (System.IO.File.Exists(path))
				{
					//すでにファイルが存在する場合
					SMessageBox.Error(MainWindow.GetStr("The script '" + inputDialog.Input + "' has exist already.", "スクリプト'" + inputDialog.Input + "'は既に存在します。")).ShowDialog();
				}
				else
				{
					//ファイルを追加
					cssys.SFiles.WriteTextFile(path, string.Empty, false);
					// Rebuilding page 4 rescans the scripts directory and reloads all scripts, so
					// the new file appears in the list.
					SetupControlersPage4();
				}
			}
		}

		//スクリプトの名前の変更
		private void RenameScript_Click(object sender, RoutedEventArgs e)
		{
			// The list's selected index is used to index ScriptSets, so the list must show
			// ScriptSets in the same order.
			if (_scriptList.SelectedIndex >= 0)
			{
				var oldName = _settings.ScriptSets[this._scriptList.SelectedIndex].Name;
				var oldPath = System.IO.Path.Combine(this._scriptsDir, oldName);

				//新規にスクリプトを追加
				var inputDialog = new InputDialog(MainWindow.GetStr("Rename script", "スクリプト名変更"), MainWindow.GetStr("Input the script name to be changed.", "変更するスクリプトの名前を入力してください。"), oldName);
				var result = inputDialog.ShowDialog();
				if (result.Value)
				{
					// Keeping the old name does nothing; a new name passes the same validation and
					// existence check as AddScript_Click before File.Move.
					if (inputDialog.Input != oldName)
					{
						if (!ValidateScriptName(inputDialog.Input, out var safeName))
						{
							SMessageBox.Error(MainWindow.GetStr("The script name is invalid.", "スクリプト名が不正です。")).ShowDialog();
							return;
						}

						var newPath = System.IO.Path.Combine(this._scriptsDir, safeName);
						if (System.IO.File.Exists(newPath))
						{
							//すでにファイルが存在する場合
							SMessageBox.Error(MainWindow.GetStr("The script '" + inputDialog.Input + "' has exist already.", "スクリプト'" + inputDialog.Input + "'は既に存在します。")).ShowDialog();
						}
						else
						{
							//ファイルを変更
							System.IO.File.Move(oldPath, newPath);
							SetupControlersPage4();
						}
					}
				}
			}
		}

		//スクリプトの削除
		private void DelScript_Click(object sender, RoutedEventArgs e)
		{
			// File.Exists is evaluated first, so a missing file skips the confirmation and nothing
			// is deleted.
			if (_scriptList.SelectedIndex >= 0)
			{
				var name = _settings.ScriptSets[this._scriptList.SelectedIndex].Name;
				var path = System.IO.Path.Combine(this._scriptsDir, name);

				//ファイルの削除を確認
				if (System.IO.File.Exists(path) && SMessageBox.YesNo(MainWindow.GetStr("Are you sure to delete the script '" + name + "'?", "本当にスクリプト'" + name + "'を削除してもいいですか？")).ShowDialog().Value)
				{
					//ファイルを削除
					System.IO.File.Delete(path);

					//スクリプトリストをセットアップ
					SetupControlersPage4();
				}
			}
		}

		//スクリプト一覧の項目の選択
		private void ScriptList_Selected(object sender, RoutedEventArgs e)
		{
			//有効化
			this._renameScript.IsEnabled = true;
			// These stay disabled until an item is selected; SetupControlerEnablesPage4 disables
			// them again on every page rebuild.
			this._delScript.IsEnabled = true;

			e.Handled = true;
		}

		//スクリプト一覧のダブルクリック
		private void ScriptList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Opens the script in the configured editor, passing the full path as one argument
			// through ArgumentList, which quotes paths with spaces; a failed start shows a message
			// instead of throwing.
			var index = _scriptList.SelectedIndex;
			if (index >= 0)
			{
				var scriptSet = _settings.ScriptSets[index];
				var path = System.IO.Path.Combine(this._scriptsDir, scriptSet.Name);

				var info = new ProcessStartInfo();
				info.FileName = _settings.TextEditorPath;
				info.CreateNoWindow = true;
				info.UseShellExecute = false;
				info.ArgumentList.Add(path);

				try
				{
					Process.Start(info);
				}
				catch (Exception)
				{
					SMessageBox.Error(MainWindow.GetStr("Unable to open by the text editor, check the settings of the text editor.", "テキストエディタを開けません、テキストエディタの設定を確認してください。")).ShowDialog();
				}
			}
		}

		//スクリプトの出力の選択
		private void ScriptOutput_Selected(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
		}

		//スクリプトのエラーのダブルクリック
		private void ScriptOutput_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Passes the selected output line, with its file name and line number when it was
			// parsed, to Settings.OpenTextEditor.
			var index = _scriptOut.SelectedIndex;
			if (index >= 0)
			{
				//対象の行を開く
				var outLine = _settings.ScriptOutput[index];
				_settings.OpenTextEditor(outLine);
			}
		}

		//スキンを追加
		private void AddSkin_Click(object sender, RoutedEventArgs e)
		{
			//すでに表示済みの場合は抜ける
			if (IsAddSkinShow)
			{
				return;
			}

			//閉じられなくする
			this._noClose = true;

			//使用していないスキンファイル名を検索
			var dir = this._settings.SkinDir;
			string path = null;
			int i;
			// Probes skin_000.skn up to skin_999.skn in the skin directory and keeps the first
			// free name, e.g. skin_003.skn when 000 to 002 exist; if all 1000 are taken, i ends at
			// 1000 and the add is refused.
			for (i = 0; i < 1000; i++)
			{
				path = OldC.sprintf("%s\\skin_%03d.skn", dir, i);
				if (System.IO.File.Exists(path) == false)
				{
					break;
				}
			}
			if (i >= 1000)
			{
				SMessageBox.Error(MainWindow.GetStr("No more skins can be added.", "これ以上スキンは追加できません。")).ShowDialog();
				this._noClose = false;
				return;
			}

			//一時的に画像を作成するためにメインウインドウを表示
			var topmost = _settings.TopMostWindow;
			// TopMostWindow is forced true only while IsShow is set and is then restored, so the
			// saved preference is unchanged.
			_settings.TopMostWindow = true;
			MainWindow.Self.IsShow = true;
			_settings.TopMostWindow = topmost;

			//設定ウインドウを一時的に閉じる
			this.Visibility = Visibility.Hidden;

			//待機してからスクリーンショットを保存
			new Thread(() =>
			{
				// The worker sleeps so the UI thread is free to render the main window before the
				// capture; the capture and everything after it run back on the UI thread.
				Thread.Sleep(MainWindow.SkinSaveWaitTimeInMilliSeconds);
				STask.RunOnUIThread(() =>
				{
					//テンポラリにファイル名を指定
					var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SxCalculator");
					// The capture goes to a fixed name in an app folder under the temp directory
					// and is read back from that name plus .jpeg.
					System.IO.Directory.CreateDirectory(tempDir);
					var tempPath = System.IO.Path.Combine(tempDir, "temp");

					//ウィンドウキャプチャを保存
					MainWindow.Self.SaveWindowCaptureImage(tempPath);

					//メインウインドウを非表示に戻す
					MainWindow.Self.IsShow = false;

					//設定画面を表示
					this.Visibility = Visibility.Visible;

					//ファイルを作成
					BitmapImage bitmap = new BitmapImage();
					bitmap.BeginInit();
					// OnLoad decodes the whole file during EndInit, so the image stays usable even
					// if the temp file is later replaced.
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.UriSource = new Uri(tempPath + ".jpeg");
					bitmap.EndInit();

					//画像を表示してタイトルを入力
					this.IsAddSkinShow = true;
					var addDialog = new AddSkinWindow(bitmap, AddSkinWindow.Kind.AddSkin);
					var result = addDialog.ShowDialog();
					// On OK the skin is saved under the free file name chosen before the capture.
					if (result.Value)
					{
						//スキンを作成
						this._settings.SaveSkin(path, addDialog.SkinTitle);
					}

					//閉じられるようにする
					this._noClose = false;
				});
			}).Start();
		}

		//スキンを削除
		private void DelSkin_Click(object sender, RoutedEventArgs e)
		{
			var index = _skinList.SelectedIndex;
			if (index >= 0)
			{
				// Deletes the skin file and removes it from SkinSets after confirmation;
				// SkinList_SelectionChanged enables this button only for files whose name starts
				// with skin.
				var set = (Settings.SkinSet)_skinList.SelectedItem;

				//スキンファイルを削除
				if (SMessageBox.YesNo(MainWindow.GetStr("Are you sure you want to delete the skin '" + set.Title + "'?", "本当にスキン'" + set.Title + "'を削除してもいいですか？")).ShowDialog().Value)
				{
					System.IO.File.Delete(set.Path);
					this._settings.SkinSets.Remove(set);
				}
			}
		}

		//スキンのエクスポート
		private void ExportSkin_Click(object sender, RoutedEventArgs e)
		{
			// Uses the same capture sequence as AddSkin_Click, but the target file is picked with
			// a save dialog first and the window is opened as an export; cancelling that dialog
			// clears _noClose at once.
			String path;


			//閉じられなくする
			this._noClose = true;

			//ファイル選択ダイアログで指定
			var dialog = new SaveFileDialog();

			dialog.DefaultExt = ".skn";
			dialog.Filter = MainWindow.GetStr("The skin file (*.skn)|*.skn", "スキンファイル (*.skn)|*.skn");

			var result = dialog.ShowDialog();
			if (result.Value == false)
			{
				this._noClose = false;
				return;
			}
			path = dialog.FileName;

			//一時的に画像を作成するためにメインウインドウを表示
			var topmost = _settings.TopMostWindow;
			_settings.TopMostWindow = true;
			MainWindow.Self.IsShow = true;
			_settings.TopMostWindow = topmost;

			//設定ウインドウを一時的に閉じる
			Visibility = Visibility.Hidden;

			//待機してからスクリーンショットを保存
			new Thread(() =>
			{
				Thread.Sleep(MainWindow.SkinSaveWaitTimeInMilliSeconds);
				STask.RunOnUIThread(() =>
				{
					//テンポラリにファイル名を指定
					var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SxCalculator");
					System.IO.Directory.CreateDirectory(tempDir);
					var tempPath = System.IO.Path.Combine(tempDir, "temp");

					//ウィンドウキャプチャを保存
					MainWindow.Self.SaveWindowCaptureImage(tempPath);

					//メインウインドウを非表示に戻す
					MainWindow.Self.IsShow = false;

					//設定画面を表示
					Visibility = Visibility.Visible;

					//ファイルを作成
					var fileStream = System.IO.File.OpenRead(tempPath + ".jpeg");
					BitmapImage bitmap = new BitmapImage();
					bitmap.BeginInit();
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.StreamSource = fileStream;
					bitmap.EndInit();
					// With OnLoad the stream is fully read during EndInit, so it can be closed
					// here; Freeze then makes the bitmap immutable.
					fileStream.Close();
					bitmap.Freeze();

					//画像を表示してタイトルを入力
					var addDialog = new AddSkinWindow(bitmap, AddSkinWindow.Kind.ExportSkin);
					var result2 = addDialog.ShowDialog();
					if (result2.Value)
					{
						//スキンを作成
						_settings.SaveSkin(path, addDialog.SkinTitle);
					}

					//閉じられるようにする
					this._noClose = false;
				});
			}).Start();
		}

		//スキンのインポート
		private void ImportSkin_Click(object sender, RoutedEventArgs e)
		{
			//ファイル選択ダイアログで指定
			var dialog = new OpenFileDialog();

			dialog.DefaultExt = ".skn";
			dialog.Filter = MainWindow.GetStr("The skin file (*.skn)|*.skn", "スキンファイル (*.skn)|*.skn");
			var result = dialog.ShowDialog();
			if (result.Value == false)
			{
				return;
			}
			string path = dialog.FileName;

			//画像とタイトルを取得
			_settings.LoadSkinInformation(path, out var title, out var image);

			//画像を表示してタイトルを入力
			var addDialog = new AddSkinWindow(image, AddSkinWindow.Kind.ImportSkin, title);
			// The skin is first read only for its title and preview; LoadSkin applies it only if
			// the user confirms.
			var result2 = addDialog.ShowDialog();
			if (result2.Value)
			{
				//スキンを適用
				_settings.LoadSkin(path);
			}
		}

		//スキンリストの選択
		private void SkinList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Delete is enabled only for a selected skin whose file name starts with skin, the
			// prefix AddSkin_Click generates (skin_000 and so on); a null selection gives false.
			var set = (Settings.SkinSet)_skinList.SelectedItem;

			//消去の有効化
			bool canDel = set == null ? false : System.IO.Path.GetFileNameWithoutExtension(set.Path).StartsWith("skin");
			this._delSkin.IsEnabled = (_skinList.SelectedIndex >= 0) && canDel;

			e.Handled = true;
		}

		//スキンリストのダブルクリック
		private void SkinList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click applies the selected skin by loading it from its file.
			var index = _skinList.SelectedIndex;
			if (index >= 0)
			{
				var set = (Settings.SkinSet)_skinList.SelectedItem;
				_settings.LoadSkin(set.Path);
			}
		}

		//プリセットスキンの表示
		private void DispPresetSkins_Click(object sender, RoutedEventArgs e)
		{
			//プリセットスキンを表示する設定を反映
			_settings.DisplayPresetSkins = this._dispPresetSkins.IsChecked.Value;

			//スキンセットを読みなおし
			this._settings.LoadSkinSets();
		}

		//--------------------------------------------------------------------
		// Utilities.
		//--------------------------------------------------------------------

		//タブ１の各コントロールのセットアップ
		private async void SetupControlersPage1()
		{
			_hotkey.Text = _settings.ShowHotKey.Key;
			// Shown inverted, so DisplayForProgrammer false appears as a checked box.
			_programmer.IsChecked = !_settings.DisplayForProgrammer;
			_displayhelp.IsChecked = _settings.DisplayHelpButton;
			// HistoryMaxCount n selects index n - 1, e.g. 20 selects item "20" at index 19.
			_historyCount.SelectedIndex = _settings.HistoryMaxCount - 1;
			_topmost.IsChecked = _settings.TopMostWindow;
			// The method is async void only to await this check; the other controls are set
			// synchronously before it.
			_startup.IsChecked = await IsRegisteredStartup();
		}

		//タブ２の各コントロールのセットアップ
		private void SetupControlersPage2()
		{
			// UIがすぐに反映できないのを防ぐためにスレッドで対応
			new Thread(() =>
			{
				// The delay lets the color list generate its item visuals, which
				// FindListBoxItemVisual needs; any exception in the UI-thread part is swallowed
				// and leaves the page partly set up.
				Thread.Sleep(MainWindow.UIWaitTimeInMilliSeconds);
				STask.RunOnUIThread(() =>
				{
					try
					{
						SetupCalcDisplay();

						//キータイプ
						this._keyType.Items.Clear();
						// Eight entries in Key.KeyTypes index order, as KeyType_SelectionChanged
						// expects; Items.Clear first keeps repeated visits from duplicating them.
						this._keyType.Items.Add(MainWindow.GetStr("Square Gradient 1", "四角グラデーション1"));
						this._keyType.Items.Add(MainWindow.GetStr("Square Gradient 2", "四角グラデーション2"));
						this._keyType.Items.Add(MainWindow.GetStr("Square Gradient 3", "四角グラデーション3"));
						this._keyType.Items.Add(MainWindow.GetStr("Square Gradient 4", "四角グラデーション4"));
						this._keyType.Items.Add(MainWindow.GetStr("Round Corner Gradient 1", "丸角グラデーション1"));
						this._keyType.Items.Add(MainWindow.GetStr("Round Corner Gradient 2", "丸角グラデーション2"));
						this._keyType.Items.Add(MainWindow.GetStr("Round Corner Gradient 3", "丸角グラデーション3"));
						this._keyType.Items.Add(MainWindow.GetStr("Round Corner Gradient 4", "丸角グラデーション4"));
						this._keyType.SelectedIndex = (int)_settings.KeyType;

						//色セットのツールチップを設定
						foreach (var colorSet in _settings.ColorSets)
						{
							//カラーテキストボックス
							{
								ToolTip tip = new ToolTip();
								tip.Content = MainWindow.GetStr("Input the color in WEB color format. You can also input the alpha value.", "カラーをWEBカラー形式で入力してください。アルファ値も入力できます。");
								// The color text box is the element named color in this ColorSet's
								// generated list item.
								var textBox = (ExTextBox)VisualTreeUtil.FindListBoxItemVisual(this._colorSetList, colorSet, "color");
								ToolTipService.SetInitialShowDelay(textBox, 50);
								ToolTipService.SetToolTip(textBox, tip);
							}
						}
					}
					catch (Exception)
					{
						//Nop
					}
				});
			}).Start();
		}

		//タブ３の各コントロールのセットアップ
		private void SetupControlersPage3()
		{
			// Copies the background settings into page 3 controls; SetupControlerEnablesPage3 then
			// derives which of them can be used.
			_hasBg.IsChecked = _settings.HasBgBrush;
			_bg.Background = _settings.BgBrush;
			_overColor.IsChecked = _settings.HasBgOverColor;
			_overColorB.Background = SDrawing.ColorBrush(_settings.BgOverColor);

			SetupControlerEnablesPage3();
		}

		//タブ３の各コントロールの有効状態のセットアップ
		private void SetupControlerEnablesPage3()
		{
			//背景色のチェック状態
			var bgEnable = _settings.HasBgBrush;

			//背景色のプレビュー
			_setBg.IsEnabled = bgEnable;

			//オーバーカラーの有効化
			var image = _settings.BgBrush;
			// Overlay options need both an enabled background and an ImageBrush; any other brush
			// disables them and greys the label (#BBB instead of #CCF).
			var overEnable = (image is ImageBrush) && bgEnable;
			_overColor.IsEnabled = overEnable;
			_overColorP.Foreground = SDrawing.ColorBrush(overEnable ? "#CCF" : "#BBB");

			//オーバー色のボタン
			_overColorBtn.IsEnabled = overEnable && _overColor.IsChecked.Value;
		}

		//計算の表示のセットアップ
		private void SetupCalcDisplay()
		{
			//テキストボックスに色を設定
			this._calcTypeBox.SelectionChanged += CalcTypeBox_SelectionChanged;
			this._calcTypeBox.SystemColors = _settings.CalcTextColors;
			// SpecialMulDivChar and the sample expression both follow the programmer checkbox, and
			// SpecialMulDivChar is set before the text is assigned.
			this._calcTextBox.SpecialMulDivChar = this._programmer.IsChecked == true;
			this._calcTextBox.SystemColors = _settings.CalcTextColors;
			this._calcTextBox.Text = (this._programmer.IsChecked == false) ? "123 * (45 + 78) / sin(PI * 0.4) * 0.3" : "123 \" (45 + 78) ' sin(PI \" 0.5) \" 0.3";
			this._calcTextBox.Update();
			// The result box is given the text box as its source before its own Update.
			this._calcResultBox.CalcTextBox = this._calcTextBox;
			this._calcResultBox.SystemColors = _settings.CalcTextColors;
			this._calcResultBox.Update();

			//計算表示の背景
			this._calcBorder.Background = _settings.SystemColors[0];
			this._calcBorder.BorderBrush = _settings.SystemColors[17];
		}

		//テキストボックスから色セットを取得
		private Settings.ColorSet GetColorSetFromTextBox(SSys.ExTextBox textBox)
		{
			//テキストとオブジェクトを割り出し
			foreach (var colorSet in _settings.ColorSets)
			{
				// Linear search: for each ColorSet the generated row's color box is looked up and
				// compared by reference; no match throws InvalidOperationException, which
				// Color_Validation treats as invalid input.
				var targetBox = (ExTextBox)VisualTreeUtil.FindListBoxItemVisual(this._colorSetList, colorSet, "color");
				if (targetBox == textBox)
				{
					//カラー設定オブジェクトを返す
					return colorSet;
				}
			}

			//見つからない時は例外
			throw new InvalidOperationException();
		}

		//ボタンから色セットを取得
		private Settings.ColorSet GetColorSetFromButton(Button button)
		{
			//テキストとオブジェクトを割り出し
			foreach (var colorSet in _settings.ColorSets)
			{
				// Same search as GetColorSetFromTextBox, matching the element named button.
				var targetButton = (Button)VisualTreeUtil.FindListBoxItemVisual(this._colorSetList, colorSet, "button");
				if (targetButton == button)
				{
					//カラー設定オブジェクトを返す
					return colorSet;
				}
			}

			//見つからない時は例外
			throw new InvalidOperationException();
		}

		//タブ４の各コントロールのセットアップ
		private void SetupControlersPage4()
		{
			//テキストエディタの設定を反映
			_textEditor.Text = _settings.TextEditorPath;
			// The timeout index below reverses the Settings_Closing conversion: 80 seconds gives
			// (80 - 60) / 10 = 2.
			_textEditorOption.Text = _settings.TextEditorCommandLineOption;

			//スクリプト実行タイムアウトの設定を反映
			_scriptTimeout.SelectedIndex = (_settings.ScriptTimeoutInSeconds - 60) / 10;

			//スクリプト情報をクリア
			_settings.ScriptSets.Clear();
			// ScriptSets is cleared and refilled with one entry per name found in the scripts
			// directory, in the order FindFirstFile reports them; returning Continue visits every
			// entry.
			FileUtil.FindFirstFile(_scriptsDir, false, false, (cssys.SPath path, cssys.FileKind kind) =>
			{
				_settings.ScriptSets.Add(new Settings.ScriptSet(path.Name));

				return FindFirstFileReturn.Continue;
			});

			//スクリプトエラーがある場合
			if (MainWindow.Self.Errors.Length > 0)
			{
				OutputScriptErrors();
			}

			// Also reloads the scripts through LoadScript_Click, which rebuilds the output list
			// again.
			SetupControlerEnablesPage4();
		}

		//タブ５の各コントロールのセットアップ
		private void SetupControlersPage5()
		{
			// UIがすぐに反映できないのを防ぐためにスレッドで対応
			new Thread(() =>
			{
				// Same delayed UI-thread pattern as page 2; tooltips are attached once, while the
				// delete-button reset, the preset checkbox and the skin list reload happen on
				// every visit.
				Thread.Sleep(MainWindow.UIWaitTimeInMilliSeconds);
				STask.RunOnUIThread(() =>
				{
					try
					{
						//すべてのコントロールのツールチップ
						if (!this._hasPage5Tips)
						{
							this._hasPage5Tips = true;

							//スキンエクスポートボタンの説明を追加
							{
								ToolTip tip = new ToolTip();
								tip.Content = MainWindow.GetStr("Export the current skin to a file.", "現在のスキンをファイルにエクスポートします。");
								ToolTipService.SetInitialShowDelay(this._exportSkinBtn, 50);
								ToolTipService.SetToolTip(this._exportSkinBtn, tip);
							}

							//スキンインポートボタンを追加
							{
								ToolTip tip = new ToolTip();
								tip.Content = MainWindow.GetStr("Import a skin from a file.", "ファイルからスキンをインポートします。");
								ToolTipService.SetInitialShowDelay(this._importSkinBtn, 50);
								ToolTipService.SetToolTip(this._importSkinBtn, tip);
							}

							//スキン一覧のツールチップを追加
							{
								ToolTip tip = new ToolTip();
								tip.Content = MainWindow.GetStr("Double-click an item to apply the skin.", "アイテムのダブルクリックでスキンを適用します。");
								ToolTipService.SetInitialShowDelay(this._skinList, 50);
								ToolTipService.SetToolTip(this._skinList, tip);
							}
						}

						//削除ボタンを無効化
						this._delSkin.IsEnabled = false;

						//プリセットスキンの表示の設定を反映
						this._dispPresetSkins.IsChecked = this._settings.DisplayPresetSkins;

						//スキンセットを読みこみ
						this._settings.LoadSkinSets();
					}
					catch (Exception)
					{
						//Nop
					}
				});
			}).Start();
		}

		private static string StartupPath
		{
			get
			{
				// Startup registration is detected by a shortcut named SxCalculator.lnk in the
				// current user's Startup folder.
				return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "SxCalculator.lnk");
			}
		}

		/// <summary>
		/// A synchronous existence check returned as a Task so that callers can await it.
		/// </summary>
		private static async Task<bool> IsRegisteredStartup()
		{
			return System.IO.File.Exists(StartupPath);
		}

		private static async Task<bool> RegisterToStartup(bool isRegistering)
		{
			var targetPath = System.Reflection.Assembly.GetEntryAssembly().Location;
			// Rebuilds the entry assembly path with an .exe extension, so a folder's
			// SxCalculator.dll becomes SxCalculator.exe in that folder; the helper is expected in
			// the same folder.
			targetPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(targetPath), System.IO.Path.GetFileNameWithoutExtension(targetPath) + ".exe");
			var registerStartupPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(targetPath), "RegisterStartup.exe");

			string arguments;
			if (!isRegistering)
			{
				// レジストから削除
				arguments = "Unreg SxCalculator";
			}
			else
			{
				// レジストに登録
				var description = MainWindow.GetStr("SxCalculator shortcut", "SxCalculatorショートカット");
				// Registration passes verb Reg, the name, the quoted target path, an empty quoted
				// field, the quoted localized description and 0; removal passes only Unreg and the
				// name.
				arguments = $"Reg SxCalculator \"{targetPath}\" \"\" \"{description}\" 0";
			}

			var proc = new Process();
			try
			{
				proc.StartInfo.FileName = registerStartupPath;
				proc.StartInfo.Arguments = arguments;
				// RunAs asks the shell to start the helper elevated, which needs UseShellExecute;
				// the method returns true as soon as the helper starts, without waiting for it or
				// reading its exit code.
				proc.StartInfo.Verb = "RunAs";
				proc.StartInfo.UseShellExecute = true;
				proc.Start();

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		//タブ４の各コントロールの有効状態のセットアップ
		private void SetupControlerEnablesPage4()
		{
			//編集ボタンの有効化
			this._renameScript.IsEnabled = false;
			// Nothing is selected after a rebuild, so rename and delete start disabled; the debug
			// box is synced and scripts are reloaded through LoadScript_Click, whose sender and
			// args are unused.
			this._delScript.IsEnabled = false;

			//デバッグモードのチェック状態を反映
			this._debugMode.IsChecked = _settings.DebugMode;

			//スクリプトを読み込む
			this.LoadScript_Click(null, null);
		}

		//ホットキーのツールチップを追加
		private void SetHotKeyToolTip(Visual element)
		{
			//ツールチップを作成
			if (this._hotkeyTip == null)
			{
				this._hotkeyTip = new ToolTip();
				// The help text comes from an embedded text resource chosen by language and read
				// as UTF-8; this single ToolTip instance is shared by every caller.
				this._hotkeyTip.Content = cssys.Resource.ReadTextResource("Document/" + MainWindow.GetStr("HotKeyEn.txt", "HotKey.txt"), "UTF-8", null);
				this._hotkeyTip.Opacity = 0.9;
			}
			ToolTipService.SetInitialShowDelay(element, 50);
			ToolTipService.SetToolTip(element, _hotkeyTip);
		}

		/// <summary>
		/// Accepts only a plain file name: GetFileName strips any directory part and the result
		/// must equal the input. "calc.cs" passes, "sub\calc.cs" fails because GetFileName yields
		/// "calc.cs", and blank names or names with invalid characters fail too.
		/// </summary>
		private bool ValidateScriptName(string name, out string safeName)
		{
			safeName = null;
			if (string.IsNullOrWhiteSpace(name)) return false;

			// ディレクトリ区切りを除去して安全にファイル名だけ扱う
			safeName = System.IO.Path.GetFileName(name);
			if (string.IsNullOrWhiteSpace(safeName)) return false;

			// Windows 無効文字チェック
			if (safeName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
				return false;
			// 名前に区切り文字が含まれていた（=ディレクトリを指定しようとした）場合は拒否
			if (safeName != name) return false;

			return true;
		}
	}
}
