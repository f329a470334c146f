/*
 * Holds every user setting as a public field that XmlSerializer writes to and reads from the
 * config file. The field initializers act as defaults when the file, or one element in it, is
 * missing. Each color is kept twice: a serializable ARGB string, and an [XmlIgnore]
 * SolidColorBrush. ConfigManagerAccess.DataRead builds each brush from its string after loading,
 * so every brush stays null until then. The nested ChatState, RingtoneState and KeyConfigInfo list
 * are serialized as child elements.
 */
using System.Windows.Media;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace MHFSCV
{
    public class ConfigManager
    {
        public string targetFolder = "";
        /// <summary>
        /// Wildcard pattern passed to Directory.GetFiles when LogFileAccess picks the log file.
        /// </summary>
        public string targetPattern = "mhflog*.txt";
        public int targetReadInterval = 200;

        public double layoutWindowTop = 10;
        public double layoutWindowLeft = 10;
        public double layoutWindowHeight = 600;
        public double layoutWindowWidth = 400;
        //layout(RowDefinition:チャット枠拡大時の最大値
        public double layoutRowDefinitionOption = 200;
        // default時の透過度
        public double layoutWindowOpacityDefault = 0.8;


        public int systemMessageInterval = 5;
        public int systemFontSize = 14;
        public double systemFontOpacity = 1;
        public string systemFontColorString = "#FFFF0000";
        [XmlIgnore]
        public SolidColorBrush systemFontColorBrush;


        public string listFontColorStringA = "#FFE6E6BC";
        [XmlIgnore]
        public SolidColorBrush listFontColorBrushA;
        public string listFontColorStringF = "#FFA7E6E6";
        [XmlIgnore]
        public SolidColorBrush listFontColorBrushF;
        public string listFontColorStringG = "#FFB4E6B4";
        [XmlIgnore]
        public SolidColorBrush listFontColorBrushG;
        public string listFontColorStringQ = "#FFD26ED2";
        [XmlIgnore]
        public SolidColorBrush listFontColorBrushQ;
        public string listFontColorStringP = "#FFC882A0";
        [XmlIgnore]
        public SolidColorBrush listFontColorBrushP;
        public string listFontColorStringW = "#FFC89696";
        [XmlIgnore]
        public SolidColorBrush listFontColorBrushW;
        public string listFontColorStringK = "#FFCCAAAA";
        [XmlIgnore]
        public SolidColorBrush listFontColorBrushK;


        public int listMaxCount = 30;
        public int listFontSize = 16;
        public string listBGStringDefault = "#FF555555";
        [XmlIgnore]
        public SolidColorBrush listBGBrushDefault;
        public string listBGStringFocus = "#FFFF5555";
        [XmlIgnore]
        public SolidColorBrush listBGBrushFocus;


        /// <summary>
        /// Path that MediaManager.playSound checks with File.Exists and then plays.
        /// </summary>
        public string ringtoneFile = "";
        /// <summary>
        /// Seconds between ringtones: MediaManager multiplies it by 1000 for its timer, and a value
        /// of 0 or less lets every call play.
        /// </summary>
        public int ringtoneInterval = 30;
        public bool ringtoneMute = true;

        public ChatState chatState = new ChatState();
        public RingtoneState ringtoneState = new RingtoneState();
        /// <summary>
        /// Assigned to MediaElement.Volume, which takes 0 to 1; the setting window's slider writes
        /// it.
        /// </summary>
        public double ringtoneVolume = 0.5;


        /// <summary>
        /// Serializable keyword rules; KeyInfo.getKeyConfigInfo produces entries of this type.
        /// </summary>
        public List<KeyConfigInfo> keyList = new List<KeyConfigInfo>();

        // チェック条件
        // true:AND,false:OR
        public bool checkType = true;
        // 保護機能
        // true:保護ON,false:保護OFF
        public bool protectType = true;

        public string mynames = "";
    }
}
