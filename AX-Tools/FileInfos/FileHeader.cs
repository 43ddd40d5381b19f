/*
 * Reads and writes a binary header listing file entries by kind, offset and size. The header holds
 * its own size, a 16-character version, a code page, 100 reserved bytes and an entry count,
 * followed by one three-uint32 entry per file. OpenHeader parses it and returns the entries once
 * CheckFileVer accepts the version. SetData builds the entries from an array of sizes and
 * SaveFileHeader then writes them in the order OpenHeader reads them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace AX_Tools.FileInfos
{
	/// <summary>
	/// ファイルのOffset情報を管理するクラスです。
	/// </summary>
	public struct FileOffsetInfo
	{
		/// <summary>
		/// In entries built by SetData, the kind is the index of the size in the array it was
		/// given.
		/// </summary>
		public uint FileKind { get; }
		public uint Offset { get; }
		public uint FileSize { get; }

		public FileOffsetInfo(uint kind, uint offset, uint size)
		{
			this.FileKind = kind;
			this.Offset = offset;
			this.FileSize = size;
		}
	}

	public class FileHeader
	{
		/// <summary>
		/// ファイルのヘッダー情報を管理する構造体です。
		/// </summary>
		public struct FileHeaderInfo
		{
			/// <summary>
			/// ヘッダファイルのサイズを取得または設定します。
			/// </summary>
			public uint Size { readonly get; set; }

			/// <summary>
			/// バイナリファイルバージョンを取得または設定します。
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] Ver;

			/// <summary>
			/// コードページを取得または設定します。
			/// </summary>
			public uint CodePage { readonly get; set; }

			/// <summary>
			/// 予備領域を取得または設定します。
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
			public byte[] Unused;

			/// <summary>
			/// ファイル数を取得または設定します。
			/// </summary>
			public uint FileNum { readonly get; set; }

			/// <summary>
			/// FileHeaderInfo構造体 初期化処理
			/// </summary>
			public FileHeaderInfo(uint size, char[] ver, uint cp, uint num)
			{
				this.Size = size;

				// Ver is always 16 characters; a shorter ver is padded with '\0' and a longer one
				// makes Array.Copy throw.
				this.Ver = new char[16];
				System.Array.Copy(ver, this.Ver, ver.Length);

				this.CodePage = cp;
				this.Unused = new byte[100];
				this.FileNum = num;
			}
		}

		private Func<double, string, bool> CheckFileVer;

		public FileHeader() { }

		public FileHeader(Func<double, string, bool> checkFileVer)
		{
			CheckFileVer = checkFileVer;
		}

		#region AXW Header Read Logic

		private FileHeaderInfo _fileInfo;
		private List<FileOffsetInfo> _offsetInfo = new List<FileOffsetInfo>();

		/// <summary>
		/// Returns null when the version is not accepted and an empty array when reading fails, so
		/// callers must handle both. The header size and code page are read only to move past them.
		/// </summary>
		public FileOffsetInfo[] OpenHeader(BinaryReader br, string function, ref bool isSupported)
		{
			try
			{
				// ヘッダファイルサイズ取得
				var size = br.ReadUInt32();
				double verNum = 0;
				// ReadChars counts characters decoded with the reader's encoding; the version
				// number starts at the fifth of them.
				double.TryParse(new string(br.ReadChars(16)).Substring(4), out verNum);
				isSupported = CheckFileVer(verNum, function);
				if (isSupported == false)
				{
					return null;
				}
				var codepage = br.ReadUInt32();
				br.ReadBytes(100);
				uint num = br.ReadUInt32();
				// The count comes straight from the file and sizes the result array.
				FileOffsetInfo[] offsetInfo = new FileOffsetInfo[num];

				for (uint i = 0; i < num; i++)
				{
					var kind = br.ReadUInt32();
					var offset = br.ReadUInt32();
					var fileSize = br.ReadUInt32();
					offsetInfo[i] = new FileOffsetInfo(kind, offset, fileSize);
				}
				return offsetInfo;
			}
			catch (Exception ex)
			{
				return new FileOffsetInfo[0];
			}
		}

		#endregion

		#region AXW Header Write Logic

		/// <summary>
		/// Index 0 of fileSizes is skipped and -1 marks an absent file; each other index becomes an
		/// entry whose kind is that index and whose offset is the sum of the sizes before it. E.g.
		/// {x, 100, -1, 50} gives (1, 0, 100) and (3, 100, 50). Entries add to those of earlier
		/// calls.
		/// </summary>
		public void SetData(System.Text.Encoding encoding, int[] fileSizes, string fileVer)
		{
			char[] ver = new char[16];

			var wkVer = fileVer;
			for (int i = 0; i < wkVer.Length; i++)
			{
				ver[i] = wkVer[i];
			}

			uint cp = (uint)encoding.CodePage;
			uint offset = 0;
			for (uint i = 1; i < (uint)fileSizes.Length; i++)
			{
				if (-1 != fileSizes[i])
				{
					var kind = i;
					var size = (uint)fileSizes[i];
					this._offsetInfo.Add(new FileOffsetInfo(kind, offset, size));
					offset += size;
				}
			}

			uint num = (uint)_offsetInfo.Count;
			// The stored size is the marshaled header size plus one marshaled entry size per
			// entry.
			uint fileArraySize = num * (uint)Marshal.SizeOf(typeof(FileOffsetInfo));
			uint fileHeaderSize = (uint)Marshal.SizeOf(typeof(FileHeaderInfo));
			_fileInfo = new FileHeaderInfo(fileArraySize + fileHeaderSize, ver, cp, num);
		}

		/// <summary>
		/// SetData must run first; any write error is swallowed, leaving a partly written header.
		/// </summary>
		public void SaveFileHeader(BinaryWriter bw)
		{
			try
			{
				bw.Write(_fileInfo.Size);
				bw.Write(_fileInfo.Ver);
				bw.Write(_fileInfo.CodePage);
				bw.Write(_fileInfo.Unused);
				bw.Write(_fileInfo.FileNum);

				for (int i = 0; i < _fileInfo.FileNum; i++)
				{
					bw.Write(_offsetInfo[i].FileKind);
					bw.Write(_offsetInfo[i].Offset);
					bw.Write(_offsetInfo[i].FileSize);
				}
			}
			catch (Exception ex)
			{
			}
		}

		#endregion
	}
}
