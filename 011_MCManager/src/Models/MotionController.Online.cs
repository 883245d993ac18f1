using System;

namespace MCManager.Models
{
    public partial class MotionController
    {
        /// <summary>
        /// Where the drive is on the network; null for a drive opened from a file.
        /// </summary>
        public OnlineInfo OnlineInfo { get; set; }

        public String DisplayName
        {
            get
            {
                if (OnlineInfo != null && !String.IsNullOrEmpty(OnlineInfo.ProductNameStr))
                {
                    return Name + " - " + OnlineInfo.ProductNameStr;
                }
                return Name;
            }
        }

        /// <summary>
        /// The drive's node on the network; 0 when it is not online.
        /// </summary>
        public UInt32 NetworkID
        {
            get { return OnlineInfo == null ? 0u : OnlineInfo.NodeID; }
        }
    }
}
