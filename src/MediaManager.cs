using System.Media;
using System.IO;

namespace MHFSCV
{
    /// <summary>
    /// Plays the ringtone WAV at most once per ringtoneInterval seconds, using a one-shot timer to
    /// allow the next play.
    /// </summary>
    public class SoundManager
    {
        private ConfigManager configManager;

        private bool ringtoneFlag;

        private System.Timers.Timer systemTimer;

        private System.Media.SoundPlayer player;

        public SoundManager(ConfigManager _configManager)
        {
            this.configManager = _configManager;

            // Starts true so the first call always plays.
            this.ringtoneFlag = true;

            // システムタイマーの初期化
            this.systemTimer = new System.Timers.Timer();
            // The timer raises Elapsed on a thread-pool thread, so ringtoneFlag is written from
            // outside the UI thread.
            this.systemTimer.Elapsed += new System.Timers.ElapsedEventHandler(setRingtoneFlag);
            this.systemTimer.Interval = 1000;
            // One-shot: each play restarts the timer rather than letting it repeat.
            this.systemTimer.AutoReset = false;
            this.systemTimer.Enabled = false;
        }

        private void setRingtoneFlag(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.ringtoneFlag = true;
        }

        /// <summary>
        /// Clears the flag and arms the timer; the flag returns to true after ringtoneInterval
        /// seconds, for example 30 becomes 30000 ms.
        /// </summary>
        private void setRingtoneIntervalTimer()
        {
            // 起動済みなら一度停止させておく
            if (this.systemTimer.Enabled)
            {
                this.systemTimer.Stop();
            }

            this.ringtoneFlag = false;
            // A negative interval passes the nonzero check in playSound, and Interval rejects
            // values that are not positive.
            this.systemTimer.Interval = (this.configManager.ringtoneInterval * 1000);

            this.systemTimer.Start();
        }


        public void playSound()
        {
            // フラグが立っていないならば処理スルー
            if (!this.ringtoneFlag)
            {
                return;
            }

            // 着信音間隔が設定されている場合、タイマーを起動
            if (this.configManager.ringtoneInterval != 0)
            {
                // The timer starts before the file check, so a missing file still blocks plays for
                // the interval.
                this.setRingtoneIntervalTimer();
            }

            // プレーヤオブジェクトが出来ていた場合はストップさせる
            if (player != null){
                this.stopSound();
            }


            bool exist = File.Exists(configManager.ringtoneFile);
            if (!exist)
            {
                // 例外
                throw new MessageException("指定された着信音ファイルが存在しません");
            }


            // Play is asynchronous and loads the file at that point; ringtoneVolume is not applied
            // here.
            player = new System.Media.SoundPlayer(configManager.ringtoneFile);
            player.Play();
        }

        /// <summary>
        /// Safe to call more than once; does nothing when no player exists.
        /// </summary>
        public void stopSound()
        {
            if (player != null)
            {
                player.Stop();
                player.Dispose();
                player = null;
            }
        }
    }
}
