// Stand-in for the native MCLIB library: the simulated drive's macro run. A macro number written to 0x2C04:07 runs
// that macro from the macro memory (0x2C05) in the drive model's loop, word by word, as the composer encodes them
// (subindex in bits 56-63, index in bits 40-55, data length in bytes in bits 36-39, value in bits 0-31): a word
// for an object of the node writes it, a wait (0x2C02:0D milliseconds, 0x2C02:17 the milliseconds held in the
// object at its index and subindex) holds the run; the words for the macro engine's other instructions (0x2C01,
// 0x2C02, 0x2C04) are passed over. The run ends at the end marker, on a halt (0x6040 bit 8) or when the macro is
// reset (0x2C04:04); the status 0x2C0A:03 reads 255 while it runs, 0 otherwise.
using System;

namespace MCLIB
{
    internal sealed class SimMacro
    {
        internal const Int64 STATUS_RUNNING = 255, STATUS_STOPPED = 0;

        private readonly SimNode _node;
        private Int64 _macro, _slot;
        private Double _wake;
        internal Boolean Running;

        internal SimMacro(SimNode node)
        {
            _node = node;
        }

        internal Int64 Status { get { return Running ? STATUS_RUNNING : STATUS_STOPPED; } }

        /// <summary>A write to the node from outside: runs, halts or resets the macro.</summary>
        internal void Written(UInt32 u32Index, Byte u8SubIndex, Int64 i64Data)
        {
            if (u32Index == 0x2C04 && u8SubIndex == 7)
            {
                _macro = i64Data;
                _slot = 0;
                _wake = _node.T;
                Running = true;
            }
            else if ((u32Index == 0x2C04 && u8SubIndex == 4 && i64Data == _macro) || (u32Index == 0x6040 && (i64Data & 0x100) != 0))
            {
                Running = false;
            }
        }

        /// <summary>One step of the drive loop: the words up to the next wait or the end.</summary>
        internal void Step()
        {
            while (Running && _node.T >= _wake)
            {
                Int64 word = _node.MacroWord(_macro, _slot++);
                UInt32 index = (UInt32)(word >> 40) & 0xFFFF;
                Byte sub = (Byte)((UInt64)word >> 56);
                Int64 value = word & 0xFFFFFFFF;
                if (word == SimNode.MACRO_END) Running = false;
                else if (index == 0x2C02 && sub == 0x0D) _wake = _node.T + value / 1000.0;
                else if (index == 0x2C02 && sub == 0x17 && _node.Objects.ContainsKey(SimCatalog.Key((UInt32)value & 0xFFFF, (Byte)(value >> 16))))
                {
                    _wake = _node.T + _node.Get((UInt32)value & 0xFFFF, (Byte)(value >> 16)) / 1000.0;
                }
                else if (index != 0x2C01 && index != 0x2C02 && index != 0x2C04) _node.Write(index, sub, (UInt32)(word >> 36) & 0xF, value, true);
            }
        }
    }
}
