using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// This class maintains the list of command object. It has methods to convert the command object
	/// to various data formats	as well as the abiliy to calculate the delay that need to be added
	/// to insure proper timing control on the LEC board
	/// 
	/// AtObject stands for "Atomic Object".  An atomic object contains processing instructions provided
	/// in the LEC command set.
	/// </summary>
	[ComVisible(false)]
	public class AtObject
	{
		/// <summary>
		/// Set once ProcessCommands has run and reset by Clear, so later Add calls do not trigger
		/// another pass until the object is cleared.
		/// </summary>
		private bool							m_bProcessCommands;
		private ArrayList						m_lstInstructions;
		private int							objIndex;

		/// <summary>
		/// Starts with an empty list and ObjectIndex -1, the same state Clear restores.
		/// </summary>
		public AtObject()
		{
			m_lstInstructions = new ArrayList();
			objIndex = -1;
		}

		public object this[int idx]
		{
			get
			{
				if ( idx <= -1 || idx >= m_lstInstructions.Count )
				{
					throw new InvalidOperationException( "[AtObject.get_Item] Index out of range" );
				}
				return m_lstInstructions[ idx ];
			}
			// Setting index Count appends, so items can be filled in order; any other index
			// outside 0..Count-1 throws.
			set
			{
				if ( idx > -1 && idx < m_lstInstructions.Count )
				{
					m_lstInstructions[ idx ] = value;
				}
				else if ( idx == m_lstInstructions.Count )
				{
					m_lstInstructions.Add( value );
				}
				else
				{
					throw new InvalidOperationException( "[AtObject.set_Item] Index out of range" );
				}
			}
		}

		#region Public properties

		public int ObjectIndex
		{
			get{ return objIndex; }
			set{ objIndex = value; }
		}

		/// <summary>
		/// Gets the size of the AtObject data in bytes.
		/// Note: This includes the END of the lec.dat file marker size
		/// </summary>
		public int Size
		{
			// Processes the commands on first use, so reading Size changes the list by stripping
			// the delay setup opcodes.
			get
			{
				int iSize;
				AtCommand oCommand;

				if ( !m_bProcessCommands )
				{
					// We need to calc the poly delay and scale delay opcodes.
					ProcessCommands();
				}

				iSize = 0;
				foreach ( object temp in m_lstInstructions )
				{
					oCommand = (AtCommand)temp;
					iSize += oCommand.CommandSize;
				}

				// Two JobMarker opcode sizes are added on top of the commands, though no JobMarker
				// is in the list.
				return iSize + AtCommand.OpcodeSize( LECOpcodes.JobMarker ) +
					AtCommand.OpcodeSize( LECOpcodes.JobMarker );
			}
		}
		#endregion

		#region Public methods
		public int Add( AtCommand poCommand )
		{
			return m_lstInstructions.Add( poCommand );
		}

		/// <summary>
		/// Calculates the angle (in degrees) of a vector based on the origin of (0,0)
		/// </summary>
		/// <param name="psX1">Start point X pos</param>
		/// <param name="psY1">Start point Y pos</param>
		/// <param name="psX2">End point X pos</param>
		/// <param name="psY2">End point Y pos</param>
		/// <returns>Angle in degrees</returns>
		private double CalcAngle( short psX1, short psY1, 
			short psX2, short psY2 )
		{
			double	dDeltaX;
			double	dDeltaY;
			double	dRetAngle;

			dDeltaX = psX2 - psX1;
			dDeltaY = psY2 - psY1;
			dRetAngle = 0.0;
			if ( dDeltaX == 0.0 )
			{
				if ( dDeltaY == 0.0 )
				{
					dRetAngle = 0.0;
				}
				else
				{
					if ( dDeltaY > 0.0 )
					{
						dRetAngle = Math.PI * 0.5;
					}
					else
					{
						dRetAngle = Math.PI * 1.5;
					}
				}
			}
			else
			{
				if ( dDeltaY == 0.0 )
				{
					if ( dDeltaX > 0.0 )
					{
						dRetAngle = 0.0;
					}
					else
					{
						dRetAngle = Math.PI;
					}
				}
				else
				{
					// Atan only covers -90..90, so left-hand vectors get PI added and lower-right
					// ones 2*PI to land in 0..360.
					if ( dDeltaX < 0.0 )
					{
						dRetAngle = Math.Atan( dDeltaY / dDeltaX ) + Math.PI;
					}
					else if ( dDeltaY < 0.0 )
					{
						dRetAngle = Math.Atan( dDeltaY / dDeltaX ) + ( Math.PI * 2.0 );
					}
					else
					{
						dRetAngle = Math.Atan( dDeltaY / dDeltaX );
					}
				}
			}
			return dRetAngle * 180.0 / Math.PI;
		}

		/// <summary>
		/// Calculates the length of a vector based on the origin of (0,0)
		/// </summary>
		/// <param name="psX1">Start point X pos</param>
		/// <param name="psY1">Start point Y pos</param>
		/// <param name="psX2">End point X pos</param>
		/// <param name="psY2">End point Y pos</param>
		/// <returns>Length of the vector</returns>
		private double CalcLength( short psX1, short psY1, 
			short psX2, short psY2 )
		{
			double	dDeltaX;
			double	dDeltaY;
		
			dDeltaX = Math.Abs( psX2 - psX1 );
			dDeltaY = Math.Abs( psY2 - psY1 );
			if ( dDeltaX == 0.0 )
			{
				return dDeltaY;
			}
			if ( dDeltaY != 0.0 )
			{
				return Math.Sqrt( Math.Pow( dDeltaX, 2.0 ) + Math.Pow( dDeltaY, 2.0 ) );
			}
			return dDeltaX;
		}

		/// <summary>
		/// Scale from 0 to 2 for a turn of 0 to 180 degrees, as 1 - cos. Example: 60 degrees gives
		/// 0.5, so half the poly delay.
		/// </summary>
		private double CalcScaleDelay( double pdAngle )
		{
			if ( pdAngle == 0.0 )
			{
				return 0.0;
			}
			if ( pdAngle == 90.0 )
			{
				return 1.0;
			}

			if ( pdAngle != 180.0 )
			{
				return ( 1.0 - Math.Cos( pdAngle * Math.PI / 180.0 ) );
			}

			return 2.0;
		}

		public void Clear()
		{
			m_lstInstructions.Clear();
			objIndex = -1;
			m_bProcessCommands = false;
		}

		public void JobCommandsToObject( ArrayList jobCommands )
		{
			foreach ( AtCommand oJobCommand in jobCommands )
			{
				m_lstInstructions.Add( oJobCommand );
			}
		}
		
		/// <summary>
		/// Adds the vector length, jump, mark and poly delays to the vector commands and
		/// removes the delay setup opcodes from the instruction list.
		/// </summary>
		private void ProcessCommands()
		{
			AtCommand		oCommand;
			uint			uiLength;
			short			siDelayDiff;
			short			siLengthHigh;
			short			siLengthLow;
			double			dAngle;
			double			dAngleDiff;
			LECOpcodes		oOpcode;
			short 			siLongJumpDelay = 0; //Jump Delay
			short 			siLongPolyDelay = 0; //Poly Delay
			bool 			bUseVariJumpDelay = false;
			short 			siVariShortJumpDelay = 0;
			short 			siVariLongJumpDelay = 0;
			short 			siVariDistance = 0;
			bool 			bUseVariPolyDelay = false;
			ArrayList    	alDelayIndexes = new ArrayList();
			AtCommand    	currCommand = null;
			double			dLastAngle = 0;
			int    			iMarkCount = 1;
			int    			iTotalCommands = 0;

			foreach ( object objCommand in m_lstInstructions )
			{
				oCommand = (AtCommand)objCommand;

				oOpcode = oCommand.Opcode;
				switch ( oOpcode )
				{
					case LECOpcodes.SetPolyDelay:
						siLongPolyDelay = (short)oCommand.Parameters[ 0 ];
						// Indexes are positions in the list before any removal, so the loop below
						// removes them last first.
						alDelayIndexes.Add( iTotalCommands );
						break;

					case LECOpcodes.SetVariPolyDelayFlag:
						bUseVariPolyDelay = ( (short)oCommand.Parameters[ 0 ] != 0 );
						alDelayIndexes.Add( iTotalCommands );
						break;

					case LECOpcodes.SetJumpDelay:
						siLongJumpDelay = (short)oCommand.Parameters[ 0 ];
						alDelayIndexes.Add( iTotalCommands );
						break;

					case LECOpcodes.SetVariJumpDelay:
						siVariLongJumpDelay = (short)oCommand.Parameters[ 0 ];
						siVariDistance = (short)oCommand.Parameters[ 1 ];
						bUseVariJumpDelay = ( siVariDistance != 0 );
						alDelayIndexes.Add( iTotalCommands );
						break;

					case LECOpcodes.SetMarkDelay:
						siVariShortJumpDelay = (short)oCommand.Parameters[ 0 ];
						alDelayIndexes.Add( iTotalCommands );
						break;

					case LECOpcodes.LaserOn:
					case LECOpcodes.LongDelay:
						// Prepends a 0 parameter; this is done on every pass, so it relies on the
						// single pass guarded by m_bProcessCommands.
						oCommand.Parameters.Insert( 0, (short)0 );
						break;

					case LECOpcodes.WaitForMotfCount:
					case LECOpcodes.SetMotfCalFactor:
						oCommand.Parameters.Insert( 0, (short)0 );
						break;
							
					case LECOpcodes.JumpAbs:
					case LECOpcodes.MarkAbs:
						uiLength = 0;
						// Length is from the previous vector end point. After a jump currCommand
						// is null, so the jump that starts a figure gets length 0.
						if ( currCommand != null )
						{
							uiLength = (uint)( CalcLength( (short)currCommand.Parameters[ 0 ], 
								(short)currCommand.Parameters[ 1 ], (short)oCommand.Parameters[ 0 ], 
								(short)oCommand.Parameters[ 1 ] ) );
						}
						
						if ( oCommand.Opcode == LECOpcodes.JumpAbs )
						{
							// A jump starts a new figure: no corner delay is written back onto the
							// vector before it.
							currCommand = null;
							dLastAngle = 0;
							iMarkCount = 1;
						}

						// Only commands with just X and Y get the [2] slot, so one that already
						// carries it is not shifted.
						if ( oCommand.Parameters.Count == 2 )
						{
							siDelayDiff = 0;
							oCommand.Parameters.Add( siDelayDiff );
						}

						siLengthHigh = 0;
						siLengthLow = 0;
						if ( uiLength != 0 )
						{
							// Splits into two 16-bit words. Example: 70000 gives high 1, low 4464.
							siLengthHigh = (short)( (int)( uiLength & 0xFFFF0000 ) >> 16 );
							siLengthLow = (short)( uiLength & 0xFFFF );
						}
						oCommand.Parameters.Add( siLengthLow );
						oCommand.Parameters.Add( siLengthHigh );
						if ( currCommand != null )
						{
							if ( bUseVariPolyDelay )
							{
								dAngle = CalcAngle( (short)currCommand.Parameters[ 0 ], 
									(short)currCommand.Parameters[ 1 ], (short)oCommand.Parameters[ 0 ], 
									(short)oCommand.Parameters[ 1 ] );
								// iMarkCount is 2 for the first vector after a jump, so the corner
								// delay at [5] is written back onto the previous vector from the
								// second one on.
								if ( iMarkCount > 2 )
								{
									dAngleDiff = ( dLastAngle > dAngle ) ? dLastAngle - dAngle : dAngle - dLastAngle;
									// Turns above 180 are folded back. Example: 270 becomes 90.
									if ( dAngleDiff > 180.0 )
									{
										dAngleDiff = 360.0 - dAngleDiff;
									}
									currCommand.Parameters[ 5 ] = (short)( CalcScaleDelay( dAngleDiff ) * siLongPolyDelay );
								}
								dLastAngle = dAngle;
							}
							else 
							{
								if ( iMarkCount > 2 )
								{
									currCommand.Parameters[ 5 ] = siLongPolyDelay;
								}
							}
						}

						if ( oCommand.Opcode != LECOpcodes.JumpAbs )
						{
							// Mark vectors carry the mark delay in [5]; it may be replaced by the
							// corner delay once the next vector is seen.
							oCommand.Parameters.Add( siVariShortJumpDelay );
						}
						else if ( uiLength != 0 && bUseVariJumpDelay && (short)uiLength < siVariDistance )
						{
							// The length is multiplied before dividing by the distance. Example:
							// long 100, vari 40, distance 20 and a length of 10 give 30.
							oCommand.Parameters.Add( (short)( (long)uiLength * 
								( siLongJumpDelay - siVariLongJumpDelay ) / siVariDistance ) );
						}
						else
						{
							oCommand.Parameters.Add( siLongJumpDelay );
						}
						currCommand = oCommand;
						iMarkCount++;
						break;
				}

				iTotalCommands++;
			}

			// Remove opcodes associated with poly calcs
			for ( int i = alDelayIndexes.Count; i > 0; i-- )
			{
				m_lstInstructions.RemoveAt( (int)alDelayIndexes[ i - 1 ] );
			}
			m_bProcessCommands = true;
		}

		/// <returns>Byte array</returns>
		public byte[] ToBytes()
		{
			byte[] abCommandBytes;
			ArrayList lstCommandBytes = new ArrayList();
			ArrayList alCommands;
			int iSize = 0;

			alCommands = ToCommands();

			foreach ( AtCommand oCommand in alCommands )
			{
				abCommandBytes = oCommand.ToBytes();
				iSize += abCommandBytes.Length;
				lstCommandBytes.Add( abCommandBytes );
			}

			byte[] abBuff = new byte[ iSize ];
			int iIndex = 0;
			foreach ( byte[] abData in lstCommandBytes )
			{
				Array.Copy( abData, 0, abBuff, iIndex, abData.Length );
				iIndex += abData.Length;
			}

			return abBuff;
		}

		/// <summary>
		/// Returns a new list holding the same command objects, so changes to them show in this
		/// object.
		/// </summary>
		public ArrayList ToCommands()
		{
			ArrayList  lstCommands = new ArrayList();
			AtCommand  currCommand;
			
			if ( !m_bProcessCommands )
			{
				// We need to calc the poly delay and scale delay opcodes.
				ProcessCommands();
			}

			foreach ( object objCommand in m_lstInstructions )
			{
				currCommand = (AtCommand)objCommand;
				lstCommands.Add( currCommand );
			}

			return lstCommands;
		}
		#endregion
	}
}
