/*
 * Provides static helpers that zip the top-level files of a folder, extract a zip archive into a
 * folder, and copy, delete or measure single files. Most operations report their outcome as an
 * integer code (0 for success, negative for a handled failure). UnZip lets exceptions from reading
 * the archive reach the caller. Before UnZip creates anything, it checks each entry path with
 * IsUnderDirectory against the resolved target root, so entries that resolve outside that folder
 * are skipped. Copy and delete failures are logged through UsKLogTools.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    [System.ComponentModel.Description("文件压缩等操作")]
    public class UsCompressTools
    {
        /// <summary>
        /// 压缩文件夹
        /// </summary>
        /// <param name="dirName">被压缩的文件夹所在目录</param>
        /// <param name="zipFileName">生成的Zip文件名及所在目录</param>
        /// <param name="Level">设置zip 压缩比</param>
        /// <param name="password">设置密码</param>
        public static int CompressDir(string dirName, string zipFileName, int Level=5, String password="")
        {
            int iResult = 0;
            // Returns -1 without creating the zip when the source folder is missing. Any later
            // exception yields -2, and the zip file may already exist by then.
            if (!Directory.Exists(dirName)) return -1;
            try
            {
                // GetFiles is not recursive, so only files directly inside dirName are zipped and
                // subfolders are ignored. Each entry is named by its file name alone, so the
                // archive is flat.
                string[] fileNames = Directory.GetFiles(dirName);

                using (ZipOutputStream zipFile = new ZipOutputStream(File.Create(zipFileName)))
                {
                    // SharpZipLib accepts levels from 0 (store only) to 9 (best compression), and
                    // the default of 5 sits between them.
                    zipFile.SetLevel(Level);

                    // A null or empty password leaves the archive unencrypted.
                    if (!string.IsNullOrEmpty(password))
                    {
                        zipFile.Password = password;
                    }

                    byte[] buffer = new byte[4096];                     //缓冲区大小
                    foreach (string file in fileNames)
                    {
                        ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                        entry.DateTime = UsKDateTools.Now();
                        zipFile.PutNextEntry(entry);

                        using (FileStream fs = File.OpenRead(file))
                        {
                            int sourceBytes;
                            // Copies the file in 4096-byte chunks. The last pass writes zero bytes
                            // once Read reports the end of the file.
                            do
                            {
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                zipFile.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                    // Finish writes the zip central directory, without which the archive cannot be
                    // opened.
                    zipFile.Finish();
                    zipFile.Close();
                }
                return iResult;

            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// 解压功能(解压压缩文件到指定目录)
        /// </summary>
        /// <param name="ZipFile">需要解压的文件</param>
        /// <param name="TargetDirectory">解压到的目录</param>
        /// <param name="Password">解压密码</param>
        /// <param name="OverWrite">是否覆盖已存在的文件</param>
        public static int UnZip(string ZipFile, string TargetDirectory, string Password = "", bool OverWrite = true)
        {
            // Returns 0 on completion and -2 when the archive is missing. The target folder is
            // created first, so it exists even when -2 is returned. I/O and password errors are
            // not caught.
            int iResult = 0;
            if (!Directory.Exists(TargetDirectory)) Directory.CreateDirectory(TargetDirectory);
            if (!File.Exists(ZipFile)) return -2;


            // Paths below are built by joining strings, so the target needs a trailing separator.
            // This also gives IsUnderDirectory a root that ends in a separator.
            if (!TargetDirectory.EndsWith("/"))    //目录后面加上/
                TargetDirectory += "/";

            string targetRoot = Path.GetFullPath(TargetDirectory);

            using (ZipInputStream s = new ZipInputStream(File.OpenRead(ZipFile)))
            {
                s.Password = Password;//此句为解压加密文件提供的解压密码
                ZipEntry theEntry;

                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string directoryName = "";
                    string pathToZip = "";
                    pathToZip = theEntry.Name;

                    // For an entry "docs/a.txt" this gives "docs/" and the file name "a.txt". A
                    // folder entry "docs/" gives an empty file name, so only the folder is
                    // created.
                    if (pathToZip != "")
                        directoryName = Path.GetDirectoryName(pathToZip) + "/";

                    string fileName = Path.GetFileName(pathToZip);

                    // An entry whose folder resolves outside the target root is skipped before any
                    // folder is made. For example, "../x.txt" gives "out/../", which resolves to
                    // the parent of the target.
                    if (!IsUnderDirectory(targetRoot, TargetDirectory + directoryName))
                        continue;

                    Directory.CreateDirectory(TargetDirectory + directoryName);  //生成解压目录
                    if (fileName != "")
                    {
                        // The combined file path is checked as well before anything is written.
                        if (!IsUnderDirectory(targetRoot, TargetDirectory + directoryName + fileName))
                            continue;

                        // Writes when the file is absent, or when it exists and OverWrite is true.
                        // Otherwise the existing file is left untouched and the entry's data is
                        // not read.
                        if ((File.Exists(TargetDirectory + directoryName + fileName) && OverWrite) || (!File.Exists(TargetDirectory + directoryName + fileName)))
                        {
                            using (FileStream streamWriter = File.Create(TargetDirectory + directoryName + fileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    // Read returns the current entry's decompressed bytes, and 0
                                    // at the end of that entry rather than the end of the archive.
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0)
                                        streamWriter.Write(data, 0, size);
                                    else
                                        break;
                                }
                                streamWriter.Close();
                            }
                        }


                    }
                }
                s.Close();
            }
            return iResult;
        }

        /// <summary>
        /// The first test needs root to end in a separator, as it does once UnZip has added its "/", so a sibling
        /// such as "out2" does not match "out/". The second test accepts the root itself, with or
        /// without a trailing separator.
        /// </summary>
        private static bool IsUnderDirectory(string root, string path)
        {
            string fullPath = Path.GetFullPath(path);
            string rootNoSep = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Ordinal comparison is case-sensitive, so a path that differs from the root only in
            // letter case counts as outside it.
            return fullPath.StartsWith(root, StringComparison.Ordinal)
                || string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), rootNoSep, StringComparison.Ordinal);
        }

        /// <summary>
        /// Calls UsKDirTools.UsK_Dir_Delete with both flags set to true and returns its result
        /// field; nothing is compressed here.
        /// </summary>
        public static int CompressDeleteDir(string dirName)
        {
            return UsKDirTools.UsK_Dir_Delete(dirName, true, true).result;
        }

        public static float CompressFileSize(string FileDir)
        {
            float bytes = 0.0f;

            if (!String.IsNullOrEmpty(FileDir))
            {
                if (File.Exists(FileDir))
                {
                    FileInfo fileInfo = new FileInfo(FileDir);
                    bytes = fileInfo.Length;
                    double copy = bytes;
                    // Converts bytes to kilobytes rounded to one decimal place, so 1536 bytes
                    // gives 1.5. A null, empty or missing path returns 0.
                    copy = Math.Round(copy / 1024, 1);
                    bytes = (float)copy;
                }
            }

            return bytes;
        }

        

        /// <summary>
        /// 文件拷贝
        /// </summary>
        /// <param name="sFileName">待拷贝文件名（全名）</param>
        /// <param name="sSaveName">拷贝后文件名（全名）</param>
        public static int CompressFileCopy(String sFileName, String sSaveName)
        {
            int iResult = 0;
            // A missing source also returns 0, with nothing copied. A failed copy is logged under
            // this method's name and returns -1.
            if (File.Exists(sFileName))
            {
                try
                {
                    // The true argument overwrites an existing destination file.
                    File.Copy(sFileName, sSaveName, true); //复制到另一低
                }
                catch (Exception ex)
                {
                    UsKLogTools.E(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                    iResult = -1;
                }
            }
            return iResult;
        }


        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="sFileName">待删除文件名（全名）</param>
        public static int CompressFileDelete(String sFileName)
        {
            int iResult = 0;
            // A missing file also returns 0. A failed delete is logged under this method's name
            // and returns -1.
            if (File.Exists(sFileName))
            {
                try
                {
                    File.Delete(sFileName);
                }
                catch (Exception ex)
                {
                    UsKLogTools.E(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                    iResult = -1;
                }
            }
            return iResult;
        }
    }
}
