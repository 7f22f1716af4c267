/*
 * Hashes every file under the updater root so local file contents can be compared. GetFiles walks
 * the tree recursively and wraps each file in a LocalFile, whose constructor stores the
 * root-relative path and at once computes an MD5 digest by reopening root plus that path. Any I/O
 * failure reaches the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using SyriNex.Network;

namespace UpdaterWPF
{
    public class FileManager
    {
        public string Branch = UpdaterProperties.m_sBranch;

        public string Project = UpdaterProperties.m_sProject;

        public List<LocalFile> Files = new List<LocalFile>();

        internal void GetFiles()
        {
            try
            {
                foreach (string file in Directory.GetFiles(UpdaterProperties.m_sUpdaterPath, "*.*", SearchOption.AllDirectories))
                {
                    // A root of "C:\App" and a file "C:\App\bin\a.dll" give "\bin\a.dll"; joining
                    // the root back on restores the full path.
                    LocalFile _file = new LocalFile(file.Replace(UpdaterProperties.m_sUpdaterPath, ""));
                    // Entries build up across calls, because the list is never cleared.
                    Files.Add(_file);
                }
            }
            catch
            {
                throw;
            }
        }
    }

    public class LocalFile
    {
        public string Rel_File_path;
        public byte[] Hash;

        internal LocalFile(string sFilePath)
        {
            try
            {
                Rel_File_path = sFilePath;
                _CalcHash();
            }
            catch
            {
                throw;
            }
        }

        private void _CalcHash()
        {
            try
            {
                using (FileStream fileStream = new FileStream(UpdaterProperties.m_sUpdaterPath + Rel_File_path, FileMode.Open, FileAccess.Read))
                {
                    // The result is the 16-byte MD5 digest of the whole file.
                    Hash = MD5.Create().ComputeHash(fileStream);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
