/*
 * Tests how chat logs are found and read incrementally, using files written in Shift-JIS into a
 * temporary folder that each test creates and deletes. One test reads a log, appends to it, and
 * checks that moving the start count forward returns only the appended lines. The other test
 * checks the message text for a missing folder, no matching file, and a vanished log.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace MHFSCV.Tests
{
    public class LogFileAccessTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps parallel or repeated runs from sharing files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mhfscv-" + Guid.NewGuid().ToString("N"));

        static LogFileAccessTests()
        {
            // net48 has Shift-JIS built in; .NET 10 needs the code page provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public LogFileAccessTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive delete also removes every log file the test wrote.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Appends rather than overwrites, so a second call with the same name extends the existing
        /// log.
        /// </summary>
        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(folder, name);
            File.AppendAllLines(path, lines, Encoding.GetEncoding("shift-jis"));
            return path;
        }

        [Fact]
        public void ReadsNewestLogThenOnlyAppendedLines()
        {
            Write("mhflog_20261212.txt", "【old】");
            string newest = Write("mhflog_20261213.txt", "【ID:123456 2026/12/13 15:00:00 (A)】", "ハンター > こんにちは");
            // Does not match the mhflog*.txt pattern, so it must never be chosen.
            Write("zz_other.txt", "【not a log】");

            string target = LogFileAccess.GetTargetFilePath(folder, "mhflog*.txt");
            Assert.Equal(newest, target);

            MHFLogManage manage = new MHFLogManage();
            Assert.Equal(new[] { "【ID:123456 2026/12/13 15:00:00 (A)】", "ハンター > こんにちは" }, LogFileAccess.GetTargetFileAllLines(target, manage));
            Assert.Equal(2, manage.targetAllLastCount);

            Write("mhflog_20261213.txt", "【ID:654321 2026/12/13 15:00:05 (P)】", "仲間 > 了解です");
            // Moving the start to the last count read makes the next read skip the 2 lines already
            // seen.
            manage.targetAllStartCount = manage.targetAllLastCount;
            Assert.Equal(new[] { "【ID:654321 2026/12/13 15:00:05 (P)】", "仲間 > 了解です" }, LogFileAccess.GetTargetFileAllLines(target, manage));
            // The count is cumulative: 2 earlier lines plus 2 appended give 4.
            Assert.Equal(4, manage.targetAllLastCount);
        }

        [Fact]
        public void MissingFolderFileOrMatchIsAMessageException()
        {
            MessageException e = Assert.Throws<MessageException>(() => LogFileAccess.GetTargetFilePath(Path.Combine(folder, "none"), "mhflog*.txt"));
            Assert.Equal("指定のチャットログフォルダが存在しません", e.Message);

            Write("other.txt", "x");
            // The folder now exists but holds only non-matching files.
            e = Assert.Throws<MessageException>(() => LogFileAccess.GetTargetFilePath(folder, "mhflog*.txt"));
            Assert.Equal("指定のチャットログフォルダに該当ファイルが存在しません", e.Message);

            e = Assert.Throws<MessageException>(() => LogFileAccess.GetTargetFileAllLines(Path.Combine(folder, "mhflog_gone.txt"), new MHFLogManage()));
            Assert.Equal("読み込み中のチャットログファイルが存在しません", e.Message);
        }
    }
}
