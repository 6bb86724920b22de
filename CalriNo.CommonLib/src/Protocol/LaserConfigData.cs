/*
 * Holds one laser configuration and converts it between a fixed-layout byte stream, XML text and
 * the properties inherited from LaserConfigReader. The byte-array constructor reads fields at
 * fixed offsets, and ToBytes writes them in the same order, with text and command strings placed
 * in fixed-width slots sized by the MAX constants. CalcDevicePower and CalcLogicalPower convert
 * between raw bit values and percent or watts, using MinBits, MaxBits, MaxWatts and WattsFlag.
 * Equals and GetHashCode compare the settings field by field. NextLaserFile picks the next
 * numbered laserNN.cfg name in a folder.
 */
using System;
using System.Text;
using CalriNo.CommonLib.Extension;
using System.IO;
using System.Globalization;

namespace CalriNo.CommonLib.Protocol
{
    #region LaserConfigData Class

    /// <summary>
    /// Laser Cfg Packet
    /// </summary>
    public class LaserConfigData : LaserConfigReader, IBaseXmlWriter, IByteData
    {
        /// <summary>
        /// Number of four-byte correction table entries in the stream, 1024 bytes in all. CorrTable
        /// must already hold at least this many entries before parsing or serialising, because both
        /// sides index it directly.
        /// </summary>
        public const int MAXCORRTABLE = 256;
        /// <summary>
        /// Number of init string slots in the stream, each MAXINITSTRING bytes wide, 5120 bytes in
        /// all.
        /// </summary>
        public const int MAXINITSTRINGS = 20;
        /// <summary>
        /// Number of deinit string slots. They share the MAXINITSTRING width with the init strings,
        /// 2560 bytes in all.
        /// </summary>
        public const int MAXDEINITSTRINGS = 10;
        /// <summary>
        /// Width of each of the four text slots in the stream: laser name, line end, delimiter and
        /// interlock file, in that order.
        /// </summary>
        public const int MAXNAMESIZE = 256;
        /// <summary>
        /// Width of every init and deinit string slot. The 30 slots together take 7680 bytes at the
        /// end of the stream.
        /// </summary>
        public const int MAXINITSTRING = 256;

        /// <summary>
        /// Fixed en-US culture, used only when formatting float values for XML.
        /// </summary>
        private CultureInfo usCulture;

        #region Constructors

        /// <summary>
        /// Declaration constructor.
        /// </summary>
        public LaserConfigData()
        {
            // The false argument ignores user overrides of the culture settings, so float
            // formatting does not depend on how the machine is configured.
            usCulture = new CultureInfo("en-US", false);
        }

        /// <summary>
        /// Parse constructor. Initializes the instance by assuming that the specified
        /// byte[] is the binary representation of the LaserConfigData class.
        /// </summary>
        /// <param name="pbPacketStream">The binary representation of a LaserConfigData class</param>
        public LaserConfigData(byte[] pbPacketStream)
        {

            // The parse constructor sets the culture itself because it does not chain to the
            // default constructor; without this line ToXML would fail on the null culture.
            usCulture = new CultureInfo("en-US", false);
            int nLoop;
            byte[] baDummyString;
            int nDummyLength;

            byte[] baDummyDeinitString;
            int nDummyDeinitLength;
            
            // nIndex is the read cursor. Each step below advances it by the width the field takes
            // in the stream, which is not always the number of bytes actually read.
            int  nIndex = 0;
            
            // Ten one-byte flags start the stream at offsets 0 to 9. BitConverter.ToBoolean treats
            // any nonzero byte as true.
            this.FixedFreq          = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;
            this.FixedPW            = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;  
            this.FixedWatts         = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;       
            this.WattsFlag          = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;
            this.ExtPwrCtrl         = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;  
            this.UseExtPwrCtrl      = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;
            this.VisiblePointer     = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;
            this.LaserEnableHigh    = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;
            this.LaserOnHigh        = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;
            this.LaserOn2High       = BitConverter.ToBoolean(pbPacketStream, nIndex);              nIndex += 1;
                                                                                                        
            // LaserOn2Cfg occupies a four-byte slot at offsets 10 to 13. Only the first byte of
            // the slot is taken as the value and the other three are skipped.
            this.LaserOn2Cfg        = pbPacketStream[nIndex];                                       nIndex += 4;
            // Five more one-byte flags fill offsets 14 to 18, so the four-byte values that follow
            // start at offset 19 and are not aligned. BitConverter reads them at any offset.
            this.LaserPowerMode     = BitConverter.ToBoolean(pbPacketStream, nIndex);               nIndex += 1;
            this.LaserMOD1High      = BitConverter.ToBoolean(pbPacketStream, nIndex);               nIndex += 1;
            this.LaserMOD2High      = BitConverter.ToBoolean(pbPacketStream, nIndex);               nIndex += 1;
            this.LaserFPKHigh       = BitConverter.ToBoolean(pbPacketStream, nIndex);               nIndex += 1;
            this.InitLaser          = BitConverter.ToBoolean(pbPacketStream, nIndex);               nIndex += 1;
            // Sixteen four-byte values at offsets 19 to 82, read in the machine's byte order as
            // BitConverter does. The two tickle frequencies are floats and the rest are signed
            // integers.
            this.MinPulseWidth      = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.MaxPulseWidth      = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.MinBits            = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.MaxBits            = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.InitBits           = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.FpsPosition        = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.FpsWidth           = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.LaserPowerDelay    = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.TickleWidth        = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.TickleFrequency    = BitConverter.ToSingle(pbPacketStream, nIndex);                nIndex += 4;
            this.TickleWidth2       = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.TickleFrequency2   = BitConverter.ToSingle(pbPacketStream, nIndex);                 nIndex += 4;
            this.MinDutyCycle       = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.MaxDutyCycle       = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.LaserType          = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.LaserPowerMap      = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;


            // The correction table is 256 four-byte integers at offsets 83 to 1106. Entries are
            // overwritten by index rather than added, so CorrTable must already have MAXCORRTABLE
            // slots.
            for (nLoop = 0; nLoop < LaserConfigData.MAXCORRTABLE; ++nLoop)
            {
                this.CorrTable[nLoop] = BitConverter.ToInt32(pbPacketStream, nIndex);               nIndex += 4;
            }

            // Twelve more four-byte values at offsets 1107 to 1154. InitType is signed, BaudRate
            // and the last four are unsigned, and the six min and max limits in between are
            // floats.
            this.InitType           = BitConverter.ToInt32(pbPacketStream, nIndex);                 nIndex += 4;
            this.BaudRate           = BitConverter.ToUInt32(pbPacketStream, nIndex);                nIndex += 4;
            this.MinFrequency       = BitConverter.ToSingle(pbPacketStream, nIndex);                nIndex += 4;
            this.MaxFrequency       = BitConverter.ToSingle(pbPacketStream, nIndex);                nIndex += 4;
            this.MinWatts           = BitConverter.ToSingle(pbPacketStream, nIndex);                nIndex += 4;
            this.MaxWatts           = BitConverter.ToSingle(pbPacketStream, nIndex);                nIndex += 4;
            this.MinVolts           = BitConverter.ToSingle(pbPacketStream, nIndex);                nIndex += 4;
            this.MaxVolts           = BitConverter.ToSingle(pbPacketStream, nIndex);                nIndex += 4;
            this.EnableDelay        = BitConverter.ToUInt32(pbPacketStream, nIndex);                nIndex += 4;
            this.EnableTimeout      = BitConverter.ToUInt32(pbPacketStream, nIndex);                nIndex += 4;
            this.LaserTiming        = BitConverter.ToUInt32(pbPacketStream, nIndex);                nIndex += 4;
            this.LaserModDelay      = BitConverter.ToUInt32(pbPacketStream, nIndex);                nIndex += 4;

            // Four text slots of MAXNAMESIZE bytes start at 1155, 1411, 1667 and 1923.
            // ArrayEx.ValueLength's result sets how many bytes are copied into each field, while
            // the cursor always moves by the whole slot. This keeps every later value at a fixed
            // offset, whatever the text lengths.
            nDummyLength = ArrayEx.ValueLength(pbPacketStream, nIndex, LaserConfigData.MAXNAMESIZE);
            this.m_byteLaserName = new byte[nDummyLength];
            Array.Copy(pbPacketStream, nIndex, m_byteLaserName, 0, nDummyLength);                   nIndex += LaserConfigData.MAXNAMESIZE;

            nDummyLength = ArrayEx.ValueLength(pbPacketStream, nIndex, LaserConfigData.MAXNAMESIZE);
            this.m_byteLineEnd = new byte[nDummyLength];
            Array.Copy(pbPacketStream, nIndex, m_byteLineEnd, 0, nDummyLength);                     nIndex += LaserConfigData.MAXNAMESIZE;

            nDummyLength = ArrayEx.ValueLength(pbPacketStream, nIndex, LaserConfigData.MAXNAMESIZE);
            this.m_byteDelimiter = new byte[nDummyLength];
            Array.Copy(pbPacketStream, nIndex, m_byteDelimiter, 0, nDummyLength);                   nIndex += LaserConfigData.MAXNAMESIZE;
                
            nDummyLength = ArrayEx.ValueLength(pbPacketStream, nIndex, LaserConfigData.MAXNAMESIZE);
            this.m_byteInterlockTxtFile = new byte[nDummyLength];
            Array.Copy(pbPacketStream, nIndex, m_byteInterlockTxtFile, 0, nDummyLength);           nIndex += LaserConfigData.MAXNAMESIZE;

            // Twenty init string slots at offsets 2179 to 7298. Each gets a new array sized by
            // ArrayEx.ValueLength and replaces the existing InitStrings entry at the same index.
            for (nLoop = 0; nLoop < LaserConfigData.MAXINITSTRINGS; ++nLoop)
            {
                nDummyLength = ArrayEx.ValueLength(pbPacketStream, nIndex, LaserConfigData.MAXINITSTRING);
                baDummyString = new byte[nDummyLength];
                Array.Copy(pbPacketStream, nIndex, baDummyString, 0, nDummyLength);       
                this.InitStrings[nLoop] = baDummyString;                                                nIndex += LaserConfigData.MAXINITSTRING;
            }

            // Ten deinit slots use the same MAXINITSTRING width at offsets 7299 to 9858, so the
            // constructor reads 9859 bytes in all. A shorter array makes BitConverter or
            // Array.Copy throw, and the constructor fails.
            for (nLoop = 0; nLoop < LaserConfigData.MAXDEINITSTRINGS; ++nLoop)
            {
                nDummyDeinitLength = ArrayEx.ValueLength(pbPacketStream, nIndex, LaserConfigData.MAXINITSTRING);
                baDummyDeinitString = new byte[nDummyDeinitLength];
                Array.Copy(pbPacketStream, nIndex, baDummyDeinitString, 0, nDummyDeinitLength);
                this.DeinitStrings[nLoop] = baDummyDeinitString;                                                nIndex += LaserConfigData.MAXINITSTRING;
            }
        }


        #endregion
 
        #region Mapping Functions
        /// <summary>
        /// Maps a raw bit value between MinBits and MaxBits to a logical power: a percentage from 0
        /// to 100 when WattsFlag is false, otherwise watts from 0 to MaxWatts. MaxBits may lie
        /// below MinBits, giving an inverted scale on which MinBits still means zero power.
        /// CalcLogicalPower performs the reverse mapping. Example: MinBits 0, MaxBits 255,
        /// WattsFlag false and input 127.5 give 127.5 * 100 / 255 = 50.
        /// </summary>
        public float CalcDevicePower(float pfDevicePower)
        {
            float fLogicalPower;

            // WattsFlag picks the unit of the result. Inside each branch, the comparison of
            // MaxBits with MinBits picks the normal or the inverted scale.
            if (WattsFlag)
            {
                if (MaxBits > MinBits)
                {
                    // A value outside the bit range is replaced by MinBits, so it maps to zero
                    // power rather than to the nearest end. For example, 300 with range 0..255
                    // returns 0, not the maximum.
                    if ((pfDevicePower > MaxBits) || (pfDevicePower < MinBits))
                    {
                        pfDevicePower = MinBits;
                    }
                    // The result is the fraction of the bit range times MaxWatts. MinWatts plays
                    // no part, so MinBits always maps to 0 W. Example: range 0..255, MaxWatts 20
                    // and input 51 give 0.2 * 20 = 4 W.
                    float fRatio = (pfDevicePower - MinBits) / (MaxBits - MinBits);
                    fLogicalPower = fRatio * MaxWatts;
                }
                else
                {
                    // Inverted or equal scale: a valid value lies between MaxBits and MinBits, and
                    // anything outside that span is replaced by MinBits, as above.
                    if ((pfDevicePower < MaxBits) || (pfDevicePower > MinBits))
                    {
                        pfDevicePower = MinBits;
                    }
                    // The distance is measured downward from MinBits. Example: MinBits 255,
                    // MaxBits 0, MaxWatts 20 and input 51 give (255 - 51) / 255 = 0.8, so 16 W.
                    double dRatio = (MinBits - pfDevicePower) / (MinBits - MaxBits);
                    fLogicalPower = (float)(dRatio * MaxWatts);
                }
            }
            else
            {
                // The percent branch mirrors the watts branch, with 100 in place of MaxWatts.
                if (MaxBits > MinBits)
                {
                    if ((pfDevicePower > MaxBits) || (pfDevicePower < MinBits))
                    {
                        pfDevicePower = MinBits;
                    }
                    // Example: MinBits 100, MaxBits 200 and input 150 give 50 * 100 / 100 = 50
                    // percent. The numerator is a float, so this is not integer division.
                    fLogicalPower = ((pfDevicePower - MinBits) * 100) / (MaxBits - MinBits);
                }
                else
                {
                    if ((pfDevicePower < MaxBits) || (pfDevicePower > MinBits))
                    {
                        pfDevicePower = MinBits;
                    }
                    // Example: MinBits 255, MaxBits 0 and input 51 give 204 * 100 / 255 = 80
                    // percent.
                    fLogicalPower = ((MinBits - pfDevicePower) * 100) / (MinBits - MaxBits);
                }
            }

            // Only the percentage is capped here. In watts mode the range check above already
            // keeps the ratio between 0 and 1.
            if (!WattsFlag)
                fLogicalPower = Math.Min(fLogicalPower, 100.0f);

            // The floor guarantees the caller never sees a negative power.
            return Math.Max(fLogicalPower, 0.0f);
        }

        /// <summary>
        /// Reverse mapping: takes a percentage (WattsFlag false) or watts (WattsFlag true) and
        /// returns the matching bit value, interpolated from MinBits toward MaxBits. The input is
        /// not range-checked; only the result is limited to 0..255. Example: MinBits 0, MaxBits 255
        /// and 50 percent give 0.5 * 255 = 127.5, which CalcDevicePower maps back to 50.
        /// </summary>
        public float CalcLogicalPower(float pfDevicePower)
        {
            float fDevicePower;
            float fWattsRatio;

            if (WattsFlag)
            {
                // Watts become a fraction of MaxWatts: 4 W with MaxWatts 20 gives 0.2.
                fWattsRatio = pfDevicePower / MaxWatts;
                if (MaxBits > MinBits)
                {
                    // Example: MinBits 0, MaxBits 255 and ratio 0.2 give 51.
                    fDevicePower = fWattsRatio * (MaxBits - MinBits) + MinBits;
                }
                else
                {
                    // The inverted scale moves down from MinBits: MinBits 255, MaxBits 0 and ratio
                    // 0.2 give 255 - 51 = 204.
                    fDevicePower = MinBits - fWattsRatio * (MinBits - MaxBits);
                }
            }
            else
            {
                if (MaxBits > MinBits)
                {
                    // The percentage is scaled by .01 to a fraction. For example, 150 percent over
                    // 0..255 gives 382.5 before the clamp below cuts it to 255.
                    fDevicePower = (float)((pfDevicePower * .01) * (MaxBits - MinBits) + MinBits);
                }
                else
                {
                    fDevicePower = (float)(MinBits - (pfDevicePower * .01) * (MinBits - MaxBits));
                }
            }

            // The clamp is a fixed 0..255, independent of MinBits and MaxBits. A result beyond the
            // byte range is never returned, even when the configured bit range is wider.
            fDevicePower = Math.Min(fDevicePower, 255);
            return Math.Max(fDevicePower, 0);
        }
	
	    #endregion
	
        #region Equals Methods

        /// <summary>
        /// Determines whether the given object is equal to the current object. Objects are considered
        /// equal if all their member fields are equal.
        /// </summary>
        /// <param name="obj">Object to compare to the current object.</param>
        /// <returns>True if the given object is equal to the current object, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // An exact type match is required, so a subclass instance never equals a plain
            // LaserConfigData, in either direction.
            if(obj == null || GetType()!=obj.GetType())
                return false;
            
            LaserConfigData cast = (LaserConfigData)obj;

            // Fields are checked one at a time and the first difference returns false. The order
            // of the checks has no effect on the result, only on how soon a mismatch is found.
            if(this.BaudRate!=cast.BaudRate)
                return false;
            if(this.Delimiter.CompareTo(cast.Delimiter) != 0)
                return false;
            if(this.LaserFPKHigh!=cast.LaserFPKHigh)
                return false;
            if(this.FpsPosition!=cast.FpsPosition)
                return false;
            if(this.FpsWidth!=cast.FpsWidth)
                return false;
            if(this.InitBits!=cast.InitBits)
                return false;
            if(this.InitLaser!=cast.InitLaser)
                return false;
            if(this.InitType!=cast.InitType)
                return false;
            if(this.InterlockTxtFile.CompareTo(cast.InterlockTxtFile) != 0)
                return false;
            if(this.LaserEnableHigh!=cast.LaserEnableHigh)
                return false;
            if(this.LaserOnHigh!=cast.LaserOnHigh)
                return false;
            if(this.LaserOn2High!=cast.LaserOn2High)
                return false;
            if(this.LaserOn2Cfg!=cast.LaserOn2Cfg)
                return false;
            if(this.LaserPowerMode!=cast.LaserPowerMode)
                return false;
            if(this.LaserMOD1High!=cast.LaserMOD1High)
                return false;
            if(this.LaserMOD2High!=cast.LaserMOD2High)
                return false;
            if(this.LaserName.CompareTo(cast.LaserName)!=0)
                return false;
            if(this.LaserPowerDelay!=cast.LaserPowerDelay)
                return false;
            if(this.LaserType!=cast.LaserType)
                return false;
            if(this.LaserPowerMap!=cast.LaserPowerMap)
                return false;
            if(this.LineEnd.CompareTo(cast.LineEnd) != 0)
                return false;
            if(this.MaxBits!=cast.MaxBits)
                return false;
            if(this.MaxDutyCycle!=cast.MaxDutyCycle)
                return false;
            if(this.MaxFrequency!=cast.MaxFrequency)
                return false;
            if(this.MaxPulseWidth!=cast.MaxPulseWidth)
                return false;
            if(this.MaxVolts!=cast.MaxVolts)
                return false;
            if(this.MaxWatts!=cast.MaxWatts)
                return false;
            if(this.MinBits!=cast.MinBits)
                return false;
            if(this.MinDutyCycle!=cast.MinDutyCycle)
                return false;
            if(this.MinFrequency!=cast.MinFrequency)
                return false;
            if(this.MinPulseWidth!=cast.MinPulseWidth)
                return false;
            if(this.MinVolts!=cast.MinVolts)
                return false;
            if(this.MinWatts!=cast.MinWatts)
                return false;
            // ServerName takes part in equality and in the hash, although neither the parse
            // constructor nor ToBytes carries it.
            if(this.ServerName.CompareTo(cast.ServerName)!=0)
                return false;
            if(this.ExtPwrCtrl!=cast.ExtPwrCtrl)
                return false;
            if(this.UseExtPwrCtrl!=cast.UseExtPwrCtrl)
                return false;
            if(this.FixedFreq!=cast.FixedFreq)
                return false;
            if(this.FixedPW!=cast.FixedPW)
                return false;
            if(this.FixedWatts!=cast.FixedWatts)
                return false;
            if(this.TickleWidth!=cast.TickleWidth)
                return false;
            if(this.TickleFrequency!=cast.TickleFrequency)
                return false;
            if(this.TickleWidth2!=cast.TickleWidth2)
                return false;
            if(this.TickleFrequency2!=cast.TickleFrequency2)
                return false;
            if(this.VisiblePointer!=cast.VisiblePointer)
                return false;
            if(this.WattsFlag!=cast.WattsFlag)
                return false;
            if(this.LaserTiming!=cast.LaserTiming)
                return false;
            if(this.LaserModDelay!=cast.LaserModDelay)
                return false;

            // The list loops take their length from this instance and index the other instance at
            // the same position, so both are expected to hold lists of the same length. Each pair
            // of init strings is compared with ArrayEx.CompareTo.
            for(int loop = 0; loop < this.InitStrings.Count; ++loop)
            {
                byte[] initString = (byte[]) this.InitStrings[loop];
                byte[] castString = (byte[]) cast.InitStrings[loop];
                
                if(!ArrayEx.CompareTo(initString, castString))
                        return false;
            }

            for (int loop = 0; loop < this.DeinitStrings.Count; ++loop)
            {
                byte[] deinitString = (byte[])this.DeinitStrings[loop];
                byte[] castString = (byte[])cast.DeinitStrings[loop];

                if (!ArrayEx.CompareTo(deinitString, castString))
                    return false;
            }
            
            // Entries are unboxed to int before comparing, because != on two boxed objects would
            // compare references rather than values.
            for(int loop = 0; loop < this.CorrTable.Count; ++loop)
            {
                if((int) this.CorrTable[loop] != (int) cast.CorrTable[loop])
                    return false;
            }

            // This line is reached only when every scalar and text field checked above and all
            // three lists match.
            return true;
        }

        /// <summary>
        /// This method calculates and returns the hash code for the current object. For classes which
        /// implement IEquatable it is necessary to override this method to provide a proper implementation.
        /// </summary>
        /// <returns>The hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // The fields are combined with a multiply-by-37-and-add chain seeded with 17, in the
            // same order Equals checks them. Overflow wraps silently in the default unchecked
            // context. Any field hashed here must also be compared in Equals, or equal objects
            // could get different hashes.
            int hash = 17;

            hash = 37 * hash + BaudRate.GetHashCode();
            hash = 37 * hash + Delimiter.GetHashCode();
            hash = 37 * hash + LaserFPKHigh.GetHashCode();
            hash = 37 * hash + FpsPosition.GetHashCode();
            hash = 37 * hash + FpsWidth.GetHashCode();
            hash = 37 * hash + InitBits.GetHashCode();
            hash = 37 * hash + InitLaser.GetHashCode();
            hash = 37 * hash + InitType.GetHashCode();
            hash = 37 * hash + InterlockTxtFile.GetHashCode();
            hash = 37 * hash + LaserEnableHigh.GetHashCode();
            hash = 37 * hash + LaserOnHigh.GetHashCode();
            hash = 37 * hash + LaserOn2High.GetHashCode();
            hash = 37 * hash + LaserOn2Cfg.GetHashCode();
            hash = 37 * hash + LaserPowerMode.GetHashCode();
            hash = 37 * hash + LaserMOD1High.GetHashCode();
            hash = 37 * hash + LaserMOD2High.GetHashCode();
            hash = 37 * hash + LaserName.GetHashCode();
            hash = 37 * hash + LaserPowerDelay.GetHashCode();
            hash = 37 * hash + LaserType.GetHashCode();
            hash = 37 * hash + LaserPowerMap.GetHashCode();
            hash = 37 * hash + LineEnd.GetHashCode();
            hash = 37 * hash + MaxBits.GetHashCode();
            hash = 37 * hash + MaxDutyCycle.GetHashCode();
            hash = 37 * hash + MaxFrequency.GetHashCode();
            hash = 37 * hash + MaxPulseWidth.GetHashCode();
            hash = 37 * hash + MaxVolts.GetHashCode();
            hash = 37 * hash + MaxWatts.GetHashCode();
            hash = 37 * hash + MinBits.GetHashCode();
            hash = 37 * hash + MinDutyCycle.GetHashCode();
            hash = 37 * hash + MinFrequency.GetHashCode();
            hash = 37 * hash + MinPulseWidth.GetHashCode();
            hash = 37 * hash + MinVolts.GetHashCode();
            hash = 37 * hash + MinWatts.GetHashCode();
            hash = 37 * hash + ServerName.GetHashCode();
            hash = 37 * hash + ExtPwrCtrl.GetHashCode();
            hash = 37 * hash + UseExtPwrCtrl.GetHashCode();
            hash = 37 * hash + FixedFreq.GetHashCode();
            hash = 37 * hash + FixedPW.GetHashCode();
            hash = 37 * hash + FixedWatts.GetHashCode();
            hash = 37 * hash + TickleWidth.GetHashCode();
            hash = 37 * hash + TickleFrequency.GetHashCode();
            hash = 37 * hash + TickleWidth2.GetHashCode();
            hash = 37 * hash + TickleFrequency2.GetHashCode();
            hash = 37 * hash + VisiblePointer.GetHashCode();
            hash = 37 * hash + WattsFlag.GetHashCode();
            hash = 37 * hash + LaserTiming.GetHashCode();
            hash = 37 * hash + LaserModDelay.GetHashCode();

            // Byte arrays are folded in byte by byte, so arrays with the same content hash alike
            // even when they are different objects. String boundaries are not marked, so moving a
            // byte from the end of one string to the start of the next gives the same hash.
            foreach (byte[] str in InitStrings)
            {
                foreach (byte b in str)
                    hash = 37 * hash + b;
            }

            foreach (byte[] str in DeinitStrings)
            {
                foreach (byte b in str)
                    hash = 37 * hash + b;
            }

            // The cast requires each entry to be a boxed int. Any other entry type throws
            // InvalidCastException.
            for (int i = 0; i < CorrTable.Count; ++i)
            {
                hash = 37 * hash + ((int)CorrTable[i]).GetHashCode();
            }

            return hash;
        }

        #endregion
        
        #region Laser Filename Style

        /// <summary>
        /// Returns next filename for the laser configuration files, id est: laser00.cfg, laser01.cfg, laser02.cfg etc.
        /// </summary>
        /// <param name="pstrPath">Path for the fiels</param>
        /// <returns>Next filename</returns>
        public static string NextLaserFile(string pstrPath)
        {
            string strIndex;
            int nIndex;
            // Files are matched only by the laser*.cfg pattern. A missing directory makes GetFiles
            // throw, because this call is outside the try below.
            string[] straLaserConfigFiles = Directory.GetFiles(pstrPath, "laser*.cfg");
            
            // With no matching files the first name is laser00.cfg. A folder holding only
            // unnumbered matches gives laser01.cfg instead, because the counter below starts at 0
            // and is then incremented.
            if (straLaserConfigFiles.Length == 0)
            {
                return "laser00.cfg";
            }

            nIndex = 0;
            // Each path is reduced to its name without extension before the prefix is stripped, so
            // the folder part of the path never affects the number.
            foreach (string pstrFileName in straLaserConfigFiles)
            {
                try
                {
                    strIndex = Path.GetFileNameWithoutExtension(pstrFileName);
                    // The text after the laser prefix must parse as an integer. Names such as
                    // laserA.cfg or laser.cfg make Convert throw, and the catch skips them.
                    int nCurrent = Convert.ToInt32(strIndex.Substring("laser".Length));
                    // Only the largest number counts, so gaps are not reused: laser00.cfg and
                    // laser05.cfg give laser06.cfg.
                    nIndex = Math.Max(nCurrent, nIndex);
                }
                catch (Exception)
                {
                    //Do nothing
                }
            }
            
            nIndex += 1;

            // Numbers below 10 are padded to two digits; from 10 upward the number is written as
            // is, so laser99.cfg is followed by laser100.cfg. The result is a bare file name
            // without pstrPath.
            string strNextFileFormat = nIndex < 10 ? "laser0{0}.cfg" : "laser{0}.cfg";
            return string.Format(strNextFileFormat, nIndex);
        }

        #endregion

        #region ToBytes members
        /// <summary>
        /// Writes the fields in the same order and slot sizes the parse constructor reads, so its
        /// output can be fed back to that constructor. Fixed-width values come from BitConverter in
        /// the machine's byte order. Each text or command string goes into a zero-padded slot of
        /// fixed width.
        /// </summary>
        public virtual byte[] ToBytes()
        {
            int nLoop;
            byte[] baTempArray;

            byte[] baFixedFreq = BitConverter.GetBytes(this.FixedFreq);
            byte[] baFixedPW = BitConverter.GetBytes(this.FixedPW);
            byte[] baFixedWatts = BitConverter.GetBytes(this.FixedWatts);
            byte[] baWattsFlag = BitConverter.GetBytes(this.WattsFlag);
            byte[] baExtPwrCtrl = BitConverter.GetBytes(this.ExtPwrCtrl);
            byte[] baUseExtPwrCtrl = BitConverter.GetBytes(this.UseExtPwrCtrl);
            byte[] baVisiblePointer = BitConverter.GetBytes(this.VisiblePointer);
            byte[] baLaserEnableHigh = BitConverter.GetBytes(this.LaserEnableHigh);
            byte[] baLaserOnHigh = BitConverter.GetBytes(this.LaserOnHigh);
            byte[] baLaserOn2High = BitConverter.GetBytes(this.LaserOn2High);
            byte[] baLaserOn2Cfg = BitConverter.GetBytes(this.LaserOn2Cfg);
            byte[] baLaserPowerMode = BitConverter.GetBytes(this.LaserPowerMode);
            byte[] baLaserMOD1High = BitConverter.GetBytes(this.LaserMOD1High);
            byte[] baLaserMOD2High = BitConverter.GetBytes(this.LaserMOD2High);
            byte[] baLaserFPKHigh = BitConverter.GetBytes(this.LaserFPKHigh);
            byte[] baInitLaser = BitConverter.GetBytes(this.InitLaser);
            byte[] baMinPulseWidth = BitConverter.GetBytes(this.MinPulseWidth);
            byte[] baMaxPulseWidth = BitConverter.GetBytes(this.MaxPulseWidth);
            byte[] baMinBits = BitConverter.GetBytes(this.MinBits);
            byte[] baMaxBits = BitConverter.GetBytes(this.MaxBits);
            byte[] baInitBits = BitConverter.GetBytes(this.InitBits);            
            byte[] baFpsPosition = BitConverter.GetBytes(this.FpsPosition);
            byte[] baFpsWidth = BitConverter.GetBytes(this.FpsWidth);
            byte[] baLaserPowerDelay = BitConverter.GetBytes(this.LaserPowerDelay);
            byte[] baTickleWidth = BitConverter.GetBytes(this.TickleWidth);
            byte[] baTickleFrequency = BitConverter.GetBytes(this.TickleFrequency);
            byte[] baTickleWidth2 = BitConverter.GetBytes(this.TickleWidth2);
            byte[] baTickleFrequency2 = BitConverter.GetBytes(this.TickleFrequency2);
            byte[] baMinDutyCycle = BitConverter.GetBytes(this.MinDutyCycle);
            byte[] baMaxDutyCycle = BitConverter.GetBytes(this.MaxDutyCycle);
            byte[] baLaserType = BitConverter.GetBytes(this.LaserType);
            byte[] baLaserPowerMap = BitConverter.GetBytes(this.LaserPowerMap);
            byte[] baInitType = BitConverter.GetBytes(this.InitType);
            byte[] baBaudRate = BitConverter.GetBytes(this.BaudRate);
            byte[] baMinFrequency = BitConverter.GetBytes(this.MinFrequency);
            byte[] baMaxFrequency = BitConverter.GetBytes(this.MaxFrequency);
            byte[] baMinWatts = BitConverter.GetBytes(this.MinWatts);
            byte[] baMaxWatts = BitConverter.GetBytes(this.MaxWatts);
            byte[] baMinVolts = BitConverter.GetBytes(this.MinVolts);
            byte[] baMaxVolts = BitConverter.GetBytes(this.MaxVolts);
            byte[] baEnableDelay = BitConverter.GetBytes(this.EnableDelay);
            byte[] baEnableTimeout = BitConverter.GetBytes(this.EnableTimeout);
            byte[] baLaserTiming = BitConverter.GetBytes(this.LaserTiming);
            byte[] baLaserModDelay = BitConverter.GetBytes(this.LaserModDelay);
            

            // The buffer length is the sum of every value's width plus the fixed table and slot
            // sizes. A new array is zero-filled, so the unused bytes at the end of each text slot
            // stay 0 without being written.
            byte[] baStreamData =  new byte[   baFixedFreq.Length + baFixedPW.Length
                                         + baFixedWatts.Length + baWattsFlag.Length
                                         + baExtPwrCtrl.Length + baUseExtPwrCtrl.Length
                                         + baVisiblePointer.Length + baLaserEnableHigh.Length
                                         + baLaserOnHigh.Length + baLaserOn2High.Length
                                         + baLaserOn2Cfg.Length + baLaserPowerMode.Length
                                         + baLaserMOD1High.Length + baLaserMOD2High.Length
                                         + baLaserFPKHigh.Length + baInitLaser.Length
                                         + baMinPulseWidth.Length + baMaxPulseWidth.Length
                                         + baMinBits.Length + baMaxBits.Length
                                         + baInitBits.Length + baFpsPosition.Length
                                         + baFpsWidth.Length + baLaserPowerDelay.Length
                                         + baTickleWidth.Length + baTickleFrequency.Length
                                         + baTickleWidth2.Length + baTickleFrequency2.Length
                                         + baMinDutyCycle.Length + baMaxDutyCycle.Length
                                         + baLaserType.Length + baLaserPowerMap.Length
                                         + (LaserConfigData.MAXCORRTABLE * 4) + baInitType.Length
                                         + baBaudRate.Length + baMinFrequency.Length
                                         + baMaxFrequency.Length + baMinWatts.Length
                                         + baMaxWatts.Length + baMinVolts.Length
                                         + baMaxVolts.Length + baEnableDelay.Length
                                         + baEnableTimeout.Length + baLaserTiming.Length
                                         + baLaserModDelay.Length + LaserConfigData.MAXNAMESIZE
                                         + LaserConfigData.MAXNAMESIZE + LaserConfigData.MAXNAMESIZE
                                         + LaserConfigData.MAXNAMESIZE + (LaserConfigData.MAXINITSTRING * LaserConfigData.MAXINITSTRINGS)
                                         + (LaserConfigData.MAXINITSTRING * LaserConfigData.MAXDEINITSTRINGS)];

            int nIndex = 0;

            // Each copy advances nIndex by the bytes just written, keeping the writes contiguous
            // and in the order the parse constructor reads them.
            Array.Copy(baFixedFreq,     0, baStreamData, nIndex, baFixedFreq.Length);       nIndex += baFixedFreq.Length;
            Array.Copy(baFixedPW,       0, baStreamData, nIndex, baFixedPW.Length);         nIndex += baFixedPW.Length;
            Array.Copy(baFixedWatts,    0, baStreamData, nIndex, baFixedWatts.Length);      nIndex += baFixedWatts.Length;
            Array.Copy(baWattsFlag,     0, baStreamData, nIndex, baWattsFlag.Length);       nIndex += baWattsFlag.Length;
            Array.Copy(baExtPwrCtrl,    0, baStreamData, nIndex, baExtPwrCtrl.Length);      nIndex += baExtPwrCtrl.Length;
            Array.Copy(baUseExtPwrCtrl, 0, baStreamData, nIndex, baUseExtPwrCtrl.Length);   nIndex += baUseExtPwrCtrl.Length;
            Array.Copy(baVisiblePointer,0, baStreamData, nIndex, baVisiblePointer.Length);  nIndex += baVisiblePointer.Length;
            Array.Copy(baLaserEnableHigh,0,baStreamData, nIndex, baLaserEnableHigh.Length); nIndex += baLaserEnableHigh.Length;
            Array.Copy(baLaserOnHigh,   0, baStreamData, nIndex, baLaserOnHigh.Length);     nIndex += baLaserOnHigh.Length;
            Array.Copy(baLaserOn2High,  0, baStreamData, nIndex, baLaserOn2High.Length);    nIndex += baLaserOn2High.Length;
            // LaserOn2Cfg takes as many bytes as BitConverter.GetBytes returns for its type. The
            // parse constructor advances four bytes at this position.
            Array.Copy(baLaserOn2Cfg,   0, baStreamData, nIndex, baLaserOn2Cfg.Length);     nIndex += baLaserOn2Cfg.Length;
            Array.Copy(baLaserPowerMode,0, baStreamData, nIndex, baLaserPowerMode.Length);  nIndex += baLaserPowerMode.Length;
            Array.Copy(baLaserMOD1High, 0, baStreamData, nIndex, baLaserMOD1High.Length);   nIndex += baLaserMOD1High.Length;
            Array.Copy(baLaserMOD2High, 0, baStreamData, nIndex, baLaserMOD2High.Length);   nIndex += baLaserMOD2High.Length;
            Array.Copy(baLaserFPKHigh,  0, baStreamData, nIndex, baLaserFPKHigh.Length);    nIndex += baLaserFPKHigh.Length;
            Array.Copy(baInitLaser,     0, baStreamData, nIndex, baInitLaser.Length);       nIndex += baInitLaser.Length;
            Array.Copy(baMinPulseWidth, 0, baStreamData, nIndex, baMinPulseWidth.Length);   nIndex += baMinPulseWidth.Length;
            Array.Copy(baMaxPulseWidth, 0, baStreamData, nIndex, baMaxPulseWidth.Length);   nIndex += baMaxPulseWidth.Length;
            Array.Copy(baMinBits,       0, baStreamData, nIndex, baMinBits.Length);         nIndex += baMinBits.Length;
            Array.Copy(baMaxBits,       0, baStreamData, nIndex, baMaxBits.Length);         nIndex += baMaxBits.Length;
            Array.Copy(baInitBits,      0, baStreamData, nIndex, baInitBits.Length);        nIndex += baInitBits.Length;
            Array.Copy(baFpsPosition,   0, baStreamData, nIndex, baFpsPosition.Length);     nIndex += baFpsPosition.Length;
            Array.Copy(baFpsWidth,      0, baStreamData, nIndex, baFpsWidth.Length);        nIndex += baFpsWidth.Length;
            Array.Copy(baLaserPowerDelay,0,baStreamData, nIndex, baLaserPowerDelay.Length); nIndex += baLaserPowerDelay.Length;
            Array.Copy(baTickleWidth,   0, baStreamData, nIndex, baTickleWidth.Length);     nIndex += baTickleWidth.Length;
            Array.Copy(baTickleFrequency,0,baStreamData, nIndex, baTickleFrequency.Length); nIndex += baTickleFrequency.Length;
            Array.Copy(baTickleWidth2,  0, baStreamData, nIndex, baTickleWidth2.Length);    nIndex += baTickleWidth2.Length;
            Array.Copy(baTickleFrequency2,0,baStreamData,nIndex, baTickleFrequency2.Length);nIndex += baTickleFrequency2.Length;
            Array.Copy(baMinDutyCycle,  0, baStreamData, nIndex, baMinDutyCycle.Length);    nIndex += baMinDutyCycle.Length;
            Array.Copy(baMaxDutyCycle,  0, baStreamData, nIndex, baMaxDutyCycle.Length);    nIndex += baMaxDutyCycle.Length;
            Array.Copy(baLaserType,     0, baStreamData, nIndex, baLaserType.Length);       nIndex += baLaserType.Length;
            Array.Copy(baLaserPowerMap, 0, baStreamData, nIndex, baLaserPowerMap.Length);   nIndex += baLaserPowerMap.Length;

            // Each entry is unboxed to int, so CorrTable must hold at least MAXCORRTABLE boxed
            // ints. The 1024 bytes follow the power map directly.
            for(nLoop = 0; nLoop < LaserConfigData.MAXCORRTABLE; ++nLoop)
            {
                baTempArray = BitConverter.GetBytes((int)this.CorrTable[nLoop]);
                Array.Copy(baTempArray, 0, baStreamData, nIndex, baTempArray.Length);   nIndex += baTempArray.Length;
            }
            
            Array.Copy(baInitType,      0, baStreamData, nIndex, baInitType.Length);    nIndex += baInitType.Length;
            Array.Copy(baBaudRate,      0, baStreamData, nIndex, baBaudRate.Length);    nIndex += baBaudRate.Length;
            Array.Copy(baMinFrequency,  0, baStreamData, nIndex, baMinFrequency.Length);nIndex += baMinFrequency.Length;
            Array.Copy(baMaxFrequency,  0, baStreamData, nIndex, baMaxFrequency.Length);nIndex += baMaxFrequency.Length;
            Array.Copy(baMinWatts,      0, baStreamData, nIndex, baMinWatts.Length);    nIndex += baMinWatts.Length;
            Array.Copy(baMaxWatts,      0, baStreamData, nIndex, baMaxWatts.Length);    nIndex += baMaxWatts.Length;
            Array.Copy(baMinVolts,      0, baStreamData, nIndex, baMinVolts.Length);    nIndex += baMinVolts.Length;
            Array.Copy(baMaxVolts,      0, baStreamData, nIndex, baMaxVolts.Length);    nIndex += baMaxVolts.Length;
            Array.Copy(baEnableDelay,   0, baStreamData, nIndex, baEnableDelay.Length); nIndex += baEnableDelay.Length;
            Array.Copy(baEnableTimeout, 0, baStreamData, nIndex, baEnableTimeout.Length);nIndex += baEnableTimeout.Length;
            Array.Copy(baLaserTiming,   0, baStreamData, nIndex, baLaserTiming.Length); nIndex += baLaserTiming.Length;
            Array.Copy(baLaserModDelay, 0, baStreamData, nIndex, baLaserModDelay.Length);nIndex += baLaserModDelay.Length;
            // Text fields copy only their own bytes but advance by the full MAXNAMESIZE slot,
            // leaving the zero padding in place. Each stored array must be no longer than 256
            // bytes to stay inside its slot.
            Array.Copy(m_byteLaserName, 0, baStreamData, nIndex, m_byteLaserName.Length);nIndex += LaserConfigData.MAXNAMESIZE;
            Array.Copy(m_byteLineEnd,   0, baStreamData, nIndex, m_byteLineEnd.Length);  nIndex += LaserConfigData.MAXNAMESIZE;
            Array.Copy(m_byteDelimiter, 0, baStreamData, nIndex, m_byteDelimiter.Length);nIndex += LaserConfigData.MAXNAMESIZE;
            Array.Copy(m_byteInterlockTxtFile, 0, baStreamData, nIndex, m_byteInterlockTxtFile.Length); nIndex += LaserConfigData.MAXNAMESIZE;

            // Init strings use the same scheme with MAXINITSTRING-byte slots. Every one of the
            // first 20 entries must be a byte array, since each is cast and its length read.
            for (nLoop = 0; nLoop < LaserConfigData.MAXINITSTRINGS; ++nLoop)
            {
                Array.Copy((byte[])this.InitStrings[nLoop], 0, baStreamData, nIndex, ((byte[])this.InitStrings[nLoop]).Length);
                nIndex += LaserConfigData.MAXINITSTRING;
            }

            // The deinit slots follow the init slots directly and close the stream, so nIndex ends
            // at the buffer length.
            for (nLoop = 0; nLoop < LaserConfigData.MAXDEINITSTRINGS; ++nLoop)
            {
                Array.Copy((byte[])this.DeinitStrings[nLoop], 0, baStreamData, nIndex, ((byte[])this.DeinitStrings[nLoop]).Length);
                nIndex += LaserConfigData.MAXINITSTRING;
            }            
            
            return baStreamData;
        }
        #endregion

       #region IBaseXmlWriter Members
		
        /// <summary>
        /// Delegates to XmlHelper with indent level 0 and false as the last argument. ToXML(uint)
        /// makes the same call with a chosen indent.
        /// </summary>
        public virtual string ToXML()
        {
            return XmlHelper.ToXML(this, 0, false);
        }
		
        /// <summary>
        /// Writes one child element per setting in a fixed order, each on its own line one tab
        /// deeper than puiTabIndent. Paired limits for pulse, bits, duty, frequency, watts and
        /// volts each become one element with min and max attributes. Several element names differ
        /// from the property names, for example WattsUnits for WattsFlag and VisPtr for
        /// VisiblePointer.
        /// </summary>
        public virtual void ToXML(System.Xml.XmlTextWriter poWrite, uint puiTabIndent)
        {
            string strIndent = XmlHelper.Indent(puiTabIndent);

            // The line break, indent and extra tab are written as explicit whitespace before every
            // element. This produces the layout without depending on the writer's own formatting.
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("FixedFreq", this.FixedFreq.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("FixedPW", this.FixedPW.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("FixedWatts", this.FixedWatts.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("WattsUnits", this.WattsFlag.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("ExtPwrCtrl", this.ExtPwrCtrl.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("UseExtPwrCtrl", this.UseExtPwrCtrl.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("VisPtr", this.VisiblePointer.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LENAHigh", this.LaserEnableHigh.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LONHigh", this.LaserOnHigh.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LON2High", this.LaserOn2High.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LON2Cfg", this.LaserOn2Cfg.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            // LaserPowerMode is written as a label rather than True or False: true gives 7bit and
            // false gives 8bit.
            if(this.LaserPowerMode)
                poWrite.WriteElementString("LsrPwrMode", "7bit");
            else
                poWrite.WriteElementString("LsrPwrMode", "8bit");

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LMOD1High", this.LaserMOD1High.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LMOD2High", this.LaserMOD2High.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LFPKHigh", this.LaserFPKHigh.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("InitLaser", this.InitLaser.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            // WriteStartElement and WriteEndElement bracket the two attributes, producing a single
            // empty Pulse element.
            poWrite.WriteStartElement("Pulse");
                poWrite.WriteAttributeString("min", this.MinPulseWidth.ToString());
                poWrite.WriteAttributeString("max", this.MaxPulseWidth.ToString());
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteStartElement("Bits");
                poWrite.WriteAttributeString("min", this.MinBits.ToString());
                poWrite.WriteAttributeString("max", this.MaxBits.ToString());
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("InitBits", this.InitBits.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("FpsPos", this.FpsPosition.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("FpsWidth", this.FpsWidth.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LsrPwrDly", this.LaserPowerDelay.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("TickleWidth1", this.TickleWidth.ToString());
            
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            // Floats are formatted with the fixed en-US culture, so 2.5 is always written as 2.5
            // and never as 2,5 on a machine set to another locale.
            poWrite.WriteElementString("TickleFreq1", this.TickleFrequency.ToString(usCulture));
            
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("TickleWidth2", this.TickleWidth2.ToString());
            
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("TickleFreq2", this.TickleFrequency2.ToString(usCulture));

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteStartElement("Duty");
                poWrite.WriteAttributeString("min", this.MinDutyCycle.ToString());
                poWrite.WriteAttributeString("max", this.MaxDutyCycle.ToString());
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LsrType", this.LaserType.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LsrPowerMap", this.LaserPowerMap.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("InitType", this.InitType.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("BaudRate", this.BaudRate.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteStartElement("Freq");
                poWrite.WriteAttributeString("min", this.MinFrequency.ToString(usCulture));
                poWrite.WriteAttributeString("max", this.MaxFrequency.ToString(usCulture));
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteStartElement("Watts");
                poWrite.WriteAttributeString("min", this.MinWatts.ToString(usCulture));
                poWrite.WriteAttributeString("max", this.MaxWatts.ToString(usCulture));
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteStartElement("Volts");
                poWrite.WriteAttributeString("min", this.MinVolts.ToString(usCulture));
                poWrite.WriteAttributeString("max", this.MaxVolts.ToString(usCulture));
            poWrite.WriteEndElement();
                    
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LsrEnaDly", this.EnableDelay.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LsrEnaTmo", this.EnableTimeout.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LsrTiming", this.LaserTiming.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("LsrModDly", this.LaserModDelay.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            // Text fields are written as stored. WriteElementString escapes any XML special
            // characters in them.
            poWrite.WriteElementString("LsrName", this.LaserName);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("InitStrEOL", this.LineEnd);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("InitStrDelim", this.Delimiter);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteElementString("Interlock", this.InterlockTxtFile);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            // Each list is written only when it has entries, wrapped in a parent element with one
            // child per entry.
            if(this.InitStrings.Count > 0)
            {
                poWrite.WriteStartElement(null, "InitStrings", null);
                    
                    poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
                    
                    foreach(byte[] str in this.InitStrings)
                    {
                        poWrite.WriteWhitespace("\t");
                        // Each byte array is decoded as ASCII and cut to the length
                        // ArrayEx.ValueLength reports for it. Bytes above 127 decode as question
                        // marks under Encoding.ASCII.
                        poWrite.WriteElementString("InitString", System.Text.Encoding.ASCII.GetString(str).Substring(0, ArrayEx.ValueLength(str, 0, str.Length, Encoding.ASCII)));
                        poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
                    }

                poWrite.WriteEndElement();

                poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            }

            if (this.DeinitStrings.Count > 0)
            {
                poWrite.WriteStartElement(null, "DeinitStrings", null);

                    poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

                    foreach (byte[] str in this.DeinitStrings)
                    {
                        poWrite.WriteWhitespace("\t");
                        // Deinit strings are decoded and cut in the same way as init strings,
                        // under DeinitString elements.
                        poWrite.WriteElementString("DeinitString", System.Text.Encoding.ASCII.GetString(str).Substring(0, ArrayEx.ValueLength(str, 0, str.Length, Encoding.ASCII)));
                        poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
                    }

                poWrite.WriteEndElement();

                poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            }

            // Table entries are written one Entry element each, in list order.
            if(this.CorrTable.Count > 0)
            {
                poWrite.WriteStartElement(null, "CorrTable", null);
                
                poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
                // The int loop variable unboxes each entry; an entry of any other type throws.
                foreach(int i in this.CorrTable)
                {
                    poWrite.WriteWhitespace("\t");
                    poWrite.WriteElementString("Entry", i.ToString());
                    poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
                }

                poWrite.WriteEndElement();
                // Only this last whitespace drops the extra tab, putting what follows back at
                // puiTabIndent. When CorrTable is empty, the whitespace written before this block
                // keeps its extra tab.
                poWrite.WriteWhitespace("\r\n" + strIndent);
            }
        }
        
        public virtual string ToXML(uint puiTabIndent)
        {
            return XmlHelper.ToXML(this, puiTabIndent, false);
        }
        
        public virtual void ToXMLFooter(System.Xml.XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLFooter(poWrite);
        }
        
        public virtual string ToXMLFooter()
        {
            return XmlHelper.ToXMLFooter(this);
        }
        
        public virtual string ToXMLHeader()
        {
            return XmlHelper.ToXMLHeader(this);
        }
		
        /// <summary>
        /// The writer overload of the header passes this object's Type and Version to XmlHelper.
        /// The other header, footer and string overloads pass straight through to XmlHelper as
        /// well.
        /// </summary>
        public virtual void ToXMLHeader(System.Xml.XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLHeader(poWrite, this.Type, this.Version);
        }
		
	    #endregion
        
    }

    #endregion
}
