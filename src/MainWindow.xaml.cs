/*
 * Runs a chat-log viewer window. On load it restores the layout, filters, own names and keywords
 * from the configuration, loads the log file that LogFileAccess picks from the configured folder
 * and pattern, and starts a worker thread that polls that file. On each poll, LogThreadProc checks
 * the file's last write time, reads the lines added since the previous pass, pairs each bracketed
 * header line with the message line after it, and uses the channel checkboxes, own-name matching
 * and keyword rules to decide whether to list the message and whether to ring. The worker hands
 * list rows, system messages, sounds and error closes to the UI thread with
 * Dispatcher.BeginInvoke. mhfLogManageLock stops a reload from swapping the log manager during a
 * pass, and keyInfoList is locked whenever keywords are added, removed or copied; on close the
 * state is saved unless an error close cleared configWrite, and the worker is told to stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.IO;

namespace MHFSCV
{
    public partial class MainWindow
    {

        //**************************************************************
        //アクセスメソッド
        //**************************************************************

        //着信音管理
        public MediaManager soundManager;
        //ログファイル管理
        public MHFLogManage mhfLogManage;
        //ログファイル管理の差し替えとログ解析の排他
        private Object mhfLogManageLock = new Object();
        //コンフィグマネージャ
        public ConfigManager configManager;

        //追加リストの状態管理
        public ChatState listChatState;
        /// <summary>
        /// listChatState decides which channels are added to the list, and listRingState decides
        /// which channels ring. The worker thread reads both for every message, while the checkbox
        /// and all/none handlers write them on the UI thread. Their typeK flags control keyword
        /// matching and keyword-triggered ringing.
        /// </summary>
        public RingtoneState listRingState;

        //ミュート状態管理
        public bool listRingStateMute;

        //対象ファイル
        public String targetFilepath = "";


        //ログ解析スレッド
        private Thread threadInstance;

        //ログファイル存在フラグ
        private Boolean logFileExist;

        //スレッド終了フラグ
        private Boolean threadEnd;

        //コンフィグ書き出しフラグ
        private Boolean configWrite;

        //ウインドウ移動
        private Boolean titleDragState;
        /// <summary>
        /// Mouse position inside the pressed title element at the moment of the press;
        /// title_MouseMove subtracts it from the window-relative position to work out how far to
        /// move the window.
        /// </summary>
        private Point titleDragOffset;

        //ウインドウリサイズ
        private Boolean resizeDragState;
        /// <summary>
        /// Gap between the mouse and the window's right and bottom edges at the press, so the
        /// resize keeps that gap constant while dragging.
        /// </summary>
        private Point resizeDragOffset;

        //キーワード
        private Boolean tbListChatKeywordLeftShift;
        /// <summary>
        /// Both shift flags are set in PreviewKeyDown and cleared in KeyUp. While either is true,
        /// Enter in the keyword box takes back the last keyword instead of adding one.
        /// </summary>
        private Boolean tbListChatKeywordRightShift;
        /// <summary>
        /// Keyword chips in the order they were added. The UI thread adds and removes entries under
        /// lock(keyInfoList), and the worker copies the list under the same lock before matching.
        /// removeKeyword treats the last element as the newest.
        /// </summary>
        private List<KeyInfo> keyInfoList;

        //チャット主
        private String[] mynameArray;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window_Loaded(ローディング処理)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //ファンクション設定
            String funcName = "Window_Loaded";

            // Any exception during startup lands in the catch below, which shows an error and
            // closes through processErrorClose, so that close does not write the configuration
            // back.
            try
            {

                //カーソル
                btnListAllCheck.Cursor = Cursors.Hand;
                btnListAllNonCheck.Cursor = Cursors.Hand;
                cbListChatA.Cursor = Cursors.Hand;
                cbListChatF.Cursor = Cursors.Hand;
                cbListChatG.Cursor = Cursors.Hand;
                cbListChatQ.Cursor = Cursors.Hand;
                cbListChatP.Cursor = Cursors.Hand;
                cbListChatW.Cursor = Cursors.Hand;
                btnListAllCheck.Cursor = Cursors.Hand;
                btnListAllNonCheck.Cursor = Cursors.Hand;
                cbListRingA.Cursor = Cursors.Hand;
                cbListRingF.Cursor = Cursors.Hand;
                cbListRingG.Cursor = Cursors.Hand;
                cbListRingQ.Cursor = Cursors.Hand;
                cbListRingP.Cursor = Cursors.Hand;
                cbListRingW.Cursor = Cursors.Hand;
                btnListRingAllCheck.Cursor = Cursors.Hand;
                btnListRingAllNonCheck.Cursor = Cursors.Hand;
                resizeLabel.Cursor = Cursors.Hand;

                //システム枠のマージン
                SystemCanvas.Margin = new Thickness(0, 0, 0, 0);

                //キーワードリスト初期化
                keyInfoList = new List<KeyInfo>();

                //コンフィグ取得
                configManager = ConfigManagerAccess.DataRead();
                // configWrite is set only after the configuration has been read. If DataRead
                // throws, configWrite keeps its default false and Window_Closing skips writing.
                configWrite = true;

                //ウインドウの設定値
                this.Opacity = configManager.layoutWindowOpacityDefault;
                this.Left = configManager.layoutWindowLeft;
                this.Top = configManager.layoutWindowTop;
                this.Height = configManager.layoutWindowHeight;
                this.Width = configManager.layoutWindowWidth;

                //オプション枠等の設定値
                RowDefinitionOption.Height = new GridLength(configManager.layoutRowDefinitionOption);

                //着信音関連（ミュート設定）
                listRingStateMute = configManager.ringtoneMute;
                // Gray on the title ringtone button marks muted and White marks unmuted;
                // btnRingtone_Click uses the same colours when toggling.
                if (listRingStateMute)
                {
                    titleBtnRingtone.Foreground = Brushes.Gray;
                }
                else
                {
                    titleBtnRingtone.Foreground = Brushes.White;
                }

                //リスト状態関連
                listChatState = configManager.chatState;
                // These become the live filter state that the worker reads; Window_Closing assigns
                // them back into configManager before writing it.
                listRingState = configManager.ringtoneState;

                //追加条件初期設定
                cbListChatA.IsChecked = listChatState.typeA;
                // Each checkbox starts from its matching flag. The K boxes come from typeK: the
                // list K box turns keyword matching on, and the ring K box lets a keyword hit
                // ring.
                cbListChatF.IsChecked = listChatState.typeF;
                cbListChatG.IsChecked = listChatState.typeG;
                cbListChatQ.IsChecked = listChatState.typeQ;
                cbListChatP.IsChecked = listChatState.typeP;
                cbListChatW.IsChecked = listChatState.typeW;
                cbListChatK.IsChecked = listChatState.typeK;
                cbListRingA.IsChecked = listRingState.typeA;
                cbListRingF.IsChecked = listRingState.typeF;
                cbListRingG.IsChecked = listRingState.typeG;
                cbListRingQ.IsChecked = listRingState.typeQ;
                cbListRingP.IsChecked = listRingState.typeP;
                cbListRingW.IsChecked = listRingState.typeW;
                cbListRingK.IsChecked = listRingState.typeK;

                //自分の名前初期設定
                mynameArray = configManager.mynames.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Names are separated by commas. RemoveEmptyEntries drops empty pieces before
                // trimming, so "a, b,,c" gives a, b and c, but a piece of only spaces such as " "
                // survives the split and becomes an empty string after Trim.
                for (int i = 0; i < mynameArray.Length; i++)
                {
                    mynameArray[i] = mynameArray[i].Trim();
                }

                //キーワード設定
                cbListChatKeyCheck.IsChecked = configManager.checkType;
                cbListChatKeyProtect.IsChecked = configManager.protectType;
                foreach (KeyConfigInfo keyConfig in configManager.keyList)
                {
                    // Each saved keyword goes back through addKeyword, which parses its text into
                    // plus and minus lists again, rebuilds its chip and appends it to keyInfoList,
                    // so the saved order is kept.
                    addKeyword(keyConfig.keyword, keyConfig.checkType, keyConfig.protectType);
                }

                //着信音管理
                soundManager = new MediaManager(configManager, titleMediaElement);

                //ログファイル管理
                resetMHFLogManage();

                //ログ解析スレッド
                threadEnd = false;
                // The worker starts last, after configManager, soundManager, mynameArray,
                // keyInfoList and the first log load are in place, because LogThreadProc reads all
                // of them. threadEnd is cleared first; Window_Closing sets it to stop the loop.
                threadInstance = new Thread(new ThreadStart(LogThreadProc));
                threadInstance.Start();

            }
            catch (Exception ex)
            {
                // resetMHFLogManage shows its own dialog before it rethrows, so an unexpected
                // failure there produces two dialogs before the window closes.
                StringBuilder sb = new StringBuilder();
                sb.Append(funcName + System.Environment.NewLine);
                sb.Append("[メッセージ]" + System.Environment.NewLine);
                sb.Append("初期処理で異常が発生しました。終了します。" + System.Environment.NewLine);
                sb.Append("[理由]" + System.Environment.NewLine + ex.Message);
                MessageBox.Show(sb.ToString(), "MHFSCV エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                processErrorClose();
            }

        }


        /// <summary>
        /// resetMHFLogManage(ログファイル管理のリセット)
        /// </summary>
        private void resetMHFLogManage()
        {

            //ファンクション設定
            String funcName = "resetMHFLogManage";

            // Loads the target file from scratch into a new MHFLogManage and records in
            // logFileExist whether that worked. Window_Loaded and btnReload_Click call it on the
            // UI thread, and the worker calls it on its retry path, so the lock keeps it from
            // running during a parsing pass. A MessageException is reported as a system message
            // and swallowed; any other exception shows a dialog and is rethrown to the caller.
            try
            {

                // The swap waits for the worker thread's pass over the current manager's lines.
                lock (mhfLogManageLock)
                {
                    //初期化
                    this.logFileExist = false;

                    //例外かリターンで抜ける

                    try
                    {

                        //対象フォルダチェック
                        if (configManager.targetFolder == null || configManager.targetFolder.Length == 0)
                        {
                            // A missing folder setting is handled like any other MessageException:
                            // the catch below shows it as a system message and logFileExist stays
                            // false, so the worker tries again after its 30-second wait.
                            throw new MessageException("チャットログフォルダが設定されていません");
                        }

                        //対象ファイル取得
                        this.targetFilepath = LogFileAccess.GetTargetFilePath(configManager.targetFolder, configManager.targetPattern);

                        //チャットログ管理クラスの再作成
                        MHFLogManage newLogManage = new MHFLogManage();          
                        // The new manager is filled before it is published. If the read fails,
                        // mhfLogManage still points at the previous manager and logFileExist stays
                        // false, so the worker does not parse again until a later reset succeeds.
                        newLogManage.targetAllLines = LogFileAccess.GetTargetFileAllLines(targetFilepath, newLogManage);
                        mhfLogManage = newLogManage;

                        //ファイル存在フラグを立てる
                        this.logFileExist = true;

                        //監視メッセージ
                        setSystemMessage("対象のファイルを補足しました");

                    }
                    catch (MessageException e)
                    {
                        // Returning here leaves logFileExist false, which sends the worker into
                        // its wait-and-retry branch.
                        setSystemMessage(e.Message);
                        return;
                    }
                }


            }
            catch (Exception ex)
            {
                // The dialog appears on whichever thread called this method, then the exception is
                // rethrown so the caller decides how to close. Window_Loaded and btnReload_Click
                // close directly; LogThreadProc closes through the dispatcher.
                StringBuilder sb = new StringBuilder();
                sb.Append(funcName + System.Environment.NewLine);
                sb.Append("[メッセージ]" + System.Environment.NewLine);
                sb.Append("ログファイルの初期取得時に異常が発生しました。" + System.Environment.NewLine);
                sb.Append("[理由]" + System.Environment.NewLine + ex.Message);
                MessageBox.Show(sb.ToString(), "MHFSCV エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }

        }


        /// <summary>
        /// checkMHFLogManage(ログファイル管理のチェック)
        /// </summary>
        private void checkMHFLogManage()
        {
            //ファンクション設定
            String funcName = "checkMHFLogManage";

            // Runs only on the worker thread, inside mhfLogManageLock, after LogThreadProc has
            // seen a new last write time. It reuses the current manager and targetFilepath. A
            // MessageException marks the file as gone so the next round takes the retry path; any
            // other exception is shown and rethrown to LogThreadProc, which closes the window.
            try
            {

                //例外かリターンで抜ける

                try
                {

                    //チャットログ管理の更新
                    // The same manager object is reused. Moving the start count to the last count
                    // read makes the next read return only lines added since the previous pass.
                    mhfLogManage.targetAllStartCount = mhfLogManage.targetAllLastCount;
                    // The returned lines replace targetAllLines, which LogThreadProc walks as soon
                    // as this returns.
                    mhfLogManage.targetAllLines = LogFileAccess.GetTargetFileAllLines(targetFilepath, mhfLogManage);


                }
                catch (MessageException e)
                {
                    // Clearing logFileExist makes LogThreadProc skip the rest of this pass. On the
                    // next round it waits 30 seconds and calls resetMHFLogManage.
                    logFileExist = false;
                    setSystemMessage(e.Message);
                    return;
                }

            }
            catch (Exception ex)
            {
                // The rethrow reaches LogThreadProc's outer catch, which shows a second dialog and
                // ends the loop.
                StringBuilder sb = new StringBuilder();
                sb.Append(funcName + System.Environment.NewLine);
                sb.Append("[メッセージ]" + System.Environment.NewLine);
                sb.Append("ログファイルの追加取得時に異常が発生しました。" + System.Environment.NewLine);
                sb.Append("[理由]" + System.Environment.NewLine + ex.Message);
                MessageBox.Show(sb.ToString(), "MHFSCV エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }

        }


        /// <summary>
        /// LogThreadProc(ログ解析スレッド)
        /// </summary>
        private void LogThreadProc()
        {

            //ファンクション設定
            String funcName = "LogThreadProc";

            // Each round sleeps for targetReadInterval and then stops if threadEnd is set;
            // otherwise it reads the log again only when the file's last write time has changed.
            // Any exception that escapes the loop, including those rethrown by resetMHFLogManage
            // and checkMHFLogManage, ends the thread after a dialog and a dispatched
            // processErrorClose.
            try
            {

                //無限ループ
                while (true)
                {

                    //待機
                    Thread.Sleep(this.configManager.targetReadInterval);

                    //終了フラグチェック
                    if (threadEnd)
                    {
                        // Window_Closing sets threadEnd. This check runs only after the interval
                        // sleep, not during the 30-second wait below, so a stop request waits for
                        // the current sleep to end.
                        break;
                    }

                    //ログファイル存在チェック
                    if (!this.logFileExist)
                    {
                        //ファイルが存在しないので、三十秒後に再取得を行う
                        Thread.Sleep(30000);
                        // The flag is read again after the 30-second wait because a reload from
                        // the UI thread may have found the file in the meantime; the worker calls
                        // resetMHFLogManage itself only when the flag is still false.
                        if (!this.logFileExist)
                        {
                            //引き続き再取得を行う
                            resetMHFLogManage();
                            // If this reset also failed, the rest of the round is skipped and the
                            // next round waits again, so a missing file is retried about every 30
                            // seconds plus the read interval.
                            if (!this.logFileExist)
                            {
                                //ファイルがないので何もしない
                                continue;
                            }
                        }
                    }

                    // The manager and the file path stay the same for the whole pass: a reload
                    // from the UI thread waits until the pass ends.
                    lock (mhfLogManageLock)
                    {
                        //最終更新日
                        DateTime checkLastWriteTime = System.IO.File.GetLastWriteTime(this.targetFilepath);
                        // Comparing against the stored time means an unchanged file is not read at
                        // all. Any difference, newer or older, triggers a read.
                        if (mhfLogManage.targetFiledate != checkLastWriteTime)
                        {

                            //最終更新日の更新
                            mhfLogManage.targetFiledate = checkLastWriteTime;

                            //チャットログ管理のチェック
                            checkMHFLogManage();
                            // checkMHFLogManage clears logFileExist on a MessageException. The
                            // continue then leaves the lock, and the next round retries through
                            // the missing-file branch.
                            if (!this.logFileExist)
                            {
                                continue;
                            }

                            //すべての行が空
                            if (mhfLogManage.targetAllLines.Count == 0)
                            {
                                // No lines were added since the previous pass, so there is nothing
                                // to parse.
                                continue;
                            }

                            //個別行の処理
                            for (int i = 0; i < mhfLogManage.targetAllLines.Count; i++)
                            {

                                //変数の初期化
                                String logId = "";
                                // The log is read in pairs: a header line wrapped in full-width
                                // brackets gives the id, timestamp and channel, and the line after
                                // it holds "name > message". The index i moves forward inside the
                                // loop to consume the message line.
                                String logName = "";
                                String logMessage = "";
                                String logDateStr = "";
                                int logType = LogInfo.TYPE_A;
                                Boolean myMessage = false;

                                //個別行を取得
                                String oneLine = mhfLogManage.targetAllLines[i];
                                // A line that is empty or is not bracketed at both ends is not a
                                // header, and it is skipped on its own. Length is tested first so
                                // that Substring is never called on an empty string.
                                if (oneLine.Length <= 0 || string.Compare("【", oneLine.Substring(0, 1)) != 0 || string.Compare("】", oneLine.Substring(oneLine.Length - 1, 1)) != 0)
                                {
                                    continue;
                                }

                                //ログ情報から発言源、時間、ログの種類を取得
                                logId = oneLine.Substring(4, 6);
                                // Positions are fixed: the id is the six characters from index 4,
                                // and the timestamp is the 19 characters from index 11. A header
                                // therefore needs at least 30 characters; a shorter one makes
                                // Substring throw, which ends the worker through the outer catch.
                                logDateStr = oneLine.Substring(11, 19);
                                // The channel markers are tested in the order A, F, G, Q, P, and the
                                // first one found decides the type. So a line holding two markers
                                // takes the earlier type in this chain. A line with none becomes
                                // TYPE_W. The types map to typeA, typeF, typeG, typeQ, typeP and typeW
                                // in every switch below.
                                if (oneLine.IndexOf(ChatType.TYPE_A, StringComparison.Ordinal) >= 0)
                                {
                                    logType = LogInfo.TYPE_A;
                                }
                                else
                                {
                                    if (oneLine.IndexOf(ChatType.TYPE_F, StringComparison.Ordinal) >= 0)
                                    {
                                        logType = LogInfo.TYPE_F;
                                    }
                                    else
                                    {
                                        if (oneLine.IndexOf(ChatType.TYPE_G, StringComparison.Ordinal) >= 0)
                                        {
                                            logType = LogInfo.TYPE_G;
                                        }
                                        else
                                        {
                                            if (oneLine.IndexOf(ChatType.TYPE_Q, StringComparison.Ordinal) >= 0)
                                            {
                                                logType = LogInfo.TYPE_Q;
                                            }
                                            else
                                            {
                                                if (oneLine.IndexOf(ChatType.TYPE_P, StringComparison.Ordinal) >= 0)
                                                {
                                                    logType = LogInfo.TYPE_P;
                                                }
                                                else
                                                {
                                                    logType = LogInfo.TYPE_W;
                                                }
                                            }
                                        }
                                    }
                                }


                                //メッセージは次の行なのでインクリメント
                                if (i + 1 >= mhfLogManage.targetAllLines.Count)
                                {
                                    // A header on the last line of this batch has no message line
                                    // after it, so it is skipped without making an entry.
                                    continue;
                                }
                                // From here i points at the message line, so the for loop's own
                                // increment moves on to the next header.
                                i++;

                                //次の行を取得
                                String secondLine = mhfLogManage.targetAllLines[i];
                                // Only a line that is not a bracketed header counts as the message
                                // for the header before it.
                                if (secondLine.Length <= 0 || string.Compare("【", secondLine.Substring(0, 1)) != 0 || string.Compare("】", secondLine.Substring(secondLine.Length - 1, 1)) != 0)
                                {
                                    //メッセージと判定
                                    int logByteCount = System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(secondLine);
                                    // Length is measured in Shift_JIS bytes, where ASCII
                                    // characters take one byte and full-width Japanese characters
                                    // take two. "abc > hi" is 8 bytes and is dropped, while eight
                                    // full-width characters make 16 bytes and pass.
                                    if (logByteCount < 16)
                                    {
                                        //最小単位が16byte
                                        continue;
                                    }

                                    //発言元の名前と発言を抽出
                                    int nameSeparatorIndex = secondLine.IndexOf(" > ", StringComparison.Ordinal);
                                    // The separator is " > " with a space on each side. Only the
                                    // first occurrence counts, so a later " > " inside the message
                                    // stays part of the message.
                                    if (nameSeparatorIndex < 0)
                                    {
                                        //名前の区切りがない行は発言ではない
                                        continue;
                                    }
                                    // Example: "abc  > hello " gives the name "abc" (trailing
                                    // spaces trimmed) and the message "hello" (the text after the
                                    // three separator characters, trimmed at both ends).
                                    logName = secondLine.Substring(0, nameSeparatorIndex).TrimEnd(' ');
                                    logMessage = secondLine.Substring(nameSeparatorIndex + 3).Trim(' ');

                                    //自分のコメントかチェックする
                                    for (int j = 0; j < mynameArray.Length; j++)
                                    {
                                        // An exact, case-sensitive match against any configured
                                        // name marks the line as the user's own. Own lines can
                                        // still be listed by channel, but they never ring and are
                                        // never keyword-matched.
                                        if (logName == mynameArray[j])
                                        {
                                            myMessage = true;
                                        }
                                    }

                                    //ログ情報クラス作成
                                    LogInfo logInfo = new LogInfo();
                                    logInfo.id = logId;
                                    logInfo.name = logName;
                                    logInfo.message = logMessage;
                                    // DateTime.Parse uses the current culture. A timestamp it
                                    // cannot read throws, which ends the worker through the outer
                                    // catch.
                                    logInfo.date = System.DateTime.Parse(logDateStr);
                                    logInfo.type = logType;

                                    //追加リストのチェック
                                    Boolean listTypeResult = false;
                                    // listTypeResult says whether the message's channel is ticked
                                    // in the list checkboxes. It is worked out for own messages
                                    // too.
                                    switch (logType)
                                    {
                                        case LogInfo.TYPE_A:
                                            listTypeResult = listChatState.typeA;
                                            break;
                                        case LogInfo.TYPE_F:
                                            listTypeResult = listChatState.typeF;
                                            break;
                                        case LogInfo.TYPE_G:
                                            listTypeResult = listChatState.typeG;
                                            break;
                                        case LogInfo.TYPE_Q:
                                            listTypeResult = listChatState.typeQ;
                                            break;
                                        case LogInfo.TYPE_P:
                                            listTypeResult = listChatState.typeP;
                                            break;
                                        case LogInfo.TYPE_W:
                                            listTypeResult = listChatState.typeW;
                                            break;
                                        default:
                                            listTypeResult = listChatState.typeA;
                                            break;
                                    }

                                    //着信音の状態初期化
                                    Boolean ringtoneTypeResult = false;
                                    // keyResult and protectResult stay false unless the keyword
                                    // pass below runs and a keyword entry matches.
                                    Boolean keyResult = false;
                                    Boolean protectResult = false;

                                    //自分のメッセージではなかったら
                                    if (!myMessage)
                                    {

                                        //着信音のチェック
                                        switch (logType)
                                        {
                                            // Channel ringtone flag, read only for other people's
                                            // messages. A keyword match can still turn it on below
                                            // when the ring K box is ticked.
                                            case LogInfo.TYPE_A:
                                                ringtoneTypeResult = listRingState.typeA;
                                                break;
                                            case LogInfo.TYPE_F:
                                                ringtoneTypeResult = listRingState.typeF;
                                                break;
                                            case LogInfo.TYPE_G:
                                                ringtoneTypeResult = listRingState.typeG;
                                                break;
                                            case LogInfo.TYPE_Q:
                                                ringtoneTypeResult = listRingState.typeQ;
                                                break;
                                            case LogInfo.TYPE_P:
                                                ringtoneTypeResult = listRingState.typeP;
                                                break;
                                            case LogInfo.TYPE_W:
                                                ringtoneTypeResult = listRingState.typeW;
                                                break;
                                            default:
                                                ringtoneTypeResult = listRingState.typeA;
                                                break;
                                        }

                                        //キーワードによるチェック
                                        if (listChatState.typeK)
                                        {

                                            //keyInfoListのコピーが危険なので
                                            List<KeyInfo> copyKeyInfoList;

                                            // Copying under the lock lets the UI thread add or
                                            // remove keywords while this loop walks its own copy.
                                            // An edit made during the pass applies from the next
                                            // message.
                                            lock (keyInfoList)
                                            {
                                                copyKeyInfoList = new List<KeyInfo>(keyInfoList);
                                            }

                                            // Entries are tried in list order, and the loop stops
                                            // at the first one that matches, so keyResult and
                                            // protectResult then describe that entry. If nothing
                                            // matches, keyResult ends false and protectResult
                                            // holds the last entry's flag; that flag goes unused,
                                            // because listInfo.protectResult is only copied when
                                            // keyResult is true.
                                            foreach (KeyInfo keyInfo in copyKeyInfoList)
                                            {


                                                keyResult = false;



                                                //保護チェック
                                                protectResult = false;
                                                if (keyInfo.protectType)
                                                {
                                                    protectResult = true;
                                                }
                                                else
                                                {
                                                    protectResult = false;
                                                }

                                                //+
                                                foreach (String plusKey in keyInfo.plusList)
                                                {
                                                    // Plus keys use ordinal, case-sensitive substring
                                                    // search. With checkType true (shown as "and"),
                                                    // every plus key must be present: a hit moves on to
                                                    // the next key, and the first miss stops with false.
                                                    // With checkType false ("or"), the first hit stops
                                                    // with true. An entry with no plus keys never
                                                    // matches, since keyResult starts false.
                                                    if (logMessage.IndexOf(plusKey, StringComparison.Ordinal) >= 0)
                                                    {
                                                        keyResult = true;
                                                        if (keyInfo.checkType)
                                                        {
                                                            continue;
                                                        }
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        keyResult = false;
                                                        if (keyInfo.checkType)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }

                                                //マッチしていて、条件に-があったら
                                                if (keyResult)
                                                {
                                                    // Minus keys are checked only in "and" mode, and any
                                                    // one of them present cancels the match. Example:
                                                    // "+ab cd -ef" gives plus keys ab and cd and minus
                                                    // key ef; in "and" mode "ab cd" matches and "ab cd
                                                    // ef" does not, while in "or" mode "cd ef" matches
                                                    // because minus keys are ignored.
                                                    if (keyInfo.checkType)
                                                    {
                                                        //-のチェック
                                                        foreach (String minusKey in keyInfo.minusList)
                                                        {
                                                            if (logMessage.IndexOf(minusKey, StringComparison.Ordinal) >= 0)
                                                            {
                                                                keyResult = false;
                                                                break;
                                                            }
                                                        }
                                                        if (keyResult)
                                                        {
                                                            // An "and" entry that passed its minus keys ends the
                                                            // search. One that failed falls through to the next
                                                            // entry with keyResult false.
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An "or" entry ends the search at its first hit.
                                                        break;
                                                    }
                                                }

                                            }

                                            //キーワードマッチしていて追加条件が有効だったら、着信音条件を満たす
                                            if (keyResult && listRingState.typeK)
                                            {
                                                // Keyword matching runs only when the list K box is
                                                // ticked, and a hit rings only when the ring K box
                                                // is also ticked and the window is not muted. A hit
                                                // can therefore ring for a channel whose ringtone
                                                // box is off.
                                                ringtoneTypeResult = true;
                                            }

                                        }

                                    }

                                    //追加条件を満たしたら
                                    if (listTypeResult || keyResult)
                                    {

                                        //着信音のミュート設定
                                        if (!listRingStateMute)
                                        {
                                            //着信音が満たされたら
                                            if (ringtoneTypeResult)
                                            {

                                                //着信時の処理
                                                RingtoneSoundPlayDispatcher();

                                            }
                                        }

                                        //追加リストのメッセージを追加する
                                        ListInfo listInfo = new ListInfo();
                                        // Reached when the channel box is ticked or a keyword
                                        // matched, so a keyword can list a message from an
                                        // unticked channel. A message that is not listed never
                                        // rings, because the ringtone call above sits inside the
                                        // same condition.
                                        listInfo.type = logType;
                                        listInfo.logInfo = logInfo;
                                        listInfo.keyResult = keyResult;
                                        // protectResult is copied only for keyword matches, so
                                        // only those rows can start out protected.
                                        if (keyResult)
                                        {
                                            listInfo.protectResult = protectResult;
                                        }
                                        // The ringtone and the row both go through BeginInvoke,
                                        // which queues the work for the UI thread and returns at
                                        // once, so these calls do not wait for the UI thread while
                                        // mhfLogManageLock is held.
                                        AddListMessageDispatcher(listInfo);

                                    }

                                }

                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The dialog is shown from the worker thread. The close itself is dispatched to
                // the UI thread at Send priority, and returning from here ends the thread.
                StringBuilder sb = new StringBuilder();
                sb.Append(funcName + System.Environment.NewLine);
                sb.Append("[メッセージ]" + System.Environment.NewLine);
                sb.Append("チャットログの解析時にエラーが発生しました。" + System.Environment.NewLine);
                sb.Append("[理由]" + System.Environment.NewLine + ex.Message);
                MessageBox.Show(sb.ToString(), "MHFSCV エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                processErrorCloseDispatcher();
            }

        }


        /// <summary>
        /// btnReload_Click(再取得)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            //ファンクション設定
            String funcName = "btnReload_Click";

            //監視メッセージ
            setSystemMessage("チャットログファイルのリロードを行います");

            // resetMHFLogManage runs on the UI thread and may block until the worker finishes its
            // current pass, because both take mhfLogManageLock.
            try
            {
                resetMHFLogManage();
            }
            catch (Exception ex)
            {
                // Only failures other than MessageException arrive here, after resetMHFLogManage
                // has shown its own dialog. The window then closes without saving the
                // configuration.
                StringBuilder sb = new StringBuilder();
                sb.Append(funcName + System.Environment.NewLine);
                sb.Append("[メッセージ]" + System.Environment.NewLine);
                sb.Append("ログファイルのリロードで異常が発生しました。" + System.Environment.NewLine);
                sb.Append("[理由]" + System.Environment.NewLine + ex.Message);
                MessageBox.Show(sb.ToString(), "MHFSCV エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                processErrorClose();
            }

        }


        /// <summary>
        /// btnRingtone_Click(着信音再生)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRingtone_Click(object sender, RoutedEventArgs e)
        {
            // Unmuting is refused while no ringtone file is set, and a system message explains
            // why. Muting always succeeds.
            if (listRingStateMute)
            {
                //未設定時は無効にする
                if (configManager.ringtoneFile == null || configManager.ringtoneFile.Length == 0)
                {
                    setSystemMessage("着信音ファイルが未設定のため設定できません");
                    return;
                }
                listRingStateMute = false;
                titleBtnRingtone.Foreground = Brushes.White;
            }
            else
            {
                listRingStateMute = true;
                titleBtnRingtone.Foreground = Brushes.Gray;
            }
        }


        /// <summary>
        /// btnUnprotect_Click(保護の一括解除)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUnprotect_Click(object sender, RoutedEventArgs e)
        {
            // Clears protection on every list row and repaints it with the default background. The
            // cast to ListBorder holds because SetStackList adds only ListBorder rows to
            // listStackPanel.
            UIElementCollection uc = listStackPanel.Children;
            int rowcount = uc.Count;
            if (rowcount == 0)
            {
                return;
            }
            for (int rownum = 0; rownum < rowcount; rownum++)
            {
                ListBorder listBorder = (ListBorder)uc[rownum];
                listBorder.protectState = false;
                listBorder.Background = configManager.listBGBrushDefault;
            }
        }


        /// <summary>
        /// btnSetting_Click(オプション画面の起動)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the settings window closes. The flags it has set afterwards
            // say which follow-up work is needed.
            SettingWindow settingWindow = new SettingWindow(this.configManager);
            settingWindow.ShowDialog();

            //監視フォルダの変更時は再取得を行う
            if (settingWindow.changeTargetFolder)
            {
                // The reload button's handler posts the same message, and it shows an error that
                // resetMHFLogManage rethrows and closes, instead of leaving it uncaught.
                btnReload_Click(sender, e);
            }

            //自分の名前初期設定
            if (settingWindow.changeMyNames)
            {
                // Same parsing as in Window_Loaded: split on commas, drop empty pieces, trim each
                // name. The worker uses the new array from its next message.
                mynameArray = configManager.mynames.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < mynameArray.Length; i++)
                {
                    mynameArray[i] = mynameArray[i].Trim();
                }
            }

        }


        /// <summary>
        /// setSystemMessage(システムメッセージの定型化メソッド)
        /// </summary>
        /// <param name="_message"></param>
        public void setSystemMessage(String _message)
        {
            // Stamps the message with the current time and passes it to the UI thread, so the
            // worker thread and resetMHFLogManage can call this without touching controls.
            SysInfo sysInfo = new SysInfo();
            sysInfo.message = _message;
            sysInfo.date = System.DateTime.Now;
            AddSystemMessageDispatcher(sysInfo);
        }


        /// <summary>
        /// btnOptionMax_Click(オプション枠を拡げる)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOptionMax_Click(object sender, RoutedEventArgs e)
        {
            // Jumps the option row straight to its MaxHeight. Window_Closing saves whatever height
            // is current, and Window_Loaded restores it.
            RowDefinitionOption.Height = new GridLength(RowDefinitionOption.MaxHeight);
        }


        /// <summary>
        /// btnOptionMin_Click(オプション枠を狭くする)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOptionMin_Click(object sender, RoutedEventArgs e)
        {
            // Jumps the option row straight to its MinHeight; the saved height follows the same
            // path as for the maximise button.
            RowDefinitionOption.Height = new GridLength(RowDefinitionOption.MinHeight);
        }


        /// <summary>
        /// btnOpacityUp_Click(ウインドウの透明度を上げる)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpacityUp_Click(object sender, RoutedEventArgs e)
        {
            // Raises opacity in 0.1 steps, and only while it is below 1.0. Window_Closing saves
            // the value as layoutWindowOpacityDefault, and Window_Loaded restores it.
            if (this.Opacity < 1.0)
            {
                this.Opacity += 0.1;
            }
        }


        /// <summary>
        /// btnOpacityDown_Click(ウインドウの透明度を下げる)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpacityDown_Click(object sender, RoutedEventArgs e)
        {
            // Lowering is refused at or below 0.3, so clicking repeatedly stops at about that
            // level instead of fading the window out.
            if (this.Opacity > 0.3)
            {
                this.Opacity -= 0.1;
            }
        }


        /// <summary>
        /// btnMinimized_Click(ウインドウの最小化)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMinimized_Click(object sender, RoutedEventArgs e)
        {
            // Minimising leaves the worker running, so messages keep being added and ringtones
            // keep playing.
            this.WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// RingtoneSoundPlayDispatcher(着信音再生Dispatcher)
        /// </summary>
        private void RingtoneSoundPlayDispatcher()
        {
            // Called from the worker thread. BeginInvoke queues RingtoneSoundPlay for the UI
            // thread, where the MediaElement given to soundManager lives.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(RingtoneSoundPlay));
        }


        /// <summary>
        /// RingtoneSoundPlay(着信音再生）
        /// </summary>
        private void RingtoneSoundPlay()
        {
            try
            {
                // A MessageException from playSound becomes a system message. Other exceptions are
                // not caught here.
                soundManager.playSound();
            }
            catch (MessageException e)
            {
                setSystemMessage(e.Message);
            }
        }


        /// <summary>
        /// AddSystemMessageDispatcher(システムメッセージ追加Dispatcher)
        /// </summary>
        /// <param name="_sysInfo"></param>
        private void AddSystemMessageDispatcher(SysInfo _sysInfo)
        {
            // Queues AddSystemMessage with the SysInfo as its only argument; setSystemMessage
            // sends every system message through here.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<SysInfo>(AddSystemMessage),_sysInfo);
        }


        /// <summary>
        /// AddSystemMessage(システムメッセージ追加）
        /// </summary>
        /// <param name="_sysInfo"></param>
        private void AddSystemMessage(SysInfo _sysInfo)
        {
            //Canvas上に描写する準備
            Label label = new Label();
            // Builds a label on the system canvas, places it below the previous message, and fades
            // it to zero opacity over systemMessageInterval seconds. The fade's Completed handler
            // then removes faded labels.
            label.Content = _sysInfo.message;
            label.FontSize = configManager.systemFontSize;
            label.FontWeight = FontWeights.Bold;
            label.Opacity = configManager.systemFontOpacity;
            label.Foreground = configManager.systemFontColorBrush;
            // The label is added and laid out before its position is worked out.
            // GetNewSystemMessageTop treats the last child as this new label and reads the one
            // before it, and UpdateLayout gives this label an ActualHeight for the message that
            // comes after it.
            SystemCanvas.Children.Add(label);
            label.UpdateLayout();
            Canvas.SetTop(label, GetNewSystemMessageTop(25,label));
            Canvas.SetLeft(label, 10);

            // System Message 流れるアニメーションの処理
            DoubleAnimation dAnimation = new DoubleAnimation();
            // BeginAnimation holds the end value by default, so the label's Opacity reads 0 after
            // the fade. That value is what sysInfoAnimationCompleted looks for.
            dAnimation.From = label.Opacity;
            dAnimation.To = 0;
            dAnimation.Duration = TimeSpan.FromSeconds(configManager.systemMessageInterval);
            dAnimation.Completed += new EventHandler(sysInfoAnimationCompleted);
            label.BeginAnimation(OpacityProperty, dAnimation);
        }


        /// <summary>
        /// GetNewSystemMessageTop(システムメッセージ表示枠)
        /// </summary>
        /// <param name="_initTop"></param>
        /// <param name="_label"></param>
        /// <returns></returns>
        private double GetNewSystemMessageTop(double _initTop,Label _label)
        {
            //ファンクション設定
            String funcName = "GetNewSystemMessageTop";

            //とりあえず初期値を取得しておく
            double newTop = _initTop;

            // Returns _initTop when the new label is the only child. Otherwise the new label goes
            // under the previous one: a previous label at top 25 with ActualHeight 26 gives 51.
            // Removing faded labels does not move the rest, and once every label has faded the
            // next message starts at _initTop again.
            try
            {
                //最後のシステムメッセージを取得する
                UIElementCollection uc = SystemCanvas.Children;
                int labelcount = uc.Count;
                if (labelcount > 1)
                {
                    // The index is count - 2 because the new label has already been added as the
                    // last child.
                    Label endLabel = (Label)uc[labelcount - 2];
                    newTop = Canvas.GetTop(endLabel) + endLabel.ActualHeight;
                }
            }
            catch (Exception ex)
            {
                // A failure closes the window without saving the configuration, but still returns
                // the value worked out so far.
                StringBuilder sb = new StringBuilder();
                sb.Append(funcName + System.Environment.NewLine);
                sb.Append("[メッセージ]" + System.Environment.NewLine);
                sb.Append("表示位置計算で例外が発生しました。" + System.Environment.NewLine);
                sb.Append("[理由]" + System.Environment.NewLine + ex.Message);
                MessageBox.Show(sb.ToString(), "MHFSCV エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                processErrorClose();
            }

            return newTop;

        }


        /// <summary>
        /// sysInfoAnimationCompleted(システムメッセージ流れるアニメーション終了時処理)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sysInfoAnimationCompleted(object sender, EventArgs e)
        {
            // Any fade that completes sweeps the whole canvas and removes every label whose
            // opacity has reached 0, not only the label that fired.
            UIElementCollection uc = SystemCanvas.Children;
            List<Label> removeLabelList = new List<Label>();
            foreach (Label label in uc)
            {
                if (label.Opacity == 0d)
                {
                    removeLabelList.Add(label);
                }
            }
            // Removal uses a separate list because the children collection cannot be changed while
            // it is being enumerated.
            foreach (Label label in removeLabelList)
            {
                uc.Remove(label);
            }
        }


        /// <summary>
        /// AddListMessageDispatcher(リストメッセージ追加メソッドDispatcher)
        /// </summary>
        /// <param name="_listInfo"></param>
        private void AddListMessageDispatcher(ListInfo _listInfo)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<ListInfo>(AddListMessage), _listInfo);
        }


        /// <summary>
        /// AddListMessage(リストメッセージ追加メソッド)
        /// </summary>
        /// <param name="_listInfo"></param>
        private void AddListMessage(ListInfo _listInfo)
        {

            //FontColorBrushの取得
            SolidColorBrush fontColorBrush;
            // Picks the font colour from the row's channel type; the default branch falls back to
            // the A colour.
            switch (_listInfo.type)
            {
                case ListInfo.TYPE_A:
                    fontColorBrush = configManager.listFontColorBrushA;
                    break;
                case ListInfo.TYPE_F:
                    fontColorBrush = configManager.listFontColorBrushF;
                    break;
                case ListInfo.TYPE_G:
                    fontColorBrush = configManager.listFontColorBrushG;
                    break;
                case ListInfo.TYPE_Q:
                    fontColorBrush = configManager.listFontColorBrushQ;
                    break;
                case ListInfo.TYPE_P:
                    fontColorBrush = configManager.listFontColorBrushP;
                    break;
                case ListInfo.TYPE_W:
                    fontColorBrush = configManager.listFontColorBrushW;
                    break;
                default:
                    fontColorBrush = configManager.listFontColorBrushA;
                    break;
            }

            ListBorder listBorder = new ListBorder(_listInfo, fontColorBrush);
            // A keyword match flagged as protect starts out protected, with the focus background
            // that hover also uses, so a protected row looks permanently highlighted. SetStackList
            // does not remove protected rows when the list is full.
            if (_listInfo.protectResult)
            {
                listBorder.Background = configManager.listBGBrushFocus;
                listBorder.protectState = true;
            }
            else
            {
                listBorder.Background = configManager.listBGBrushDefault;
                listBorder.protectState = false;
            }

            //マウスイベントの追加
            listBorder.MouseEnter += new MouseEventHandler(listBorder_MouseEnter);
            listBorder.MouseLeave += new MouseEventHandler(listBorder_MouseLeave);
            listBorder.MouseDown += new MouseButtonEventHandler(listBorder_MouseDown);
            
            //SetStackListを実行
            SetStackList(listBorder);

        }


        /// <summary>
        /// SetStackList(スタックパネルへのリスト追加）
        /// </summary>
        /// <param name="_listBorder"></param>
        private void SetStackList(ListBorder _listBorder)
        {
            //ファンクション設定
            String funcName = "SetStackList";

            // Appends a row while keeping at most listMaxCount rows. When the list is full, the
            // first unprotected row from the top is removed to make room; if every row is
            // protected, the new row is dropped. After adding, the view is scrolled down by the
            // growth in scrollable height.
            try
            {

                //最大件数数
                int maxCount = this.configManager.listMaxCount;

                //最大数を超えたかどうか
                Boolean overMaxCount = false;

                //取得
                UIElementCollection uc = listStackPanel.Children;
                int rowCount = uc.Count;

                //-- 数減らす --

                //削除リストの作成
                if (rowCount >= maxCount)
                {

                    //削除リスト作成
                    List<ListBorder> removeListBorderList = new List<ListBorder>();

                    Boolean removeTargetFound = false;
                    // Once an unprotected row has been found, the later rows are passed over, so
                    // each call removes at most one row. Example: maxCount 3 with rows [protected,
                    // unprotected, protected] removes the middle row, leaves 2 rows, and then adds
                    // the new one.
                    for (int rowNo = 0; rowNo < rowCount; rowNo++)
                    {

                        //リストBorderの取得
                        ListBorder listBorder = (ListBorder)uc[rowNo];

                        //保護されているかどうかのチェック
                        if (rowNo == 0)
                        {
                            if (listBorder.protectState)
                            {
                                removeTargetFound = false;
                            }
                            else
                            {
                                removeTargetFound = true;
                                removeListBorderList.Add(listBorder);
                            }
                        }
                        else if (removeTargetFound)
                        {
                            removeTargetFound = true;
                        }
                        else
                        {
                            if (listBorder.protectState)
                            {
                                removeTargetFound = false;
                            }
                            else
                            {
                                removeTargetFound = true;
                                removeListBorderList.Add(listBorder);
                            }
                        }
                    }

                    //削除リストが空
                    if (removeListBorderList.Count == 0)
                    {
                        // Every row is protected, so the new row is discarded instead of going
                        // over the limit.
                        overMaxCount = true;
                    }
                    else
                    {


                        //削除リストに従って削除
                        foreach (ListBorder removeListBorder in removeListBorderList)
                        {
                            uc.Remove(removeListBorder);
                        }


                    }
                }

                //-- 数を増やす --

                //カウントを再取得
                rowCount = uc.Count;
                // The count is read again after the removal. When the list held more than
                // listMaxCount rows, one removal is not enough to get under the limit, so this
                // call adds nothing and the list shrinks by one row per incoming message.
                if (!overMaxCount && rowCount < maxCount)
                {

                    //下にスクロールしているかどうかの確認
                    double oldListHeight = listScrollViewer.ScrollableHeight;
                    double oldListDistance = listScrollViewer.VerticalOffset;

                    //スタックパネルへ追加
                    listStackPanel.Children.Add(_listBorder);

                    //レイアウト更新
                    listScrollViewer.UpdateLayout();

                    //間隔
                    double newListHeight = listScrollViewer.ScrollableHeight;
                    // Both scroll values are read after UpdateLayout, so they already include the
                    // new row.
                    double newListDistance = listScrollViewer.VerticalOffset;


                    //最初のスクロールがあり、オーバーでなかった場合
                    if (newListHeight > 0)
                    {
                        //現在の位置と
                        double heightIncrease = newListHeight - oldListHeight;

                        // Moves the view down by exactly the amount the scrollable height grew,
                        // keeping the distance to the bottom unchanged. Example: ScrollableHeight
                        // 100 at offset 40 with a row adding 20 becomes 120, and the view moves to
                        // 60; a view at the bottom (offset 100) stays at the bottom.
                        if (heightIncrease > 0)
                        {
                            //スクロール位置を下げる
                            listScrollViewer.ScrollToVerticalOffset(newListDistance + heightIncrease);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Shows the error and closes without writing the configuration.
                StringBuilder sb = new StringBuilder();
                sb.Append(funcName + System.Environment.NewLine);
                sb.Append("[メッセージ]" + System.Environment.NewLine);
                sb.Append("リスト追加処理で例外が発生しました。" + System.Environment.NewLine);
                sb.Append("[理由]" + System.Environment.NewLine + ex.Message);
                MessageBox.Show(sb.ToString(), "MHFSCV エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                processErrorClose();
            }

        }


        /// <summary>
        /// btnEnd_Click(ボタンで終了する)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEnd_Click(object sender, RoutedEventArgs e)
        {
            // A normal close leaves configWrite true, so Window_Closing saves the layout, filters
            // and keywords.
            processClose();
        }


        /// <summary>
        /// processErrorCloseDispatcher()
        /// </summary>
        public void processErrorCloseDispatcher()
        {
            // Send is the highest dispatcher priority, so the error close runs ahead of list and
            // message updates already queued at Normal.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(processErrorClose));
        }


        /// <summary>
        /// processClose()
        /// </summary>
        public void processClose()
        {
            Close();
        }


        /// <summary>
        /// processErrorClose(例外が発生したときの終了処理)
        /// </summary>
        public void processErrorClose()
        {
            //コンフィグ出力はしない
            configWrite = false;
            // configWrite must be cleared before Close, because Window_Closing reads it while the
            // window is closing.
            Close();
        }


        /// <summary>
        /// cbListChat_Click(追加条件の状態を記憶に保存)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbListChat_Click(object sender, RoutedEventArgs e)
        {
            cbListChat_Set();
        }


        /// <summary>
        /// cbListChat_Set(記憶の追加・追加条件保存）
        /// </summary>
        private void cbListChat_Set()
        {
            // Every checkbox click copies all seven checkbox values into listChatState, not just
            // the clicked one. The worker sees the change from its next message.
            this.listChatState.typeA = cbListChatA.IsChecked.Value;
            this.listChatState.typeF = cbListChatF.IsChecked.Value;
            this.listChatState.typeG = cbListChatG.IsChecked.Value;
            this.listChatState.typeQ = cbListChatQ.IsChecked.Value;
            this.listChatState.typeP = cbListChatP.IsChecked.Value;
            this.listChatState.typeW = cbListChatW.IsChecked.Value;
            this.listChatState.typeK = cbListChatK.IsChecked.Value;
        }


        /// <summary>
        /// cbListRing_Click(着信音状態を記憶に保存)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbListRing_Click(object sender, RoutedEventArgs e)
        {
            cbListRing_Set();
        }


        /// <summary>
        /// cbListRing_Set(記憶の保存・着信音条件保存）
        /// </summary>
        private void cbListRing_Set()
        {
            // Same for the ringtone boxes: all seven values go into listRingState, which the
            // worker reads for its ringing decisions.
            this.listRingState.typeA = cbListRingA.IsChecked.Value;
            this.listRingState.typeF = cbListRingF.IsChecked.Value;
            this.listRingState.typeG = cbListRingG.IsChecked.Value;
            this.listRingState.typeQ = cbListRingQ.IsChecked.Value;
            this.listRingState.typeP = cbListRingP.IsChecked.Value;
            this.listRingState.typeW = cbListRingW.IsChecked.Value;
            this.listRingState.typeK = cbListRingK.IsChecked.Value;
        }


        /// <summary>
        /// listBorder_MouseDown(疑似保護判定方法)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBorder_MouseDown(object sender, MouseEventArgs e)
        {
            // Toggles protection without repainting. While the mouse is over the row, it already
            // has the focus background from MouseEnter; MouseLeave then keeps that background for
            // a protected row or restores the default for an unprotected one.
            ListBorder sendListBorder = (ListBorder)sender;
            if (sendListBorder.protectState)
            {
                sendListBorder.protectState = false;
            }
            else
            {
                sendListBorder.protectState = true;
            }
        }


        /// <summary>
        /// listBorder_MouseEnter(疑似フォーカス)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // A protected row is left alone, so its pinned highlight is not repainted.
            ListBorder listBorder = (ListBorder)sender;
            if (!listBorder.protectState)
            {
                listBorder.Background = configManager.listBGBrushFocus;
            }
        }


        /// <summary>
        /// listBorder_MouseLeave(疑似フォーカス解除)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            // Protected rows keep the focus brush after the mouse leaves, which is how protection
            // stays visible.
            ListBorder listBorder = (ListBorder)sender;
            if (!listBorder.protectState)
            {
                listBorder.Background = configManager.listBGBrushDefault;
            }
        }


        /// <summary>
        /// title_MouseDownウインドウ移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed element captures the mouse, so MouseMove and MouseUp keep arriving even
            // if the cursor leaves the title during a fast drag.
            UIElement _element = sender as UIElement;
            if (_element != null)
            {
                titleDragState = true; 
                titleDragOffset = Mouse.GetPosition(_element);
                _element.CaptureMouse();
            }
        }


        /// <summary>
        /// title_MouseMoveウインドウ移動（中）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void title_MouseMove(object sender, MouseEventArgs e)
        {
            if (titleDragState)
            {
                // Example, with the title at the window's top-left corner: pressing at (50, 10)
                // and moving the cursor to (60, 15) relative to the window moves the window 10
                // right and 5 down, which brings the cursor back to (50, 10) relative to the
                // window.
                Point position = Mouse.GetPosition(this);
                Top += position.Y - titleDragOffset.Y;
                Left += position.X - titleDragOffset.X;
            }
        }


        /// <summary>
        /// title_MouseUpウインドウ移動（終了）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void title_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (titleDragState)
            {
                UIElement _element = sender as UIElement;
                // Capture is released only while a drag is active, matching the CaptureMouse in
                // title_MouseDown.
                _element.ReleaseMouseCapture();
                titleDragState = false;
            }
        }


        /// <summary>
        /// btnListAllCheck_Click追加条件する(追加条件)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnListAllCheck_Click(object sender, RoutedEventArgs e)
        {
            // Sets both the checkboxes and listChatState directly, because setting IsChecked in
            // code does not raise the Click event that cbListChat_Click listens to.
            cbListChatA.IsChecked = true;
            cbListChatF.IsChecked = true;
            cbListChatG.IsChecked = true;
            cbListChatQ.IsChecked = true;
            cbListChatP.IsChecked = true;
            cbListChatW.IsChecked = true;
            cbListChatK.IsChecked = true;
            this.listChatState.typeA = true;
            this.listChatState.typeF = true;
            this.listChatState.typeG = true;
            this.listChatState.typeQ = true;
            this.listChatState.typeP = true;
            this.listChatState.typeW = true;
            this.listChatState.typeK = true;
        }


        /// <summary>
        /// btnListAllNonCheck_Click非追加条件する(追加条件)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnListAllNonCheck_Click(object sender, RoutedEventArgs e)
        {
            // Clearing counterpart of the select-all handler: the boxes and listChatState are
            // changed together for the same reason.
            cbListChatA.IsChecked = false;
            cbListChatF.IsChecked = false;
            cbListChatG.IsChecked = false;
            cbListChatQ.IsChecked = false;
            cbListChatP.IsChecked = false;
            cbListChatW.IsChecked = false;
            cbListChatK.IsChecked = false;
            this.listChatState.typeA = false;
            this.listChatState.typeF = false;
            this.listChatState.typeG = false;
            this.listChatState.typeQ = false;
            this.listChatState.typeP = false;
            this.listChatState.typeW = false;
            this.listChatState.typeK = false;
        }


        /// <summary>
        /// btnListRingAllCheck_Click追加条件する(着信音)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnListRingAllCheck_Click(object sender, RoutedEventArgs e)
        {
            // Ringtone counterpart: changes the cbListRing boxes together with listRingState,
            // which the worker reads for its ringing decisions.
            cbListRingA.IsChecked = true;
            cbListRingF.IsChecked = true;
            cbListRingG.IsChecked = true;
            cbListRingQ.IsChecked = true;
            cbListRingP.IsChecked = true;
            cbListRingW.IsChecked = true;
            cbListRingK.IsChecked = true;
            this.listRingState.typeA = true;
            this.listRingState.typeF = true;
            this.listRingState.typeG = true;
            this.listRingState.typeQ = true;
            this.listRingState.typeP = true;
            this.listRingState.typeW = true;
            this.listRingState.typeK = true;
        }


        /// <summary>
        /// btnListRingAllNonCheck_Click非追加条件する(着信音)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnListRingAllNonCheck_Click(object sender, RoutedEventArgs e)
        {
            // Clears every ringtone box and flag. Keyword ringing then stops as well, because
            // listRingState.typeK is cleared too.
            cbListRingA.IsChecked = false;
            cbListRingF.IsChecked = false;
            cbListRingG.IsChecked = false;
            cbListRingQ.IsChecked = false;
            cbListRingP.IsChecked = false;
            cbListRingW.IsChecked = false;
            cbListRingK.IsChecked = false;
            this.listRingState.typeA = false;
            this.listRingState.typeF = false;
            this.listRingState.typeG = false;
            this.listRingState.typeQ = false;
            this.listRingState.typeP = false;
            this.listRingState.typeW = false;
            this.listRingState.typeK = false;
        }


        /// <summary>
        /// addKeyword(キーワード登録メソッド)
        /// </summary>
        /// <param name="keyString"></param>
        private void addKeyword(String keyString, Boolean _checkType, Boolean _protectType)
        {

            // Parses a keyword string into a KeyInfo chip. Tokens are split on half-width or
            // full-width spaces; a leading "+" or no prefix adds a plus key, and a leading "-"
            // adds a minus key. Example: "a +b -c" gives plus keys a and b and minus key c, while
            // input made only of bare "+" or "-" tokens adds nothing and is not registered.
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.Padding = new Thickness(3, 5, 3, 5);
            keyInfo.Margin = new Thickness(1);
            keyInfo.CornerRadius = new CornerRadius(10);
            // Clicking a chip removes it and puts its text back in the box, through
            // keyInfo_MouseDown.
            keyInfo.MouseDown += new MouseButtonEventHandler(keyInfo_MouseDown);
            keyInfo.keyword = keyString;

            //WrapPanelの配置
            WrapPanel panel = new WrapPanel();

            //CheckType
            if (_checkType)
            {
                // Coral marks an "and" entry and sky blue an "or" entry. checkType is what
                // LogThreadProc uses to pick the matching rule.
                keyInfo.checkType = true;
                keyInfo.Background = Brushes.LightCoral;
            }
            else
            {
                keyInfo.checkType = false;
                keyInfo.Background = Brushes.LightSkyBlue;
            }

            //ProtectType
            if (_protectType)
            {
                keyInfo.protectType = true;
            }
            else
            {
                keyInfo.protectType = false;
            }

            //CheckType表示用
            Label checkLabel = new Label();
            checkLabel.FontSize = 12;
            checkLabel.FontWeight = FontWeights.Bold;
            if(_checkType)
            {
                checkLabel.Content = "and";
            }
            else
            {
                checkLabel.Content = "or";
            }
            panel.Children.Add(checkLabel);

            //ProtectType表示用
            Label protectTypeLabel = new Label();
            protectTypeLabel.FontSize = 12;
            protectTypeLabel.FontWeight = FontWeights.Bold;
            if (_protectType)
            {
                protectTypeLabel.Content = "protect";
            }
            panel.Children.Add(protectTypeLabel);

            //Plus/Minusの表示
            String[] keys = keyString.Split(new Char[] { ' ', '　' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < keys.Length; i++)
            {

                //Type表示
                Label typeLabel = new Label();
                typeLabel.FontSize = 12;
                typeLabel.FontWeight = FontWeights.Bold;
                typeLabel.Margin = new Thickness(1);

                //キーワード解析
                if(string.Compare("+", keys[i].Substring(0, 1)) == 0)
                {
                        // Drops the sign character. Tokens are never empty thanks to
                        // RemoveEmptyEntries, so Substring(0, 1) above is always valid, but a bare
                        // "+" leaves an empty key, which is ignored.
                        String key = keys[i].Substring(1,keys[i].Length - 1);
                    if (key != null && key.Length > 0)
                    {
                        keyInfo.plusList.Add(key);
                        typeLabel.Content = "+ " + key;
                        typeLabel.Background = Brushes.YellowGreen;
                        panel.Children.Add(typeLabel);
                    }
                }
                else if (string.Compare("-", keys[i].Substring(0, 1)) == 0)
                {
                        String key = keys[i].Substring(1,keys[i].Length - 1);
                    if (key != null && key.Length > 0)
                    {
                        keyInfo.minusList.Add(key);
                        typeLabel.Content = "- " + key;
                        typeLabel.Background = Brushes.Violet;
                        panel.Children.Add(typeLabel);
                    }
                }
                else
                {
                    // A token without a sign is a plus key too; only its label colour differs from
                    // a "+" token.
                    if (keys[i] != null && keys[i].Length > 0)
                    {
                        keyInfo.plusList.Add(keys[i]);
                        typeLabel.Content = "+ " + keys[i];
                        typeLabel.Background = Brushes.LavenderBlush;
                        panel.Children.Add(typeLabel);
                    }
                }
            }

            //ちゃんと登録されているかどうか
            // The and/or and protect labels are always added, so an entry with a key has more
            // than two children.
            if (panel.Children.Count > 2)
            {
                keyInfo.Child = panel;
                wrapPanelKeyword.Children.Add(keyInfo);
                // keyInfoList is changed only under its lock, because the worker copies it under
                // the same lock while matching.
                lock (keyInfoList)
                {
                    keyInfoList.Add(keyInfo);
                }
                // The box is cleared only when the entry was registered, so rejected input stays
                // in the box for editing.
                tbListChatKeyword.Text = "";
            }
        }



        /// <summary>
        /// removeKeyword(キーワード解除メソッド)
        /// </summary>
        private void removeKeyword()
        {
            // Takes back the most recently added keyword: its chip is removed, and its original
            // text goes back in the box for editing. Nothing happens when there are no keywords.
            lock (keyInfoList)
            {
                if (keyInfoList.Count == 0)
                {
                    return;
                }
                KeyInfo keyInfo = keyInfoList[keyInfoList.Count - 1];
                UIElementCollection uc = wrapPanelKeyword.Children;
                uc.Remove(keyInfo);
                keyInfoList.Remove(keyInfo);
                tbListChatKeyword.Text = keyInfo.keyword;
            }
        }


        /// <summary>
        /// keyInfo_MouseDown(キーワード解除メソッド)
        /// </summary>
        private void keyInfo_MouseDown(object sender, MouseEventArgs e)
        {
            lock (keyInfoList)
            {
                // Same as removeKeyword, but for the clicked chip wherever it sits in the list.
                // Its text replaces whatever is in the box.
                KeyInfo keyInfo = (KeyInfo)sender;
                UIElementCollection uc = wrapPanelKeyword.Children;
                uc.Remove(keyInfo);
                keyInfoList.Remove(keyInfo);
                tbListChatKeyword.Text = keyInfo.keyword;
            }
        }


        /// <summary>
        /// tbListChatKeyword_KeyDown(TextArea Enter押下で追加）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbListChatKeyword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter adds the box text as a keyword with the current and/protect checkbox states,
            // and Shift+Enter pulls the last keyword back instead. Other keys are left to the text
            // box.
            switch (e.Key)
            {
                case Key.Return:
                    if (tbListChatKeywordLeftShift || tbListChatKeywordRightShift)
                    {
                        //Returnの消化
                        removeKeyword();
                    }
                    else
                    {
                        //ペースト処理などでのへMaxLegth対策
                        String keyString = tbListChatKeyword.Text;
                        if (keyString != null && keyString.Length > 0)
                        {
                            // The checkbox values are read at the moment of adding, so each
                            // keyword keeps its own and/or and protect choice even if the boxes
                            // change later.
                            addKeyword(keyString, cbListChatKeyCheck.IsChecked.Value, cbListChatKeyProtect.IsChecked.Value);
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// tbListChatKeyword_PreviewKeyDown(Preview Shift押下）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbListChatKeyword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tracks Shift presses so that tbListChatKeyword_KeyDown can tell Enter from
            // Shift+Enter; tbListChatKeyword_KeyUp clears the flags.
            switch (e.Key)
            {
                case Key.LeftShift:
                    tbListChatKeywordLeftShift = true;
                    break;
                case Key.RightShift:
                    tbListChatKeywordRightShift = true;
                    break;
            }
        }


        /// <summary>
        /// tbListChatKeyword_KeyUp(Shift解除）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbListChatKeyword_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.LeftShift:
                    tbListChatKeywordLeftShift = false;
                    break;
                case Key.RightShift:
                    tbListChatKeywordRightShift = false;
                    break;
            }
        }


        /// <summary>
        /// tbListChatKeyword_GotFocus(フォーカス時に全選択）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbListChatKeyword_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox sendText = (TextBox)sender;
            if (sendText == null)
            {
                return;
            }
            // Selecting everything on focus lets the next typed keyword replace any leftover text.
            sendText.SelectAll();
        }


        /// <summary>
        /// resizeLabel_MouseDown(ウインドウリサイズ)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resizeLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {

            UIElement _element = sender as UIElement;

            if (_element == null)
            {
                return;
            }

            resizeDragState = true;
            Point position = Mouse.GetPosition(this);
            // Example: with Width 400, pressing at x = 390 gives an offset of 10, and moving to x
            // = 450 then sets Width to 460.
            resizeDragOffset = new Point(this.Width - position.X, this.Height - position.Y);
            _element.CaptureMouse();

        }


        /// <summary>
        /// resizeLabel_MouseMove(ウインドウリサイズ中）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resizeLabel_MouseMove(object sender, MouseEventArgs e)
        {

            UIElement _element = sender as UIElement;

            if (_element == null)
            {
                return;
            }

            if (!resizeDragState)
            {
                return;
            }

            Point position = Mouse.GetPosition(this);

            double newHeight = position.Y + resizeDragOffset.Y;
            double newWidth = position.X + resizeDragOffset.X;

            // Heights of 280 or less and widths of 320 or less are ignored, so the window stops
            // shrinking at those sizes while the other side can still change.
            if (newHeight > 280)
            {
                this.Height = newHeight;
            }

            if (newWidth > 320)
            {
                this.Width = newWidth;
            }

        }


        /// <summary>
        /// resizeLabel_MouseUp(ウインドウリサイズ終了）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resizeLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (!resizeDragState)
            {
                return;
            }
            UIElement _element = sender as UIElement;
            // Only a resize started in resizeLabel_MouseDown reaches here, so the capture released
            // is the one taken there.
            _element.ReleaseMouseCapture();
            resizeDragState = false;

        }


        /// <summary>
        /// Window_Closing()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs for every close, normal or after an error. The first block saves state only
            // while configWrite is still true, and any failure while saving is ignored so that it
            // cannot stop the window from closing.
            try
            {
                if (configWrite)
                {

                    //コンフィグ情報の更新
                    configManager.layoutWindowOpacityDefault = this.Opacity;
                    // Window geometry, option row height, mute flag, filter states and keyword
                    // checkbox states are copied into configManager before it is written.
                    configManager.layoutWindowLeft = Left;
                    configManager.layoutWindowTop = Top;
                    configManager.layoutWindowHeight = this.Height;
                    configManager.layoutWindowWidth = this.Width;
                    configManager.layoutRowDefinitionOption = RowDefinitionOption.Height.Value;

                    //追加状態
                    configManager.ringtoneMute = listRingStateMute;
                    configManager.chatState = listChatState;
                    configManager.ringtoneState = listRingState;
                    configManager.checkType = cbListChatKeyCheck.IsChecked.Value;
                    configManager.protectType = cbListChatKeyProtect.IsChecked.Value;
                    // The keyword list is rebuilt from the current chips in their order, so
                    // removed keywords are dropped and Window_Loaded restores the rest in the same
                    // order.
                    configManager.keyList = new List<KeyConfigInfo>();
                    foreach (KeyInfo keyInfo in keyInfoList)
                    {
                        configManager.keyList.Add(keyInfo.getKeyConfigInfo());
                    }

                    //コンフィグ書き込み
                    ConfigManagerAccess.DataWrite(configManager);

                }
            }
            catch (Exception )
            {
                //何もしない
            }

            // Stops the worker: threadEnd is set, and then one second is allowed for the worker to
            // finish its sleep and see the flag.
            try
            {
                //ログ解析スレッドの後始末
                if (threadInstance != null)
                {

                    //終了する
                    threadEnd = true;

                    //一時待ち
                    Thread.Sleep(1000);

                    // ThreadState equals Running only while the worker is executing, not while it
                    // sleeps (WaitSleepJoin), so Abort is called only when the worker is caught in
                    // the middle of a pass. In either case Join then waits up to one more second
                    // before the reference is dropped.
                    if (threadInstance.ThreadState == ThreadState.Running)
                    {
                        threadInstance.Abort();
                        Thread.Sleep(1000);
                    }

                    //終了まで待つ
                    threadInstance.Join(1000);

                    //インスタンスを解除する
                    threadInstance = null;

                }

            }
            catch (Exception)
            {
                //何もしない
            }

        }

        private void titleMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {

        }

        private void titleMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {

        }

    }
}
