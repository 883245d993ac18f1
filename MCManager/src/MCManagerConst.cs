/*
 * Masks for bits 0 to 5 of a 16-bit value: each is 1 shifted left by its bit number, e.g.
 * BIT3_MASK = 1 << 3 = 8.
 */
using System;

namespace MCManager
{
    public static class MCManagerConst
    {
        public const UInt16 BIT0_MASK = 0x0001;
        public const UInt16 BIT1_MASK = 0x0002;
        public const UInt16 BIT2_MASK = 0x0004;
        public const UInt16 BIT3_MASK = 0x0008;
        public const UInt16 BIT4_MASK = 0x0010;
        public const UInt16 BIT5_MASK = 0x0020;
    }
}
