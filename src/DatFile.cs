/*
 * Holds a fixed number of sounds read back to back from one stream. Load reads them in order, Save
 * writes them in the same order, and GetFileLength sums their padded lengths.
 */
using System.IO;

namespace CommentaryMaster
{
	/*	A .dat file is a collection of .sfh and .sfl
	 * File length must be multiple of 256 (appends zeroes)
	 */

	public class DatFile: FileInRAM
	{
		public int m_NAsfFiles;
		public AsfFile[]		m_AsfFile;

		public DatFile( int n )
		{
			m_NAsfFiles = n;
			m_AsfFile = new AsfFile[n];
		}

		public override bool Load( BinaryReader r, uint fileLength )
		{
			for( int i=0; i<m_NAsfFiles; ++i )
			{
				m_AsfFile[i] = new AsfFile();

				// The limit is the bytes left in the stream. Each AsfFile.Load leaves the stream
				// at the start of the next SCHl, so the next sound starts there.
				uint maxLength = (uint)(r.BaseStream.Length - r.BaseStream.Position);
				if( !m_AsfFile[i].Load( r, maxLength ) )
					return false;
			}

			return true;
		}

		public bool Load( DatFile src )
		{
		
			m_NAsfFiles = src.m_NAsfFiles;
			
			for( int i=0; i<m_NAsfFiles; ++i )
			{
				m_AsfFile[i] = new AsfFile();

				if( !m_AsfFile[i].Load(src.m_AsfFile[i]) )
					return false;
			}
			
			return true;
		}

		public override void Save( BinaryWriter w )
		{
			for( int i=0; i<m_NAsfFiles; ++i )
			{
				m_AsfFile[i].Save(w);
			}
		}

		public override uint GetFileLength()
		{
			uint fileLength = 0;

			for( uint i=0; i<m_NAsfFiles; ++i )
			{
				// Each sound's length is already a multiple of 256, so the sum is too. For
				// example, 512 + 256 = 768.
				fileLength += m_AsfFile[i].GetFileLength();
			}

			return fileLength;
		}
	}
}
