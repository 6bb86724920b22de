/*
 * Models one laser-controller command as an LECOpcodes value plus an ArrayList of 16-bit words,
 * and turns it into a byte block. The constructors fill the word list from typed arguments, from
 * strings read from an opcode file, from coordinate strings, or from a short buffer, and they
 * split each 32-bit value into its low word followed by its high word. OpcodeSize, ParameterCount
 * and ParameterMinCount describe each opcode's fixed layout. CommandSize uses that fixed size,
 * except for OutputDrawList and SetWobble, whose size comes from their word count. ToBytes writes
 * the opcode and then each word into a buffer of CommandSize bytes and leaves the rest zero, so
 * the list must be complete before ToBytes is called. The ToOpcode and ToServerOpcode overloads
 * map integers, WinLaseOpcodes values and names onto LECOpcodes, returning Skip or Unknown for
 * codes that have no command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// Class to hold the At opcode commands to send in a list form to the AtCommand windows application dll
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AtCommand
    {
        #region Private Fields
        /// <summary>
        /// The command's opcode. ToBytes writes it as a 16-bit value ahead of the parameter words,
        /// and CommandSize reads it to pick the buffer length.
        /// </summary>
        private LECOpcodes m_enumOpcode;
        /// <summary>
        /// The parameter words in send order, each a boxed short. ToBytes unboxes every element as
        /// short, so an int or a string added here makes ToBytes throw InvalidCastException.
        /// </summary>
        private ArrayList m_lstParameters;
        #endregion

        #region Ctors
        /// <summary>
        /// Leaves the opcode at JumpAbs with no words. ToBytes on such a command gives the two
        /// opcode bytes followed by 14 zero bytes, because OpcodeSize gives JumpAbs 16 bytes.
        /// </summary>
        public AtCommand()
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
        }

        /// <summary>
        /// Sets only the opcode. Words can be added later through Parameters, as long as that
        /// happens before ToBytes is called.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode)
        {
            // The JumpAbs written here is overwritten right after by the Opcode setter. Every
            // constructor below starts with the same three steps, so neither field is left unset
            // whichever overload runs.
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
        }

        /// <summary>
        /// Adds the value as one word. An int literal such as 5 does not reach this overload: C#
        /// prefers the identity int conversion, so the int overload runs and adds two words, 5 and
        /// 0. Cast to short to get a single word.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
        }

        /// <summary>
        /// Splits the 32-bit value into two words, low word first, which is how every int and uint
        /// argument in this class is split.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, int piParam1)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            short lsParam;
            // The mask keeps bits 0 to 15, and the cast to short reinterprets them, so 0x8000 and
            // above come out negative. Example: 70000 is 0x00011170, which gives 0x1170 (4464)
            // here.
            lsParam = (short)(piParam1 & 0xFFFF);
            this.Parameters.Add(lsParam);
            // The int and the uint mask are both promoted to long, so after the shift this is the
            // top 16 bits as 0 to 65535. For 70000 this word is 1; for -1 both words are -1
            // (0xFFFF).
            lsParam = (short)((uint)(piParam1 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
        }

        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
        }

        /// <summary>
        /// One word for the short, then the int as low and high words, three words in all.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, int piParam2)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            short lsParam;
            lsParam = (short)(piParam2 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam2 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
        }

        /// <summary>
        /// Three words, in argument order.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2, short psParam3)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
            this.Parameters.Add(psParam3);
        }

        /// <summary>
        /// Four words: the two shorts, then the low and high halves of the int.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2, int piParam3)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
            short lsParam;
            lsParam = (short)(piParam3 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam3 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
        }

        /// <summary>
        /// Six words: two shorts, then each int split low word first, so both halves of piParam3
        /// come before those of piParam4.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2, int piParam3, int piParam4)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
            short lsParam;
            lsParam = (short)(piParam3 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam3 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
            lsParam = (short)(piParam4 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam4 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
        }

        /// <summary>
        /// Seven words: the three shorts, then piParam4 and piParam5, each split low word first.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2, short psParam3, int piParam4, int piParam5)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
            this.Parameters.Add(psParam3);
            short lsParam;
            lsParam = (short)(piParam4 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam4 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
            lsParam = (short)(piParam5 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam5 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
        }
        /// <summary>
        /// For MotfResetJump
        /// </summary>
        /// <param name="pusOpcode"></param>
        /// <param name="psParam1"></param>
        /// <param name="piParam2"></param>
        /// <param name="piParam3"></param>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, int piParam2, int piParam3)
        {
            // Five words: psParam1, then piParam2 and piParam3 split low word first. With the two
            // opcode bytes that makes 12 bytes, the size OpcodeSize gives MotfResetJump, so
            // ToBytes adds no padding.
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            short lsParam;
            lsParam = (short)(piParam2 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam2 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
            lsParam = (short)(piParam3 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam3 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);

        }	//For MotfResetJump
        /// <summary>
        /// Same five-word layout as the int overload. A uint with the same bits gives the same
        /// words, so 0xFFFFFFFF here and -1 there both give -1, -1. Values above int.MaxValue can
        /// be passed without a cast.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, uint piParam2, uint piParam3)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            short lsParam;
            lsParam = (short)(piParam2 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam2 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
            lsParam = (short)(piParam3 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam3 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);

        }	//For MotfResetJump

        /// <summary>
        /// Four words, in argument order.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2, short psParam3, short psParam4)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
            this.Parameters.Add(psParam3);
            this.Parameters.Add(psParam4);
        }

        /// <summary>
        /// Five words in argument order; with the opcode that is 12 bytes.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2, short psParam3, short psParam4, short psParam5)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
            this.Parameters.Add(psParam3);
            this.Parameters.Add(psParam4);
            this.Parameters.Add(psParam5);
        }

        /// <summary>
        /// Five words: three shorts, then the int as low and high words.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, short psParam1, short psParam2, short psParam3, int piParam4)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            this.Parameters.Add(psParam1);
            this.Parameters.Add(psParam2);
            this.Parameters.Add(psParam3);
            short lsParam;
            lsParam = (short)(piParam4 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam4 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
        }

        /// <summary>
        /// Packs the two bytes into one word, then splits both ints low word first. That gives five
        /// words, or 12 bytes with the opcode.
        /// </summary>
        public AtCommand(LECOpcodes pusOpcode, byte pbParam1, byte pbParam2, int piParam3, int piParam4)
        {
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            short lsParam;
            // The first byte goes to the high half and the second to the low half, so 0x12 and
            // 0x34 give 0x1234. A first byte of 0x80 or more makes the word negative with the same
            // bit pattern. The string constructor's WaitForIO byte pair orders its bytes the other
            // way round.
            lsParam = (short)(pbParam1 << 8);
            lsParam += pbParam2;
            this.Parameters.Add(lsParam);
            lsParam = (short)(piParam3 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam3 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
            lsParam = (short)(piParam4 & 0xFFFF);
            this.Parameters.Add(lsParam);
            lsParam = (short)((uint)(piParam4 & 0xFFFF0000) >> 16);
            this.Parameters.Add(lsParam);
        }
       
        /// <summary>
        /// Constructor that accepts the data from an opcode at Xpad file in a string array.
        /// </summary>
        /// <param name="pusOpcode">Belvevo internal opcodes enumerated type</param>
        /// <param name="plstParams">String array created from the WinLase opcode file (.at)</param>
        public AtCommand(LECOpcodes pusOpcode, string[] plstParams)
        {
            // Turns each string into zero, one or two words. For every string, five switches set
            // flags from the opcode and the string's index, and then an if-chain picks the first
            // matching parse. An empty array leaves no words, and a string that fails to parse
            // makes its Convert call throw FormatException or OverflowException.
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            string lstrValue;
            //Flags that choose how each parameter string is parsed
            bool nbIsHex, nbIsMotfCalCf, nbIsUInt32;
            bool nbIsInt32, nbIsInt16, nbIsBytePair;
            short lsParam1, lsParam2;
            int liRound, liValue;
            uint luiValue;
            // pulseParam is true while the first byte of a WaitForIO pair waits in paramByte for
            // its partner. liParamCount is the index of the string being read, and every
            // index-based flag below depends on it.
            bool pulseParam = false;
            byte paramByte = 0;
            int liParamCount = 0;
            foreach (string strParam in plstParams)
            {
                lstrValue = strParam;
                // Only SetLaserModeConfig, SetGalvoDACConfig and SetServoConfig read their strings
                // as base-16. The hex check comes first in the chain, so every string of these
                // three opcodes becomes exactly one word whatever its index.
                switch (pusOpcode)
                {
                    case LECOpcodes.SetLaserModeConfig:
                    case LECOpcodes.SetGalvoDACConfig:
                    case LECOpcodes.SetServoConfig:
                        {
                            nbIsHex = true;
                        }
                        break;
                    default:
                        {
                            nbIsHex = false;
                        }
                        break;
                }

                // Every string of SetMotfCalFactor is read as a fixed-point number. No flag
                // checked earlier in the chain applies to this opcode, so the index does not
                // matter.
                nbIsMotfCalCf = (pusOpcode == LECOpcodes.SetMotfCalFactor);

                switch (pusOpcode)
                {
                    case LECOpcodes.SetLaserStandby:
                        {
                            // SetLaserStandby reads strings 1 and 2 as unsigned 32-bit values, two
                            // words each, and string 0 as one signed 16-bit word. That is five
                            // words, or the 12 bytes OpcodeSize gives this opcode once the opcode
                            // is added.
                            nbIsUInt32 = (liParamCount == 1 || liParamCount == 2);
                        }
                        break;
                    // For WaitForIO, strings 2 and 3 are unsigned 32-bit values. Strings 0 and 1
                    // are claimed earlier by the nbIsBytePair rule.
                    case LECOpcodes.WaitForIO:
                        {
                            // Strings 0 and 1 share one word and strings 2 and 3 take two words
                            // each, so WaitForIO gets five words: 12 bytes with the opcode, the
                            // size OpcodeSize gives it.
                            nbIsUInt32 = (liParamCount == 2 || liParamCount == 3);
                        }
                        break;
                    default:
                        {
                            nbIsUInt32 = false;
                        }
                        break;
                }

                switch (pusOpcode)
                {
                    // All WaitForMotfCount, LaserOn and LongDelay strings, and string 1 of
                    // SetCorrectionTable, are signed 32-bit values split into low and high words.
                    case LECOpcodes.WaitForMotfCount:
                    case LECOpcodes.LaserOn:
                    case LECOpcodes.LongDelay:
                        {
                            nbIsInt32 = true;
                        }
                        break;
                    case LECOpcodes.SetCorrectionTable:
                        {
                            if (liParamCount == 1)
                            {
                                nbIsInt32 = true;
                            }
                            else
                            {
                                nbIsInt32 = false;
                            }
                        }
                        break;
                    default:
                        {
                            nbIsInt32 = false;
                        }
                        break;
                }

                // When nbIsInt16 is true, the string is parsed as a signed Int16. SetLaserOnDelay
                // always takes this path, and every other opcode takes it for strings 0 to 2. From
                // string 3 on, the unsigned/boolean path below is used instead.
                switch (pusOpcode)
                {
                    case LECOpcodes.SetLaserOnDelay:
                        {
                            nbIsInt16 = true;
                        }
                        break;
                    default:
                        {
                            switch (liParamCount)
                            {
                                case 0:
                                case 1:
                                case 2:
                                    {
                                        nbIsInt16 = true;
                                    }
                                    break;
                                default:
                                    {
                                        nbIsInt16 = false;
                                    }
                                    break;
                            }
                        }
                        break;
                }

                switch (pusOpcode)
                {
                    case LECOpcodes.WaitForIO:
                        {
                            if (liParamCount == 0 || liParamCount == 1)
                            {
                                nbIsBytePair = true;
                            }
                            else
                            {
                                nbIsBytePair = false;
                            }
                        }
                        break;
                    default:
                        {
                            nbIsBytePair = false;
                        }
                        break;
                }

                // The branches are tried in this order, so a flag counts only when every flag
                // before it is false. For example, SetLaserStandby string 1 has both nbIsUInt32
                // and nbIsInt16 set and takes the UInt32 branch. A string with none of the first
                // five flags and an index of 3 or more reaches the unsigned 16-bit branch.
                if (nbIsHex)
                {
                    // Up to four hex digits fit. "FFFF" parses to -1 because base-16 conversion
                    // keeps the bit pattern, while five or more significant digits throw
                    // OverflowException.
                    lsParam1 = Convert.ToInt16(lstrValue, 16);
                    this.Parameters.Add(lsParam1);
                }
                else if(nbIsBytePair)
                {
                    // The first string of the pair is only stored and adds no word; the word is
                    // added when the second string arrives.
                    if(!pulseParam)
                    {
                        pulseParam = true;
                        // Each byte string must be 0 to 255, or Convert.ToByte throws
                        // OverflowException.
                        paramByte = Convert.ToByte(lstrValue);
                    }
                    else
                    {
                        pulseParam = false;
                        lsParam1 = (short)(Convert.ToByte(lstrValue));
                        // The second string becomes the high byte and the first the low byte, so
                        // "1" then "2" give (2 << 8) + 1 = 513. A second byte of 128 or more wraps
                        // the word negative with the same bits.
                        lsParam1 = (short)((lsParam1 << 8) + paramByte);
                        this.Parameters.Add(lsParam1);
                    }
                }
                else if (nbIsMotfCalCf)
                {
                    liRound = (int)(Convert.ToDouble(lstrValue) * 65536);
                    lsParam1 = (short)(liRound & 0xFFFF);
                    this.Parameters.Add(lsParam1);
                    // The high word is taken the same way as in the int constructors, so "-1"
                    // gives -65536 and is stored as 0 and then -1 (0xFFFF).
                    lsParam2 = (short)((liRound & 0xFFFF0000) >> 16);
                    this.Parameters.Add(lsParam2);

                }
                else if (nbIsInt32)
                {
                    // A signed 32-bit string becomes two words, low first. "-2" (0xFFFFFFFE) gives
                    // -2 then -1, and "100000" (0x000186A0) gives 0x86A0 (-31072) then 1.
                    liValue = Convert.ToInt32(lstrValue);
                    lsParam2 = (short)(liValue & 0xFFFF);
                    this.Parameters.Add(lsParam2);
                    lsParam2 = (short)((liValue & 0xFFFF0000) >> 16);
                    this.Parameters.Add(lsParam2);
                }
                else if (nbIsUInt32)
                {
                    // Accepts 0 to 4294967295. "65536" gives 0 then 1, "4294967295" gives -1 then
                    // -1, and a negative string throws OverflowException.
                    luiValue = Convert.ToUInt32(lstrValue);
                    lsParam1 = (short)(luiValue & 0xFFFF);
                    this.Parameters.Add(lsParam1);
                    lsParam1 = (short)((luiValue & 0xFFFF0000) >> 16);
                    this.Parameters.Add(lsParam1);
                }
                else if (!nbIsInt16)
                {
                    // Lower-casing first lets "True", "FALSE" and similar spellings map to 1 and 0
                    // before a numeric parse is tried.
                    string lstrVal = lstrValue.ToLower();
                    switch (lstrVal)
                    {
                        case "true":
                            lsParam1 = 1;
                            break;
                        case "false":
                            lsParam1 = 0;
                            break;
                        default:
                            // Any other string must be 0 to 65535. Values above 32767 wrap, so
                            // "40000" is stored as -25536 with the same 16 bits, and a negative
                            // string throws OverflowException.
                            lsParam1 = (short)Convert.ToUInt16(lstrValue);
                            break;
                    }
                    if (pusOpcode == LECOpcodes.SetActiveCorrectionTable)
                    {
                        // Renumbers the table index: 0 and 1 become 0, 2 to 4 drop by one (2 gives
                        // 1, 4 gives 3), and values above 4 pass unchanged. Negative values,
                        // including "40000" after wrapping, also become 0.
                        if (lsParam1 <= 1)
                        {
                            lsParam1 = 0;
                        }
                        else if (lsParam1 <= 4)
                        {
                            lsParam1--;
                        }
                    }
                    this.Parameters.Add(lsParam1);
                }
                else
                {
                    // The signed 16-bit path, used for indexes 0 to 2 of most opcodes and for
                    // every SetLaserOnDelay string. The input must be -32768 to 32767.
                    lsParam1 = Convert.ToInt16(lstrValue);

                    // Same renumbering as in the unsigned branch, so the table index is adjusted
                    // whichever branch reads it.
                    if (pusOpcode == LECOpcodes.SetActiveCorrectionTable)
                    {
                        if (lsParam1 <= 1)
                        {
                            lsParam1 = 0;
                        }
                        else if (lsParam1 <= 4)
                        {
                            lsParam1--;
                        }
                    }
                    
                    this.Parameters.Add(lsParam1);
                }
                
                // The index advances for every string, including the first byte of a pair that
                // added no word, so indexes always count strings, not words.
                liParamCount++;
            }
        }

        /// <summary>
        /// Constructor used with edit vector to add opcode from the edit vector.
        /// </summary>
        /// <param name="pusOpcode"></param>
        /// <param name="plstParams"></param>
        public AtCommand(LECOpcodes pusOpcode, ArrayList plstParams)
        {
            // Builds a header word followed by data words. For OutputDrawList the strings are read
            // as X,Y pairs, and each point becomes X, Y and a 32-bit distance from the previous
            // point, four words per point. For any other opcode each string becomes one signed
            // 16-bit word after the header. Every element must be a string, or the foreach throws
            // InvalidCastException.
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            string lstrValue;
            short lsParam1;
            //Add overall length of parameters to array like from WinLase AT MarkData
            short lsXMarkXYS = 0;
            short lsYMarkXYS = 0;
            short lsXEndOld = 0;
            short lsYEndOld = 0;
            // The header is the number of whole pairs: 4 strings give 2, and 5 strings also give
            // 2, because the odd last string has no Y.
            this.Parameters.Add((short)((plstParams.Count / 2) & 0xFFFF));
            int liXYSCount = 0;
            foreach (string strParam in plstParams)
            {
                lstrValue = strParam;

                // An odd index is a Y value for OutputDrawList. Even indexes, and every index for
                // other opcodes, take the first branch.
                if (!(pusOpcode == LECOpcodes.OutputDrawList &&
                    ((liXYSCount + 1) % 2 == 0)))  //Write all X/Y (short) values
                {
                    // The X is kept in lsXMarkXYS so that the Y branch can compute the distance
                    // from it.
                    lsXMarkXYS = Convert.ToInt16(lstrValue);
                    this.Parameters.Add(lsXMarkXYS);
                }
                else //Write X/Y S (uint) value
                {
                    lsYMarkXYS = Convert.ToInt16(lstrValue);
                    this.Parameters.Add(lsYMarkXYS);
                    lsParam1 = 0;
                    // liXYSCount is 1 only on the first Y, so only the first point gets a zero
                    // distance and every later point is measured from the point before it.
                    if(liXYSCount != 1)
                    {
                        // Euclidean length from the previous point, rounded to a whole number.
                        // Example: after (0,0), the point (3,4) gives 5, so the strings
                        // "0","0","3","4" build 2, 0, 0, 0, 0, 3, 4, 5, 0. The differences are
                        // computed as int, so they cannot overflow a short.
                        uint luiDistance = Convert.ToUInt32(Math.Round( Math.Sqrt(
                            Math.Pow((double)(lsXMarkXYS-lsXEndOld),2.0) + 
                            Math.Pow((double)(lsYMarkXYS-lsYEndOld),2.0))
                            ));

                        // The distance is split low word first. Opposite corners of the 16-bit
                        // range are about 92680 apart, so the high word can be 1.
                        lsParam1 = (short)(luiDistance & 0xFFFF);
                        this.Parameters.Add(lsParam1);
                        lsParam1 = (short)((luiDistance & 0xFFFF0000) >> 16);
                        this.Parameters.Add(lsParam1);
                    }
                    else //Must use zero here to ensure the correct scale for the Galvos... 
                        //(based on actual data collected when analyzing original hardware)
                    {
                        this.Parameters.Add(lsParam1);
                        this.Parameters.Add(lsParam1);
                    }
                    //Set previous XY Mark for the next 
                    //calculation in the series
                    lsXEndOld = lsXMarkXYS;
                    // These become the start of the next segment. They change only on a Y, so a
                    // trailing unpaired X is written but never used for a distance.
                    lsYEndOld = lsYMarkXYS;
                }

                // Counts strings, not points: pair n has its Y at index 2n+1.
                liXYSCount++;
            }
        }

        /// <summary>
        /// Constructor for eip command additions
        /// </summary>
        /// <param name="pusOpcode">LECOpcodes</param>
        /// <param name="listBuffer">Short array of command paramters (word (16) unsigned ints)</param>
        /// <param name="numShorts">Number of command parameters in the short array</param>
        public AtCommand(LECOpcodes pusOpcode, short[] listBuffer, int numShorts)
        {
            // Copies the first numShorts entries of listBuffer in order and ignores the rest.
            // numShorts must not exceed listBuffer.Length, or the indexing throws
            // IndexOutOfRangeException; zero or a negative count adds no words.
            m_enumOpcode = LECOpcodes.JumpAbs;
            m_lstParameters = new ArrayList();
            Opcode = pusOpcode;
            for (int i = 0; i < numShorts; i++)
            {
                this.Parameters.Add(listBuffer[i]);
            }


        }
        #endregion

        #region Properties
        /// <summary>
        /// Get the overall size of the command 
        /// ( 2 bytes for opcode + (parameters count * 2) )
        /// </summary>
        public int CommandSize
        {
            get
            {
                // The byte count that ToBytes allocates. OutputDrawList and SetWobble have
                // variable-length word lists, so their size is two opcode bytes plus two per word;
                // the nine words of the (0,0),(3,4) draw list give 20 bytes.
                if ((Opcode == LECOpcodes.OutputDrawList) ||
                    (Opcode == LECOpcodes.SetWobble))
                {
                    return 2 + (Parameters.Count * 2);
                }
                else
                {
                    // Every other opcode uses its fixed size, however many words it actually
                    // holds, and ToBytes zero-pads up to that size.
                    return (OpcodeSize(Opcode));
                }
            }
        }

        /// <summary>
        /// Property to get or set the opcode as an LECOpcodes enumerated type
        /// </summary>
        public LECOpcodes Opcode
        {
            // The setter does no checks. Changing the opcode after construction changes
            // CommandSize but not the words already built for the old opcode.
            get { return this.m_enumOpcode; }
            set { m_enumOpcode = value; }
        }

        /// <summary>
        /// Property to get the list of paramaters as an ArrayList
        /// </summary>
        public ArrayList Parameters
        {
            // The setter replaces the whole list. A null list makes ToBytes, and CommandSize for
            // the variable-size opcodes, throw NullReferenceException.
            get { return this.m_lstParameters; }
            set { m_lstParameters = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the total bytes of each fixed-size command, opcode included, so its parameter
        /// words may take at most this size minus two. Example: SetMotfCalFactor holds two words,
        /// six bytes in all, inside an 8-byte block, so ToBytes adds two zero bytes.
        /// </summary>
        public static int OpcodeSize(LECOpcodes penumOpcode)
        {
            switch (penumOpcode)
            {
                // JumpAbs and MarkAbs get the largest fixed block, with room for seven words after
                // the opcode.
                case LECOpcodes.JumpAbs:
                    {
                        return 16;
                    }
                // Room for three words after the opcode. LaserOn, LongDelay and WaitForMotfCount
                // fill two of them with the 32-bit value the string constructor splits.
                case LECOpcodes.LaserOn:
                case LECOpcodes.LongDelay:
                case LECOpcodes.SetLaserPowerChangeDelay:
                case LECOpcodes.SetMotfCalFactor:
                case LECOpcodes.WaitForMotfCount:
                case LECOpcodes.WaitFor:
                    {
                        return 8;
                    }
                case LECOpcodes.MarkAbs:
                    {
                        return 16;
                    }
                case LECOpcodes.SetMarkSpeed:
                case LECOpcodes.SetJumpSpeed:
                case LECOpcodes.WriteAnalog:         //AT Port Output
                case LECOpcodes.WriteDigital:         //AT Port Output
                    {
                        return 8;
                    }
                case LECOpcodes.LaserSignalOn:
                case LECOpcodes.LaserSignalOff:
                case LECOpcodes.SetPen:
                case LECOpcodes.SetPolyDelay:
                case LECOpcodes.SetVariPolyDelayFlag:
                case LECOpcodes.SetJumpDelay:
                case LECOpcodes.SetVariJumpDelay:
                case LECOpcodes.SetMarkDelay:
                case LECOpcodes.WobbleEnable:
                case LECOpcodes.SetResetJump:
                case LECOpcodes.SetLaserPower:
                case LECOpcodes.SetLaserOffDelay:
                case LECOpcodes.SetLaserOnDelay:
                case LECOpcodes.SetMotfDirection:
                case LECOpcodes.SetMotfMode:
                case LECOpcodes.EnableMotf:
                case LECOpcodes.SetActiveCorrectionTable:
                case LECOpcodes.SetFIFOCounter:
                case LECOpcodes.SetLaserModeConfig:
                case LECOpcodes.SetLaserTiming:
                case LECOpcodes.SetLaserModDelay:
                case LECOpcodes.SetEnableLaser:
                case LECOpcodes.SetLaserEnableDelay:
                case LECOpcodes.SetLaserEnableTimeout:
                case LECOpcodes.SetGalvoDACConfig:
                case LECOpcodes.SetLaserPipelineDelay:
                case LECOpcodes.SetMicrovectorDelay:
                case LECOpcodes.SetServoConfig:
                    {
                        // The opcode plus exactly one word.
                        return 4;
                    }
                // CommandSize never reaches this entry, because it sizes SetWobble from the word
                // count; only direct callers of OpcodeSize see this 8.
                case LECOpcodes.SetWobble:
                    {
                        return 8;
                    }
                case LECOpcodes.SetLaserPulse:
                case LECOpcodes.SetLaserStandby:
                case LECOpcodes.WaitForIO:
                    {
                        // The opcode plus five words, which matches the five words the string
                        // constructor builds for SetLaserStandby and WaitForIO.
                        return 12;
                    }
                case LECOpcodes.SetRaster:
                case LECOpcodes.SetCorrectionTable:
                case LECOpcodes.SetLaserFPK:
                case LECOpcodes.ApplicationEvent:
                    {
                        return 8;
                    }
                case LECOpcodes.MotfResetJump:
                case LECOpcodes.SetRasterLine:
                case LECOpcodes.SetFBellRingSpeed:
                    {
                        // The (short, int, int) and (short, uint, uint) constructors fill exactly
                        // this 12-byte size.
                        return 12;
                    }
                case LECOpcodes.JobMarker:
                    {
                        return 4;
                    }
            }
            // Opcodes not listed, such as BeginJob and EndJob, get 4 bytes: the opcode followed by
            // two zero bytes.
            return 4; //All others fall here. Error
        }

        /// <summary>
        /// Counts input values, not words. LaserOn counts 1 although its value fills two words, and
        /// WaitForIO counts 4 for its four strings. Opcodes not listed, such as Skip or Unknown,
        /// give 0.
        /// </summary>
        public static uint ParameterCount(LECOpcodes penumOpcode)
        {
            switch (penumOpcode)
            {
                case LECOpcodes.SetLaserPower:
                case LECOpcodes.SetLaserOffDelay:
                case LECOpcodes.SetLaserOnDelay:
                case LECOpcodes.LaserOn:
                case LECOpcodes.LongDelay:
                case LECOpcodes.SetPolyDelay:
                case LECOpcodes.SetVariPolyDelayFlag:
                case LECOpcodes.SetJumpDelay:
                case LECOpcodes.SetMarkDelay:
                case LECOpcodes.SetPen:
                case LECOpcodes.SetLaserPowerChangeDelay:
                case LECOpcodes.SetMotfCalFactor:
                case LECOpcodes.WobbleEnable:
                case LECOpcodes.SetMotfMode:
                case LECOpcodes.SetMotfDirection:
                case LECOpcodes.EnableMotf:
                case LECOpcodes.WaitForMotfCount:
                case LECOpcodes.SetActiveCorrectionTable:
                case LECOpcodes.SetFIFOCounter:
                case LECOpcodes.SetLaserModeConfig:
                case LECOpcodes.SetLaserTiming:
                case LECOpcodes.SetLaserModDelay:
                case LECOpcodes.SetEnableLaser:
                case LECOpcodes.SetLaserEnableDelay:
                case LECOpcodes.SetLaserEnableTimeout:
                case LECOpcodes.SetGalvoDACConfig:
                case LECOpcodes.SetLaserPipelineDelay:
                case LECOpcodes.SetMicrovectorDelay:
                case LECOpcodes.SetServoConfig:
                case LECOpcodes.JobMarker:
                    {
                        // One value each. Most of these become a single word, but the string
                        // constructor splits the values of LaserOn, LongDelay, WaitForMotfCount
                        // and SetMotfCalFactor into two words.
                        return 1;
                    }
                case LECOpcodes.SetMarkSpeed:
                case LECOpcodes.SetJumpSpeed:
                case LECOpcodes.WriteAnalog:         //AT Port Output
                case LECOpcodes.WriteDigital:         //AT Port Output
                case LECOpcodes.SetWobble:
                case LECOpcodes.SetVariJumpDelay:
                case LECOpcodes.SetCorrectionTable:
                case LECOpcodes.SetLaserFPK:
                case LECOpcodes.ApplicationEvent:
                    {
                        return 2;
                    }
                case LECOpcodes.JumpAbs:
                case LECOpcodes.MarkAbs:
                case LECOpcodes.SetLaserPulse:
                case LECOpcodes.SetLaserStandby:
                case LECOpcodes.SetRaster:
                    {
                        // ParameterMinCount lowers the minimum for JumpAbs and MarkAbs to two of
                        // these three values.
                        return 3;
                    }
                case LECOpcodes.MotfResetJump:
                case LECOpcodes.SetRasterLine:
                case LECOpcodes.WaitForIO:
                    {
                        return 4;
                    }
                case LECOpcodes.OutputDrawList:
                    {
                        return 0; //dynamic determination here
                    }
                case LECOpcodes.LaserSignalOn:
                case LECOpcodes.LaserSignalOff:
                case LECOpcodes.SetResetJump:
                case LECOpcodes.BeginJob:
                case LECOpcodes.EndJob:
                    {
                        return 0;
                    }
            }
            return 0; //All others fall here. Error
        }

        /// <summary>
        /// The lowest accepted number of values. JumpAbs and MarkAbs accept 2 of their 3, and every
        /// other opcode needs its full ParameterCount.
        /// </summary>
        public static uint ParameterMinCount(LECOpcodes	penumOpcode)
        {
            //These two are special cases... 2 will  be minimum
            if (penumOpcode == LECOpcodes.MarkAbs ||
                penumOpcode == LECOpcodes.JumpAbs)
            {
                return 2;
            }
            //others will be the regular required amount
            else
            {
                return ParameterCount(penumOpcode);
            }
        }

        /// <summary>
        /// Method to make an array of bytes representing the opcode parameters
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            // The buffer is sized by CommandSize before any word is copied. The two opcode bytes
            // plus two bytes per word must fit in it, or Array.Copy throws ArgumentException.
            int liSize = this.CommandSize;
            byte[] lbBuffer = new byte[liSize];
            //Convert command and copy it to the main buffer
            byte[] lbTemp = BitConverter.GetBytes((short)m_enumOpcode);
            int liCountIndex = 0;
            Array.Copy(lbTemp, 0, lbBuffer, liCountIndex, lbTemp.Length);
            liCountIndex += lbTemp.Length;

            //Convert all parameters and add them to main buffer
            foreach (short lsVal in m_lstParameters)
            {
                // Each word takes two bytes in list order, so word n lands at byte offset 2 + 2n.
                lbTemp = BitConverter.GetBytes(lsVal);
                Array.Copy(lbTemp, 0, lbBuffer, liCountIndex, lbTemp.Length);
                liCountIndex += lbTemp.Length;
            }

            //If there is no room left in the array then
            //return it as is
            if (!(liCountIndex < liSize))
            {
                // Variable-size commands fill the buffer exactly and return here.
                return lbBuffer;
            }

            //Otherwise we have some room left on the
            //buffer, add space for Reserved bytes
            lbTemp = new byte[liSize - liCountIndex];
            // A new byte array is all zeros, so the unused tail of a fixed-size command is always
            // 0. Example: a LaserOn with two words has 6 bytes written and 2 zero bytes after
            // them.
            Array.Copy(lbTemp, 0, lbBuffer, liCountIndex, lbTemp.Length);
            liCountIndex += lbTemp.Length;

            //Return the finished byte array
            return lbBuffer;
        }

        /// <summary>
        /// Converts a calculation value into an LECOpcodes enumerated type
        /// </summary>
        /// <param name="piOpcodeValue"></param>
        /// <returns></returns>
        public static LECOpcodes ToOpcode(int piOpcodeValue)
        {
            // Maps codes 0 to 30 to LECOpcodes. Each result matches, position by position, the
            // case listed in the same place in the WinLaseOpcodes overload, so keep the two in
            // step when editing. Any other value gives Unknown.
            switch (piOpcodeValue)
            {
                case 0:
                    {
                        return LECOpcodes.JumpAbs;
                    }
                case 1:
                    {
                        return LECOpcodes.LaserOn;
                    }
                case 2:
                    {
                        return LECOpcodes.LongDelay;
                    }
                case 3:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                // Codes 3 to 6 all give MarkAbs, like MarkAbs and the three Pol variants in the
                // WinLaseOpcodes overload.
                case 4:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                case 5:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                case 6:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                case 7:
                    {
                        return LECOpcodes.SetPen;
                    }
                case 8:
                    {
                        // Skip marks codes that produce no command, while Unknown marks values
                        // outside the table.
                        return LECOpcodes.Skip;
                    }
                case 9:
                    {
                        return LECOpcodes.Skip;
                    }
                case 10:
                    {
                        return LECOpcodes.SetMarkSpeed;
                    }
                case 11:
                    {
                        return LECOpcodes.WriteAnalog;
                    }
                case 12:
                    {
                        return LECOpcodes.WriteDigital;
                    }
                case 13:
                    {
                        return LECOpcodes.Skip;
                    }
                case 14:
                    {
                        return LECOpcodes.Skip;
                    }
                case 15:
                    {
                        return LECOpcodes.Skip;
                    }
                case 16:
                    {
                        return LECOpcodes.Skip;
                    }
                case 17:
                    {
                        return LECOpcodes.Skip;
                    }
                case 18:
                    {
                        return LECOpcodes.BeginPixels;
                    }
                case 19:
                    {
                        return LECOpcodes.EndPixels;
                    }
                case 20:
                    {
                        return LECOpcodes.LaserSignalOn;
                    }
                case 21:
                    {
                        return LECOpcodes.LaserSignalOff;
                    }
                case 22:
                    {
                        // 22 gives JumpAbs, the same as code 0, matching JumpFire in the
                        // WinLaseOpcodes overload.
                        return LECOpcodes.JumpAbs;
                    }
                case 23:
                    {
                        return LECOpcodes.Skip;
                    }
                case 24:
                    {
                        return LECOpcodes.Skip;
                    }
                case 25:
                    {
                        return LECOpcodes.Skip;
                    }
                case 26:
                    {
                        return LECOpcodes.Skip;
                    }
                case 27:
                    {
                        return LECOpcodes.JumpCircleStart;
                    }
                case 28:
                    {
                        return LECOpcodes.JumpCircleEnd;
                    }
                case 29:
                    {
                        return LECOpcodes.StepMotor;
                    }
                case 30:
                    {
                        return LECOpcodes.WaitForIO;
                    }
                default:
                    {
                        return LECOpcodes.Unknown;
                    }
            }
        }

        /// <summary>
        /// Converts a Belvevo WinLase opcode into an LECOpcodes enumerated type
        /// </summary>
        /// <param name="poAppOps"></param>
        /// <returns></returns>
        public static LECOpcodes ToOpcode(WinLaseOpcodes poAppOps)
        {
            // The three Pol variants become MarkAbs, JumpFire becomes JumpAbs and SetSpeed becomes
            // SetMarkSpeed. The list, character, text and circle markers and PlaceholdLaserOn
            // become Skip, and any value not listed gives Unknown.
            switch (poAppOps)
            {
                case WinLaseOpcodes.JumpAbs:
                    {
                        return LECOpcodes.JumpAbs;
                    }
                case WinLaseOpcodes.LaserOn:
                    {
                        return LECOpcodes.LaserOn;
                    }
                case WinLaseOpcodes.LongDelay:
                    {
                        return LECOpcodes.LongDelay;
                    }
                case WinLaseOpcodes.MarkAbs:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                case WinLaseOpcodes.PolaAbs:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                case WinLaseOpcodes.PolbAbs:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                case WinLaseOpcodes.PolcAbs:
                    {
                        return LECOpcodes.MarkAbs;
                    }
                case WinLaseOpcodes.SetPen:
                    {
                        return LECOpcodes.SetPen;
                    }
                case WinLaseOpcodes.EndList:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.PlaceholdLaserOn:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.SetSpeed:
                    {
                        return LECOpcodes.SetMarkSpeed;
                    }
                case WinLaseOpcodes.WriteAnalog:
                    {
                        return LECOpcodes.WriteAnalog;
                    }
                case WinLaseOpcodes.WriteDigital:
                    {
                        return LECOpcodes.WriteDigital;
                    }
                case WinLaseOpcodes.BeginCharacter:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.EndCharacter:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.TextRadius:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.TextAscent:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.TextDescent:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.BeginPixels:
                    {
                        return LECOpcodes.BeginPixels;
                    }
                case WinLaseOpcodes.EndPixels:
                    {
                        return LECOpcodes.EndPixels;
                    }
                case WinLaseOpcodes.LaserSignalOn:
                    {
                        return LECOpcodes.LaserSignalOn;
                    }
                case WinLaseOpcodes.LaserSignalOff:
                    {
                        return LECOpcodes.LaserSignalOff;
                    }
                case WinLaseOpcodes.JumpFire:
                    {
                        return LECOpcodes.JumpAbs;
                    }
                case WinLaseOpcodes.BeginCircle:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.EndCircle:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.BeginText:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.EndText:
                    {
                        return LECOpcodes.Skip;
                    }
                case WinLaseOpcodes.JumpCircleStart:
                    {
                        return LECOpcodes.JumpCircleStart;
                    }
                case WinLaseOpcodes.JumpCircleEnd:
                    {
                        return LECOpcodes.JumpCircleEnd;
                    }
                case WinLaseOpcodes.StepMotor:
                    {
                        return LECOpcodes.StepMotor;
                    }
                case WinLaseOpcodes.WaitForIO:
                    {
                        return LECOpcodes.WaitForIO;
                    }
                default:
                    {
                        return LECOpcodes.Unknown;
                    }
            }
        }

        /// <summary>
        /// Converts a string representation of a opcode found in the 
        /// AtCommands.xml file (in the Config folder of the Core application)
        /// into an LECOpcodes enumerated type
        /// </summary>
        /// <param name="pstrOpcodeValue">String value representation of the opcode</param>
        /// <returns></returns>
        public static LECOpcodes ToOpcode(string pstrOpcodeValue)
        {
            string lstrValue;
            int liStrOpcode;

            lstrValue = pstrOpcodeValue;
            // A null name returns Unknown without the table being built.
            if (lstrValue != null)
            {
                Dictionary<string, int> lStrMapping = null;
                if (lStrMapping == null)
                {
                    // The table is built anew on every call. Names are matched exactly and
                    // case-sensitively, so "jumpabs" gives Unknown. The numbers are only keys into
                    // the switch below, not opcode values.
                    lStrMapping = new Dictionary<string, int>(56)
                    {
                        {"JumpAbs", 0},
                        {"JumpFire", 1},
                        {"LaserOn", 2},
                        {"LongDelay", 3},
                        {"MarkAbs", 4},
                        {"PolaAbs", 5},
                        {"PolbAbs", 6},
                        {"PolcAbs", 7},
                        {"WriteAnalog", 8},
                        {"WriteDigital", 9},
                        {"LaserSignalOn", 10},
                        {"LaserSignalOff", 11},
                        {"ApplicationEvent", 12},
                        {"WaitForIO", 13},
                        {"BeginJob", 14},
                        {"EndJob", 15},
                        {"JobMarker", 16},
                        {"MotfEnable", 17},
                        {"MotfWaitForCount", 18},
                        {"MotfResetJump", 19},
                        {"Draw", 20},
                        {"SetMarkSpeed", 21},
                        {"SetJumpSpeed", 22},
                        {"SetLaserPower", 23},
                        {"SetLaserOffDelay", 24},
                        {"SetLaserOnDelay", 25},
                        {"SetWobble", 26},
                        {"WobbleEnable", 27},
                        {"SetRaster", 28},
                        {"SetRasterLine", 29},
                        {"SetResetJump", 30},
                        {"SetLaserPowerDelay", 31},
                        {"SetMotfCalFactor", 32},
                        {"SetMotfDirection", 33},
                        {"SetMotfMode", 34},
                        {"SetCorrectionTable", 35},
                        {"SetActiveCorrectionTable", 36},
                        {"SetJobDataCntr", 37},
                        {"SetLaserModeConfig", 38},
                        {"SetLaserTiming", 39},
                        {"SetLaserPulse", 40},
                        {"SetLaserStandby", 41},
                        {"SetLaserFPK", 42},
                        {"SetLaserModDelay", 43},
                        {"SetEnableLaser", 44},
                        {"SetLaserEnableDelay", 45},
                        {"SetLaserEnableTimeout", 46},
                        {"SetGalvoDACConfig", 47},
                        {"SetLaserPipelineDelay", 48},
                        {"SetMicrovectorDelay", 49},
                        {"SetPolyDelay", 50},
                        {"SetVariPolyDelayFlag", 51},
                        {"SetJumpDelay", 52},
                        {"SetVariJumpDelay", 53},
                        {"SetMarkDelay", 54},
                        {"SetServoConfig", 55}
                    };
                }

                // Several names differ from the LECOpcodes they give: "Draw" gives OutputDrawList,
                // "SetLaserPowerDelay" gives SetLaserPowerChangeDelay, "SetJobDataCntr" gives
                // SetFIFOCounter, "MotfEnable" gives EnableMotf and "MotfWaitForCount" gives
                // WaitForMotfCount.
                if (lStrMapping.TryGetValue(pstrOpcodeValue, out liStrOpcode))
                {
                    switch (liStrOpcode)
                    {
                        case 0: { return LECOpcodes.JumpAbs; }
                        // "JumpFire" also gives JumpAbs, and keys 4 to 7 likewise fold "MarkAbs"
                        // and the three Pol names into MarkAbs.
                        case 1: { return LECOpcodes.JumpAbs; }
                        case 2: { return LECOpcodes.LaserOn; }
                        case 3: { return LECOpcodes.LongDelay; }
                        case 4: { return LECOpcodes.MarkAbs; }
                        case 5: { return LECOpcodes.MarkAbs; }
                        case 6: { return LECOpcodes.MarkAbs; }
                        case 7: { return LECOpcodes.MarkAbs; }
                        case 8: { return LECOpcodes.WriteAnalog; }
                        case 9: { return LECOpcodes.WriteDigital; }
                        case 10: { return LECOpcodes.LaserSignalOn; }
                        case 11: { return LECOpcodes.LaserSignalOff; }
                        case 12: { return LECOpcodes.ApplicationEvent; }
                        case 13: { return LECOpcodes.WaitForIO; }
                        case 14: { return LECOpcodes.BeginJob; }
                        case 15: { return LECOpcodes.EndJob; }
                        case 16: { return LECOpcodes.JobMarker; }
                        case 17: { return LECOpcodes.EnableMotf; }
                        case 18: { return LECOpcodes.WaitForMotfCount; }
                        case 19: { return LECOpcodes.MotfResetJump; }
                        case 20: { return LECOpcodes.OutputDrawList; }
                        case 21: { return LECOpcodes.SetMarkSpeed; }
                        case 22: { return LECOpcodes.SetJumpSpeed; }
                        case 23: { return LECOpcodes.SetLaserPower; }
                        case 24: { return LECOpcodes.SetLaserOffDelay; }
                        case 25: { return LECOpcodes.SetLaserOnDelay; }
                        case 26: { return LECOpcodes.SetWobble; }
                        case 27: { return LECOpcodes.WobbleEnable; }
                        case 28: { return LECOpcodes.SetRaster; }
                        case 29: { return LECOpcodes.SetRasterLine; }
                        case 30: { return LECOpcodes.SetResetJump; }
                        case 31: { return LECOpcodes.SetLaserPowerChangeDelay; }
                        case 32: { return LECOpcodes.SetMotfCalFactor; }
                        case 33: { return LECOpcodes.SetMotfDirection; }
                        case 34: { return LECOpcodes.SetMotfMode; }
                        case 35: { return LECOpcodes.SetCorrectionTable; }
                        case 36: { return LECOpcodes.SetActiveCorrectionTable; }
                        case 37: { return LECOpcodes.SetFIFOCounter; }
                        case 38: { return LECOpcodes.SetLaserModeConfig; }
                        case 39: { return LECOpcodes.SetLaserTiming; }
                        case 40: { return LECOpcodes.SetLaserPulse; }
                        case 41: { return LECOpcodes.SetLaserStandby; }
                        case 42: { return LECOpcodes.SetLaserFPK; }
                        case 43: { return LECOpcodes.SetLaserModDelay; }
                        case 44: { return LECOpcodes.SetEnableLaser; }
                        case 45: { return LECOpcodes.SetLaserEnableDelay; }
                        case 46: { return LECOpcodes.SetLaserEnableTimeout; }
                        case 47: { return LECOpcodes.SetGalvoDACConfig; }
                        case 48: { return LECOpcodes.SetLaserPipelineDelay; }
                        case 49: { return LECOpcodes.SetMicrovectorDelay; }
                        case 50: { return LECOpcodes.SetPolyDelay; }
                        case 51: { return LECOpcodes.SetVariPolyDelayFlag; }
                        case 52: { return LECOpcodes.SetJumpDelay; }
                        case 53: { return LECOpcodes.SetVariJumpDelay; }
                        case 54: { return LECOpcodes.SetMarkDelay; }
                        case 55: { return LECOpcodes.SetServoConfig; }
                    }
                }
            }
            // Names missing from the table also end up here.
            return LECOpcodes.Unknown;
        }

        /// <summary>
        /// Converts any opcode value into a Belvevo server command.
        /// </summary>
        /// <param name="piOpcodeValue">Integer value of a full Belvevo opcode</param>
        /// <returns></returns>
        public static LECOpcodes ToServerOpcode(int piOpcodeValue)
        {
            // Maps numeric command codes onto LECOpcodes by exact match. This numbering is
            // separate from the one in ToOpcode(int): 20 and 21 agree with it, but 0 gives Unknown
            // here and JumpAbs there.
            switch (piOpcodeValue)
            {
                case 20: { return LECOpcodes.LaserSignalOn; }
                case 21: { return LECOpcodes.LaserSignalOff; }
                case 65: { return LECOpcodes.BeginJob; }
                case 66: { return LECOpcodes.EndJob; }
                case 264: { return LECOpcodes.SetResetJump; }
                case 300: { return LECOpcodes.SetPolyDelay; }
                case 301: { return LECOpcodes.SetVariPolyDelayFlag; }
                case 302: { return LECOpcodes.SetJumpDelay; }
                case 303: { return LECOpcodes.SetVariJumpDelay; }
                case 304: { return LECOpcodes.SetMarkDelay; }
                case 305: { return LECOpcodes.SetPen; }
                case 4163: { return LECOpcodes.JobMarker; }
                case 4354: { return LECOpcodes.SetLaserPower; }
                case 4355: { return LECOpcodes.SetLaserOffDelay; }
                case 4357: { return LECOpcodes.SetWobble; }
                case 4358: { return LECOpcodes.WobbleEnable; }
                case 4361: { return LECOpcodes.SetMotfMode; }
                case 4363: { return LECOpcodes.SetMotfDirection; }
                case 4364: { return LECOpcodes.EnableMotf; }
                case 4370: { return LECOpcodes.SetActiveCorrectionTable; }
                case 4371: { return LECOpcodes.SetFIFOCounter; }
                case 4372: { return LECOpcodes.SetLaserModeConfig; }
                case 4373: { return LECOpcodes.SetLaserTiming; }
                case 4377: { return LECOpcodes.SetLaserModDelay; }
                case 4378: { return LECOpcodes.SetEnableLaser; }
                case 4379: { return LECOpcodes.SetLaserEnableDelay; }
                case 4380: { return LECOpcodes.SetLaserEnableTimeout; }
                case 4381: { return LECOpcodes.SetGalvoDACConfig; }
                case 4384: { return LECOpcodes.SetLaserPipelineDelay; }
                case 4385: { return LECOpcodes.SetMicrovectorDelay; }
                case 4386: { return LECOpcodes.SetServoConfig; }
                // These codes are listed but map to Unknown explicitly, the same result an
                // unlisted code gets.
                case 4356: { return LECOpcodes.Unknown; }
                case 4359: { return LECOpcodes.Unknown; }
                case 4360: { return LECOpcodes.Unknown; }
                case 4362: { return LECOpcodes.Unknown; }
                case 4365: { return LECOpcodes.Unknown; }
                case 4366: { return LECOpcodes.Unknown; }
                case 4367: { return LECOpcodes.Unknown; }
                case 4368: { return LECOpcodes.Unknown; }
                case 4369: { return LECOpcodes.Unknown; }
                case 4374: { return LECOpcodes.Unknown; }
                case 4375: { return LECOpcodes.Unknown; }
                case 4376: { return LECOpcodes.Unknown; }
                case 4382: { return LECOpcodes.Unknown; }
                case 4383: { return LECOpcodes.Unknown; }
                case 5121: { return LECOpcodes.OutputDrawList; }
                case 8452: { return LECOpcodes.SetLaserOnDelay; }
                case 12289: { return LECOpcodes.LaserOn; }
                case 12290: { return LECOpcodes.LongDelay; }
                case 12553: { return LECOpcodes.SetLaserPowerChangeDelay; }
                case 12554: { return LECOpcodes.SetMotfCalFactor; }
                case 12555: { return LECOpcodes.Unknown; }
                case 12556: { return LECOpcodes.Unknown; }
                case 12557: { return LECOpcodes.WaitForMotfCount; }
                case 16395: { return LECOpcodes.WriteAnalog; }
                case 16396: { return LECOpcodes.WriteDigital; }
                case 16640: { return LECOpcodes.SetMarkSpeed; }
                case 16641: { return LECOpcodes.SetJumpSpeed; }
                case 16664: { return LECOpcodes.SetLaserFPK; }
                case 20544: { return LECOpcodes.ApplicationEvent; }
                case 20753: { return LECOpcodes.SetCorrectionTable; }
                case 24838: { return LECOpcodes.SetRaster; }
                case 28942: { return LECOpcodes.MotfResetJump; }
                case 33031: { return LECOpcodes.SetRasterLine; }
                case 37142: { return LECOpcodes.SetLaserPulse; }
                case 37143: { return LECOpcodes.SetLaserStandby; }
                case 37151: { return LECOpcodes.WaitForIO; }
                case 45056: { return LECOpcodes.JumpAbs; }
                case 45059: { return LECOpcodes.MarkAbs; }
            }
            // Any code not listed above gives Unknown.
            return LECOpcodes.Unknown;
        }
        #endregion
    }
}
