/*
 * Helpers for the most-significant-byte-first numbers in .big directories, for padding lengths to
 * 128 or 256 bytes, and for all-digit file names.
 */
using System.IO;

namespace CommentaryMaster
{
	public class Utils
	{
		public static uint ToBigEndian( byte msb, byte lsb )
		{
			return (uint)msb * 256 + lsb;
		}

		public static uint ToBigEndian( byte b1, byte b2, byte b3, byte b4 )
		{
			// For example, bytes 00 00 00 14 give 20.
			return ((uint)b1 * 256 + b2) * 256 * 256 + (uint)b3 * 256 + b4;
		}

		public static int FileNameToInt( string filename )
		{
			int fileNameLength = filename.Length;

			char[] c = filename.ToCharArray(0,fileNameLength);
			int value = 0;

			for( int i=0; i<fileNameLength; i++ )
			{
				// Any non-digit gives -1. An empty name gives 0.
				if( c[i] < '0' || c[i] > '9' )
					return -1;

				value = value * 10 + (c[i] - '0');
			}

			return value;
		}

		public static string IntToFileName( uint n )
		{
			// For example, 42 gives "00042" and 123456 gives "123456". Values above 999999 give
			// null.
			if( n <= 99999 )
				return n.ToString("00000");
			else if( n <= 999999 )
				return n.ToString("000000");

			return null;
		}
		/// <summary>
		/// Adding 127 and then clearing the low seven bits rounds up: 130 becomes 256, and 128
		/// stays 128.
		/// </summary>
		public static uint RoundUp128(uint v) { return (v + 127) & ~127u; }
		public static uint RoundUp256(uint v) { return (v + 255) & ~255u; }

		public static void WriteBigEndian( BinaryWriter w, uint n )
		{
			byte msb = (byte)( (n & 0xff000000) >> 24 );
			byte  b2 = (byte)( (n & 0xff0000) >> 16 );
			byte  b1 = (byte)((n & 0xff00) >> 8 );
			byte lsb = (byte)(n & 0xff);

			w.Write(msb);
			w.Write(b2);
			w.Write(b1);
			w.Write(lsb);
		}

		public static void WriteShortBigEndian( BinaryWriter w, ushort n )
		{
			byte msb = (byte)((n & 0xff00) >> 8 );
			byte lsb = (byte)(n & 0xff);

			w.Write(msb);
			w.Write(lsb);
		}
	}
}
