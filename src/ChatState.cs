/*
 * On/off flags for each chat type, serialized inside ConfigManager as its chatState field.
 */
namespace MHFSCV
{
    public class ChatState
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
