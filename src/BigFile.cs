/*	EA's sound file system

** Big Files

A big file starts with "BIGF"
then length : 	32 bits unsigned, least significant byte first
				(This is the size of the whole file)
then number of files in the directory: 00 00 00 14 (In this case 20)
			this value is the actual number of files

then end address of file names: 00 00 00 3b 

** Notes: 
      All other numbers are in MSB first 4 bytes unsigned.

** Directory entry

File start address, file length, then the name with its extension, ending with 00.

Then begin of each file, aligned on 128 byte boundary, starting just after the directory.

*/

using System;
using System.IO;

namespace CommentaryMaster
{
	/// <summary>
	/// Save writes only InDisk and InRAM entries; InDisk data is copied from the source .big, InRAM
	/// data comes from the held FileInRAM object.
	/// </summary>
	public enum TFileState { NotExisting, InDisk, InRAM, RemovedInDisk, RemovedInRAM };

	public class BigFile
	{
		char[] m_Signature = new char[4];
		uint m_TotalFileLength;
		public uint m_NFiles;  // Number of files in the big file
		public uint m_NSlots;  // Number of slots available in the .big



		uint m_NameEndAddress;
		public string[] m_FileNames;
		uint[] m_FileStartAddress;
		uint[] m_SaveFileStartAddress;

		public uint[] m_FileLength;
		string m_BigName;
		string m_Extension;

		public TFileState[] m_FileState;
		public int[] m_IndexInRAM;

		FileInRAM[] m_FileInRAM;
		uint m_NewFileInRAM;	/* Total number of files in RAM */


		//		Directory Entry		Length 8+Name Bytes		End With: 00
		//      Fileaddress			Start pos of file
		//                          Aligned on 128 bytes

		public BigFile() 
		{
		}

		
		public bool LoadBigDirectory( string fileName, string extension )
		{
			byte msb, lsb, lsb2, lsb3;
			char c;
			char[] s = new char[256];

			m_BigName = fileName;
			m_Extension = extension;

			FileStream stream = new FileStream( m_BigName, FileMode.Open, FileAccess.Read );

			BinaryReader r = new BinaryReader( stream );

			m_Signature = r.ReadChars(4);
			if( m_Signature[0] != 'B' || m_Signature[1] != 'I' || 
				m_Signature[2] != 'G' || m_Signature[3] != 'F' )
			{
				r.Close();
				stream.Close();
				return false;
			}
			// BinaryReader reads this length least significant byte first; every other header
			// number is most significant first.
			m_TotalFileLength = r.ReadUInt32();

			msb = r.ReadByte();	lsb = r.ReadByte();
			lsb2 = r.ReadByte(); lsb3 = r.ReadByte();

			m_NFiles = Utils.ToBigEndian(msb, lsb, lsb2, lsb3);
			// Added files take slots after the loaded entries, starting at index m_NFiles.
			m_NewFileInRAM = m_NFiles;

			msb = r.ReadByte();	lsb = r.ReadByte();
			lsb2 = r.ReadByte(); lsb3 = r.ReadByte();

			m_NameEndAddress = Utils.ToBigEndian(msb, lsb, lsb2, lsb3);

			// Reserve space for empty entries
			m_NSlots = m_NFiles + 9500;

			m_FileNames = new string[m_NSlots];
			m_FileStartAddress = new uint[m_NSlots];
			m_SaveFileStartAddress = new uint[m_NSlots];

			m_FileLength = new uint[m_NSlots];
			m_FileState = new TFileState[m_NSlots];
			m_IndexInRAM = new int[m_NSlots];
			m_FileInRAM = new FileInRAM[m_NSlots];


			for( int i=0; i< m_NFiles; i++ )
			{
				msb = r.ReadByte();	lsb = r.ReadByte();
				lsb2 = r.ReadByte(); lsb3 = r.ReadByte();

				m_FileStartAddress[i] = Utils.ToBigEndian(msb, lsb, lsb2, lsb3);

				msb = r.ReadByte();	lsb = r.ReadByte();
				lsb2 = r.ReadByte(); lsb3 = r.ReadByte();

				m_FileLength[i] = Utils.ToBigEndian(msb, lsb, lsb2, lsb3);

				int j=0;
				do
				{
					c = r.ReadChar();
					if( j == s.Length )
						Array.Resize( ref s, s.Length * 2 );
					s[j++] = c;
				}
				while( c != 0 );

				// Every name carries a 4-byte extension and \0
				if( j < 5 )
				{
					r.Close();
					stream.Close();
					return false;
				}

				// Remove the extension
				m_FileNames[i] = new String( s, 0, j - 5 );

				m_FileState[i] = TFileState.InDisk;
				m_IndexInRAM[i] = -1;
			}
			
			// Initialize extra entries
			for( uint i=m_NFiles; i<m_NSlots; ++i )
			{
				m_FileState[i] = TFileState.NotExisting;
				m_IndexInRAM[i] = -1;
			}


			r.Close();
			stream.Close();
			return true;
		}

				
		/// <summary>
		/// Only entries loaded from disk have a stream here; the caller must close the returned
		/// stream, which starts at the entry's first byte.
		/// </summary>
		public FileStream GetFileStream( int bigIndex )
		{
			if( bigIndex >= m_NFiles )
				return null;

			FileStream stream = new FileStream( m_BigName, FileMode.Open, FileAccess.Read );
			stream.Position = m_FileStartAddress[bigIndex];

			return stream;
		}

		public FileStream GetFileStream( string fileName )
		{
			for( int i=0; i<m_NFiles; ++i )
			{
				if( fileName == m_FileNames[i] )
					return GetFileStream(i);
			}

			return null;
		}

		public string GetFileName( int bigIndex )
		{
			if( bigIndex >= m_NSlots )
				return null;
			if( m_FileState[bigIndex] == TFileState.NotExisting )
				return null;

			return m_FileNames[bigIndex];
		}

		/// <summary>
		/// Scans every slot; removed entries are renamed "---", so their old name is no longer
		/// found.
		/// </summary>
		public int GetIndex( string fileName )
		{
			for( int i=0; i<m_NSlots; ++i )
			{
				if( fileName == m_FileNames[i] )
					return i;
			}

			return -1;
		}

		public int GetIndexInRAM( int bigIndex )
		{
			if( bigIndex >= m_NSlots )
				return -1;
			if( m_FileState[bigIndex] != TFileState.InRAM )
				return -1;

			return m_IndexInRAM[bigIndex];
		}

		public TFileState GetFileState( int bigIndex )
		{
			if( bigIndex < m_NSlots )
				return m_FileState[bigIndex];

			return TFileState.NotExisting;
		}

		public void MarkAsRemoved( int index )
		{
			if( m_FileState[index] == TFileState.InDisk )
				m_FileState[index] = TFileState.RemovedInDisk;
			else
				m_FileState[index] = TFileState.RemovedInRAM;

			m_FileNames[index] = "---";
		}

		/// <summary>
		/// An existing name is replaced in its own slot, a new one takes the next free slot;
		/// removed slots are never reused. The length is captured now, so a later change to the
		/// object needs another call.
		/// </summary>
		public void AddFileInRAM( string fileName, FileInRAM fileInRAM, int indexInRAM )
		{
			int index = GetIndex(fileName);
	
			if( index == -1 )
			{
				if( m_NewFileInRAM >= m_NSlots )
					return;
	
				index = (int)(m_NewFileInRAM);
				m_NewFileInRAM++;
			}

			m_FileInRAM[index] = fileInRAM;
			m_IndexInRAM[index] = indexInRAM;
			m_FileState[index] = TFileState.InRAM;
			m_FileLength[index] = fileInRAM.GetFileLength();
			m_FileNames[index] = fileName;
		}

		
		public void Save( string fileName )
		{
			// Output goes to a temporary file because InDisk entries are read from m_BigName while
			// writing, and fileName may be that same path.
			FileStream fileStreamOut = new FileStream("Temp.big", FileMode.Create, FileAccess.Write );
			BinaryWriter w = new BinaryWriter(fileStreamOut);

			FileStream fileStreamIn = new FileStream( m_BigName, FileMode.Open, FileAccess.Read );
			BinaryReader r = new BinaryReader(fileStreamIn);

			// BIGF
			// total file length
			// Number of files (4 bytes)
			// End of names
			uint nfiles = 0;
			uint endOfNames = 16;// = 4 + 4 + 4 + 4

			for( uint i=0; i<m_NSlots; ++i )
			{
				if( m_FileState[i] == TFileState.InDisk || m_FileState[i] == TFileState.InRAM )
				{
					// file name
					nfiles++;
					endOfNames += (uint)m_FileNames[i].Length;
				}
			}

			// Every file name has a 4-byte extension and \0
			endOfNames += 5 * nfiles;

			// Each entry also holds a 4-byte start address and a 4-byte length. Two 5-char names
			// give 16 + 10 + 10 + 16 = 52, so the first file starts at 128.
			endOfNames += 8 * nfiles;

			/*
			 * Files are aligned to block of 128 bytes
			 */
			uint fileAddress = endOfNames;
			for( uint i=0; i<m_NSlots; ++i )
			{
				if( m_FileState[i] == TFileState.InDisk || m_FileState[i] == TFileState.InRAM )
				{
					fileAddress = Utils.RoundUp128(fileAddress);

					m_SaveFileStartAddress[i] =  fileAddress;

					fileAddress += m_FileLength[i];
				}
			}
			// The total is the end of the last file, not rounded up to 128.
			uint totalLength = fileAddress;

			w.Write(m_Signature);

			w.Write(totalLength);

			Utils.WriteBigEndian(w, nfiles);
			Utils.WriteBigEndian(w, endOfNames);

			for( uint i=0; i<m_NSlots; ++i )
			{
				if( m_FileState[i] == TFileState.InDisk || m_FileState[i] == TFileState.InRAM )
				{
					Utils.WriteBigEndian(w, m_SaveFileStartAddress[i]);
					Utils.WriteBigEndian(w, m_FileLength[i]);

					w.Write( (m_FileNames[i]+m_Extension).ToCharArray() );
					w.Write ( (byte)0 );
				}
			}
			for( uint i=0; i<m_NSlots; ++i )
			{
				if( m_FileState[i] == TFileState.InDisk || m_FileState[i] == TFileState.InRAM )
				{
					if( m_FileState[i] == TFileState.InDisk )
					{
						r.BaseStream.Position = m_FileStartAddress[i];
						w.BaseStream.Position = m_SaveFileStartAddress[i];

						w.Write(r.ReadBytes((int)m_FileLength[i]));
					}
					else
					{
						w.BaseStream.Position = m_SaveFileStartAddress[i];
						m_FileInRAM[i].Save(w);
					}
				}
			}

			m_TotalFileLength = totalLength;
			m_NFiles = nfiles;
			m_NameEndAddress = endOfNames;
			
			w.Close();
			fileStreamOut.Close();

			r.Close();
			fileStreamIn.Close();

			// Delete .bak
			if( File.Exists(fileName+".bak") )
				File.Delete(fileName+".bak");

			// backup the original file
			if( File.Exists(fileName) )
				File.Move( fileName, fileName+".bak" );
			File.Move("Temp.big", fileName );

			// Start addresses, names and states now follow the saved file's layout
			LoadBigDirectory( fileName, m_Extension );
		}
	} // BigFile
}// Commentary
