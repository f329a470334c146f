/*
 * Plays the configured ringtone through a MediaElement and throttles repeats. playSound runs only
 * while ringtoneFlag is true. With a positive ringtoneInterval it clears the flag and starts a
 * one-shot System.Timers.Timer, whose Elapsed handler sets the flag again; calls inside that
 * window return without sound. The ConfigManager is read on each call, so changed settings take
 * effect on the next ringtone.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace MHFSCV
{
    public class MediaManager
    {
        private ConfigManager configManager;

        /// <summary>
        /// Starts true so the first playSound after construction plays.
        /// </summary>
        private bool ringtoneFlag;

        private System.Timers.Timer systemTimer;

        private MediaElement mediaElement;

        public MediaManager(ConfigManager _configManager, MediaElement _mediaElement)
        {
            this.configManager = _configManager;
            this.mediaElement = _mediaElement;

            this.ringtoneFlag = true;

            // システムタイマーの初期化
            this.systemTimer = new System.Timers.Timer();
            this.systemTimer.Elapsed += new System.Timers.ElapsedEventHandler(setRingtoneFlag);
            this.systemTimer.Interval = 1000;
            // AutoReset false makes the timer fire once per Start; the 1000 ms set here is
            // replaced before every Start.
            this.systemTimer.AutoReset = false;
            this.systemTimer.Enabled = false;
        }

        /// <summary>
        /// Raised on a thread-pool thread rather than the UI thread; it only writes the flag.
        /// </summary>
        private void setRingtoneFlag(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.ringtoneFlag = true;
        }

        private void setRingtoneIntervalTimer()
        {
            // 起動済みなら一度停止させておく
            if (this.systemTimer.Enabled)
            {
                this.systemTimer.Stop();
            }

            this.ringtoneFlag = false;
            // playSound calls this only for a positive interval, the only values Interval accepts.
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
            if (this.configManager.ringtoneInterval > 0)
            {
                // The timer starts before the file check below, so a call that throws for a
                // missing file still begins the quiet period.
                this.setRingtoneIntervalTimer();
            }

            // プレーヤオブジェクトが出来ていた場合はストップさせる
            if (mediaElement.Source != null){
                // Stops the previous playback before Source is replaced.
                this.stopSound();
            }


            if (!File.Exists(configManager.ringtoneFile))
            {
                // 例外
                throw new MessageException("指定された着信音ファイルが存在しません");
            }


            // LoadedBehavior is Manual, so the file plays only on Play, at ringtoneVolume (0 to 1).
            mediaElement.Source = new Uri(Path.GetFullPath(configManager.ringtoneFile));
            mediaElement.Volume = configManager.ringtoneVolume;
            mediaElement.Play();
        }

        /// <summary>
        /// Safe to call more than once; does nothing when no file has been played.
        /// </summary>
        public void stopSound()
        {
            if (mediaElement.Source != null)
            {
                mediaElement.Stop();
            }
        }
    }
}
