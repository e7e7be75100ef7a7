/*
 * Base class for files held in memory. The path overloads open a file and pass it to the
 * subclass's BinaryWriter or BinaryReader overrides; Load gives the whole file length as the
 * limit.
 */
using System.IO;

namespace CommentaryMaster
{
	public abstract class FileInRAM
	{
		public void Save( string fileName )
		{
			FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write );
			var writer = new BinaryWriter( stream );

			Save( writer );

			writer.Close();
			stream.Close();
		}
		public bool Load( string fileName )
		{
			FileStream stream = new FileStream( fileName, FileMode.Open, FileAccess.Read );
			var reader = new BinaryReader( stream );

			bool ok;
			// The finally block closes the file even when Load throws, for example when a read
			// runs past the end of the stream.
			try
			{
				ok = Load( reader, (uint)stream.Length );
			}
			finally
			{
				reader.Close();
				stream.Close();
			}

			return ok;
		}
		public abstract void Save( BinaryWriter w );
		public abstract bool Load( BinaryReader r, uint length );
		public abstract uint GetFileLength();
	}
}
