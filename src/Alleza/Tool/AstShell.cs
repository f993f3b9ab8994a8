using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Alleza.Tool
{
	/// <summary>
	/// AstShell の概要の説明。
	/// </summary>
	public class AstShell
	{
		public AstShell()
		{
		}
		/// <summary>
		///	SHGetFileInfo 関数は、ファイルのアイコン、属性、表示名、
		///	または他のアイソタイプ (isotype) の情報を返す。
		/// </summary>
		/// <param name="pszPath">ファイル名</param>
		/// <param name="dwFileAttributes">ファイル属性を指定</param>
		/// <param name="psfi">対応するファイル情報が入っている <see cref="SHFILEINFO" /> 構造体</param>
		/// <param name="cbFileInfo"><paramref name="psfi" />のサイズ</param>
		/// <param name="uFlags">取得する情報を指定します</param>
		/// <returns>ファイルの情報が正しく取得されたかどうか</returns>
		[DllImport("shell32.dll")]
		private static extern IntPtr SHGetFileInfo
			(
				string pszPath,
				uint dwFileAttributes,
				ref SHFILEINFO psfi,
				uint cbFileInfo,
				uint uFlags
			);

		/// <summary>
		///	SHGetFileInfo が作成したアイコンハンドルを破棄する
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		///  SHGetFileInfo API 関数の使用法を指定する
		/// </summary>
		private const uint SHGFI_ICON = 0x000000100;  // ファイルからアイコンを取得する
		/// <summary>
		///  SHGetFileInfo API 関数の使用法を指定する
		/// </summary>
		private const uint SHGFI_LARGEICON = 0x000000000; // 大アイコン
		/// <summary>
		///  SHGetFileInfo API 関数の使用法を指定する
		/// </summary>
		private const uint SHGFI_SMALLICON = 0x000000001; // 小アイコン


		/// <summary>
		/// Field order and sizes must match the native SHFILEINFO, including its fixed-length
		/// character buffers. No CharSet is given, so strings marshal as ANSI.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SHFILEINFO 
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		};

		/// <summary>
		///	指定されたPATHのファイルの小アイコンを返す
		/// </summary>
		/// <param name="path">ファイルのパス</param>
		/// <returns>返されたアイコン</returns>
		public Icon GetIcon(string path)
		{
			SHFILEINFO lpFileInfo = new SHFILEINFO();	// ファイル情報

			// SHGFI_ICON with SHGFI_SMALLICON puts the small icon in hIcon; SHGFI_LARGEICON (0)
			// would give the large one. The return value is not checked.
			SHGetFileInfo(
				path,					// pszPath
				0,						// dwFileAttributes
				ref lpFileInfo,			// psfi
				(uint)Marshal.SizeOf(lpFileInfo),	// cbFileInfo
				SHGFI_ICON |			// アイコンを取得
				SHGFI_SMALLICON);		// 小さいアイコンを取得

			// FromHandle はハンドルを所有しないので、複製してからハンドルを破棄する
			Icon icon = (Icon)Icon.FromHandle(lpFileInfo.hIcon).Clone();
			// The native handle is released here. The caller owns the returned clone and should
			// dispose it.
			DestroyIcon(lpFileInfo.hIcon);
			return icon;
		}


	}
}
