/*
 * Shows a skin preview image with an editable title in a dialog whose caption and confirm button
 * wording depend on the Kind passed in. The caller reads SkinTitle after the dialog closes with a
 * true result.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SxCalculator
{
	/// <summary>
	/// スキンの画像を表示してタイトルを入力するダイアログ
	/// </summary>
	public partial class AddSkinWindow : SSys.SDialog
	{
		/// <summary>
		/// Selects the caption and confirm button text that Dialog_Loaded applies; nothing else in
		/// the dialog depends on it.
		/// </summary>
		public enum Kind { AddSkin, ExportSkin, ImportSkin }

		private readonly Kind _kind;

		public AddSkinWindow(ImageSource image, Kind kind, string title = null)
		{
			InitializeComponent();

			this.IsMinimizeButtonEnabled = false;
			_kind = kind;
			_image.Source = image;
			// A null title starts the box empty.
			_skinTitle.Text = title ?? string.Empty;
		}

		//入力されたタイトル
		public string SkinTitle
		{
			get { return _skinTitle.Text; }
		}

		private void Dialog_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();

			switch (_kind)
			{
				case Kind.AddSkin:
					Title = MainWindow.GetStr("Add skin", "スキン追加");
					_ok.Content = MainWindow.GetStr("Add", "追加");
					break;
				case Kind.ExportSkin:
					Title = MainWindow.GetStr("Export skin", "スキンのエクスポート");
					_ok.Content = MainWindow.GetStr("Export", "エクスポート");
					break;
				case Kind.ImportSkin:
					Title = MainWindow.GetStr("Import skin", "スキンのインポート");
					_ok.Content = MainWindow.GetStr("Apply", "適用");
					break;
			}
			_skinTitleP.Content = MainWindow.GetStr("Title", "タイトル");
			_cancel.Content = MainWindow.GetStr("Cancel", "キャンセル");
			// Focus goes to the title box so it can be typed into at once.
			_skinTitle.Focus();
		}

		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			// Setting a true DialogResult closes the dialog and tells the caller to read
			// SkinTitle.
			DialogResult = true;
		}

		//AddSkin_Clickで立てた表示中のフラグを戻す
		private void Dialog_Closed(object sender, EventArgs e)
		{
			SettingsView.Self.IsAddSkinShow = false;
		}
	}
}
