/*
 * Builds a temporary folder laid out as the firmware server's content and sends every web request
 * to a local file server over it through the default proxy, so firmware checks in tests download
 * local files. The constructor first clears the catalogues and the firmwares and sedona folders
 * from the program's folder, then writes the Sedona tool files and one catalogue per device type,
 * and only then starts the server. WriteCatalogue appends versions to a catalogue, Check runs one
 * checker and awaits its completion callback, and Dispose deletes the folder.
 */
using FirmwareServer;
using FCU_Updater.Classes;
using FCU_Updater.Classes.Storage;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static FCU_Updater.Classes.FirmwareChecker;

namespace FCU_Updater.Tests
{
    /// <summary>
    /// The firmware server stand-in serving a folder the test writes, reached as the proxy; the
    /// program's folder starts without catalogues, firmware or Sedona tools.
    /// </summary>
    sealed class TestFirmwareServer : IDisposable
    {
        /// <summary>
        /// Prefix of every file URL written into a catalogue; the path after the host matches where
        /// Write puts each file under Folder.
        /// </summary>
        const string Server = "http://support.example/FCU_Updater/";
        /// <summary>
        /// The GUID without hyphens gives each instance its own folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "fcu-server-" + Guid.NewGuid().ToString("N"));

        public TestFirmwareServer()
        {
            // File.Delete does not throw for a missing file, so this loop needs no check, while
            // Directory.Delete below does throw when the folder is absent.
            foreach (string catalogue in new[] { "FCUFirmwares.xml", "FCU18Firmwares.xml", "LPFirmwares.xml", "CPfirmwares.xml", "TPFirmwares.xml" })
                File.Delete(Path.Combine(PathHelper.AppPath, catalogue));
            foreach (string folder in new[] { "firmwares", "sedona" })
                if (Directory.Exists(Path.Combine(PathHelper.AppPath, folder)))
                    Directory.Delete(Path.Combine(PathHelper.AppPath, folder), true);

            // Each tool file's content is its own relative path, which is enough to tell the files
            // apart.
            foreach (string tool in new[] { "sedona/bin/sedonac.exe", "sedona/lib/sedona.jar", "sedona/lib/sedona.properties", "sedona/lib/sedonac.jar" })
                Write(tool, tool);
            WriteCatalogue("FCU", "2.4", "firmwareWithApplication", "firmwareWithoutApplication", "control", "sys");
            WriteCatalogue("FCU18", "2.4.1", "FCU18firmware", "defaultApplication", "control");
            WriteCatalogue("LP", "1.0", "firmwarePath");
            WriteCatalogue("CP", "1.1", "CPfirmwarePath");
            WriteCatalogue("TP", "1.2", "TPFirmwarePath");
            // The value Start returns becomes the proxy port; from here on, WebRequest calls go to
            // that server whatever host the URL names, and the catalogues already exist.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + StaticFileServer.Start(0, Folder));
        }

        /// <summary>
        /// Adds a version to a device type's catalogue on the server, with a file for each element.
        /// </summary>
        public void WriteCatalogue(string deviceType, string version, params string[] elements)
        {
            // CP's file name has a lowercase f, matching the name the constructor deletes; every
            // other type uses <type>Firmwares.xml.
            string catalogue = Path.Combine(Folder, "FCU_Updater", deviceType == "CP" ? "CPfirmwares.xml" : deviceType + "Firmwares.xml");
            // To append, the root tags are stripped and the old entries rewrapped together with
            // the new one, so versions accumulate in call order; the first call starts with no
            // entries.
            string entries = File.Exists(catalogue) ? File.ReadAllText(catalogue).Replace("<firmwares>", "").Replace("</firmwares>", "") : "";
            string files = string.Concat(elements.Select(element =>
            {
                // For FCU, 2.4 and control this writes files/FCU/2.4/control.bin holding "FCU 2.4
                // control" and returns <control> with Server plus that path.
                string path = "files/" + deviceType + "/" + version + "/" + element + ".bin";
                Write(path, deviceType + " " + version + " " + element);
                return "<" + element + ">" + Server + path + "</" + element + ">";
            }));
            // Every version is given minHwVersion 1.0.
            File.WriteAllText(catalogue, "<firmwares>" + entries + "<firmware><version>" + version + "</version><minHwVersion>1.0</minHwVersion>" + files + "</firmware></firmwares>");
        }

        void Write(string path, string content)
        {
            string file = Path.Combine(Folder, "FCU_Updater", path);
            // Creates any missing parent folders, so nested paths such as sedona/bin need no
            // setup.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        /// <summary>
        /// Runs a firmware check as the main window starts it and returns what it reports.
        /// </summary>
        public static async Task<FirmwareCheckerWorkFinishedMessages> Check(bool onlyCheck = false)
        {
            var result = new TaskCompletionSource<object>();
            // The checker reports through a callback, which the completion source turns into an
            // awaitable task; if Error is set it is passed in place of the result, and the cast
            // below then throws and fails the calling test.
            new FirmwareChecker().PerformFirmwareCheck((sender, e) => result.SetResult(e.Error ?? e.Result), onlyCheck);
            return (FirmwareCheckerWorkFinishedMessages)await result.Task;
        }

        public void Dispose()
        {
            // Only the server folder is removed; the program-folder files deleted in the
            // constructor are not put back.
            Directory.Delete(Folder, true);
        }
    }
}
