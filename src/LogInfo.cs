/*
 * One parsed chat line: type code, sender id and name, message and time. Codes 0 to 5 match
 * ListInfo's, and TYPE_S uses 7.
 */
using System;

namespace MHFSCV
{
    public class LogInfo
    {
        public const int TYPE_A = 0;
        public const int TYPE_F = 1;
        public const int TYPE_G = 2;
        public const int TYPE_Q = 3;
        public const int TYPE_P = 4;
        public const int TYPE_W = 5;
        public const int TYPE_S = 7;

        public int type;
        public string id;
        public string name;
        public string message;

        public DateTime date;
    }
}
