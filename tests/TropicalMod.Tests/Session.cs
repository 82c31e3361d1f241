using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ScriptHookVDotNet3;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TropicalMod.Tests
{
    /// <summary>
    /// The mod started in the stand-in host, as the README's start command does, with a fresh
    /// log and follower file beside the dll.
    /// </summary>
    internal sealed class Session
    {
        public static readonly string Dir = Path.GetDirectoryName(typeof(Main).Assembly.Location);
        public static readonly string LogPath = Path.Combine(Dir, "TropicalMod.log");
        public static readonly string FollowersPath = Path.Combine(Dir, "TropicalMod.followers.txt");

        private readonly StringWriter _out = new StringWriter();
        private readonly Host _host;

        public Session(string followers = null)
        {
            File.Delete(LogPath);
            File.Delete(FollowersPath);
            if (followers != null) { File.WriteAllText(FollowersPath, followers); }
            _host = new Host(_out);
            _host.Load(typeof(Main).Assembly.Location);
        }

        /// <summary>
        /// Runs the commands and returns what they printed.
        /// </summary>
        public string Run(params string[] commands)
        {
            int start = _out.ToString().Length;
            foreach (string command in commands) { _host.Execute(command); }
            return _out.ToString().Substring(start);
        }

        public string Screen() => Run("screen");

        public static string Log => File.ReadAllText(LogPath);

        public static int Count(string text, string pattern) => Regex.Matches(text, pattern).Count;

        /// <summary>
        /// The line of `peds` for one handle.
        /// </summary>
        public string Ped(string handle) =>
            Run("peds").Split('\n').First(l => l.StartsWith("ped " + handle + " "));
    }
}
