/*
 * Builds one chat-list row as a rounded WPF Border around a DockPanel. The panel holds a timestamp
 * label, a name label and a wrapping message TextBlock, all drawn with the one brush passed in.
 * The constructor needs listInfo.logInfo to be set, since each field reads from it. It adds the
 * three children in a fixed order that decides the layout. The created controls are kept in public
 * fields, so code holding the row can reach them along with protectState and listInfo.
 */
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;


namespace MHFSCV
{
    public class ListBorder : Border
    {

        /// <summary>
        /// Starts false; nothing in this class changes it.
        /// </summary>
        public bool protectState = false;
        public ListInfo listInfo;

        /// <summary>
        /// Shared by every text element of the row, so all three show the same color.
        /// </summary>
        public SolidColorBrush foreBrush;

        public DockPanel listDock;

        public Label dateLabel;
        public Label nameLabel;
        public Label messageLabel;
        public TextBlock messageTextBlock;

        public ListBorder(ListInfo _listInfo, SolidColorBrush _foreBrush)
        {
            this.listInfo = _listInfo;

            this.foreBrush = _foreBrush;
            this.BorderBrush = Brushes.LightGray;
            this.BorderThickness = new Thickness(0.2);
            this.CornerRadius = new CornerRadius(10);
            // 子エリア扱いで生成
            this.listDock = new DockPanel();

            // Children are docked left in the order added, and DockPanel's default LastChildFill
            // gives the last child, the message, the remaining width; adding the message earlier
            // would change that.
            this.Child = listDock;

            // 自項目を生成
            this.makeDateField("HH:mm:ss".Length + 1, "HH:mm:ss");
            this.makeNameField(12);

            // 最終入力項目
            this.makeWrappedMessageField();
        }

        private void makeDateField(int _maxLen, string _format)
        {
            // Formats the log time as 24-hour hours, minutes and seconds, for example 13:05:09.
            string text = this.listInfo.logInfo.date.ToString(_format);
            int byteCount = System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(text);

            int padlen = _maxLen - byteCount;
            //パディング左詰め
            if (padlen > 0)
            {
                string paddedText = text.PadRight(padlen);
            }

            Label dateLabel = new Label();
            dateLabel.Content = text;
            dateLabel.FontSize = 14;
            dateLabel.FontFamily = new System.Windows.Media.FontFamily("MS Gothic");
            dateLabel.FontWeight = FontWeights.Bold;
            dateLabel.Foreground = this.foreBrush;
            // Fixed widths here and on the name label (100) keep the columns aligned from row to
            // row.
            dateLabel.Width = 70;
            this.listDock.Children.Add(dateLabel);

            this.dateLabel = dateLabel;
        }

        private void makeNameField(int _maxLen)
        {
            string text = this.listInfo.logInfo.name;
            int byteCount = System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(this.listInfo.logInfo.name);

            int padlen = _maxLen - byteCount;
            //パディング左詰め
            if (padlen > 0)
            {
                string paddedText = text.PadRight(padlen);
            }

            Label nameLabel = new Label();
            nameLabel.Content = text;
            nameLabel.FontSize = 14;
            nameLabel.FontFamily = new System.Windows.Media.FontFamily("MS Gothic");
            nameLabel.FontWeight = FontWeights.Bold;
            nameLabel.Foreground = this.foreBrush;
            nameLabel.Width = 100;
            // Top alignment keeps the name on the first line when the message wraps onto several
            // lines.
            nameLabel.VerticalAlignment = VerticalAlignment.Top;
            this.listDock.Children.Add(nameLabel);

            this.nameLabel = nameLabel;
        }

        /// <summary>
        /// The unwrapped Label version of the message field; the constructor uses
        /// makeWrappedMessageField.
        /// </summary>
        private void makeMessageField()
        {
            Label messageLabel = new Label();
            messageLabel.Content = this.listInfo.logInfo.message;
            messageLabel.FontSize = 14;
            messageLabel.FontFamily = new System.Windows.Media.FontFamily("MS Gothic");
            messageLabel.FontWeight = FontWeights.Bold;
            messageLabel.Foreground = this.foreBrush;
            messageLabel.VerticalAlignment = VerticalAlignment.Top;
            this.listDock.Children.Add(messageLabel);

            this.messageLabel = messageLabel;
        }

        private void makeWrappedMessageField()
        {
            TextBlock messageTextBlock = new TextBlock();
            messageTextBlock.Text = this.listInfo.logInfo.message;
            //折り返す
            messageTextBlock.TextWrapping = TextWrapping.Wrap;
            messageTextBlock.FontSize = 14;
            messageTextBlock.FontFamily = new System.Windows.Media.FontFamily("MS Gothic");
            messageTextBlock.FontWeight = FontWeights.Bold;

            // Thickness order is left, top, right, bottom: no gap next to the name, and 2 on the
            // other three sides.
            messageTextBlock.Padding = new Thickness(0,2,2,2);

            messageTextBlock.Foreground = this.foreBrush;
            // Centered vertically, unlike the name label, so a single-line message sits in the
            // middle of the row.
            messageTextBlock.VerticalAlignment = VerticalAlignment.Center;
            this.listDock.Children.Add(messageTextBlock);

            this.messageTextBlock = messageTextBlock;
        }
    }
}
