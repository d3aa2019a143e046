/*
 * Builds binary log files for the import tests and points HOME at a fresh temporary folder. A
 * module initializer sets HOME before any test runs, so DataPath and the program's databases land
 * under Root. Ca and Fa each write one file through Write, Head and Stamp, and return its path.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ValvaTec.Tests
{
    // Writes the device's log files in the order DBtherapies reads them, and gives the program a HOME of its own.
    static class LogFiles
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "valvatec-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once when the test assembly loads, before any test touches Personal.
        /// </summary>
        [ModuleInitializer]
        internal static void SetHome()
        {
            // SpecialFolder.Personal is HOME/Documents here, and empty while that folder is missing
            Directory.CreateDirectory(Path.Combine(Root, "home", "Documents"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
        }

        public static string DataPath(string name)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ValvaTec\\" + name;
        }

        public static void Stamp(BinaryWriter w, DateTime t)
        {
            // Packs year-2000, month and day into bytes 0 to 2, so 2026-03-05 gives 26 + 3*256 +
            // 5*65536 = 328474; the time word packs second, minute and hour the same way.
            w.Write((uint)((t.Year - 2000) | (t.Month << 8) | (t.Day << 16)));
            w.Write((uint)(t.Second | (t.Minute << 8) | (t.Hour << 16)));
        }

        static string Write(Action<BinaryWriter> body)
        {
            // Each file gets a unique name in Root, and the using block closes the file before its
            // path is returned.
            string path = Path.Combine(Root, Guid.NewGuid().ToString("N") + ".log");
            using (var w = new BinaryWriter(File.Create(path)))
                body(w);
            return path;
        }

        static void Head(BinaryWriter w, uint header, int ver, DateTime created)
        {
            w.Write(header);
            // Versions above 1 carry five more header fields before the creation stamp.
            if (ver > 1)
            {
                w.Write(0x123456u);
                w.Write(0x01020300u);
                w.Write(new byte[] { (byte)'b', (byte)'e', (byte)'t', (byte)'a', 0, 0, 0, 0, 0, 0 });
                w.Write(0u);
                w.Write(0u);
            }
            Stamp(w, created);
        }

        // cycles: { type, time, pf, vc } each
        public static string Ca(int ver, DateTime created, ushort[] settings, uint[][] cycles, int cut = 0)
        {
            return Write(w =>
            {
                Head(w, 0xCA106000u + (uint)ver, ver, created);
                // Version 3 writes all twelve settings; earlier versions write only the first
                // eleven.
                for (int i = 0; i < (ver > 2 ? 12 : 11); i++)
                    w.Write(settings[i]);
                ushort n = 0;
                foreach (uint[] c in cycles)
                {
                    // Fields follow sdlog_ca_aggr_t: start, end, then the sdlog_ca_t members;
                    // every start is the creation time and every end adds the phase time.
                    Stamp(w, created);
                    Stamp(w, created.AddMilliseconds(c[1]));
                    w.Write((byte)c[0]);
                    w.Write(n++);
                    w.Write(c[1]);
                    w.Write(c[2]);
                    w.Write(c[3]);
                    w.Write(0u);
                    w.Write(0u);
                }
                // Flush first so that Length counts the buffered bytes; cut then drops that many
                // bytes from the end to make a short file.
                w.Flush();
                w.BaseStream.SetLength(w.BaseStream.Length - cut);
            });
        }

        public static string Fa(int ver, DateTime created, ushort flow, ushort mins, ushort secs, uint time)
        {
            return Write(w =>
            {
                Head(w, 0xFA106000u + (uint)ver, ver, created);
                w.Write(flow);
                w.Write(mins);
                w.Write(secs);
                Stamp(w, created);
                Stamp(w, created.AddMilliseconds(time));
                w.Write((ushort)1);
                w.Write(time);
                w.Write(0u);
                w.Write(0u);
            });
        }
    }
}
