using System;
using System.Linq;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Common.FS;

namespace Ru.RenleRen.DEC.FS.PDP11
{
	/// <summary>
	/// A file entry in a BRU1 file system. Most properties read straight from Header, so Header
	/// must be set before any of them is used.
	/// </summary>
	public class BRU1File : BFile
	{
		public Boolean IsDirectory;

		// Основной заголовок файла
		public BRU1FileHeaderWithRef Header;

		// Идентификатор файла
		public UInt16 FileId, FileSeqId, FileThrdId;

		// Состояние файла
		public UInt16 status;

		// Блок и его длина
		public UInt32 BlkNum,
			   BlkCount;

		public BRU1File(BFileSystem parent)
			: base(parent)
		{
			// Every entry starts as version 1, with no block range.
			Version = ";1";
			BlkNum = 0;
			BlkCount = 0;
		}

		/// <summary>
		/// Owner of file
		/// </summary>
		public String FileOwner
		{
			get { return Header.H_FOWN.UserIdentificationCode; }
		}

		/// <summary>
		/// Protection of file
		/// </summary>
		public String FileProtection
		{
			get { return Header.H_FPRO.Protection; }
		}

		/// <summary>
		/// File attributes - equalent of all other file attributes
		/// </summary>
		public Byte[] FileAttributes
		{
			get { return Header.H_UFAT; }
		}

		/// <summary>
		/// Record format of file
		/// </summary>
		public RecordTypes FileRecordType
		{
			get
			{
				// Format codes above 6 are treated as unknown and reported as R_UND.
				if ((Byte)Header.H_DUFAT.Format <= 6)
					return Header.H_DUFAT.Format;
				return RecordTypes.R_UND;
			}
		}

		/// <summary>
		/// Record attributes of file
		/// </summary>
		public RecordAttributes FileRecordAttributes
		{
			get
			{
				// Attribute values above 15 are treated as unknown and reported as FD_UND.
				if ((Byte)Header.H_DUFAT.F_RATT <= 15)
					return Header.H_DUFAT.F_RATT;
				return RecordAttributes.FD_UND;
			}
		}

		/// <summary>
		/// Record size of file
		/// </summary>
		public UInt16 RecordSize
		{
			get { return Header.H_DUFAT.F_RSIZ; }
		}

		/// <summary>
		/// High block number of file
		/// </summary>
		public UInt32 HighestBlockNo
		{
			get
			{
				// Zero means the field is unset, so the header length is used instead.
				if (Header.H_DUFAT.F_HIBK == 0)
					return Header.Length;
				return Header.H_DUFAT.F_HIBK;
			}
		}

		/// <summary>
		/// Last block number + 1 of file
		/// </summary>
		public UInt32 EOFBlockNo
		{
			get
			{
				// Zero means unset, so the value is derived as length plus one; for example,
				// length 10 gives 11. The checked add throws rather than wrapping to 0 at the top
				// of the range.
				if (Header.H_DUFAT.F_EFBK == 0)
					return checked(Header.Length + 1);
				return Header.H_DUFAT.F_EFBK;
			}
		}

		/// <summary>
		/// First free byte of file
		/// </summary>
		public UInt16 FirstFreeByte
		{
			get { return Header.H_DUFAT.F_FFBY; }
		}

		/// <summary>
		/// Usable size of file
		/// </summary>
		public Int64 EffectiveLength
		{
			get { return Header.EffectiveLength; }
		}

		/// <summary>
		/// Revision number of file
		/// </summary>
		public UInt16 RevisionNo
		{
			get { return Header.I_RVNO; }
		}

		/// <summary>
		/// Revision date of file
		/// </summary>
		public ODS1DateTime RevisionDate
		{
			get { return Header.I_RVDTTI; }
		}

		/// <summary>
		/// Expiration date of file
		/// </summary>
		public ODS1DateTime ExpirationDate
		{
			get { return Header.I_EXDT; }
		}

		/// <summary>
		/// Binary stream - pure data from device
		/// </summary>
		public BFixedBlocksSizeStream DataStream
		{
			// The cast throws if the stream stored under Data is of another type. The setter
			// passes only the stream, so its slot is not chosen by this property.
			get { return (BFixedBlocksSizeStream)Streams.GetStream(Stream.Data); }
			set { Streams.AddStream(value); }
		}

		/// <summary>
		/// Binary stream containing file header
		/// </summary>
		public BFixedBlocksSizeStream HeaderStream
		{
			get { return (BFixedBlocksSizeStream)Streams.GetStream(Stream.Header); }
			set { Streams.AddStream(value); }
		}

		/// <summary>
		/// Binary stream containing file header and data
		/// </summary>
		public BFixedBlocksSizeStream ImageStream
		{
			get { return (BFixedBlocksSizeStream)Streams.GetStream(Stream.Image); }
			set { Streams.AddStream(value); }
		}

		/// <summary>
		/// Binary stream
		/// </summary>
		public BFixedBlocksSizeStream BinaryStream
		{
			get { return (BFixedBlocksSizeStream)Streams.GetStream(Stream.Binary); }
			set { Streams.AddStream(value); }
		}
	}
}
