/*	Stand-in for EA's sound converter sx, which can't be had here. It does only the two
	calls Commentary Master makes, and reads and writes PCM streams only, not EA's ADPCM:

		sx -sndstream NAME.wav -=NAME.asf	a 16-bit PCM WAV (mono or stereo) to an EA stream
		sx -wave NAME.asf -=NAME.wav		such a stream back to the same WAV

	The stream is a run of blocks, each a 4-byte ID and a little-endian size that counts
	the 8-byte block head:
		SCHl	"PT\0\0", then tags (tag, length, big-endian value): 0x82 channels,
				0x83 codec (0 = 16-bit PCM), 0x84 sample rate, 0x85 sample count; 0xFF ends them
		SCCl	the number of SCDl blocks
		SCDl	PCM samples, little-endian, channels interleaved
		SCEl	end; what follows (zeros up to 256 bytes) is not read
*/

using System;
using System.IO;
using System.Text;

namespace CommentaryMaster
{
	public class SX
	{
		const int m_BlockBytes = 8192;

		static int Main( string[] args )
		{
			if( args.Length != 3 || !args[2].StartsWith("-=") )
				return Fail("usage: sx -sndstream NAME.wav -=NAME.asf | sx -wave NAME.asf -=NAME.wav");

			try
			{
				if( args[0] == "-sndstream" )
					return WavToStream( args[1], args[2].Substring(2) );
				if( args[0] == "-wave" )
					return StreamToWav( args[1], args[2].Substring(2) );
			}
			catch( Exception e )
			{
				return Fail( e.Message );
			}
			return Fail( "unknown option " + args[0] );
		}

		static int Fail( string message )
		{
			Console.Error.WriteLine( "sx: " + message );
			return 1;
		}

		static int WavToStream( string wavName, string asfName )
		{
			BinaryReader r = new BinaryReader( File.OpenRead(wavName) );
			int channels = 0, rate = 0;
			byte[] pcm = null;

			if( Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF" )
				return Fail( wavName + " is not a WAV file" );
			r.ReadUInt32();
			if( Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE" )
				return Fail( wavName + " is not a WAV file" );

			while( pcm == null && r.BaseStream.Position + 8 <= r.BaseStream.Length )
			{
				string id = Encoding.ASCII.GetString( r.ReadBytes(4) );
				int size = r.ReadInt32();
				long next = r.BaseStream.Position + size + (size & 1);

				if( id == "fmt " )
				{
					int format = r.ReadUInt16();
					channels = r.ReadUInt16();
					rate = r.ReadInt32();
					r.ReadBytes(6);
					int bits = r.ReadUInt16();
					if( format != 1 || bits != 16 || (channels != 1 && channels != 2) )
						return Fail( wavName + ": only 16-bit PCM, mono or stereo" );
				}
				else if( id == "data" )
					pcm = r.ReadBytes( size );
				r.BaseStream.Position = next;
			}
			r.Close();
			if( channels == 0 || pcm == null )
				return Fail( wavName + ": no fmt or data chunk" );

			int blockBytes = m_BlockBytes - m_BlockBytes % (2 * channels);
			int nBlocks = (pcm.Length + blockBytes - 1) / blockBytes;
			BinaryWriter w = new BinaryWriter( File.Create(asfName) );

			byte[] header = {
				(byte)'P', (byte)'T', 0, 0,
				0x82, 1, (byte)channels,
				0x83, 1, 0,
				0x84, 4, (byte)(rate >> 24), (byte)(rate >> 16), (byte)(rate >> 8), (byte)rate,
				0x85, 4, 0, 0, 0, 0,
				0xFF };
			int samples = pcm.Length / (2 * channels);
			for( int i=0; i<4; ++i )
				header[18 + i] = (byte)(samples >> (24 - 8 * i));
			WriteBlock( w, "SCHl", header, 0, header.Length );
			WriteBlock( w, "SCCl", BitConverter.GetBytes(nBlocks), 0, 4 );
			for( int k=0; k<nBlocks; ++k )
				WriteBlock( w, "SCDl", pcm, k * blockBytes, Math.Min(blockBytes, pcm.Length - k * blockBytes) );
			WriteBlock( w, "SCEl", pcm, 0, 0 );
			w.Close();
			return 0;
		}

		static void WriteBlock( BinaryWriter w, string id, byte[] data, int start, int length )
		{
			w.Write( Encoding.ASCII.GetBytes(id) );
			w.Write( 8 + length );
			w.Write( data, start, length );
		}

		static int StreamToWav( string asfName, string wavName )
		{
			BinaryReader r = new BinaryReader( File.OpenRead(asfName) );
			MemoryStream pcm = new MemoryStream();
			int channels = 0, rate = 0;

			while( r.BaseStream.Position + 8 <= r.BaseStream.Length )
			{
				string id = Encoding.ASCII.GetString( r.ReadBytes(4) );
				int size = r.ReadInt32();
				if( size < 8 )
					return Fail( asfName + ": bad block " + id );
				byte[] data = r.ReadBytes( size - 8 );

				if( id == "SCHl" )
				{
					if( data.Length < 4 || data[0] != 'P' || data[1] != 'T' )
						return Fail( asfName + ": no PT header" );
					for( int i=4; i+1<data.Length && data[i] != 0xFF; i += 2 + data[i+1] )
					{
						int value = 0;
						for( int j=0; j<data[i+1] && i+2+j<data.Length; ++j )
							value = (value << 8) | data[i+2+j];
						if( data[i] == 0x82 )
							channels = value;
						else if( data[i] == 0x83 && value != 0 )
							return Fail( asfName + ": only PCM streams, not ADPCM" );
						else if( data[i] == 0x84 )
							rate = value;
					}
				}
				else if( id == "SCDl" )
					pcm.Write( data, 0, data.Length );
				else if( id == "SCEl" )
					break;
			}
			r.Close();
			if( channels == 0 )
				return Fail( asfName + ": no SCHl header" );

			BinaryWriter w = new BinaryWriter( File.Create(wavName) );
			w.Write( Encoding.ASCII.GetBytes("RIFF") );
			w.Write( (int)(36 + pcm.Length) );
			w.Write( Encoding.ASCII.GetBytes("WAVEfmt ") );
			w.Write( 16 );
			w.Write( (short)1 );
			w.Write( (short)channels );
			w.Write( rate );
			w.Write( rate * 2 * channels );
			w.Write( (short)(2 * channels) );
			w.Write( (short)16 );
			w.Write( Encoding.ASCII.GetBytes("data") );
			w.Write( (int)pcm.Length );
			pcm.WriteTo( w.BaseStream );
			w.Close();
			return 0;
		}
	}
}
