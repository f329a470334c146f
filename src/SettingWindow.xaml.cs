/*
 * Edits part of the shared ConfigManager in place. Window_Loaded copies the values into the
 * controls, and the browse buttons only fill text boxes. Nothing reaches the ConfigManager until
 * Save, which writes every field and closes; Cancel closes without writing. The TextChanged
 * handlers revert non-numeric input in the two number boxes to the stored value, which keeps
 * Save's int.Parse from failing on letters. After the window closes, the caller can read
 * changeTargetFolder and changeMyNames.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MHFSCV
{
	public partial class SettingWindow : Window
    {
        /// <summary>
        /// The same instance the caller passed in, so Save's assignments are visible to the caller
        /// without copying.
        /// </summary>
        public ConfigManager configManager;

        public bool changeTargetFolder = false;
        /// <summary>
        /// Set by any edit of the names box, even one that restores the original text or is
        /// followed by Cancel.
        /// </summary>
        public bool changeMyNames = false;

        public SettingWindow(ConfigManager _configManager)
		{
			this.configManager = _configManager;
			this.InitializeComponent();
		}

        private void buttonSettingCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Text here fires textBoxMyNames_TextChanged, so changeMyNames is cleared again
            // and only the user's edits set it.
            textBoxMyNames.Text = this.configManager.mynames;
            this.changeMyNames = false;
            textBoxChatLogFolder.Text = this.configManager.targetFolder;
            textBoxRingtoneFile.Text = this.configManager.ringtoneFile;
            textBoxRingtoneInterval.Text = configManager.ringtoneInterval.ToString();
            textBoxListMaxCount.Text = configManager.listMaxCount.ToString();
            sliderRingtoneVolume.Value = configManager.ringtoneVolume;
        }

        private void buttonSettingSave_Click(object sender, RoutedEventArgs e)
        {
            // 値を格納する
            // 名前を更新
            this.configManager.mynames = this.textBoxMyNames.Text;

            // Set on save when the folder differs, whether it was typed or picked in the dialog.
            this.changeTargetFolder = this.configManager.targetFolder != this.textBoxChatLogFolder.Text;
            // Assigned after the comparison above, which needs the old value.
            this.configManager.targetFolder = this.textBoxChatLogFolder.Text;
            this.configManager.ringtoneFile = this.textBoxRingtoneFile.Text;
            int ringtoneInterval;
            // Keeps the stored interval if the text does not parse; a negative number parses and
            // is stored.
            if (int.TryParse(this.textBoxRingtoneInterval.Text, out ringtoneInterval))
            {
                this.configManager.ringtoneInterval = ringtoneInterval;
            }
            // No fallback here; the TextChanged revert is what keeps this text parseable.
            this.configManager.listMaxCount =int.Parse(this.textBoxListMaxCount.Text);

            // Copied only on Save; moving the slider alone changes nothing.
            this.configManager.ringtoneVolume = sliderRingtoneVolume.Value;

            this.Close();
        }

        private void buttonChatLogFolder_Click(object sender, RoutedEventArgs e)
        {
            //FolderBrowserDialog の新しいインスタンスを生成する
            var fbd = new System.Windows.Forms.FolderBrowserDialog();

            //上部に表示する説明テキストを指定する
            fbd.Description = "フォルダを指定してください。";

            //ルートフォルダを指定する
            fbd.RootFolder = Environment.SpecialFolder.Desktop;

            //最初に選択するフォルダを指定する
            //RootFolder以下にあるフォルダである必要がある
            fbd.SelectedPath = this.configManager.targetFolder;

            //ユーザーが新しいフォルダを作成できるようにする
            fbd.ShowNewFolderButton = true;

            //ダイアログを表示する
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();

            //OKボタンがクリックされたとき
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                //選択されたフォルダを表示する
                this.textBoxChatLogFolder.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// RestoreDirectory keeps Environment.CurrentDirectory unchanged after browsing, and
        /// ConfigManagerAccess builds the config path from it.
        /// </summary>
        private void buttonRingtoneFile_Click(object sender, RoutedEventArgs e)
        {
            //OpenFileDialogクラスのインスタンスを作成
            var ofd = new System.Windows.Forms.OpenFileDialog();

            //[ファイルの種類]ボックスに表示されるフィルタを設定
            ofd.Filter = "wavファイル(*.wav)|*.wav";
            //ダイアログのタイトルを設定
            ofd.Title = "着信音に設定するファイルを選択してください";
            //ダイアログを閉じる前に現在のディレクトリを復元する
            ofd.RestoreDirectory = true;

            //ダイアログを表示する
            System.Windows.Forms.DialogResult result = ofd.ShowDialog();

            //OKボタンがクリックされたとき
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                //選択されたファイルを表示する
                this.textBoxRingtoneFile.Text = ofd.FileName;
            }
        }

        private void textBoxMyNames_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.changeMyNames = true;
        }

        private void textBoxRingtoneInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if(!int.TryParse(this.textBoxRingtoneInterval.Text, out value))
            {
                // Setting Text here raises TextChanged again, but with the stored number, which
                // parses and ends the loop; for example, typing 30a reverts to the stored 30, and
                // clearing the box does the same.
                this.textBoxRingtoneInterval.Text = configManager.ringtoneInterval.ToString();
            }
        }

        private void textBoxListMaxCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if (!int.TryParse(this.textBoxListMaxCount.Text, out value))
            {
                // Same revert as the interval box, using listMaxCount.
                this.textBoxListMaxCount.Text = configManager.listMaxCount.ToString();
            }
        }

        private void sliderRingtoneVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }
    }
}
