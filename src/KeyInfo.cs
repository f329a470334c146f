/*
 * A WPF Border that also carries one keyword rule: the keyword, a check flag and a protect flag.
 * The constants name what each boolean means, with true meaning AND and protection on.
 * getKeyConfigInfo copies only those three values into a serializable KeyConfigInfo; plusList and
 * minusList are not copied.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace MHFSCV
{
    public class KeyInfo : Border
    {
        public const bool CHECKTYPE_AND = true;
        public const bool CHECKTYPE_OR = false;

        public const bool PROTECTTYPE_ON = true;
        public const bool PROTECTTYPE_OFF = false;

        public bool checkType;
        public bool protectType;
        public string keyword = "";

        public List<string> plusList = new List<string>();
        public List<string> minusList = new List<string>();

        public KeyConfigInfo getKeyConfigInfo()
        {
            KeyConfigInfo keyConfigInfo = new KeyConfigInfo();
            keyConfigInfo.checkType = this.checkType;
            keyConfigInfo.protectType = this.protectType;
            keyConfigInfo.keyword = this.keyword;

            return keyConfigInfo;
        }

    }
}
