/*
 * Plain copy of a KeyInfo rule, stored in ConfigManager.keyList for serialization.
 */
namespace MHFSCV
{
    public class KeyConfigInfo
    {
        public bool checkType;
        public bool protectType;
        public string keyword = "";
    }
}
