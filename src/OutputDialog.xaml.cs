/*
 * Shows the script output lines held in the shared settings, opens a double-clicked line in the
 * text editor, and drags the main window along so it stays docked to the dialog's left edge. The
 * IsLocationChanging flag blocks that docking while the dialog places itself on load; a background
 * thread clears it after a short sleep. Closing the dialog notifies the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SxCalculator
{
    public partial class OutputDialog : SSys.SDialog
    {
        public OutputDialog()
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.IsMinimizeButtonEnabled = false;
            // Set before the window is shown so moves during initial placement do not drag the
            // main window.
            IsLocationChanging = true;
        }

        internal bool IsLocationChanging = false;

        public override void Initialize()
        {
            base.Initialize();
            this.DataContext = MainWindow.Settings;
        }

        private void SToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            this.Title = MainWindow.GetStr("Script ouput", "スクリプト出力");
            this.Icon = MainWindow.Images["output"];

            // 位置だけ初期化
            this.Top = MainWindow.Self.Top;
            // Places the dialog against the main window's right edge.
            this.Left = MainWindow.Self.Left + MainWindow.Self.Width;
            // The sleep lets location events from this placement pass before docking is enabled.
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(50);
                IsLocationChanging = false;
            }).Start();
        }

        private void SDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainWindow.Self.OnCloseOutputDialog();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        internal void GoLastLine()
        {
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(50);
                // The scroll runs after a short sleep and is marshalled to the UI thread, since
                // the list control belongs to it.
                SSys.STask.RunOnUIThread(() =>
                {
                    Settings.ScriptOutputLine l = MainWindow.Settings.Output[MainWindow.Settings.Output.Count - 1];
                    _output.ScrollIntoView(l);
                });
            }).Start();
        }

        private void Output_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int n = _output.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected.
            if (n < 0) return;

            Settings s = MainWindow.Settings;
            Settings.ScriptOutputLine l = s.Output[n];
            s.OpenTextEditor(l);
        }

        private void SDialog_LocationChanged(object sender, EventArgs e)
        {
            if (IsLocationChanging) return;

            MainWindow mw = MainWindow.Self;
            mw.IsLocationChanging = true;
            // The one-pixel overlap is traced as follows: with the dialog at Left 900 and a main
            // width of 800, the main window moves to Left 101.
            mw.Left = this.Left - (mw.Width-1);
            mw.Top = this.Top;
            mw.IsLocationChanging = false;
        }
    }
}
