/*
 * Builds zip archives from a file, a folder, or a map of entry names to sources, and extracts
 * archives into a folder. Every entry is added through the private Zip helper, which falls back to
 * a temporary copy when reading the source throws IOException and reports failure as false rather
 * than throwing. The single-source Zip opens the target in update mode, so it adds to an archive
 * that already exists; the dictionary overload builds a new archive and returns a flag per source.
 * UnZip writes only entries whose paths resolve inside the target folder.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.IO.Compression;

namespace Com.Zenvelin.Utils
{
    public static class ZipArchiveHelper
    {
        /// <summary>
        /// Adds one file under entryPath and returns whether that succeeded; the caller keeps
        /// ownership of the archive.
        /// </summary>
        private static bool Zip(string fileToZip, string entryPath, ZipArchive archive)
        {
            ZipArchiveEntry entry = null;
            try
            {
                try
                {
                    entry = archive.CreateEntryFromFile(fileToZip, entryPath);
                }
                catch (IOException)
                {
                    entry = null;
                    // The copy sits beside the source with .temp appended, e.g. app.log becomes
                    // app.log.temp; a leftover copy is removed first and the new one is deleted
                    // once added.
                    string fileToZipTemp = fileToZip + ".temp";
                    if (File.Exists(fileToZipTemp))
                    {
                        File.Delete(fileToZipTemp);
                    }
                    File.Copy(fileToZip, fileToZipTemp, true);
                    entry = archive.CreateEntryFromFile(fileToZipTemp, entryPath);
                    File.Delete(fileToZipTemp);
                }
                return true;
            }
            catch (Exception)
            {
                // Any other failure, including a failed copy or a missing source, returns false so
                // callers can move on to the next file.
                return false;
            }
            finally
            {
                if (entry != null)
                {
                    entry = null;
                }
            }
        }
        private static bool ZipDirectory(string folderToZip, string zipedFile, string password = null)
        {
            bool result = false;
            try
            {
                var zipedFolder = Path.GetDirectoryName(zipedFile);
                // Update mode creates the archive if it is missing and otherwise adds to its
                // existing entries.
                using (ZipArchive archive = ZipFile.Open(zipedFile, ZipArchiveMode.Update))
                {
                    foreach (string filePath in Directory.EnumerateFiles(folderToZip, "*", SearchOption.AllDirectories))
                    {
                        // Entry names are relative to the folder: with C:\logs, the file
                        // C:\logs\sub\a.txt becomes sub\a.txt; each file's own result is ignored.
                        string entry = Path.GetFullPath(filePath).Replace(folderToZip, string.Empty).Trim('\\');
                        Zip(filePath, entry, archive);
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
                // Failures opening the archive or listing files reach the caller wrapped with the
                // folder name.
                throw new Exception("Error zipping folder " + folderToZip, e);
            }
            return result;
        }

        private static bool Zipfile(string fileToZip, string zipedFile, string password = null)
        {
            bool result = false;
            try
            {
                var zipedFolder = Path.GetDirectoryName(zipedFile);

                using (ZipArchive archive = ZipFile.Open(zipedFile, ZipArchiveMode.Update))
                {
                    // The entry is named relative to the archive's own folder: zipping
                    // C:\out\logs\a.txt into C:\out\pack.zip gives logs\a.txt.
                    string entryPath = Path.GetFullPath(fileToZip).Replace(zipedFolder, string.Empty).Trim('\\');
                    Zip(fileToZip, entryPath, archive);
                }
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                throw new Exception("Error zipping file " + fileToZip, e);
            }
            return result;
        }

        public static bool Zip(string fileToZip, string zipedFile, string password = null)
        {
            bool result = false;
            // A folder path takes precedence; a path that is neither folder nor file returns false
            // without touching the archive.
            if (Directory.Exists(fileToZip))
            {
                result = ZipDirectory(fileToZip, zipedFile, password);
            }
            else if (File.Exists(fileToZip))
            {
                result = Zipfile(fileToZip, zipedFile, password);
            }
            return result;
        }
        /// <summary>
        /// 多个目录或文件压缩成一个zip
        /// </summary>
        /// <param name="folderListToZip"></param>
        /// <param name="zipedFile"></param>
        /// <param name="password"></param>
        /// <returns>Dictionary的key：压缩的原文件, value：true表示压缩成功, false表示压缩失败</returns>
        public static Dictionary<string,bool> Zip(Dictionary<string, string> folderListToZip, string zipedFile, string password = null)
        {
            // Null or empty input returns null, not an empty dictionary.
            Dictionary<string, bool> resultDic =null;
            if (folderListToZip == null || folderListToZip.Count == 0)
                return resultDic;
            resultDic = new Dictionary<string, bool>();
            var zipedFolder = Path.GetDirectoryName(zipedFile);
            // Create mode needs zipedFile not to exist yet, and failures opening it reach the
            // caller as exceptions.
            using (ZipArchive archive = ZipFile.Open(zipedFile, ZipArchiveMode.Create))
            {
                bool tempResult = false;
                // Each key is the name or prefix inside the archive and its value is the source
                // path on disk.
                foreach (string folderToZip in folderListToZip.Keys)
                {
                    string sourceToZip = folderListToZip[folderToZip];
                    if (Directory.Exists(sourceToZip))
                    {
                        // A folder counts as success only if each of its files was added, so an
                        // empty folder gives true.
                        tempResult = true;
                        foreach (string filePath in Directory.EnumerateFiles(sourceToZip, "*", SearchOption.AllDirectories))
                        {
                            // With key logs and source D:\app\log, the file D:\app\log\2\x.txt is
                            // stored as logs\2\x.txt.
                            string entry = Path.GetFullPath(filePath).Replace(Path.GetFullPath(sourceToZip), string.Empty).Trim('\\');
                            tempResult &= Zip(filePath, Path.Combine(folderToZip, entry), archive);
                        }
                    }
                    else
                    {
                        // Anything that is not a folder is added as a single file under the key
                        // itself; a missing source makes Zip return false.
                        tempResult = Zip(sourceToZip, folderToZip, archive);
                    }
                    resultDic.Add(folderToZip, tempResult);
                }
            }
            return resultDic;
        }


        public static bool UnZip(string fileToUnZip, string zipedFolder, string password = null, bool overrideExisting = false)
        {
            bool result = false;
            try
            {
                // A missing archive returns false without throwing.
                if (!File.Exists(fileToUnZip))
                {
                    return result;
                }
                DirectoryInfo unZipDir = new DirectoryInfo(zipedFolder);
                if (!unZipDir.Exists)
                {
                    unZipDir.Create();
                }
                // The trailing separator makes the prefix test below match whole folder names
                // only, so C:\out2\x.txt does not pass for C:\out.
                string fullZipedFolder = Path.GetFullPath(zipedFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                using (ZipArchive archive = ZipFile.OpenRead(fileToUnZip))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string entryOutputFilePath = Path.GetFullPath(Path.Combine(zipedFolder, entry.FullName));

                        // Entries that resolve outside the target folder, such as ..\x.txt, are
                        // skipped.
                        if (entryOutputFilePath.StartsWith(fullZipedFolder, StringComparison.Ordinal))
                        {

                            // Files already present are kept unless overrideExisting is set.
                            if (File.Exists(entryOutputFilePath) && !overrideExisting)
                            {
                                continue;
                            }
                            var path = Path.GetDirectoryName(entryOutputFilePath);
                            FileUtil.CreateDirectory(path);
                            // Names ending in a separator are folder entries, so a directory is
                            // created instead of a file.
                            if (entryOutputFilePath.EndsWith("\\") || entryOutputFilePath.EndsWith("/"))
                            {
                                FileUtil.CreateDirectory(entryOutputFilePath);
                            }
                            else
                            {
                                entry.ExtractToFile(entryOutputFilePath, overrideExisting);

                                FileUtil.SetAccessRule(entryOutputFilePath);
                            }
                        }
                    }
                };
                result = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error unzipping file " + fileToUnZip, e);
                // Any failure during extraction reaches the caller wrapped with the archive name.
                throw new Exception("Error unzipping file " + fileToUnZip, e);
            }
            return result;
        }
    }
}
