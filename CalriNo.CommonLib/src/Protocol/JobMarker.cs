using System;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// This object represents the layout of the Job Marker element, which provides
    /// feedback to the remote client on the progress and type of current process being 
    /// performed by the remote hardware.  Job Marker information is used to display 
    /// percentage completion of an individual cycle as well as the overall material 
    /// processing.  The Id determines whether the object or cycle percentage is used.
    /// 
    /// Layout
    /// 
    /// Bit:    |    15    |      14 - 8      |    7 - 0     |
    /// -------------------------------------------------
    /// Element |    Id    |     Percent      |    Object
    /// 
    ///
    /// Id:         1 = Object percent, 0 = Cycle percent.
    /// Percent:    Percent complete (0 - 127).
    /// Object:     Object id (0 - 255).
    /// </summary>
    public class JobMarker
    {
        #region definitions
        #region constants
        /// <summary>
        /// The masks are 0x8000 (bit 15, Id), 0x00FF (bits 0-7, Object) and 0x7F00 (bits 8-14,
        /// Percent). The three never overlap, so each setter leaves the other fields unchanged.
        /// </summary>
        public const ushort IdMask          = 32768;
        public const ushort ObjectMask      = 255;
        public const ushort PercentMask     = 32512;

        #endregion constants
        #endregion definitions

        #region members

        private ushort m_usValue;
        #endregion members

        #region properties

        public MarkerType Id
        {
            get 
            {
                if ((m_usValue & IdMask) >> 15 == 1)
                    return MarkerType.ObjectPercent;
                else
                    return MarkerType.CyclePercent;
            }
            set 
            { 
                // Only the lowest bit of the enum value survives the shift and mask.
                m_usValue = (ushort)(
                    (m_usValue & ~IdMask) | ((sbyte)value << 15 & IdMask)); 
            }
        }

        public ushort Object
        {
            get { return (ushort)(m_usValue & ObjectMask); }
            set { m_usValue = (ushort)((m_usValue & ~ObjectMask) | (value & ObjectMask)); }    
        }

        public ushort Percent
        {
            get { return (ushort)((m_usValue & PercentMask) >> 8); }
            // Values above 127 are cut to 7 bits instead of clamped. For example, 200 << 8 =
            // 0xC800, which masks to 0x4800 and reads back as 72.
            set { m_usValue = (ushort)((m_usValue & ~PercentMask) | (value << 8 & PercentMask)); }    
        }

        public ushort Value
        {
            get {return m_usValue;}
        }
        #endregion properties

        #region methods
        public JobMarker() { }
        public JobMarker(ushort pusValue)
        {
            this.m_usValue = pusValue;
        }

        /// <summary>
        /// Example: ObjectPercent, 50 percent, object 3 gives 0x8000 | 0x3200 | 0x03 = 0xB203.
        /// </summary>
        public JobMarker(MarkerType peMarkType, ushort pusPercent, ushort pusObjectId)
        {
            this.Id = peMarkType;
            this.Percent = pusPercent;
            this.Object = pusObjectId;
        }
        #endregion methods

        #region event handlers
        #endregion event handlers
    }
}
