/*
 * Builds each test its own temporary folder with a server folder, a catalogue, a firmware package
 * and a key=value device file. It then points the program at them through SERVERLIB_SERVER and
 * FLASHER_DEVICE. The constructor's flags leave out the server or the device, but both variables
 * are set either way, naming paths that may not exist. Tests may rewrite the catalogue or device
 * afterwards and read device values or server logs back. Dispose removes the whole folder.
 */
using System;
using System.IO;
using System.Text;

namespace FlasherGui.Tests
{
    /// <summary>
    /// A test's own device file, server folder and packages in a temporary folder, in the formats
    /// of the stand-ins (stubs/flasher.c, stubs/serverlib.c), named to them by environment.
    /// </summary>
    sealed class World : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits without hyphens, so every World gets a folder of
        /// its own.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "flashertest-" + Guid.NewGuid().ToString("N"));
        public string Server { get { return Path.Combine(Dir, "server"); } }
        public string DeviceFile { get { return Path.Combine(Dir, "device.txt"); } }

        public World(bool server = true, bool device = true)
        {
            Directory.CreateDirectory(Dir);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            if (server)
            {
                Directory.CreateDirectory(Server);
                // The firmware line names fw.bin, which the next line writes with the same version
                // and hwid, holding images of types 3 and 5.
                Catalogue("program 1.0.0.0 FlasherGui.exe", "firmware HX-1 HX-1_2024_10.2-7_PR fw.bin");
                Package(Path.Combine(Server, "fw.bin"), "HX-1_2024_10.2-7_PR", "HX-1", 3, 5);
            }
            // The device reports the same hwid as the package, but a software string different
            // from the package's version.
            if (device)
                Device("HX-1", "HX-1_2023_9.5-1_PR");
            Environment.SetEnvironmentVariable("SERVERLIB_SERVER", Server);
            Environment.SetEnvironmentVariable("FLASHER_DEVICE", DeviceFile);
        }

        public void Catalogue(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(Server, "catalogue.txt"), lines);
        }

        public void Device(string hwid, string software)
        {
            // Lines end in a bare \n; revision and variant are always the same.
            File.WriteAllText(DeviceFile, "name=Handheld " + hwid + "\nhwid=" + hwid + "\nrevision=2204\nsoftware=" + software + "\nvariant=PR\n");
        }

        public string DeviceValue(string key)
        {
            // The first line starting with the key and '=' wins, e.g. DeviceValue("hwid") on the
            // default device returns "HX-1"; with no such line the result is null.
            foreach (string line in File.ReadAllLines(DeviceFile))
                if (line.StartsWith(key + "=")) return line.Substring(key.Length + 1);
            return null;
        }

        public string ServerLog(string name)
        {
            string path = Path.Combine(Server, name);
            // A log that was never written reads as an empty string rather than throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>A package: FLASHERPKG header, then each image of 2 KiB.</summary>
        public string Package(string path, string version, string hwid, params int[] imageTypes)
        {
            using (FileStream f = File.Create(path))
            {
                byte[] header = Encoding.ASCII.GetBytes("FLASHERPKG 1\nversion " + version + "\nhwid " + hwid + "\nvariant PR\n");
                f.Write(header, 0, header.Length);
                foreach (int type in imageTypes)
                {
                    // Each image is the line "image <type> 2048", 2048 data bytes and a newline.
                    byte[] head = Encoding.ASCII.GetBytes("image " + type + " 2048\n");
                    f.Write(head, 0, head.Length);
                    byte[] data = new byte[2048];
                    // Byte i is 'a' + (i + type) % 26: for type 3 byte 0 is 'd' and byte 23 wraps
                    // to 'a', so different types give different data.
                    for (int i = 0; i < data.Length; i++) data[i] = (byte)('a' + (i + type) % 26);
                    f.Write(data, 0, data.Length);
                    f.WriteByte((byte)'\n');
                }
            }
            return path;
        }

        public void Dispose()
        {
            // Only an IOException, such as a file still open, is swallowed; the folder is then
            // left behind instead of failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
