/*
 * Extracts a zip file into a directory and builds a zip file from a list of files, using
 * SharpZipLib streams. Both methods return false instead of throwing and close the file streams
 * they opened. Extraction skips entries whose path resolves outside the target directory.
 * Compression reads each file whole into memory and sets its CRC and size before writing the
 * entry.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;


namespace KansokuMailSnd1
{
    public class ZipArchive
    {
        public ZipArchive()
        {
        }

        public static bool ZipDecompress(string zippath,string extractdir)
        {
            FileStream fileStreamIn = null;
            FileStream fileStreamOut = null;
            try
            {
                fileStreamIn = new FileStream(zippath, FileMode.Open, FileAccess.Read);
                ZipInputStream zipInStream = new ZipInputStream(fileStreamIn);
                ZipEntry entry;

                while ((entry = zipInStream.GetNextEntry()) != null)
                {
                    if (entry.IsDirectory == false)
                    {
                        string fileName = Path.GetFileName(entry.Name);
                        // An entry at the archive root has an empty directory name, so path is
                        // just extractdir; "a/b.txt" lands in extractdir's subfolder a.
                        string path = Path.Combine(extractdir, Path.GetDirectoryName(entry.Name));
                        string filePath = Path.Combine(path, fileName);

                        // Entries such as "../x.txt" resolve outside extractdir and are skipped
                        // without error.
                        if (!IsInsideDirectory(extractdir, filePath))
                            continue;

                        Directory.CreateDirectory(path);

                        // The variable lives outside the try so the catch can close the file being
                        // written.
                        fileStreamOut = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write);

                        //STREAMを転送する//
                        byte[] buffer = new byte[2048];
                        int size;
                        // ZipInputStream's Read returns only the current entry's decompressed
                        // bytes and 0 at its end, so the loop stops at the entry boundary.
                        while ((size = zipInStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fileStreamOut.Write(buffer, 0, size);
                        }
                        fileStreamOut.Close();

                        // The timestamps are set after the stream is closed, so no later write
                        // changes them.
                        File.SetCreationTime(filePath, entry.DateTime);
                        File.SetLastWriteTime(filePath, entry.DateTime);
                    }
                }
                zipInStream.Close();
                fileStreamIn.Close();
            }
            catch
            {
                //失敗してもファイルを開いたままにしない
                if (fileStreamOut != null) fileStreamOut.Close();
                if (fileStreamIn != null) fileStreamIn.Close();
                return false;
            }
            return true;
        }

        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling with a longer name from matching, so base
            // C:\out does not accept C:\output\a.txt; the comparison ignores case, and an empty
            // baseDir means the current directory.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ZipCompress(string zippath, string[] filepaths, bool OnPath)
        {
            //OnPath == true でフォルダ名も含んで圧縮する

            Crc32 crcCalculator = new Crc32();
            FileStream fileStreamOut = null;
            try
            {
                fileStreamOut = new FileStream(zippath, FileMode.Create, FileAccess.Write, FileShare.Write);
                ZipOutputStream zipOutStream = new ZipOutputStream(fileStreamOut);

                // Sets a middle level on SharpZipLib's 0 to 9 compression scale.
                zipOutStream.SetLevel(6);

                foreach (string part in filepaths)
                {
                    string fileName;
                    if (OnPath)
                    {
                        // OnPath keeps only the immediate parent folder name, e.g.
                        // C:\data\05\a.bmp becomes 05/a.bmp, and otherwise just a.bmp.
                        string dirpath = Path.GetDirectoryName(part);
                        DirectoryInfo dirInfo = new DirectoryInfo(dirpath);
                        fileName = dirInfo.Name;
                        fileName += "/";
                        fileName += Path.GetFileName(part);
                    }
                    else
                        fileName = Path.GetFileName(part);

                    ZipEntry entry = new ZipEntry(fileName);

                    FileStream fileStreamIn;

                    fileStreamIn = new FileStream(part, FileMode.Open, FileAccess.Read, FileShare.Read);
                    byte[] buffer = new byte[fileStreamIn.Length];

                    fileStreamIn.Read(buffer, 0, buffer.Length);
                    fileStreamIn.Close();

                    // CRC and size are set on the entry before PutNextEntry, so they are known
                    // when the entry header is written.
                    crcCalculator.Reset();
                    crcCalculator.Update(buffer);
                    entry.Crc = crcCalculator.Value;

                    entry.Size = buffer.Length;

                    entry.DateTime = File.GetLastWriteTime(part);

                    zipOutStream.PutNextEntry(entry);
                    zipOutStream.Write(buffer, 0, buffer.Length);
                }

                // Closing the zip stream writes the archive's central directory; the archive
                // cannot be read without it.
                zipOutStream.Close();

                fileStreamOut.Close();
            }
            catch (Exception)
            {
                if (fileStreamOut != null) fileStreamOut.Close();
                return false;		//失敗
            }

            return true;		//成功
        }
    }
}
