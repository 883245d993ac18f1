using System;
using MCLIB_NET;

namespace MCManager.Models
{
    /// <summary>
    /// Where an online drive is: its device and node on the network.
    /// </summary>
    public class OnlineInfo
    {
        public Device Device { get; set; }
        public Byte NodeID { get; set; }
        public bool IsVirtualNode { get; set; }
        public bool IsConnected { get; set; }
        public String ProductNameStr { get; set; }
    }
}
