/*
 * Holds a 65 by 65 grid of 3D correction offsets, fills it from XML and packs it into fixed-size
 * binary records. The string and stream FromXML overloads wrap their input in an XmlTextReader and
 * share one parser, which sets the X, Y or Z of successive points from comma-separated text.
 * ProcessCorrectData writes a table axis by axis into a caller's buffer across repeated calls,
 * with piIndexOpcode as the cursor carried between them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
	public class CorrTableReader : BaseConfig, IBaseXmlReader
	{
		public const uint Opcode = 0x0d;
		#region Members

		Point3D[]			m_lstCorrectOffsets;
		string				m_strDefaultFileName;
		static readonly string	m_strDisplayName;
		public readonly int	Points;
		string				m_strType;
		string				m_strVersion;
		public readonly int	TotalPoints;

		#endregion

		#region Construction

		public CorrTableReader() 
		{
			m_strDefaultFileName = "CorrectionTable.xml";
			m_strType = "CorrTableData";
			m_strVersion = "1.0";

			// 65 points per side give 4225 grid points, all starting at zero.
			Points = 65;
			TotalPoints = Points * Points;
			m_lstCorrectOffsets = new Point3D[TotalPoints];
			for( int i=0; i<TotalPoints; i++)
			{
				m_lstCorrectOffsets[i] = new Point3D( 0.0, 0.0, 0.0);
			}
			
		}

		static CorrTableReader()
		{
			m_strDisplayName = "Correction Table";
		}

		#endregion

		#region Properties

		protected Point3D[] CorrectOffsets
		{
			get
			{
				return m_lstCorrectOffsets;
			}
			set
			{
				m_lstCorrectOffsets = value;
			}
		}


		public override string DefaultFileName
		{
			get
			{
				return m_strDefaultFileName; 
			}
		}

		public static string DisplayName
		{
			get
			{
				return m_strDisplayName; 
			}
		}

		/// <summary>
		/// Out-of-range reads give null and out-of-range writes are ignored. A value that is not a
		/// Point3D is stored as null.
		/// </summary>
		public object this[int index]
		{
			get
			{
				if( index >= m_lstCorrectOffsets.Length )
					return null;
				else if( index < 0 )
					return null;

				return m_lstCorrectOffsets[index];
			}
			set
			{
				if( index < 0 || index >= m_lstCorrectOffsets.Length)
					return;

				m_lstCorrectOffsets[index] = value as Point3D;
			}
		}

		public override string Type
		{
			get
			{
				return m_strType;
			}
		}

		public override string Version
		{
			get
			{
				return m_strVersion;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// An axis element picks which coordinate the next text node fills, starting again at point
		/// 0. The choice is then cleared, so later text is ignored until another axis element
		/// appears. Example: an x-axis element holding 1.5, 2 sets X of points 0 and 1. Fewer than
		/// 4225 values leave later points unchanged, and more run past the array and throw.
		/// </summary>
		public void FromXML( XmlTextReader pxmlRead)
		{
			string[] strSplit;

			pxmlRead.XmlResolver = null;

			int iIndex = 0;
			while( true)
			{
				// Handle each element, moving on until a non-element node is reached.
				while( pxmlRead.NodeType == XmlNodeType.Element)
				{
					switch( pxmlRead.Name)
					{
						case "Data":
							// A missing type, or one other than CorrTableData, throws
							// FormatException.
							if( String.Compare( pxmlRead.GetAttribute("type"), Type) != 0)
								throw new FormatException( 
									"Parsing " + pxmlRead.GetAttribute("type") + 
									" when expecting " + Type );
							break;

						case "x-axis":
							iIndex = 1;
							break;
					
						case "y-axis":
							iIndex = 2;
							break;
					
						case "z-axis":
							iIndex = 3;
							break;
					}

					// Move to the next node on the stream.
					pxmlRead.Read();
				}

				if( pxmlRead.NodeType == XmlNodeType.Text && iIndex > 0)
				{
					char[] splitter = {','};
					strSplit = pxmlRead.Value.Split(splitter);
					int i = 0; 
					foreach( string strVal in strSplit)
					{
						// Parsed with the invariant culture, as CorrTableData writes them.
						double dVal = Convert.ToDouble( strVal.Trim(), CultureInfo.InvariantCulture);
						switch( iIndex )
						{
							case 1:
								m_lstCorrectOffsets[i].X = dVal;
								break;
							case 2:
								m_lstCorrectOffsets[i].Y = dVal;
								break;
							case 3:
								m_lstCorrectOffsets[i].Z = dVal;
								break;
						}
						i++;
					}
					iIndex = 0;
				}

				// Move to the next node on the stream.
				if( !pxmlRead.Read())
					return;
			}
		}

		public virtual void FromXML( string pstrData)
		{
			// An empty string leaves the table unchanged.
			if( pstrData.Length == 0 )
				return;

			StringReader prdrData = new StringReader( pstrData);
			XmlTextReader pxmlRead = new XmlTextReader( prdrData);
			this.FromXML( pxmlRead);
			pxmlRead.Close();
			prdrData.Close();
		}
		
		public virtual void FromXML( StreamReader poData)
		{
			XmlTextReader pxmlRead = new XmlTextReader( poData);
			this.FromXML( pxmlRead);
			pxmlRead.Close();
		}

		/// <summary>
		/// Writes the table into pbyteBuf in chunks and can resume. Records before piIndexOpcode
		/// are skipped, and when the buffer is full piIndexOpcode is left at the first record not
		/// written so the next call carries on. There are 1 + 4225*3 = 12676 slots, and slot 0 is a
		/// placeholder that writes no bytes.
		/// </summary>
		public void ProcessCorrectData( CorrTableReader poCorrect, int piTableId, ref byte[] pbyteBuf, out int piBufSize, ref int piIndexOpcode, out int piTotalOpcodes)
		{
			Logging.Instance.Log( 4, "DataThread.ProcessCorrectData() called.");
			// Sizes and values come from poCorrect, not from this instance's own table.
			piTotalOpcodes = 1 + poCorrect.TotalPoints*3;
			piBufSize = 0;
			try
			{
				byte[] pbyteOpcode;

				// Skip any opcodes we have already processed.
				int piCurIndexOpcode = 0;
				// The body runs once, and slot 0 only moves the counter to 1. The exception is a
				// start index of 0 or below with a buffer under 4 bytes: then piIndexOpcode
				// becomes -1 and nothing is written.
				while( true)
				{
					if( (piCurIndexOpcode >= piIndexOpcode) && ((piBufSize+4) > pbyteBuf.Length) )
					{
						piIndexOpcode = piCurIndexOpcode - 1;
						return;
					}
					piCurIndexOpcode++;
					break;
				}

				// Get the XCORR, YCORR, and ZCORR tables
				for( int j=0; j<3; j++)
				{
					// Write in the XCORR, YCORR and ZCORR opcode.
					for( int i=0; i<poCorrect.TotalPoints; i++)
					{
						// Point i on axis j is slot 1 + j*4225 + i. Example: a 100-byte buffer
						// starting at index 0 fits slots 1 to 10. Slot 11 would need bytes 100 to
						// 109, so the call returns with piIndexOpcode 11 and piBufSize 100.
						if( piCurIndexOpcode >= piIndexOpcode)
						{
							// Each record is 10 bytes in the machine's byte order: a 4-byte
							// opcode, a 2-byte point index (X uses 0 to 4224, Y 4225 to 8449, Z
							// 8450 to 12674) and a 4-byte value.
							if( (piBufSize + 10) > pbyteBuf.Length)
							{
								piIndexOpcode = piCurIndexOpcode;
								return;
							}
							pbyteOpcode = BitConverter.GetBytes( (int)LECOpcodes.SetCorrectionTable);
							Array.Copy( pbyteOpcode, 0, pbyteBuf, piBufSize, pbyteOpcode.Length);
							piBufSize += pbyteOpcode.Length;
							
							// Index into the point table.
							pbyteOpcode = BitConverter.GetBytes( (ushort)(i+poCorrect.TotalPoints*j) );
							Array.Copy( pbyteOpcode, 0, pbyteBuf, piBufSize, pbyteOpcode.Length);
							piBufSize += pbyteOpcode.Length;
							// Clamp to the 32-bit range and store as int.

							int iVal = 0;
							
							switch(j)
							{
								case 0:
									// Convert.ToInt32 rounds to the nearest integer with ties to
									// even, so 2.5 becomes 2 and 3.5 becomes 4.
									iVal = Convert.ToInt32( Math.Max( Math.Min( ((Point3D)poCorrect[i]).X, Int32.MaxValue), Int32.MinValue) );
									break;
								case 1:
                                    iVal = Convert.ToInt32( Math.Max( Math.Min( ((Point3D)poCorrect[i]).Y, Int32.MaxValue), Int32.MinValue));
									break;
								case 2:
									iVal = Convert.ToInt32( Math.Max( Math.Min( ((Point3D)poCorrect[i]).Z, Int32.MaxValue), Int32.MinValue));
									break;
							}

							pbyteOpcode = BitConverter.GetBytes( iVal);
						    Array.Copy( pbyteOpcode, 0, pbyteBuf, piBufSize, pbyteOpcode.Length);
						    piBufSize += pbyteOpcode.Length;
						}
						piCurIndexOpcode++;
					}
				}
				// Once the last record is written, piIndexOpcode equals piTotalOpcodes.
				piIndexOpcode = piCurIndexOpcode;
			}
			catch(Exception e)
			{
				// If an exception occurs, such as a NaN coordinate failing conversion,
				// piIndexOpcode keeps its entry value and piBufSize counts the bytes already
				// written.
				Logging.Instance.Log( Logging.ErrorLevels.Error, "DataThread.ProcessCorrectData() - Exception error 0x03d " + e.Message);
				Logging.Instance.Log( Logging.ErrorLevels.Error, e.ToString());
			}

		}

		#endregion
	}
}
