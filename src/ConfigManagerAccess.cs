/*
 * Loads and saves ConfigManager as XML in a file under the process's current directory. DataRead
 * deserializes the file when it exists, or otherwise keeps a fresh ConfigManager with its
 * defaults. In both cases it then converts each color string into its brush, because the brushes
 * are marked [XmlIgnore] and never stored. DataWrite serializes the whole object over any existing
 * file. Both methods report a failure in an error MessageBox and then rethrow the exception, so
 * the caller still sees it and must handle it.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media;
using System.Windows;

namespace MHFSCV
{
    public class ConfigManagerAccess
    {
        /// <summary>
        /// File name only; both methods join it to Environment.CurrentDirectory, so the file used
        /// depends on the working directory at call time, not on where the program is stored.
        /// </summary>
        public static string CONFIG_FILE_NAME = "MHFSCV.config";

        /// <summary>
        /// Returns a ConfigManager with every brush set; on a bad file or an invalid color it shows
        /// a message box and rethrows instead of returning.
        /// </summary>
        public static ConfigManager DataRead()
        {
            string methodId = "DataRead";
            ConfigManager configManager = new ConfigManager();
            try
            {
                string configFilepath = Environment.CurrentDirectory + @"\" + CONFIG_FILE_NAME;

                // When the file is absent no exception is raised, and the default instance created
                // above goes on to brush creation.
                if (File.Exists(configFilepath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ConfigManager));

                    using (FileStream fs = new FileStream(configFilepath, FileMode.Open))
                    {
                        // XmlSerializer constructs the object, so initializers run first; only
                        // fields present in the file overwrite them.
                        configManager = (ConfigManager)serializer.Deserialize(fs);
                        fs.Close();
                    }
                }

                // フォント色を作成する
                try
                {
                    // ConvertFromString accepts forms such as "#FFFF0000" (alpha, red, green,
                    // blue); an unparseable string throws, and the catch below replaces that
                    // exception with one naming the field.
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.systemFontColorString);
                    configManager.systemFontColorBrush = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    // Thrown inside the outer try, so the outer catch shows this field name as the
                    // reason; conversions after a failing one are not attempted.
                    throw new System.Exception("定義値不正(systemFontColorString)");
                }

                // フォント色を作成する
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listFontColorStringA);
                    configManager.listFontColorBrushA = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listFontColorStringA)");
                }

                // フォント色を作成する
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listFontColorStringF);
                    configManager.listFontColorBrushF = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listFontColorStringF)");
                }

                // フォント色を作成する
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listFontColorStringG);
                    configManager.listFontColorBrushG = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listFontColorStringG)");
                }

                // フォント色を作成する
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listFontColorStringQ);
                    configManager.listFontColorBrushQ = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listFontColorStringQ)");
                }

                // フォント色を作成する
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listFontColorStringP);
                    configManager.listFontColorBrushP = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listFontColorStringP)");
                }

                // フォント色を作成する
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listFontColorStringW);
                    configManager.listFontColorBrushW = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listFontColorStringW)");
                }
                
                // フォント色を作成する
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listFontColorStringK);
                    configManager.listFontColorBrushK = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listFontColorStringK)");
                }
                
                // BG色を作成する(既定)
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listBGStringDefault);
                    configManager.listBGBrushDefault = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listBGStringDefault)");
                }

                // BG色を作成する(フォーカス)
                try
                {
                    Color c =
                      (Color)ColorConverter.ConvertFromString(
                      configManager.listBGStringFocus);
                    configManager.listBGBrushFocus = new SolidColorBrush(c);

                }
                catch (Exception e)
                {
                    throw new System.Exception("定義値不正(listBGStringFocus)");
                }
            }
            catch (Exception e)
            {
                // Catches file and deserialization errors as well as the field-specific ones
                // above; the dialog lists the method name, a fixed message and e.Message.
                StringBuilder messageBox = new StringBuilder();
                messageBox.Append(methodId + System.Environment.NewLine);
                messageBox.Append("[メッセージ]" + System.Environment.NewLine);
                messageBox.Append("定義ファイル情報取得時に異常が発生しました。" + System.Environment.NewLine);
                messageBox.Append("[理由]" + System.Environment.NewLine + e.Message);

                MessageBox.Show(
                    messageBox.ToString(),
                     "MHFSCV エラー"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Error);

                // Rethrows after the dialog, so a failed load never returns a partly built
                // ConfigManager.
                throw;
            }

            return configManager;
        }



        /// <summary>
        /// Writes every public field except the [XmlIgnore] brushes, so a brush changed without its
        /// string is lost on the next load.
        /// </summary>
        public static void DataWrite(ConfigManager _configManager)
        {
            string methodId = "dataWrite";
            try
            {
                // The same path DataRead uses, so the next DataRead reads this save back only when
                // it runs with the same working directory.
                string configFilepath = Environment.CurrentDirectory + @"\" + CONFIG_FILE_NAME;

                XmlSerializer serializer = new XmlSerializer(typeof(ConfigManager));

                // FileMode.Create truncates an existing file, so the previous settings are
                // replaced entirely rather than merged.
                using (FileStream fs = new FileStream(configFilepath, FileMode.Create))
                {
                    serializer.Serialize(fs, _configManager);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                StringBuilder messageBox = new StringBuilder();
                messageBox.Append(methodId + System.Environment.NewLine);
                messageBox.Append("[メッセージ]" + System.Environment.NewLine);
                messageBox.Append("定義ファイル情報保存時に異常が発生しました。" + System.Environment.NewLine);
                messageBox.Append("[理由]" + System.Environment.NewLine + e.Message);

                MessageBox.Show(
                    messageBox.ToString(),
                     "MHFSCV エラー"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Error);

                // Like DataRead, shows the dialog and then rethrows the original exception to the
                // caller.
                throw;
            }
        }
    }
}
