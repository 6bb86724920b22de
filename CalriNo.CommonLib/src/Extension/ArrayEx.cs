/*
 * Provides static helpers for raw byte buffers: comparing ranges of two arrays, allocating an
 * array that shrinks when memory runs out, copying a prefix into a larger array, and measuring
 * text up to a zero terminator. The two- and three-argument CompareTo overloads both pass their
 * work to the five-argument one. The single-encoding ValueLength overload defaults to UTF-16
 * little-endian.
 */
using System;
using System.Text;


namespace CalriNo.CommonLib.Extension
{
/// <summary>
/// Summary description for ArrayEx.
/// </summary>
public static class ArrayEx
{
	public static bool CompareTo( byte[] pbCmp1, byte[] pbCmp2 )
	{
		// Unequal lengths fail at once. Two empty arrays also give false, because start 0 is not
		// below length 0.
		if( pbCmp1.Length == pbCmp2.Length )
			return ArrayEx.CompareTo( pbCmp1, 0, pbCmp2, 0, pbCmp1.Length);
		return false;
	}

	/// <summary>
	/// Returns true when both ranges hold piMaxLength matching bytes, or when both run out early at
	/// the same remaining length and match to their ends. Example: comparing {1,2,3} with {1,2,3,4}
	/// and a max of 3 gives true. With a max of 0 the max becomes 4; the first array then has 3
	/// bytes left and the second 4, so the result is false.
	/// </summary>
	public static bool CompareTo( byte[] pbCmp1, int piCmp1Start, byte[] pbCmp2, int piCmp2Start, int piMaxLength )
	{
		int pi, pl2, pl1, pl;

		if( piMaxLength <= 0 )
			piMaxLength = pbCmp2.Length>pbCmp1.Length?pbCmp2.Length:pbCmp1.Length;

		if( piCmp1Start < 0 )
			piCmp1Start = 0;

		if( piCmp2Start < 0 )
			piCmp2Start = 0;
		
		if( piCmp1Start >= pbCmp1.Length )
			return false;

		if(	piCmp2Start >= pbCmp2.Length )
			return false;

		pl1 = pbCmp1.Length - piCmp1Start;
		pl2 = pbCmp2.Length - piCmp2Start;
		pl = piMaxLength;

		if( pl1 < piMaxLength)
		{
			if( pl2 >= piMaxLength)
                return false;

			if( pl1 != pl2)		// In this case, we don't have enough data to compare
			                    // so we can't be a match.
				return false;
	
			pl = pl1;
		}
		else
		{
			if( pl2 < piMaxLength)
				return false;
		}

		for(pi=0; pi<pl; pi++)
		{
			if( pbCmp1[piCmp1Start+pi] != pbCmp2[piCmp2Start+pi] )
				return false;
		}

		return true;
	}

	public static bool CompareTo( this byte[] pbCmp1, byte[] pbCmp2, int piMaxLength )
	{
		return ArrayEx.CompareTo( pbCmp1, 0, pbCmp2, 0, piMaxLength);
	}



	/// <summary>
	/// The result may be shorter than requested, because the size halves after each
	/// OutOfMemoryException (1000, then 500, then 250), so callers must read Length. A size of zero
	/// gives null.
	/// </summary>
	public static byte[] Create(int piMaximumSize)
	{
		byte [] pbyte;
		bool pblnRepeatTry;

		if( piMaximumSize == 0 )
			return null;

		pbyte = null;
		pblnRepeatTry = true;
		while(pblnRepeatTry)
		{
			try
			{
				pblnRepeatTry = false;
				pbyte = new byte[piMaximumSize];
			}
			catch(OutOfMemoryException )
			{
				pblnRepeatTry = true;
				piMaximumSize /= 2;
			}	
		}
		return pbyte;
	}

	/// <summary>
	/// Returns a new array that keeps the first piPreserveSize bytes and zero-fills the rest. The
	/// source must hold at least that many bytes, or Array.Copy throws.
	/// </summary>
	public static byte[] Resize(byte[] pbyteSrc, int piNewSize, int piPreserveSize)
	{
		if( piPreserveSize > piNewSize )
			piNewSize = piPreserveSize;


		byte[] pbyteTemp;
		pbyteTemp = null;
		if( piPreserveSize > 0 )
		{
			pbyteTemp = new byte[piPreserveSize];
			Array.Copy( pbyteSrc, 0, pbyteTemp, 0, piPreserveSize);
		}

		byte[] pbyteDes;
		pbyteDes = new byte[piNewSize];

		if( pbyteTemp != null )
	 		Array.Copy( pbyteTemp, 0, pbyteDes, 0, piPreserveSize);		

		return pbyteDes;
	}

	/// <summary>
	/// The piLength bytes from piCmpStart as ASCII text, as AtUpdate writes its names.
	/// </summary>
	public static string ValueString( this byte[] pbCmp, int piCmpStart, int piLength )
	{
		return Encoding.ASCII.GetString( pbCmp, piCmpStart, piLength );
	}

	public static int ValueLength( this byte[] pbCmp, int piCmpStart, int piLength )
	{
		return ArrayEx.ValueLength( pbCmp, piCmpStart, piLength, System.Text.Encoding.Unicode);
	}

	/// <summary>
	/// Counts the bytes before the first all-zero character unit, or returns piLength if there is
	/// none. A unit is 1 byte for ASCII, 2 for UTF-16, and otherwise the encoding's maximum per
	/// character. Example: UTF-16 bytes 'A',0,'B',0,0,0 with a length of 6 give 4.
	/// </summary>
	public static int ValueLength( this byte[] pbCmp, int piCmpStart, int piLength, System.Text.Encoding poType )
	{
		int pi, pj, pk;
		bool pbOrc;
		
		pk = poType.GetMaxByteCount(1);
		if( poType == Encoding.ASCII)
			pk = 1;
		if( poType == Encoding.Unicode)
			pk = 2;


		
		pi = piCmpStart;
		while( pi < piCmpStart+piLength )
		{
			pbOrc = true;
			for(pj=pi; pj<pi+pk && pj<pbCmp.Length; pj++)
			{
				if( pbCmp[pj] == 0 )
					continue;
				else
				{
					pbOrc = false;
					break;
				}
			}
			if( pbOrc == true )
				break;

			pi += pk;
		}
		if( pi < piCmpStart+piLength )
			return (pi-piCmpStart);

		return piLength;
	}
}
}
