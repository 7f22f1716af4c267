/*
 * Builds a throwaway folder with two files, points the static updater settings at it, runs the
 * file scan and checks the serialized JSON: the branch, plus one entry per file keyed by its path
 * relative to the folder with a Base64 MD5 hash of its content.
 */
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using UpdaterWPF;
using Xunit;

namespace Updater.Tests
{
    public class FileManagerTests
    {
        [Fact]
        public void ListsEveryFileOfTheUpdaterFolderByMD5InTheJsonSentToTheServer()
        {
            // The trailing separator lets plain concatenation such as sDir + "sub" form valid
            // child paths.
            string sDir = Path.Combine(Path.GetTempPath(), "UpdaterTests_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sDir + "sub");
            File.WriteAllText(sDir + "DordaTor.exe", "bot");
            File.WriteAllText(Path.Combine(sDir, "sub", "a.dll"), "lib");
            UpdaterProperties.m_sUpdaterPath = sDir;
            UpdaterProperties.m_sBranch = "BETA";
            try
            {
                FileManager xManager = new FileManager();
                xManager.GetFiles();

                JObject xJson = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(xManager));
                Assert.Equal("BETA", (string)xJson["Branch"]);
                Dictionary<string, string> dsFiles = xJson["Files"].ToDictionary(x => (string)x["Rel_File_path"], x => (string)x["Hash"]);
                Assert.Equal(2, dsFiles.Count);
                // WriteAllText writes UTF-8 without a BOM, so the file holds the same bytes as the
                // u8 literal hashed here.
                Assert.Equal(Convert.ToBase64String(MD5.HashData("bot"u8.ToArray())), dsFiles["DordaTor.exe"]);
                Assert.Equal(Convert.ToBase64String(MD5.HashData("lib"u8.ToArray())), dsFiles[Path.Combine("sub", "a.dll")]);
            }
            finally
            {
                Directory.Delete(sDir, true);
            }
        }
    }
}
