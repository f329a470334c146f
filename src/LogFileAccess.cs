/*
 * Locates and reads the chat log in two static steps. GetTargetFilePath picks one file from the
 * folder. GetTargetFileAllLines then reads that file as Shift-JIS and returns only the lines after
 * the position held in an MHFLogManage. It also updates that object's file time and line total.
 * Failures surface as MessageException with a fixed text.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace MHFSCV
{
     class LogFileAccess
    {
        public static string GetTargetFilePath(string _folderpath, string _searchPattern)
        {
            // Directory.Exists also returns false for a null or empty path, so an unset folder
            // fails here.
            if (!Directory.Exists(_folderpath))
            {
                // 例外
                throw new MessageException("指定のチャットログフォルダが存在しません");
            }

            string[] filepaths = Directory.GetFiles(_folderpath, _searchPattern);
            if (filepaths.Length == 0)
            {
                throw new MessageException("指定のチャットログフォルダに該当ファイルが存在しません");
            }


            List<string> filepathList = new List<string>();
            filepathList.AddRange(filepaths);
            // ファイル名でソートし、最後のファイルを取得
            filepathList.Sort();


            // The default string comparer orders the full paths, and the greatest is returned:
            // mhflog1.txt and mhflog2.txt yield mhflog2.txt.
            return filepathList[filepathList.Count - 1];
        }

        public static List<string> GetTargetFileAllLines(string _targetFilepath, MHFLogManage _mhfLogManage)
        {
            if (!File.Exists(_targetFilepath))
            {
                // 例外
                throw new MessageException("読み込み中のチャットログファイルが存在しません");
            }

            // 読み込み
            List<string> targetFileAllLines = new List<string>();

            // 読み込みカウント
            int nowCount = 0;
            int nowStartCount = _mhfLogManage.targetAllStartCount;

            try
            {
                DateTime filedate = File.GetLastWriteTime(_targetFilepath);

                _mhfLogManage.targetFiledate = filedate;

                // FileShare.ReadWrite allows opening the file while another process holds it open
                // for writing.
                using (FileStream fs = new FileStream(_targetFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (TextReader reader = new StreamReader(fs, System.Text.Encoding.GetEncoding("shift-jis")))
                    {
                        string line;
                        while ((line=reader.ReadLine())!=null)
                        {
                            nowCount++;

                            if (nowStartCount < nowCount)
                            {
                                targetFileAllLines.Add(line);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // 例外
                throw new MessageException("チャットログファイル読み込み時にエラーが発生しました");
            }


            _mhfLogManage.targetAllLastCount = nowCount;

            return targetFileAllLines;
        }
    }
}
