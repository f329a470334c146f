/*
 * Pairs a message text with a DateTime; it has fields only.
 */
using System;

namespace MHFSCV
{
    public class SysInfo
    {
        public string message;
        public DateTime date;
    }
}
