// Stand-in for the game engine (UnityEngine): the device and the app — input fed by the host, vibration, URLs, PlayerPrefs in a file, WWW over HttpClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    // Input as the host fed it: tilt and named buttons.
    public static class Input
    {
        internal static Vector3 tilt;
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>();

        public static Vector3 acceleration
        {
            // This stub returns whatever EngineHost.SetTilt last stored (zero after ResetDevice),
            // where Unity reads the device's accelerometer.
            get { return tilt; }
        }

        public static bool GetButton(string buttonName)
        {
            // An unknown or null button name gives false in this stub, where Unity throws an
            // ArgumentException for a button that is not set up in the input settings.
            return buttonName != null && buttonsDown.Contains(buttonName);
        }
    }

    // Vibration only counts how often it was asked for.
    public static class Handheld
    {
        internal static int vibrations;

        public static void Vibrate()
        {
            // This stub only increments a counter for EngineHost.Vibrations; Unity vibrates the
            // handheld device.
            vibrations++;
        }
    }

    // The app: URLs are logged and recorded (no browser); reachability comes from the host; it is a mobile game.
    public static class Application
    {
        internal static readonly List<string> openedUrls = new List<string>();
        internal static NetworkReachability reachability = NetworkReachability.NotReachable;

        public static void OpenURL(string url)
        {
            // This stub only logs and records the URL; Unity hands it to the system to open.
            Debug.Log("OpenURL: " + url);
            openedUrls.Add(url);
        }

        public static NetworkReachability internetReachability
        {
            // This stub returns the value set through EngineHost.SetReachability (NotReachable by
            // default), where Unity reports the device's real network state.
            get { return reachability; }
        }

        public static bool isMobilePlatform
        {
            // This stub always says true, where Unity gives true only when running on a mobile
            // platform.
            get { return true; }
        }
    }

    // Preferences kept in a small text file named by the environment variable PLAYERPREFS_FILE
    // (default: playerprefs.txt in the temp directory). One entry a line:
    // "i<TAB>key<TAB>int" or "s<TAB>key<TAB>string", keys and strings escaped (\\, \t, \n, \r).
    public static class PlayerPrefs
    {
        public const string FileVariable = "PLAYERPREFS_FILE";

        private static readonly object gate = new object();
        private static string loadedPath;
        private static Dictionary<string, int> ints;
        private static Dictionary<string, string> strings;

        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(FileVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "playerprefs.txt");
                }
                return path;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate)
            {
                Load();
                int value;
                return ints.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (gate)
            {
                Load();
                strings.Remove(key);
                ints[key] = value;
                // This stub rewrites the whole file on every set or delete, where Unity keeps
                // changes in memory until PlayerPrefs.Save or quit.
                Write();
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate)
            {
                Load();
                string value;
                return strings.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (gate)
            {
                Load();
                ints.Remove(key);
                strings[key] = value ?? "";
                Write();
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Load();
                ints.Clear();
                strings.Clear();
                Write();
            }
        }

        // Drops the in-memory copy so the next access reads the file again.
        internal static void DropCache()
        {
            lock (gate)
            {
                loadedPath = null;
                ints = null;
                strings = null;
            }
        }

        private static void Load()
        {
            string path = FilePath;
            if (ints != null && loadedPath == path)
            {
                return;
            }
            loadedPath = path;
            ints = new Dictionary<string, int>();
            strings = new Dictionary<string, string>();
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                if (parts[0] == "i")
                {
                    int value;
                    if (int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    {
                        ints[key] = value;
                    }
                }
                else if (parts[0] == "s")
                {
                    strings[key] = Unescape(parts[2]);
                }
            }
        }

        private static void Write()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, int> entry in ints)
            {
                text.Append("i\t").Append(Escape(entry.Key)).Append('\t')
                    .Append(entry.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
            }
            foreach (KeyValuePair<string, string> entry in strings)
            {
                text.Append("s\t").Append(Escape(entry.Key)).Append('\t')
                    .Append(Escape(entry.Value)).Append('\n');
            }
            string directory = Path.GetDirectoryName(Path.GetFullPath(loadedPath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(loadedPath, text.ToString(), new UTF8Encoding(false));
        }

        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    i++;
                    switch (s[i])
                    {
                        case 't': sb.Append('\t'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        default: sb.Append(s[i]); break;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }

    // A real HTTP GET through the framework's HttpClient; a coroutine yielding it waits until done.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string requestUrl;
        private readonly Task task;
        private byte[] body = new byte[0];
        private string failure;

        public WWW(string url)
        {
            requestUrl = url;
            task = Fetch(url);
        }

        private async Task Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        public string url
        {
            get { return requestUrl; }
        }

        public bool isDone
        {
            get { return task.IsCompleted; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public byte[] bytes
        {
            get
            {
                task.Wait();
                return body;
            }
        }

        public string error
        {
            get
            {
                task.Wait();
                return failure;
            }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        // Nothing native is held here to free; the body is already in managed memory.
        public void Dispose()
        {
        }

        // A texture sized from the PNG header (width, height: big-endian at bytes 16..23); null for no PNG.
        public Texture2D texture
        {
            get
            {
                byte[] b = bytes;
                byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
                if (b == null || b.Length < 24)
                {
                    return null;
                }
                for (int i = 0; i < signature.Length; i++)
                {
                    if (b[i] != signature[i])
                    {
                        return null;
                    }
                }
                if (b[12] != 'I' || b[13] != 'H' || b[14] != 'D' || b[15] != 'R')
                {
                    return null;
                }
                long width = ((long)b[16] << 24) | ((long)b[17] << 16) | ((long)b[18] << 8) | b[19];
                long height = ((long)b[20] << 24) | ((long)b[21] << 16) | ((long)b[22] << 8) | b[23];
                if (width <= 0 || height <= 0 || width > int.MaxValue || height > int.MaxValue)
                {
                    return null;
                }
                // This stub builds a texture of the right size but does not decode the pixels and
                // gives null for anything but PNG, where Unity decodes the image data and also
                // accepts JPG.
                return new Texture2D((int)width, (int)height);
            }
        }
    }

    // Host side of the device: feed input and app state, read back what the device was asked to do.
    public static partial class EngineHost
    {
        // Tilt read by Input.acceleration.
        public static void SetTilt(Vector3 tilt)
        {
            Input.tilt = tilt;
        }

        // Holds (true) or releases (false) a named button for Input.GetButton.
        public static void SetButton(string name, bool down)
        {
            if (down)
            {
                Input.buttonsDown.Add(name);
            }
            else
            {
                Input.buttonsDown.Remove(name);
            }
        }

        // URLs passed to Application.OpenURL, in order.
        public static IReadOnlyList<string> OpenedUrls
        {
            get { return Application.openedUrls; }
        }

        // How many times Handheld.Vibrate was called.
        public static int Vibrations
        {
            get { return Handheld.vibrations; }
        }

        // Application.internetReachability (default NotReachable).
        public static void SetReachability(NetworkReachability reachability)
        {
            Application.reachability = reachability;
        }

        static partial void ResetDevice()
        {
            Input.tilt = default(Vector3);
            Input.buttonsDown.Clear();
            Application.openedUrls.Clear();
            Application.reachability = NetworkReachability.NotReachable;
            Handheld.vibrations = 0;
            PlayerPrefs.DropCache();
        }
    }
}
