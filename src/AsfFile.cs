using System.IO;


namespace CommentaryMaster
{
	/*	AsfFile makes sure that a file size is multiple of 256.
		The solution is to append zeroes up to the next multiple of 256.

		When a .big is created, such files are kept in the RAM, so that they can be modified.
		The load method does that. It returns false if the data does not start with SCHl.
	*/

	public class AsfFile : FileInRAM
	{
		byte[] m_Data;
		uint m_FileLength;


		public AsfFile()
		{
		}
		
		/// <summary>
		/// Deep copy of another sound; its length is already padded to 256, so no rounding is
		/// needed here.
		/// </summary>
		public bool Load( AsfFile src )
		{
			m_FileLength = src.m_FileLength;
			m_Data = new byte[m_FileLength];

			for( int i=0; i<m_FileLength; ++i )
				m_Data[i] = src.m_Data[i];

			return true;
		}

		public override bool Load( BinaryReader r, uint maxLength )
		{
			// Load one sound from a .dat file. Each sound starts with SCHl.

			long pos = r.BaseStream.Position;

			byte b;
			byte lastB0 = 0;
			byte lastB1 = 0;
			byte lastB2 = 0;
			byte lastB3 = 0;

			// Searches the end of the file, but at most maxLength bytes
			uint loaded = 4;

			byte  b0 = r.ReadByte();
			byte  b1 = r.ReadByte();
			byte  b2 = r.ReadByte();
			byte  b3 = r.ReadByte();

			if( b0 != (byte)'S' || b1 != (byte)'C' || b2 != (byte)'H' || b3 != (byte)'l' )
			{
				Win32.MessageBox(0, "Invalid Sound Format", "Error - Commentary Master 2005", 0u);

				return false;
			}

			// Scans for the next "SCHl" or until maxLength bytes in total; the 4 signature bytes
			// already count toward loaded.
			for( long i=loaded; i<maxLength; ++i )
			{
				b = r.ReadByte();
				++loaded;

				if( lastB0 == 0 )
				{
					if( b == (byte)'S' )
						lastB0 = b;
				}
				else if( lastB1 == 0 )
				{
					if( b == (byte)'C' )
						lastB1 = b;
					else
						lastB3 = lastB2 = lastB1 = lastB0 = 0;
				}
				else if( lastB2 == 0 )
				{
					if( b == (byte)'H' )
						lastB2 = b;
					else
						lastB3 = lastB2 = lastB1 = lastB0 = 0;
				}
				else if( lastB3 == 0 )
				{
					if( b == (byte)'l' )
					{
						lastB3 = b;
						// important: To keep the length of each file, subtract 4 !!!
						loaded -= 4;
						break;
					}
					else
						lastB3 = lastB2 = lastB1 = lastB0 = 0;
				}
			}

			// Padding to a 256-byte multiple, e.g. 1000 bytes become 1024 with 24 zero bytes;
			// GetFileLength and Save use the padded size.
			m_FileLength = Utils.RoundUp256(loaded);
			m_Data = new byte[m_FileLength];

			// Rewinding and rereading exactly loaded bytes leaves the stream on the next sound's
			// "SCHl", where the next Load starts.
			r.BaseStream.Position = pos;

			// read what was already loaded:
			byte[] loadedBytes = r.ReadBytes((int)loaded);
			for( uint i=0; i<loaded; ++i )
				m_Data[i] = loadedBytes[i];

			// .... and add zeroes if needed
			for( uint i=loaded; i<m_FileLength; ++i )
				m_Data[i] = 0;

			return true;
		}

		public override void Save( BinaryWriter w )
		{
			w.Write( m_Data );
		}

		public override uint GetFileLength()
		{
			return (uint)m_Data.Length;
		}
	}
}
