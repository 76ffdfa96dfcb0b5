/*
 * Checks ProjectArchive in both directions. A saved archive holding non-ASCII model and
 * configuration text loads back unchanged and is a gzip tar that lists model.cid and then
 * configuration.xml. A damaged archive makes Load return false after showing an error box owned by
 * the main form.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace CBMCfg.Tests
{
    public class ProjectArchiveTests
    {
        [Fact]
        public void SavedArchiveLoadsBackAndTarListsIt()
        {
            string path = Path.GetTempFileName();
            string model = File.ReadAllText("sample.icd").Replace("CBMCfgSample", "Подстанция №1");
            var archive = new ProjectArchive { ICDImage = model, ConfigImage = "<configuration desc=\"Ячейка\" />" };
            Assert.True(archive.Save(path));

            var loaded = new ProjectArchive();
            Assert.True(loaded.Load(path));
            Assert.Equal((model, "<configuration desc=\"Ячейка\" />"), (loaded.ICDImage, loaded.ConfigImage));

            // The system tar must list exactly the two entries, in that order, and exit with 0.
            var tar = Process.Start(new ProcessStartInfo("tar", "tzf " + path) { RedirectStandardOutput = true, UseShellExecute = false });
            string listed = tar.StandardOutput.ReadToEnd();
            tar.WaitForExit();
            Assert.Equal((0, "model.cid\nconfiguration.xml\n"), (tar.ExitCode, listed));
        }

        [Fact]
        public void DamagedArchiveFailsWithAnErrorBox()
        {
            // The archive is one gzip-compressed 512-byte tar header named model.cid, whose size
            // field at offset 124 is not a valid octal number.
            var header = new byte[512];
            Encoding.ASCII.GetBytes("model.cid").CopyTo(header, 0);
            Encoding.ASCII.GetBytes("0000000009x").CopyTo(header, 124);
            string path = Path.GetTempFileName();
            using (var gzip = new GZipStream(File.Create(path), CompressionMode.Compress))
                gzip.Write(header, 0, header.Length);

            Gui.Run(() =>
            {
                Form box = null;
                // The step waits for the message box, keeps it for the checks and closes it so
                // that Load can return.
                Gui.Steps(() => { box = Gui.WaitFor("MessageBoxForm"); box.Close(); });
                bool loaded = new ProjectArchive().Load(path);
                Gui.Check();

                Assert.False(loaded);
                Assert.Equal((Gui.Main.Text, Gui.Main), (box.Text, box.Owner));
            });
        }
    }
}
