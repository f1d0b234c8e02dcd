/*
 * Stores image bytes as files in a TmpImages folder under Unity's temporary cache path and reads
 * them back as paths or textures. Each method rebuilds the folder path from
 * Application.temporaryCachePath, so no state is kept between calls.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Util
{
    /// <summary>
    /// アプリ内で使用する画像のキャッシュを管理する
    /// </summary>
    public class ImageCache
    {
        public static readonly string DirName = "TmpImages";

        public static void Save(string fileName, byte[] data)
        {
            string byteDirPath = Path.Combine(Application.temporaryCachePath, DirName);
            // byteDirPath is already absolute, so Path.Combine returns it unchanged and the folder
            // created is the one checked just above.
            if (!Directory.Exists(byteDirPath)) Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, byteDirPath));

            // The write runs on a background thread, so the file may not exist yet when Save
            // returns, and IsExist called right after can be false.
            var th = new Thread(() =>
            {
                File.WriteAllBytes(Path.Combine(byteDirPath, fileName), data);
            });
            th.Start();
        }

        public static bool IsExist(string fileName)
        {
            string dirPath = Path.Combine(Application.temporaryCachePath, DirName);
            return File.Exists(Path.Combine(dirPath, fileName));
        }

        public static string GetFullPath(string fileName)
        {
            string dirPath = Path.Combine(Application.temporaryCachePath, DirName);
            if (IsExist(fileName))
            {
                return Path.GetFullPath(Path.Combine(dirPath, fileName));
            }
            return null; // ファイルがない場合はnullを返す
        }

        public static string CreateCachePath(string fileName)
        {
            string dirPath = Path.Combine(Application.temporaryCachePath, DirName);
            return Path.GetFullPath(Path.Combine(dirPath, fileName));
        }

        /// <summary>
        /// キャッシュからファイルを読みこみTexture2Dに変換します
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Texture2D LoadTexture(string fileName)
        {
            var tex = new Texture2D(0, 0);
            // If the file is missing, GetFullPath returns null and File.ReadAllBytes throws, so
            // check IsExist first. LoadImage resizes the 0x0 texture to the size of the decoded
            // image.
            tex.LoadImage(File.ReadAllBytes(GetFullPath(fileName)));
            return tex;
        }

        /// <summary>
        /// Used as a sort comparison, this puts the file with the oldest last access first.
        /// </summary>
        static int CompareLastAccessTime(string fileX, string fileY)
        {
            return File.GetLastAccessTime(fileX).CompareTo(File.GetLastAccessTime(fileY));
        }

        /// <summary>
        /// Adds up the byte lengths of the files directly in the folder; GetFiles called without
        /// options does not look into subfolders.
        /// </summary>
        static long GetDirectoryFileSize(DirectoryInfo hDirectoryInfo)
        {
            long payloadOfDirFileSize = 0;
            foreach (FileInfo tFileInfo in hDirectoryInfo.GetFiles())
            {
                payloadOfDirFileSize += tFileInfo.Length;
            }
            return payloadOfDirFileSize;
        }
    }
}
