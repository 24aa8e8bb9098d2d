/*
 * Keeps application settings as static properties with built-in defaults and persists them as
 * indented JSON in config.json under the user's local application data folder. Load overlays
 * values from the file onto the defaults and should run before anything reads the properties; Save
 * writes every property back. Both create the folder when absent and swallow every exception. A
 * missing, unreadable or malformed file therefore leaves the current values unchanged, and a
 * failed save is not reported.
 */
using System.IO;
using System.Text.Json;

namespace KitchenLabelPrinter.Services
{
    public static class AppConfig
    {
        private static readonly string _configPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "KitchenLabelPrinter",
            "config.json"
        );

        // Default properties
        public static string ServerUrl { get; set; } = "https://fenrovan.tech";
        /// <summary>
        /// The defaults below apply until Load finds a usable value in the file.
        /// </summary>
        public static string PrinterName { get; set; } = "USB001";
        public static int PollIntervalSeconds { get; set; } = 8;
        public static int PaperWidth { get; set; } = 42;
        public static int FooterLines { get; set; } = 5;
        public static bool PrintAutomatically { get; set; } = true;
        public static bool CutPaper { get; set; } = true;
        public static bool SoundEnabled { get; set; } = true;
        public static int LastPrintedId { get; set; } = 0;
        public static string Sector { get; set; } = "kitchen";

        /// <summary>
        /// Serialization shape mirroring the static properties; missing JSON keys fall back to
        /// null or 0.
        /// </summary>
        private class ConfigData
        {
            public string? ServerUrl { get; set; }
            public string? PrinterName { get; set; }
            public int PollIntervalSeconds { get; set; }
            public int PaperWidth { get; set; }
            /// <summary>
            /// Nullable so an absent key can be told apart from an explicit zero or false, which
            /// the non-nullable fields cannot do.
            /// </summary>
            public int? FooterLines { get; set; }
            public bool? PrintAutomatically { get; set; }
            public bool? CutPaper { get; set; }
            public bool? SoundEnabled { get; set; }
            public int LastPrintedId { get; set; }
            public string? Sector { get; set; }
        }

        public static void Load()
        {
            try
            {
                string? dir = Path.GetDirectoryName(_configPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir!);
                }

                if (File.Exists(_configPath))
                {
                    string json = File.ReadAllText(_configPath);
                    // Default serializer options match keys case-sensitively, so the PascalCase
                    // names written by Save are required; other casings read as missing.
                    var data = JsonSerializer.Deserialize<ConfigData>(json);
                    if (data != null)
                    {
                        ServerUrl = data.ServerUrl ?? ServerUrl;
                        PrinterName = data.PrinterName ?? PrinterName;
                        // Zero, negative or missing values keep the current setting; e.g.
                        // PaperWidth 0 leaves 42, while PaperWidth 32 replaces it.
                        PollIntervalSeconds = data.PollIntervalSeconds > 0 ? data.PollIntervalSeconds : PollIntervalSeconds;
                        PaperWidth = data.PaperWidth > 0 ? data.PaperWidth : PaperWidth;
                        // Zero footer lines is allowed; only negatives and a missing key are rejected.
                        FooterLines = data.FooterLines >= 0 ? data.FooterLines.Value : FooterLines;
                        // A file lacking the boolean keys keeps the current values.
                        PrintAutomatically = data.PrintAutomatically ?? PrintAutomatically;
                        CutPaper = data.CutPaper ?? CutPaper;
                        SoundEnabled = data.SoundEnabled ?? SoundEnabled;
                        // Taken as is with no fallback, so a file without this key resets it to 0.
                        LastPrintedId = data.LastPrintedId;
                        Sector = data.Sector ?? Sector;
                    }
                }
            }
            catch { }
        }

        public static void Save()
        {
            try
            {
                string? dir = Path.GetDirectoryName(_configPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir!);
                }

                var data = new ConfigData
                {
                    ServerUrl = ServerUrl,
                    PrinterName = PrinterName,
                    PollIntervalSeconds = PollIntervalSeconds,
                    PaperWidth = PaperWidth,
                    FooterLines = FooterLines,
                    PrintAutomatically = PrintAutomatically,
                    CutPaper = CutPaper,
                    SoundEnabled = SoundEnabled,
                    LastPrintedId = LastPrintedId,
                    Sector = Sector
                };

                // Every property is written, so a saved file holds explicit values for all keys
                // and later loads need no fallbacks.
                string json = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
                // Overwrites the whole file; values changed in memory are only persisted once this
                // runs.
                File.WriteAllText(_configPath, json);
            }
            catch (Exception) { }
        }
    }
}
