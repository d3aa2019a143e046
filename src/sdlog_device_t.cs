using System;

namespace ValvaTec
{
    public struct sdlog_device_t
    {
        /// <summary>
        /// Each hex digit holds one decimal digit, so 0x00123456 reads as serial 123456.
        /// </summary>
        public UInt32 uiSerial; // Serial (in binary coded decimal BBBAAA)
        public Byte ver_maj; // Software version major
        public Byte ver_min; // Software version minor
        public Byte ver_rev; // Software version revision
        public string strVerAdd; // Software version additional description, as 4 chars
        public UInt32 uiSpare1; // Spare 1
        public UInt32 uiSpare2; // Spare 2
    }
}
