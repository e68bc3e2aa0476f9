/*
 * Holds every user setting with its default, the eighteen-entry colour table, and the lists that
 * the settings and output views bind to. It turns them to and from "name=value" lines. The
 * settings file and the skin.txt inside a skin zip use the same line format. GetValues with
 * lookOnly writes only colours, key type and background, and SetValues keeps any value a file
 * leaves out, so applying a skin changes only the look. The constructor needs
 * MainWindow.AppDataFolder to be set already. Skins are listed from the user's skin folder and,
 * optionally, from the preset folder beside the program.
 */
using SSys;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SxCalculator
{
	/// <summary>
	/// 設定（SettingsViewとOutputDialogのDataContext）
	/// </summary>
	public class Settings
	{
		//--------------------------------------------------------------------
		// Nested types.
		//--------------------------------------------------------------------

		//配色の１項目
		public class ColorSet : INotifyPropertyChanged
		{
			/// <summary>
			/// The raw text may be one that cannot be parsed, while ColorBrush still holds the last
			/// brush that parsed.
			/// </summary>
			private string _color;

			public ColorSet(string name, string color)
			{
				Name = name;
				Color = color;
			}

			public event PropertyChangedEventHandler PropertyChanged;

			//何の色か
			public string Name { get; private set; }

			public Brush ColorBrush { get; private set; }

			//色の文字列（不正な文字列ではブラシは変わらない）
			public string Color
			{
				get { return _color; }
				set
				{
					// The text is stored even when it does not parse, so saving writes back
					// exactly what was entered.
					_color = value;
					try
					{
						ColorBrush = SDrawing.ColorBrush(value);
					}
					catch (Exception)
					{
						//Nop
					}
					// A null property name tells bindings that every property of the item may have
					// changed.
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
				}
			}
		}

		//スクリプトファイル
		public class ScriptSet
		{
			public ScriptSet(string name)
			{
				Name = name;
			}

			public string Name { get; private set; }
		}

		//スキンファイル
		public class SkinSet
		{
			public SkinSet(string title, string path)
			{
				Title = title;
				Path = path;
			}

			public string Title { get; private set; }

			public string Path { get; private set; }
		}

		//スクリプトの出力の１行
		public class ScriptOutputLine
		{
			/// <summary>
			/// This form leaves Name null and LineNumber 0, so OpenTextEditor ignores such lines.
			/// </summary>
			public ScriptOutputLine(string line)
			{
				Line = line;
			}

			public ScriptOutputLine(string line, string name, int lineNumber)
			{
				Line = line;
				Name = name;
				LineNumber = lineNumber;
			}

			public string Line { get; set; }

			//スクリプトファイル名（ないときはnull）
			public string Name { get; private set; }

			public int LineNumber { get; private set; }

			public override string ToString()
			{
				return Line;
			}
		}

		//--------------------------------------------------------------------
		// Values.
		//--------------------------------------------------------------------

		public float SeVolume { get; set; } = 1f;
		/// <summary>
		/// Created without registering; MainWindow registers ShowHotKey once its window handle
		/// exists.
		/// </summary>
		public HotKey ShowHotKey { get; set; } = new HotKey("Ctrl+Alt+C", false);
		public bool DisplayForProgrammer { get; set; } = true;
		public bool DisplayHelpButton { get; set; } = true;
		/// <summary>
		/// The number of history lines LoadHistories keeps, counted from the end.
		/// </summary>
		public int HistoryMaxCount { get; set; } = 20;
		public bool TopMostWindow { get; set; } = false;
		public int ScriptTimeoutInSeconds { get; set; } = 60;
		public Key.KeyTypes KeyType { get; set; } = Key.KeyTypes.SquareGradient1;
		public bool HasBgBrush { get; set; } = false;
		public Brush BgBrush { get; set; } = SDrawing.ColorBrush("#FFFFFFFF");
		public bool HasBgOverColor { get; set; } = false;
		public string BgOverColor { get; set; } = "#80FFFFFF";
		public bool DebugMode { get; set; } = false;
		public string TextEditorPath { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "notepad.exe");
		public string TextEditorCommandLineOption { get; set; } = string.Empty;
		public bool DisplayPresetSkins { get; set; } = true;

		public string SettingsDir { get; private set; }
		public string SkinDir { get; private set; }

		public ObservableCollection<ColorSet> ColorSets { get; private set; } = new ObservableCollection<ColorSet>();
		public ObservableCollection<ScriptSet> ScriptSets { get; private set; } = new ObservableCollection<ScriptSet>();
		public ObservableCollection<SkinSet> SkinSets { get; private set; } = new ObservableCollection<SkinSet>();
		public ObservableCollection<ScriptOutputLine> ScriptOutput { get; private set; } = new ObservableCollection<ScriptOutputLine>();
		public ObservableCollection<ScriptOutputLine> Output { get; private set; } = new ObservableCollection<ScriptOutputLine>();

		//配色のブラシ（0:背景、17:枠）
		public Brush[] SystemColors
		{
			// A new array is built on every read, where index i is ColorSets[i]; for example, 9 is
			// the key colour and 17 the border.
			get { return ColorSets.Select(c => c.ColorBrush).ToArray(); }
		}

		//計算テキストボックスの色（配色と同じ）
		public Brush[] CalcTextColors
		{
			get { return SystemColors; }
		}

		public Settings()
		{
			// MainWindow.AppDataFolder has to be set before this runs, or both folder paths are
			// built from a null base.
			SettingsDir = System.IO.Path.Combine(MainWindow.AppDataFolder, "settings");
			SkinDir = System.IO.Path.Combine(MainWindow.AppDataFolder, "skins");
			Directory.CreateDirectory(SettingsDir);
			Directory.CreateDirectory(SkinDir);

			// The insertion order fixes the indices used by MainWindow and Key.Update (0
			// background, 9 to 12 key colours, 13 to 16 history, 17 border) and the saved names
			// Color0 to Color17.
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Background", "背景"), "#FFF5F5F5"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Text", "テキスト"), "#FF000000"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Number", "数値"), "#FF0000CC"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Operator", "演算子"), "#FFCC0000"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Function", "関数"), "#FF008800"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Variable", "変数"), "#FF880088"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Bracket", "括弧"), "#FF666666"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Result", "計算結果"), "#FF000000"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Display type", "表示タイプ"), "#FF444444"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Key", "キー"), "#FFDDDDDD"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Key text", "キーのテキスト"), "#FF000000"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Key border", "キーの枠"), "#FF999999"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Key mouse-over", "キーのマウスオーバー"), "#FFBBDDFF"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("History background", "履歴の背景"), "#FFFFFFFF"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("History text", "履歴のテキスト"), "#FF000000"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("History selected background", "履歴の選択背景"), "#FF3399FF"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("History selected text", "履歴の選択テキスト"), "#FFFFFFFF"));
			ColorSets.Add(new ColorSet(MainWindow.GetStr("Border", "枠"), "#FF888888"));
		}

		//--------------------------------------------------------------------
		// Settings file.
		//--------------------------------------------------------------------

		private string SettingsPath
		{
			get { return System.IO.Path.Combine(SettingsDir, "settings.txt"); }
		}

		//設定を保存
		public void SaveSettings()
		{
			File.WriteAllLines(SettingsPath, GetValues(false));
		}

		//設定を読み込み（ファイルがない時は既定値のまま）
		public void LoadSettings()
		{
			if (File.Exists(SettingsPath))
			{
				SetValues(File.ReadAllLines(SettingsPath));
			}
		}

		//設定値を「名前=値」の行にする（lookOnlyならスキンの見た目だけ）
		private IEnumerable<string> GetValues(bool lookOnly)
		{
			var values = new Dictionary<string, string>();
			for (int i = 0; i < ColorSets.Count; i++)
			{
				// For example, the key colour is written as "Color9=#FFDDDDDD".
				values["Color" + i] = ColorSets[i].Color;
			}
			values["KeyType"] = KeyType.ToString();
			values["HasBgBrush"] = HasBgBrush.ToString();
			// An image background is kept as the path of its image.
			var image = (BgBrush as ImageBrush)?.ImageSource as BitmapImage;
			// An image background becomes "image:" followed by the file path; a solid brush
			// becomes its #AARRGGBB text, which SetValues parses back.
			values["BgBrush"] = image != null ? "image:" + image.UriSource.LocalPath : BgBrush.ToString();
			values["HasBgOverColor"] = HasBgOverColor.ToString();
			values["BgOverColor"] = BgOverColor;
			if (!lookOnly)
			{
				// The invariant culture keeps a '.' as the decimal point, whatever the UI culture.
				values["SeVolume"] = SeVolume.ToString(CultureInfo.InvariantCulture);
				values["ShowHotKey"] = ShowHotKey.Key;
				values["DisplayForProgrammer"] = DisplayForProgrammer.ToString();
				values["DisplayHelpButton"] = DisplayHelpButton.ToString();
				values["HistoryMaxCount"] = HistoryMaxCount.ToString(CultureInfo.InvariantCulture);
				values["TopMostWindow"] = TopMostWindow.ToString();
				values["ScriptTimeoutInSeconds"] = ScriptTimeoutInSeconds.ToString(CultureInfo.InvariantCulture);
				values["DebugMode"] = DebugMode.ToString();
				values["TextEditorPath"] = TextEditorPath;
				values["TextEditorCommandLineOption"] = TextEditorCommandLineOption;
				values["DisplayPresetSkins"] = DisplayPresetSkins.ToString();
			}
			// Booleans are written as "True" or "False", which bool.Parse in SetValues accepts.
			return values.Select(v => v.Key + "=" + v.Value);
		}

		//「名前=値」の行を設定に戻す（ない値はそのまま）
		private void SetValues(IEnumerable<string> lines)
		{
			// Splitting at the first '=' lets values contain '='. Lines without any '=', such as
			// blank ones, are dropped, and a name that appears twice makes ToDictionary throw.
			var values = lines.Select(l => l.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
			// A missing name falls back to the current value as invariant text, so the parse below
			// gives that value back; for example, HistoryMaxCount 20 becomes "20" and then 20.
			string Get(string name, object current) => values.TryGetValue(name, out var text) ? text : Convert.ToString(current, CultureInfo.InvariantCulture);

			// The colour sets are updated in place, so lists bound to them follow.
			for (int i = 0; i < ColorSets.Count; i++)
			{
				ColorSets[i].Color = Get("Color" + i, ColorSets[i].Color);
			}
			// Text that does not parse throws out of SetValues, and the values already set before
			// it stay applied.
			KeyType = Enum.Parse<Key.KeyTypes>(Get("KeyType", KeyType));
			HasBgBrush = bool.Parse(Get("HasBgBrush", HasBgBrush));
			if (values.TryGetValue("BgBrush", out var brush))
			{
				if (!brush.StartsWith("image:"))
				{
					BgBrush = SDrawing.ColorBrush(brush);
				}
				// An image that no longer exists leaves the background as it is.
				else if (File.Exists(brush.Substring(6)))
				{
					BgBrush = new ImageBrush(new BitmapImage(new Uri(brush.Substring(6)))) { Stretch = Stretch.UniformToFill };
				}
			}
			HasBgOverColor = bool.Parse(Get("HasBgOverColor", HasBgOverColor));
			BgOverColor = Get("BgOverColor", BgOverColor);
			SeVolume = float.Parse(Get("SeVolume", SeVolume), CultureInfo.InvariantCulture);
			// Only a stored hotkey is registered again (a skin holds none).
			if (values.TryGetValue("ShowHotKey", out var hotKey))
			{
				// This constructor registers at once, replacing the previous registration under
				// the shared id; it throws on a gesture it cannot use.
				ShowHotKey = new HotKey(hotKey);
			}
			DisplayForProgrammer = bool.Parse(Get("DisplayForProgrammer", DisplayForProgrammer));
			DisplayHelpButton = bool.Parse(Get("DisplayHelpButton", DisplayHelpButton));
			HistoryMaxCount = int.Parse(Get("HistoryMaxCount", HistoryMaxCount), CultureInfo.InvariantCulture);
			TopMostWindow = bool.Parse(Get("TopMostWindow", TopMostWindow));
			ScriptTimeoutInSeconds = int.Parse(Get("ScriptTimeoutInSeconds", ScriptTimeoutInSeconds), CultureInfo.InvariantCulture);
			DebugMode = bool.Parse(Get("DebugMode", DebugMode));
			TextEditorPath = Get("TextEditorPath", TextEditorPath);
			TextEditorCommandLineOption = Get("TextEditorCommandLineOption", TextEditorCommandLineOption);
			DisplayPresetSkins = bool.Parse(Get("DisplayPresetSkins", DisplayPresetSkins));
		}

		//--------------------------------------------------------------------
		// Scripts.
		//--------------------------------------------------------------------

		//スクリプトの行をテキストエディタで開く
		public void OpenTextEditor(ScriptOutputLine line)
		{
			// Output lines that carry no script name cannot be opened and are ignored.
			if (string.IsNullOrEmpty(line.Name))
			{
				return;
			}

			var info = new ProcessStartInfo();
			info.FileName = TextEditorPath;
			info.CreateNoWindow = true;
			// With shell execution off, TextEditorPath has to name an executable file.
			info.UseShellExecute = false;
			info.ArgumentList.Add(System.IO.Path.Combine(MainWindow.ScriptsDir, line.Name));
			//「$」を行番号にしたオプション
			var option = (TextEditorCommandLineOption ?? string.Empty).Replace("$", line.LineNumber.ToString(CultureInfo.InvariantCulture));
			// Splitting on spaces means an argument that itself contains spaces is passed as
			// several arguments.
			foreach (var argument in option.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				info.ArgumentList.Add(argument);
			}

			try
			{
				Process.Start(info);
			}
			catch (Exception)
			{
				SMessageBox.Error(MainWindow.GetStr("Unable to open by the text editor, check the settings of the text editor.", "テキストエディタを開けません、テキストエディタの設定を確認してください。")).ShowDialog();
			}
		}

		//--------------------------------------------------------------------
		// Skins: a zip of title.txt, preview.jpeg and skin.txt (the look as "name=value" lines).
		//--------------------------------------------------------------------

		//現在の見た目をスキンファイルに保存（プレビューは直前のキャプチャ）
		public void SaveSkin(string path, string title)
		{
			// The preview is taken from this fixed temporary file, which must already exist;
			// CreateEntryFromFile throws when it is missing.
			var preview = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SxCalculator", "temp.jpeg");
			// File.Create overwrites an existing file at the same path.
			using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
			{
				WriteEntry(zip, "title.txt", title);
				zip.CreateEntryFromFile(preview, "preview.jpeg");
				WriteEntry(zip, "skin.txt", string.Join("\n", GetValues(true)));
			}

			//スキンフォルダの場合は一覧を読みなおし
			if (string.Equals(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)), System.IO.Path.GetFullPath(SkinDir), StringComparison.OrdinalIgnoreCase))
			{
				LoadSkinSets();
			}
		}

		//スキンのタイトルと画像を読み込み
		public void LoadSkinInformation(string path, out string title, out ImageSource image)
		{
			using (var zip = ZipFile.OpenRead(path))
			using (var stream = new MemoryStream())
			{
				title = ReadEntry(zip, "title.txt");
				using (var entry = zip.GetEntry("preview.jpeg").Open())
				{
					entry.CopyTo(stream);
				}
				stream.Position = 0;

				var bitmap = new BitmapImage();
				bitmap.BeginInit();
				// OnLoad decodes the whole image at EndInit, so the bitmap no longer needs the
				// stream, and Freeze makes it read-only so it can be shared across threads.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.StreamSource = stream;
				bitmap.EndInit();
				bitmap.Freeze();
				image = bitmap;
			}
		}

		//スキンを適用
		public void LoadSkin(string path)
		{
			using (var zip = ZipFile.OpenRead(path))
			{
				SetValues(ReadEntry(zip, "skin.txt").Split('\n'));
			}
			// The applied look is saved at once so it is still there after a restart, and then the
			// main window repaints with it.
			SaveSettings();
			MainWindow.Self.UpdateColorsAndSettings();
		}

		//スキン一覧を読み込み（プリセットはプログラムのSkinsフォルダ）
		public void LoadSkinSets()
		{
			// The list is rebuilt from scratch, with user skins first and presets after them.
			SkinSets.Clear();
			AddSkinSets(SkinDir);
			if (DisplayPresetSkins)
			{
				AddSkinSets(System.IO.Path.Combine(AppContext.BaseDirectory, "Skins"));
			}
		}

		private void AddSkinSets(string dir)
		{
			if (!Directory.Exists(dir))
			{
				return;
			}
			// Files are taken in path order, ignoring case.
			foreach (var path in Directory.GetFiles(dir, "*.skn").OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
			{
				using (var zip = ZipFile.OpenRead(path))
				{
					// A skin file without a title.txt entry makes ReadEntry throw, and the listing
					// stops there.
					SkinSets.Add(new SkinSet(ReadEntry(zip, "title.txt"), path));
				}
			}
		}

		private static void WriteEntry(ZipArchive zip, string name, string text)
		{
			// Disposing the writer closes the entry, which is required before the next entry is
			// created, because a zip in create mode allows only one open entry at a time.
			using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
			{
				writer.Write(text);
			}
		}

		private static string ReadEntry(ZipArchive zip, string name)
		{
			// GetEntry returns null for a name the zip lacks, so the Open call then throws.
			using (var reader = new StreamReader(zip.GetEntry(name).Open()))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
