/*
 * On/off flags for each chat type, serialized inside ConfigManager as its ringtoneState field.
 */
namespace MHFSCV
{
    public class RingtoneState
    {

        public bool typeA;
        public bool typeF;
        public bool typeG;
        public bool typeQ;
        public bool typeP;
        public bool typeW;
        public bool typeK;
    }
}
