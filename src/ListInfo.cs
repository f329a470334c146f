/*
 * Pairs a parsed LogInfo with a chat type code (0 to 5, as in LogInfo) and the results of the
 * keyword and protection checks.
 */
namespace MHFSCV
{
    public class ListInfo
    {
        public const int TYPE_A = 0;
        public const int TYPE_F = 1;
        public const int TYPE_G = 2;
        public const int TYPE_Q = 3;
        public const int TYPE_P = 4;
        public const int TYPE_W = 5;

        public int type;

        public LogInfo logInfo;
        public bool keyResult;
        public bool protectResult;
    }
}
