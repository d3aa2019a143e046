using System;

namespace ValvaTec
{
    public struct sdlog_datetime_t
    {
        public UInt32 uiDate; // Date (byte 0 = year - 2000, byte 1 = month, byte 2 = day)
        public UInt32 uiTime; // Time (byte 2 = hour, byte 1 = minute, byte 0 = second)
    }
}
