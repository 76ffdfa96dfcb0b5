/*
 * Packs two text images, a model and a configuration, into a gzip-compressed tar file and reads
 * them back. Save writes, for each entry, a ustar header, then the UTF-8 bytes, then zero padding,
 * with model.cid first; it ends with two zero blocks. Load decompresses and reads entries by
 * position: the first goes into ICDImage and the second into ConfigImage. Both images live in the
 * two private fields behind the properties, so callers set them before Save or read them after
 * Load.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace CBMCfg
{
	class ProjectArchive
	{
		/// <summary>
		/// Tar data is laid out in 512-byte blocks, and the header, the content and its padding all
		/// round to this size.
		/// </summary>
		public const int TAR_HEADER_SIZE	=	512;
		
		public const int TAR_SIZE_NAME		=	100;
		public const int TAR_SIZE_MODE	    =	8;
		public const int TAR_SIZE_UID		=	8;
		public const int TAR_SIZE_GID		=	8;
		public const int TAR_SIZE_SIZE		=	12;
		public const int TAR_SIZE_MTIME		=	12;
		public const int TAR_SIZE_CHKSUM	=	8;
		public const int TAR_SIZE_TYPEFLAG	=	1;
		public const int TAR_SIZE_LINKNAME	=	100;
		public const int TAR_SIZE_MAGIC		=	6;
		public const int TAR_SIZE_VERSION	=	2;
		public const int TAR_SIZE_UNAME		=	32;
		public const int TAR_SIZE_GNAME		=	32;
		public const int TAR_SIZE_DEVMAJOR	=	8;
		public const int TAR_SIZE_DEVMINOR	=	8;
		public const int TAR_SIZE_PREFIX	=	155;

		/// <summary>
		/// Each offset is the previous offset plus the previous field size, e.g. SIZE at 124 = MODE
		/// 100 + 8 + UID 8 + GID 8.
		/// </summary>
		public const int TAR_OFFSET_NAME	=	0;
		public const int TAR_OFFSET_MODE	=	100;
		public const int TAR_OFFSET_UID		=	108;
		public const int TAR_OFFSET_GID		=	116;
		public const int TAR_OFFSET_SIZE	=	124;
		public const int TAR_OFFSET_MTIME	=	136;
		public const int TAR_OFFSET_CHKSUM	=	148;
		public const int TAR_OFFSET_TYPEFLAG =	156;
		public const int TAR_OFFSET_LINKNAME =	157;
		public const int TAR_OFFSET_MAGIC	=	257;
		public const int TAR_OFFSET_VERSION	=	263;
		public const int TAR_OFFSET_UNAME	=	265;
		public const int TAR_OFFSET_GNAME	=	297;
		public const int TAR_OFFSET_DEVMAJOR =	329;
		public const int TAR_OFFSET_DEVMINOR =	337;
		public const int TAR_OFFSET_PREFIX	 =	345;

		/// <summary>
		/// Holds only what reading needs: the entry name and its content length in bytes.
		/// </summary>
		private struct TSimpleTARFileInfo
		{
			public string sFileName;
			public int nSize;
		};

		private const string ICD_NAME		 =	"model.cid";
		private const string CONFIG_NAME	 =	"configuration.xml";
		/// <summary>
		/// Octal text copied as it stands into every written header.
		/// </summary>
		private const string TAR_MODE		 =	"0000666";
		private const string TAR_UID		 =	"0001750";
		private const string TAR_GID		 =	"0001750";
		private const string TAR_UNAME		 =	"user";
		private const string TAR_GNAME		 =	"group";

		private string FICD;
		private string FConfig;

		/// <summary>
		/// Both images start empty, so a Save before any assignment writes two zero-length entries
		/// with no padding.
		/// </summary>
		public ProjectArchive()
		{
			FICD = "";
			FConfig = "";
		}

		public string ICDImage
		{
			get { return FICD; }
			set { FICD = value; }
		}
		
		public string ConfigImage
		{
			get { return FConfig; }
			set { FConfig = value; }
		}

		/// <summary>
		/// Returns true only when both entries are read. The FileStream is opened outside the try
		/// block, so a missing file throws out of Load instead of returning false.
		/// </summary>
		public bool Load(string sPath)
		{
			bool bResult = false;
			FileStream inFile = new FileStream(sPath, FileMode.Open, FileAccess.Read);
			GZipStream decompStream = new GZipStream(inFile, CompressionMode.Decompress);
			try
			{
				// Short-circuit: if the first header fails, FICD becomes empty and FConfig keeps
				// its previous value.
				if(LoadSingleFileFromTARStream(decompStream, ICD_NAME, out FICD) && LoadSingleFileFromTARStream(decompStream, CONFIG_NAME, out FConfig))
				{
					bResult = true;
				}
			}
			finally
			{
				decompStream.Close();
				inFile.Close();
			}
			return bResult;
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked, so this loops until nCount bytes arrive
		/// or the stream ends. At the end of the stream the rest of the buffer keeps what it held,
		/// zeros for a new array.
		/// </summary>
		private static void ReadBlock(Stream stream, byte[] buffer, int nCount)
		{
			int nRead = 0;
			while(nRead < nCount)
			{
				int n = stream.Read(buffer, nRead, nCount - nRead);
				if(n <= 0)
				{
					break;
				}
				nRead += n;
			}
		}

		/// <summary>
		/// Reads one 512-byte header, takes the name from bytes 0 to 99 and parses the size field
		/// as octal with trailing NULs stripped, e.g. "00000001750\0" gives 1000. Any failure shows
		/// a message box over the first open form and returns false.
		/// </summary>
		private bool ExtractHeader(Stream stream, out TSimpleTARFileInfo hdr)
		{
			hdr.sFileName = "";
			hdr.nSize = 0;
			byte[] hdr_bytes = new byte[TAR_HEADER_SIZE];
			try
			{
				ReadBlock(stream, hdr_bytes, TAR_HEADER_SIZE);
				hdr.sFileName = Encoding.ASCII.GetString(hdr_bytes, 0, TAR_SIZE_NAME).TrimEnd('\0');
				try
				{
					hdr.nSize = Convert.ToInt32(Encoding.ASCII.GetString(hdr_bytes, TAR_OFFSET_SIZE, TAR_SIZE_SIZE).TrimEnd('\0'), 8);
				}
				catch(Exception ex)
				{
					MessageBoxEx.Show(Application.OpenForms[0], "Failed to read data from archive\n" + ex.Message, Application.OpenForms[0].Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
			catch(Exception ex)
			{
				MessageBoxEx.Show(Application.OpenForms[0], "Failed to read data from archive\n" + ex.Message, Application.OpenForms[0].Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		private bool LoadSingleFileFromTARStream(Stream stream, string sName, out string sContents)
		{
			TSimpleTARFileInfo hdr;
			if(!ExtractHeader(stream, out hdr))
			{
				sContents = "";
				return false;
			}
			byte[] contents = new byte[hdr.nSize];
			ReadBlock(stream, contents, hdr.nSize);
			sContents = Encoding.UTF8.GetString(contents, 0, hdr.nSize);
			// Rounds the size up to the next multiple of 512 and skips the difference, so the next
			// header starts on a block boundary. For example, 1000 rounds to 1024 and skips 24,
			// while 1024 skips nothing; the mask works because 512 is a power of two.
			int pad_bytes = (((hdr.nSize + TAR_HEADER_SIZE - 1) & ~(TAR_HEADER_SIZE -1)) - hdr.nSize);
			if(pad_bytes > 0)
			{
				byte[] skip_byte = new byte[pad_bytes];
				ReadBlock(stream, skip_byte, pad_bytes);
			}
			return true;
		}

		/// <summary>
		/// Builds the header in a zeroed array, so every byte not written, including the
		/// terminators after fields, stays zero. Math.Min cuts a string that is longer than its
		/// field.
		/// </summary>
		private byte[] PrepareHeader(string aName, string aContents)
		{
			byte[] header = new byte[TAR_HEADER_SIZE];
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(aName),  0, header, TAR_OFFSET_NAME,  Math.Min(TAR_SIZE_NAME, Encoding.ASCII.GetByteCount(aName)));
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(TAR_MODE), 0, header, TAR_OFFSET_MODE, Math.Min(TAR_SIZE_MODE, Encoding.ASCII.GetByteCount(TAR_MODE)));
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(TAR_UID), 0, header, TAR_OFFSET_UID, Math.Min(TAR_SIZE_UID, Encoding.ASCII.GetByteCount(TAR_UID)));
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(TAR_GID), 0, header, TAR_OFFSET_GID, Math.Min(TAR_SIZE_GID, Encoding.ASCII.GetByteCount(TAR_GID)));
			// Writes 11 octal digits and leaves the 12th byte zero as the terminator. The length
			// is the byte count of the UTF-8 text.
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(Convert.ToString(Encoding.UTF8.GetByteCount(aContents), 8).PadLeft(TAR_SIZE_SIZE-1, '0')), 0, header, TAR_OFFSET_SIZE, TAR_SIZE_SIZE-1);
			// Whole seconds since the Unix epoch in UTC, written as 11 octal digits.
			int file_time_stamp = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(Convert.ToString(file_time_stamp, 8).PadLeft(TAR_SIZE_MTIME-1, '0')), 0, header, TAR_OFFSET_MTIME, TAR_SIZE_MTIME-1);
			// The tar checksum is computed with its own field filled by spaces, so the spaces must
			// be in place before the sum.
			Buffer.BlockCopy(Encoding.ASCII.GetBytes("        "), 0, header, TAR_OFFSET_CHKSUM, TAR_SIZE_CHKSUM);
			Buffer.BlockCopy(Encoding.ASCII.GetBytes("0"), 0, header, TAR_OFFSET_TYPEFLAG, TAR_SIZE_TYPEFLAG);
			// Five magic bytes; the sixth stays zero as the terminator.
			Buffer.BlockCopy(Encoding.ASCII.GetBytes("ustar"), 0, header, TAR_OFFSET_MAGIC, TAR_SIZE_MAGIC -1);
			Buffer.BlockCopy(Encoding.ASCII.GetBytes("00"), 0, header, TAR_OFFSET_VERSION, TAR_SIZE_VERSION);
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(TAR_UNAME), 0, header, TAR_OFFSET_UNAME, Math.Min(TAR_SIZE_UNAME, Encoding.ASCII.GetByteCount(TAR_UNAME)));
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(TAR_GNAME), 0, header, TAR_OFFSET_GNAME, Math.Min(TAR_SIZE_GNAME, Encoding.ASCII.GetByteCount(TAR_GNAME)));
			// Unsigned sum of all 512 bytes. It is written back as six octal digits and then a
			// NUL, and the eighth byte keeps the space set earlier.
			System.UInt32 chksum = 0;
			for(int i = 0; i < TAR_HEADER_SIZE; i++)
			{
				chksum += header[i];
			}
			Buffer.BlockCopy(Encoding.ASCII.GetBytes(Convert.ToString(chksum, 8).PadLeft(TAR_SIZE_CHKSUM -2, '0')), 0, header, TAR_OFFSET_CHKSUM, TAR_SIZE_CHKSUM -2);
			header[TAR_OFFSET_CHKSUM + TAR_SIZE_CHKSUM -2] = 0;
			return header;
		}

		private  void SaveSingleFileToTARStream(Stream stream, string sName, string sContents)
		{
			byte[] header = PrepareHeader(sName, sContents);
			stream.Write(header, 0, header.Length);
			stream.Write(Encoding.UTF8.GetBytes(sContents), 0, Encoding.UTF8.GetByteCount(sContents));
			// Same rounding as on reading: 1000 content bytes get 24 zero bytes.
			int pad_bytes = (((Encoding.UTF8.GetByteCount(sContents) + TAR_HEADER_SIZE - 1) & ~(TAR_HEADER_SIZE -1)) - Encoding.UTF8.GetByteCount(sContents));
			if(pad_bytes > 0)
			{
				byte[] skip_byte = new byte[pad_bytes];
				stream.Write(skip_byte, 0, pad_bytes);
			}
		}

		/// <summary>
		/// Returns false only when the file cannot be created; errors while writing after that
		/// throw.
		/// </summary>
		public bool Save(string sPath)
		{
			FileStream outFile;
			try
			{
				outFile = new FileStream(sPath, FileMode.Create);
			}catch
			{
				return false;
			}
			GZipStream compStream = new GZipStream(outFile, CompressionMode.Compress);
			SaveSingleFileToTARStream(compStream, ICD_NAME, FICD);
			SaveSingleFileToTARStream(compStream, CONFIG_NAME, FConfig);
			// Two zero blocks mark the end of the tar archive.
			System.Byte[] finish_block = new System.Byte[2 * TAR_HEADER_SIZE];
			compStream.Write(finish_block, 0, 2 * TAR_HEADER_SIZE);
		
			// The gzip stream is closed first, so its remaining compressed data and trailer are
			// flushed into the file.
			compStream.Close();
			outFile.Close();
			
			return true;
		}
	}
}
