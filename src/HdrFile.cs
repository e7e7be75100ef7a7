using System.IO;

namespace CommentaryMaster
{
	/*	A .hdr file is the header of one speech, big-endian:

		0	UINT16	type
		2	UINT16	player ID (low 16 bits)
		4	UINT8	low 7 bits: parameter bytes per sample, top bit: has cycle bits
		5	UINT8	number of samples
		6	UINT8	repeat queue size
		7	UINT8	offset unit (0 = 256 bytes)
		8	UINT16	size of all the speech's samples in the .dat, in 256-byte units
		10	UINT16	number of subbanks
		12	for each sample: UINT16 its offset in the .dat in 256-byte units, then its parameter bytes

		The bytes after that are kept as read.
	*/

	public class HdrFile : FileInRAM
	{
		uint m_Type;
		public uint m_PlayerId;
		byte m_ParamInfo;
		byte m_NSamples;
		byte m_RepeatQueueSize;
		byte m_OffsetUnit;
		uint m_DatSize;
		uint m_NSubbanks;

		uint[] m_SampleOffset;
		byte[][] m_SampleParams;
		byte[] m_Tail;

		public HdrFile()
		{
		}

		public int NSamples
		{
			get { return m_NSamples; }
		}

		/// <summary>
		/// Low 7 bits of byte 4; the top bit is the cycle flag and is not a byte count.
		/// </summary>
		int NParamBytes
		{
			get { return m_ParamInfo & 0x7f; }
		}

		/// <summary>
		/// Deep copy: every array is cloned, so editing this header leaves src unchanged. src must
		/// have been loaded, or its null arrays throw.
		/// </summary>
		public bool Load( HdrFile src )
		{
			m_Type = src.m_Type;
			m_PlayerId = src.m_PlayerId;
			m_ParamInfo = src.m_ParamInfo;
			m_NSamples = src.m_NSamples;
			m_RepeatQueueSize = src.m_RepeatQueueSize;
			m_OffsetUnit = src.m_OffsetUnit;
			m_DatSize = src.m_DatSize;
			m_NSubbanks = src.m_NSubbanks;

			m_SampleOffset = (uint[])src.m_SampleOffset.Clone();
			m_SampleParams = new byte[m_NSamples][];
			for( int i=0; i<m_NSamples; ++i )
				m_SampleParams[i] = (byte[])src.m_SampleParams[i].Clone();
			m_Tail = (byte[])src.m_Tail.Clone();

			return true;
		}

		public override bool Load( BinaryReader r, uint length )
		{
			byte[] b = r.ReadBytes( (int)length );

			// Fewer than 12 bytes cannot hold the fixed fields.
			if( b.Length < 12 )
				return false;

			m_Type = Utils.ToBigEndian( b[0], b[1] );
			m_PlayerId = Utils.ToBigEndian( b[2], b[3] );
			m_ParamInfo = b[4];
			m_NSamples = b[5];
			m_RepeatQueueSize = b[6];
			m_OffsetUnit = b[7];
			m_DatSize = Utils.ToBigEndian( b[8], b[9] );
			m_NSubbanks = Utils.ToBigEndian( b[10], b[11] );

			int pos = 12;
			// The whole sample table must fit before any of it is read, so a short file fails
			// instead of throwing. For example, 3 samples with 2 parameter bytes need 12 + 3*4 =
			// 24 bytes.
			if( b.Length < pos + m_NSamples * (2 + NParamBytes) )
				return false;

			m_SampleOffset = new uint[m_NSamples];
			m_SampleParams = new byte[m_NSamples][];
			for( int i=0; i<m_NSamples; ++i )
			{
				m_SampleOffset[i] = Utils.ToBigEndian( b[pos], b[pos+1] );
				pos += 2;

				m_SampleParams[i] = new byte[NParamBytes];
				System.Array.Copy( b, pos, m_SampleParams[i], 0, NParamBytes );
				pos += NParamBytes;
			}

			// Everything after the table is kept, so Save writes the file back byte for byte.
			m_Tail = new byte[b.Length - pos];
			System.Array.Copy( b, pos, m_Tail, 0, m_Tail.Length );

			return true;
		}

		public override void Save( BinaryWriter w )
		{
			Utils.WriteShortBigEndian( w, (ushort)m_Type );
			// Only the low 16 bits are written. For example, ID 70001 is saved as 0x1171.
			Utils.WriteShortBigEndian( w, (ushort)m_PlayerId );
			w.Write( m_ParamInfo );
			w.Write( m_NSamples );
			w.Write( m_RepeatQueueSize );
			w.Write( m_OffsetUnit );
			Utils.WriteShortBigEndian( w, (ushort)m_DatSize );
			Utils.WriteShortBigEndian( w, (ushort)m_NSubbanks );

			for( int i=0; i<m_NSamples; ++i )
			{
				Utils.WriteShortBigEndian( w, (ushort)m_SampleOffset[i] );
				w.Write( m_SampleParams[i] );
			}

			w.Write( m_Tail );
		}

		public override uint GetFileLength()
		{
			// Must match exactly what Save writes.
			return (uint)(12 + m_NSamples * (2 + NParamBytes) + m_Tail.Length);
		}

		// Sets each sample's offset and the total size from the lengths of the sounds in dat.
		public void Rebuild( DatFile dat )
		{
			uint offset = 0;

			for( int i=0; i<m_NSamples; ++i )
			{
				// Offsets round down to 256-byte units, so they are only right when every sound's
				// length is a multiple of 256. For example, lengths 512 and 256 give offsets 0 and
				// 2, and a size of 3. dat must hold at least m_NSamples sounds.
				m_SampleOffset[i] = offset / 256;
				offset += dat.m_AsfFile[i].GetFileLength();
			}

			m_DatSize = offset / 256;
		}
	}
}
