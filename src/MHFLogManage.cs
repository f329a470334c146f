/*
 * Per-file read state that LogFileAccess updates: last write time, start line count and total line
 * count.
 */
using System;
using System.Collections.Generic;

namespace MHFSCV
{
    public class MHFLogManage
    {
        public DateTime targetFiledate;
        public List<string> targetAllLines;
        public int targetAllStartCount;
        public int targetAllLastCount;
    }
}
