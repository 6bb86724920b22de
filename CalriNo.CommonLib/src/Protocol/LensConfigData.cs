/*
 * Holds one lens's calibration values, which live in LensConfigReader members, and moves them
 * between three forms: a fixed 307-byte packet, a key/value text file and XML. The byte-array
 * constructor and ToBytes must use the same field order and offsets. The string constructor calls
 * FromFile, and FromFile and ToFile handle a small subset of the values. The static FindLensFile
 * finds a lens file in a folder by its name entry, using GetPrivateString. Every constructor sets
 * usCulture, which ToXML later uses to write the floats.
 */
using System;
using System.Xml;
using System.Globalization;
using System.IO;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Implements IBaseXmlWriter and IByteData over inherited state; ToBytes and the byte-array
	/// constructor read and write the inherited m_byteLensName directly rather than going through
	/// LensName.
	/// </summary>
	public class LensConfigData : LensConfigReader, IBaseXmlWriter, IByteData
	{
		#region Private data
		/// <summary>
		/// Fixed en-US culture so floats written to XML always use '.' as the decimal point,
		/// whatever the machine culture.
		/// </summary>
		private CultureInfo usCulture;
		#endregion

		#region Constructor/Destructor
		/// <summary>
		/// Leaves every lens value in its initial state and only prepares the culture that ToXML
		/// needs.
		/// </summary>
		public LensConfigData()
		{
			usCulture = new CultureInfo( "en-US", false );
		}

		/// <summary>
		/// Reads the fixed layout written by ToBytes: 256-byte name, 1-byte flag, four Int32, five
		/// Int16, six Single, 307 bytes in all, in machine byte order. The name keeps only
		/// ValueLength bytes of its field, yet the offset always moves on by 256.
		/// </summary>
		public LensConfigData( byte[] pbPacketStream )
		{
			usCulture = new CultureInfo( "en-US", false );
			int iOffset = 0;
			
			int iLength = CalriNo.CommonLib.Extension.ArrayEx.ValueLength( pbPacketStream, iOffset, 256 );
			m_byteLensName = new byte[ iLength ];
			Array.Copy( pbPacketStream, iOffset, m_byteLensName, 0, iLength );
			// Moving on by the full 256 rather than iLength keeps every later field at a fixed
			// offset. Example: a 10-byte name still puts the flag at offset 256.
			iOffset += 256;

			// One byte, read as true when it is nonzero.
			CalibrateFlag = BitConverter.ToBoolean( pbPacketStream, iOffset );
			iOffset++;

			// The four Int32 values sit at offsets 257, 261, 265 and 269, so they are not 4-byte
			// aligned; BitConverter reads from any offset.
			KFactor = BitConverter.ToInt32( pbPacketStream, iOffset );
			iOffset += 4;

			ZKFactor = BitConverter.ToInt32( pbPacketStream, iOffset );
			iOffset += 4;

			FocalLength = BitConverter.ToInt32( pbPacketStream, iOffset );
			iOffset += 4;

			Aperture = BitConverter.ToInt32( pbPacketStream, iOffset );
			iOffset += 4;

			// ZMode is at 273, and the four Int16 table offsets follow at 275, 277, 279 and 281.
			ZMode = BitConverter.ToInt16( pbPacketStream, iOffset );
			iOffset += 2;

			Table1XOffset = BitConverter.ToInt16( pbPacketStream, iOffset );
			iOffset += 2;

			Table1YOffset = BitConverter.ToInt16( pbPacketStream, iOffset );
			iOffset += 2;

			Table2XOffset = BitConverter.ToInt16( pbPacketStream, iOffset );
			iOffset += 2;

			Table2YOffset = BitConverter.ToInt16( pbPacketStream, iOffset );
			iOffset += 2;

			// The six Single values run from 283 up to 307. No length check is made, so a packet
			// shorter than 307 bytes makes BitConverter throw partway through, after some values
			// are already set.
			Table1XGain = BitConverter.ToSingle( pbPacketStream, iOffset );
			iOffset += 4;

			Table1YGain = BitConverter.ToSingle( pbPacketStream, iOffset );
			iOffset += 4;

			Table2XGain = BitConverter.ToSingle( pbPacketStream, iOffset );
			iOffset += 4;

			Table2YGain = BitConverter.ToSingle( pbPacketStream, iOffset );
			iOffset += 4;

			Table1Rotation = BitConverter.ToSingle( pbPacketStream, iOffset );
			iOffset += 4;

			Table2Rotation = BitConverter.ToSingle( pbPacketStream, iOffset );
			iOffset += 4;
		}

		/// <summary>
		/// An empty path or a missing file leaves every value at its default without error.
		/// </summary>
		public LensConfigData( string pstrPathFile )
		{
			usCulture = new CultureInfo( "en-US", false );
            // Length is read before anything else, so a null path throws here instead of being
            // treated as empty.
            if ( pstrPathFile.Length > 0 && File.Exists( pstrPathFile ) )
			{
				FromFile( pstrPathFile );
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Copies the values into calling object.
		/// </summary>
		/// <param name="obj">must be of object type LensConfigData</param>
		public void Copy( object obj )
		{
			// Null or any other runtime type, subclasses included, is ignored with no copy and no
			// error.
			if ( obj == null || GetType() != obj.GetType() )
			{
				return;
			}
			
			LensConfigData  oMatch;

			oMatch = (LensConfigData)obj;
			// Copies all seventeen values that the packet and the XML hold, LensName included.
			Table1Rotation	= oMatch.Table1Rotation;
			Table2Rotation	= oMatch.Table2Rotation;
			Aperture		= oMatch.Aperture;
			ZMode			= oMatch.ZMode;
			CalibrateFlag	= oMatch.CalibrateFlag;
			Table1XGain		= oMatch.Table1XGain;
			Table1XOffset	= oMatch.Table1XOffset;
			Table1YGain		= oMatch.Table1YGain;
			Table1YOffset	= oMatch.Table1YOffset;
			FocalLength		= oMatch.FocalLength;
			KFactor			= oMatch.KFactor;
			LensName		= oMatch.LensName;
			Table2XGain		= oMatch.Table2XGain;
			Table2XOffset	= oMatch.Table2XOffset;
			Table2YGain		= oMatch.Table2YGain;
			Table2YOffset	= oMatch.Table2YOffset;
			ZKFactor		= oMatch.ZKFactor;
		}

		/// <summary>
		/// Finds the lens file whose lens name matches the display name.
		/// </summary>
		/// <param name="pstrDisplayName"></param>
		/// <param name="pstrPath">Path to where all the lens config files stored.
		/// Note: Can be null for environments that do not support folder scanning.</param>
		/// <param name="pstrSuggestedFile">File name with extension.</param>
		/// <returns>File name of the matching lens file, or an empty string.</returns>
		public static string FindLensFile( string pstrDisplayName, string pstrPath, 
			string pstrSuggestedFile )
		{
			string		strFile;
			string		strFriendlyName;
			string[]      asPathArray;

			// Either argument empty, or no path, means no search and an empty result.
			if ( pstrDisplayName.Length == 0 || String.IsNullOrEmpty( pstrPath ) )
			{
				return "";
			}

			// The suggested file is tried first, and a match there skips the folder scan. An
			// extensionless name is checked with ".txt" appended, but it is returned as it was
			// passed: "lensA" is checked as lensA.txt and returned as "lensA".
			if ( pstrSuggestedFile.Length > 0 )
			{
				strFile = Path.Combine( pstrPath, pstrSuggestedFile );
				if ( Path.GetExtension( pstrSuggestedFile ).Length == 0 )
				{
					strFile += ".txt";
				}

				if ( File.Exists( strFile ) )
				{
					strFriendlyName = GetPrivateString( strFile, "name" );
					// String.CompareTo is culture-sensitive and case-sensitive, so names that
					// differ only in case do not match.
					if ( strFriendlyName.CompareTo( pstrDisplayName ) == 0 )
					{
						return pstrSuggestedFile;
					}
				}
			}

			// Try all files..
			asPathArray = Directory.GetFiles( pstrPath, "*.txt" );
			// First file in Directory.GetFiles order whose name entry matches wins.
			if ( asPathArray.Length > 0 )
			{
				foreach ( string strPathFile in asPathArray )
				{
					strFriendlyName = GetPrivateString( strPathFile, "name" );
					if ( strFriendlyName.CompareTo( pstrDisplayName ) == 0 )
					{
						// Returns only the file name, not the full path, in the same form as the
						// suggested-file result.
						return Path.GetFileName( strPathFile );
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Loads the lens settings from the specified file
		/// </summary>
		/// <param name="pstrFileName">FullPathFileName</param>
		public void FromFile( string pstrFileName )
		{
			string			 line;
			int				 start;
			StreamReader 	 file = null;

			try
			{
				// Each line is split at its first '=', so "aperture=25" sets Aperture to 25. Lines
				// without '=' and unknown keys are skipped.
				file = new StreamReader( pstrFileName );
				line = file.ReadLine();
				while ( line != null )
				{
					start = line.IndexOf('=');
					if (start >= 0)
					{
						// Keys are compared exactly, so a key with surrounding spaces or a
						// different case is ignored.
						string Param_Name = line.Substring( 0, start );
						string Param_Val = line.Substring(start + 1);

						if ( Param_Name.CompareTo( "calfactor" ) == 0 )
						{
							// Convert.ToInt32 throws on text that is not numeric or is out of
							// range. The catch then stops the read, and values set from earlier
							// lines are kept.
							KFactor = Convert.ToInt32( Param_Val );
						}
						else if ( Param_Name.CompareTo( "zcalfactor" ) == 0 )
						{
							ZKFactor = Convert.ToInt32( Param_Val );
						}
						else if ( Param_Name.CompareTo( "name" ) == 0 )
						{
							LensName = Param_Val;
						}
						else if ( Param_Name.CompareTo( "focallength" ) == 0 )
						{
							FocalLength = Convert.ToInt32( Param_Val );
						}
						else if ( Param_Name.CompareTo( "aperture" ) == 0 )
						{
							Aperture = Convert.ToInt32( Param_Val );
						}
						else if ( Param_Name.CompareTo("3D") == 0 )
						{
							// ZMode is an Int16, so a value outside -32768..32767 throws
							// OverflowException and ends the read the same way.
							ZMode = Convert.ToInt16( Param_Val );
						}
					}
					line = file.ReadLine();
				}
				// On success the reader is closed here, because no using block or finally covers
				// it.
				file.Close();
			}
			catch
			{
				// Every error, a missing file included, is swallowed. The reader is closed if it
				// was opened, and the method returns normally with whatever values were already
				// read.
				if ( file != null )
				{
					file.Close();
				}
			}
		}

		/// <summary>
		/// Returns the text after the key's length, so the key is expected at the start of the
		/// line. Returns an empty string when not found or on any read error.
		/// </summary>
		private static string GetPrivateString( string pstrPathFile,  string pstrName )
		{
			try
			{
				// The using block disposes the reader on the early return too, so the Close after
				// the loop runs only when no line matched.
				using ( StreamReader file = new StreamReader( pstrPathFile ) )
				{
					string strLine = file.ReadLine();
					while ( strLine != null )
					{
						String strTempText = pstrName + "0x03d";
						if ( strLine.IndexOf( strTempText ) >= 0 )
						{
							return strLine.Substring( strTempText.Length );
						}
						strLine = file.ReadLine();
					}
					file.Close();
				}
			}
			catch
			{
			}

			// Reached both when no line holds the key and after any exception, so callers cannot
			// tell the two apart.
			return "";
		}

		public virtual byte[] ToBytes()
		{
			// BitConverter gives 1, 4, 2 and 4 bytes for bool, int, short and float, so the buffer
			// is 256 + 1 + 16 + 10 + 24 = 307 bytes, in machine byte order.
			byte[] abCalibrateFlag	= BitConverter.GetBytes( CalibrateFlag );  
			byte[] abKFactor	= BitConverter.GetBytes( KFactor );  
			byte[] abZKFactor	= BitConverter.GetBytes( ZKFactor );  
			byte[] abFocalLength	= BitConverter.GetBytes( FocalLength );  
			byte[] abAperture	= BitConverter.GetBytes( Aperture );  
			byte[] abZMode	= BitConverter.GetBytes( ZMode );  
			byte[] abTable1XOffset	= BitConverter.GetBytes( Table1XOffset );  
			byte[] abTable1YOffset	= BitConverter.GetBytes( Table1YOffset );  
			byte[] abTable2XOffset	= BitConverter.GetBytes( Table2XOffset );  
			byte[] abTable2YOffset	= BitConverter.GetBytes( Table2YOffset );  
			byte[] abTable1XGain	= BitConverter.GetBytes( Table1XGain );  
			byte[] abTable1YGain	= BitConverter.GetBytes( Table1YGain );  
			byte[] abTable2XGain	= BitConverter.GetBytes( Table2XGain );  
			byte[] abTable2YGain	= BitConverter.GetBytes( Table2YGain );  
			byte[] abTable1Rotation	= BitConverter.GetBytes( Table1Rotation );  
			byte[] abTable2Rotation	= BitConverter.GetBytes( Table2Rotation );  

			// Layout must stay in step with the byte-array constructor. The name field is 256
			// bytes whatever the name length; unused bytes stay zero.
			byte[] abBuff = new byte[ 256 + 
										abCalibrateFlag.Length + abKFactor.Length + 
										abZKFactor.Length + abFocalLength.Length + 
										abAperture.Length + abZMode.Length + 
										abTable1XOffset.Length + abTable1YOffset.Length + 
										abTable2XOffset.Length + abTable2YOffset.Length + 
										abTable1XGain.Length + abTable1YGain.Length + 
										abTable2XGain.Length + abTable2YGain.Length + 
										abTable1Rotation.Length + abTable2Rotation.Length];
			int iIndex = 0;
			// Only the name's own bytes are copied, starting at offset 0 of the buffer.
			Array.Copy( m_byteLensName, 0, abBuff, iIndex, m_byteLensName.Length );
			iIndex += 256;
			Array.Copy( abCalibrateFlag, 0, abBuff, iIndex, abCalibrateFlag.Length );
			iIndex += abCalibrateFlag.Length;
			Array.Copy( abKFactor, 0, abBuff, iIndex, abKFactor.Length );
			iIndex += abKFactor.Length;
			Array.Copy( abZKFactor, 0, abBuff, iIndex, abZKFactor.Length );
			iIndex += abZKFactor.Length;
			Array.Copy( abFocalLength, 0, abBuff, iIndex, abFocalLength.Length );
			iIndex += abFocalLength.Length;
			Array.Copy( abAperture, 0, abBuff, iIndex, abAperture.Length );
			iIndex += abAperture.Length;
			Array.Copy( abZMode, 0, abBuff, iIndex, abZMode.Length );
			iIndex += abZMode.Length;
			Array.Copy( abTable1XOffset, 0, abBuff, iIndex, abTable1XOffset.Length );
			iIndex += abTable1XOffset.Length;
			Array.Copy( abTable1YOffset, 0, abBuff, iIndex, abTable1YOffset.Length );
			iIndex += abTable1YOffset.Length;
			Array.Copy( abTable2XOffset, 0, abBuff, iIndex, abTable2XOffset.Length );
			iIndex += abTable2XOffset.Length;
			Array.Copy( abTable2YOffset, 0, abBuff, iIndex, abTable2YOffset.Length );
			iIndex += abTable2YOffset.Length;
			Array.Copy( abTable1XGain, 0, abBuff, iIndex, abTable1XGain.Length );
			iIndex += abTable1XGain.Length;
			Array.Copy( abTable1YGain, 0, abBuff, iIndex, abTable1YGain.Length );
			iIndex += abTable1YGain.Length;
			Array.Copy( abTable2XGain, 0, abBuff, iIndex, abTable2XGain.Length );
			iIndex += abTable2XGain.Length;
			Array.Copy( abTable2YGain, 0, abBuff, iIndex, abTable2YGain.Length );
			iIndex += abTable2YGain.Length;
			Array.Copy( abTable1Rotation, 0, abBuff, iIndex, abTable1Rotation.Length );
			iIndex += abTable1Rotation.Length;
			Array.Copy( abTable2Rotation, 0, abBuff, iIndex, abTable2Rotation.Length );
			// iIndex now equals 307, the buffer length, which confirms that every field was
			// placed.
			iIndex += abTable2Rotation.Length;
			
			return abBuff;
		}

		public void ToFile( string pstrFileName )
		{
			StreamWriter 	file = null;

			// A write error closes the file and is passed on to the caller.
			try
			{
				// Passing false overwrites any existing file instead of appending to it.
				file = new StreamWriter( pstrFileName, false );    // Open with write access
				file.WriteLine( "Copyright 0x0a9 2008 Sample Optics Ltd." );
				file.WriteLine( "Lens Correction File" );
				// The date follows the current culture's short date format.
				file.WriteLine( "Created " + DateTime.Now.ToShortDateString() );
				file.WriteLine( "" );
				// Only the name and five numeric values are written. CalibrateFlag and the table
				// offsets, gains and rotations are not stored in the text file.
				file.WriteLine( "name0x03d" + LensName );
				file.WriteLine( "aperture0x03d" + Aperture.ToString() );
				file.WriteLine( "focallength0x03d" + FocalLength.ToString() );
				file.WriteLine( "calfactor0x03d" + KFactor.ToString() );
				file.WriteLine( "zcalfactor0x03d" + ZKFactor.ToString() );
				file.WriteLine( "3D0x03d" + ZMode.ToString() );
				file.Close();
			}
			catch
			{
				if ( file != null )
				{
					file.Close();
				}
				// A bare throw rethrows the original exception with its stack trace after the file
				// is closed.
				throw;
			}
		}

		public virtual string ToXML()
		{
			// Uses an indent of 0, the same as the overload that takes puiTabIndent with 0.
			return XmlHelper.ToXML( this, 0, false );
		}

		public virtual string ToXML( uint puiTabIndent )
		{
			return XmlHelper.ToXML( this, puiTabIndent, false );
		}

		/// <summary>
		/// Integers use the current culture; only the floats use en-US.
		/// </summary>
		public virtual void ToXML( XmlTextWriter poWrite, uint puiTabIndent )
		{
			string	strIndent;

			// Each element starts on a new line one tab deeper than puiTabIndent. The final
			// whitespace goes back to the base indent so that the caller's closing tag lines up.
			strIndent = XmlHelper.Indent( puiTabIndent );

			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString( "LensName", LensName );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			bool bCalibrateFlag = CalibrateFlag;
			// bool.ToString writes "True" or "False".
			poWrite.WriteElementString( "CalFlag", bCalibrateFlag.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			int iKFactor = KFactor;
			poWrite.WriteElementString( "KFactor", iKFactor.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			int iZKFactor = ZKFactor;
			poWrite.WriteElementString( "ZKFactor", iZKFactor.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			int iFocalLength = FocalLength;
			poWrite.WriteElementString( "FocalLen", iFocalLength.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			int iAperture = Aperture;
			poWrite.WriteElementString( "Aperture", iAperture.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			short siZMode = ZMode;
			poWrite.WriteElementString( "ZMode", siZMode.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			short siTable1XOffset = Table1XOffset;
			poWrite.WriteElementString( "Tbl1XOff", siTable1XOffset.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			short siTable1YOffset = Table1YOffset;
			poWrite.WriteElementString( "Tbl1YOff", siTable1YOffset.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			short siTable2XOffset = Table2XOffset;
			poWrite.WriteElementString( "Tbl2XOff", siTable2XOffset.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			short siTable2YOffset = Table2YOffset;
			poWrite.WriteElementString( "Tbl2YOff", siTable2YOffset.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			float fTable1XGain = Table1XGain;
			// With usCulture a gain of 1.5 is written as "1.5", even on a machine that uses a
			// comma as the decimal separator.
			poWrite.WriteElementString( "Tbl1XGain", fTable1XGain.ToString( usCulture ) );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			float fTable1YGain = Table1YGain;
			poWrite.WriteElementString( "Tbl1YGain", fTable1YGain.ToString( usCulture ) );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			float fTable2XGain = Table2XGain;
			poWrite.WriteElementString( "Tbl2XGain", fTable2XGain.ToString( usCulture ) );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			float fTable2YGain = Table2YGain;
			poWrite.WriteElementString( "Tbl2YGain", fTable2YGain.ToString( usCulture ) );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			float fTable1Rotation = Table1Rotation;
			poWrite.WriteElementString( "Tbl1Rotation", fTable1Rotation.ToString( usCulture ) );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			float fTable2Rotation = Table2Rotation;
			poWrite.WriteElementString( "Tbl2Rotation", fTable2Rotation.ToString( usCulture ) );
			poWrite.WriteWhitespace( "\r\n" + strIndent );
		}

		public virtual string ToXMLFooter()
		{
			// Builds the footer text through XmlHelper using only this object.
			return XmlHelper.ToXMLFooter( this );
		}

		public virtual void ToXMLFooter( XmlTextWriter poWrite )
		{
			XmlHelper.ToXMLFooter( poWrite );
		}

		public virtual void ToXMLHeader( XmlTextWriter poWrite )
		{
			// Passes this object's Type and Version to XmlHelper, which writes them into the
			// header.
			XmlHelper.ToXMLHeader( poWrite, Type, Version );
		}

		public virtual string ToXMLHeader()
		{
			return XmlHelper.ToXMLHeader( this );
		}
		#endregion
	}
}
