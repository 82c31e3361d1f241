/*
 * Appends timestamped, level-tagged lines to TropicalMod.log in the assembly's own folder. Info
 * and Error both funnel into one private writer.
 */
using System;
using System.IO;

namespace TropicalMod.Core
{
    public static class Log
    {
        public static readonly string ModDir =
            Path.GetDirectoryName(typeof(Log).Assembly.Location);

        private static readonly string FilePath = Path.Combine(ModDir, "TropicalMod.log");

        public static void Info(string msg) { Write("INFO", msg); }

        public static void Error(string msg, Exception ex = null)
        {
            Write("ERRO", ex != null ? msg + "\n" + ex : msg);
        }

        private static void Write(string level, string msg)
        {
            try
            {
                // Any write failure is swallowed, so logging never throws into the caller.
                File.AppendAllText(FilePath, string.Format("[{0:HH:mm:ss}] {1} {2}\n", DateTime.Now, level, msg));
            }
            catch { }
        }
    }
}
