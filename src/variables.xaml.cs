/*
 * Shows the calculator's assigned variables as editable "name = value" rows, lets the user add or
 * delete rows, and writes the rows back into the calculator when the dialog closes. On load, the
 * labels and tooltips are localized and SetupList copies Calc.AssignedVariables into
 * VariableItems. A background thread then waits MainWindow.UIWaitTimeInMilliSeconds and, on the UI
 * thread, fills each row's icon and text box through VisualTreeUtil. Both live validation and
 * closing parse the text with GetValueFromText. Calc must be set before the dialog loads, because
 * SetupList and the closing handler read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using SSys;
using CsCalcLib;

namespace SxCalculator
{
    /// <summary>
    /// Variable dialog.
    /// </summary>
    public partial class Variables : SDialog
    {
        /// <summary>
        /// Variable items list.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, SCValue>> VariableItems { get; private set; } = new ObservableCollection<KeyValuePair<string, SCValue>>();
        #region プライベート変数

        /// <summary>
        /// Set from MainWindow.Images in Page_Loaded, so it is null until the dialog has loaded.
        /// </summary>
        private ImageSource _varIcon;              // 変数の色つきアイコン
        private ImageSource _errorIcon;            // エラーを示すアイコン

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化する
        /// </summary>
        public Variables()
        {
            InitializeComponent();
            // Makes this dialog the binding source, so the XAML can resolve properties such as
            // VariableItems.
            DataContext = this;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <remarks>各コントロールの言語環境などを初期化する</remarks>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            // 変数アイコンを用意する
            _varIcon = MainWindow.Images["varicon"];
            _errorIcon = MainWindow.Images["error"];

            // 画面のアイコンを変数アイコンにする
            this.Icon = _varIcon;

            // 各種タイトルを設定する
            Title = MainWindow.GetStr("Variables list", "変数一覧");
            _valDisp.Content = MainWindow.GetStr("Variables list", "変数一覧");
            _add.Content = MainWindow.GetStr("Add new", "新規追加");
            _del.Content = MainWindow.GetStr("Delete", "削除");
            // Delete stays disabled until VariableList_SelectionChanged sees at least one selected
            // row.
            _del.IsEnabled = false;
            _close.Content = MainWindow.GetStr("Close", "閉じる");

            ToolTip tooltip = new ToolTip();
            tooltip.Content = MainWindow.GetStr("To add a new variable, please specify a name for the variable and assign a value to it using the equal sign '='.", "変数を新規に追加します。変数名に「=」をつけて値を代入してください。");
            ToolTipService.SetInitialShowDelay(_add, 50);
            ToolTipService.SetToolTip(_add, tooltip);

            tooltip = new ToolTip();
            tooltip.Content = MainWindow.GetStr("To delete a selected variables.", "選択中の変数を削除します。");
            ToolTipService.SetInitialShowDelay(_del, 50);
            ToolTipService.SetToolTip(_del, tooltip);

            // リストの内容をセットアップする
            SetupList();

            // 画面が閉じるときのイベントハンドラを設定する
            Closing += Variables_Closing;
        }
        #endregion

        /// <summary>
        /// CSCalcクラスのインスタンスを取得または設定する
        /// </summary>
        public CalcMain Calc { get; set; }

        /// <summary>
        /// リストボックスの選択変更ごとに処理をする
        /// </summary>
        private void VariableList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _del.IsEnabled = _variableList.SelectedItems.Count != 0;
        }

        /// <summary>
        /// 変数項目の入力確認処理をする
        /// </summary>
        private string VariableItem_Validation(object sender, string text)
        {
            string error;
            // The parsed pair is discarded; only the error message matters here.
            GetValueFromText(text, out error);
            foreach (var item in VariableItems)
            {
                // Finds the row whose "text" visual raised the event, so that only that row's
                // error icon changes.
                if (sender == VisualTreeUtil.FindListBoxItemVisual(_variableList, item, "text"))
                {
                    var image = (Image)VisualTreeUtil.FindListBoxItemVisual(_variableList, item, "error");
                    if (error != null)
                    {
                        image.Source = _errorIcon;
                    }
                    else
                    {
                        image.Source = null;
                    }
                    break;
                }
            }

            // Returns null when the text parses, otherwise the localized syntax or value message.
            return error;
        }

        /// <summary>
        /// 追加ボタンを押したときの処理をする
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // At most one variable may exist, so once a row is present an info box is shown and
            // nothing is added.
            if (VariableItems.Count >= 1)
            {
                SMessageBox.Info(MainWindow.GetStr("In the Lite version, you can define up to one variable. If you want to define more than that, please consider purchasing the full version.", "Lite版では定義できる変数は最大１個までです。それ以上定義したい場合は製品版をご購入ください。"), "Caution").ShowDialog();
                return;
            }

			// A new row starts as "New" with value 0. Its visuals do not exist until the list
			// generates them, so SetupListItem runs after the same delayed UI-thread hop used by
			// SetupList, and any exception it throws is discarded.
			var item = new KeyValuePair<string, SCValue>("New", new SCValue(0d));
            VariableItems.Add(item);
			new Thread(() => {
				Thread.Sleep(MainWindow.UIWaitTimeInMilliSeconds);
				STask.RunOnUIThread(() => {
					try
					{
						SetupListItem(item);
					}
					catch { }
				});
			}).Start();
		}

		/// <summary>
		/// 削除ボタンを押したときの処理をする
		/// </summary>
		private void Del_Click(object sender, RoutedEventArgs e)
        {
            // Copies the selection first, because removing items from VariableItems changes
            // SelectedItems while it would still be enumerated.
            List<KeyValuePair<string, SCValue>> list = new List<KeyValuePair<string, SCValue>>();
            foreach (var item in _variableList.SelectedItems) {
                list.Add((KeyValuePair<string, SCValue>)item);
            }
            foreach (var item in list) {
                VariableItems.Remove(item);
            }
        }

        /// <summary>
        /// 閉じるボタンを押したときの処理をする
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// このダイアログが閉じられたときの処理
        /// </summary>
        private void Variables_Closing(object sender, CancelEventArgs e)
        {
            // Every assigned variable is cleared and then re-added from the edited rows, so the
            // rows become the full set. On the first bad row, closing is cancelled and the loop
            // stops.
            Calc.RemoveAllVariablesByAssigned();
            foreach (var item in VariableItems)
            {
                string error;
                // The returned nullable always holds a value, because GetValueFromText never
                // returns null, so kv.Value is read directly.
                KeyValuePair<string, SCValue>? kv = GetKeyValuePairFromListItem(item, out error);
                string value = kv.Value.Key;
                if (error != null)
                {
                    // The key is null when the text has no '='. For example, "abc" splits into one
                    // part, the default pair is returned, and the unnamed message is shown.
                    if (value != null)
                    {
                        SMessageBox.Error(MainWindow.GetStr($"The variable '{value}' has error '{error}'.", $"変数'{value}'にエラー「{error}」があります。"), null).ShowDialog();
                    }
                    else
                    {
                        SMessageBox.Error(MainWindow.GetStr("The variable has error '" + error + "'.", "変数にエラー「" + error + "」があります。"), null).ShowDialog();
                    }
                    e.Cancel = true;
                    return;
                }

                try
                {
                    // Any exception from AddVariable is reported as a duplicate definition and
                    // cancels closing.
                    Calc.AddVariable(value, kv.Value.Value, false);
                }
                catch (Exception)
                {
                    SMessageBox.Error(MainWindow.GetStr("The variable '" + value + "' has been duplicate defined.", "変数'" + value + "'は多重定義されています。"), null).ShowDialog();
                    e.Cancel = true;
                    return;
                }
            }
            // Runs only once every row has been added without error.
            MainWindow.Self.SetupAutoComplete();
            MainWindow.Self.SaveVariables();
        }

        /// <summary>
        /// リストをセットアップする
        /// </summary>
        private void SetupList()
        {
            // Rebuilds the list from the calculator's current assigned variables.
            VariableItems.Clear();
            foreach (var var in Calc.AssignedVariables) {
                VariableItems.Add(var);
			}

			// The wait lets the ListBox generate item visuals before SetupListItem looks them up.
			// The work is marshalled back to the UI thread because it touches controls.
			new Thread(() => {
				Thread.Sleep(MainWindow.UIWaitTimeInMilliSeconds);
                STask.RunOnUIThread(() => {
                    try
                    {
                        foreach (var item in VariableItems)
                        {
                            SetupListItem(item);
                        }
                    }
                    catch { }
                });
            }).Start();
		}

        /// <summary>
        /// リストアイテムをセットアップする
        /// </summary>
        private void SetupListItem(KeyValuePair<string, SCValue> item)
        {
            Image icon = (Image)VisualTreeUtil.FindListBoxItemVisual(_variableList, item, "icon");
            ExTextBox text = (ExTextBox)VisualTreeUtil.FindListBoxItemVisual(_variableList, item, "text");
            icon.Source = _varIcon;
			// Shows the row as, for example, "x = 3" from key "x" and the value's String form.
			text.Text = item.Key + " = " + item.Value.String;
			// Adds the validation handler each time this runs for the item.
			text.Validation += VariableItem_Validation;
		}

        /// <summary>
        /// リスト項目から変数を取得する
        /// </summary>
        private KeyValuePair<string, SCValue>? GetKeyValuePairFromListItem(KeyValuePair<string, SCValue> item, out string error)
        {
            // Reads the text box's current text rather than the item's stored value, so unsaved
            // edits are used.
            ExTextBox text = (ExTextBox)VisualTreeUtil.FindListBoxItemVisual(_variableList, item, "text");
            return GetValueFromText(text.Text, out error);
        }

        /// <summary>
        /// テキストから値を取得する
        /// </summary>
        private KeyValuePair<string, SCValue>? GetValueFromText(string text, out string error)
        {
            // Splits only at the first '='. "rate = 0.5" gives "rate" and "0.5", and "a = b=c"
            // gives "a" and "b=c".
            string[] line = text.Split('=', 2);
            error = null;
            if (line.Length != 2)
            {
                error = MainWindow.GetStr("Syntax error has been occurred.", "構文エラーです。");
                // The default pair has both key and value null, which is what the closing handler
                // checks for.
                return new KeyValuePair<string, SCValue>();
            }

            string variable = line[0].Trim();
            string valString = line[1].Trim();
            SCValue val = null;
            try
            {
                val = new SCValue(valString);
            }
            catch (Exception)
            {
                error = MainWindow.GetStr("A value error has been occurred.", "数値エラーです。");
                // Keeps the variable name so that the closing error message can name the variable.
                return new KeyValuePair<string, SCValue>(variable, null);
            }

            return new KeyValuePair<string, SCValue>(variable, val);
        }
    }
}
