/*
 * Persists the settings as a plain text file with one value per line in a fixed order of nine.
 * Save writes the properties in that order and Load reads them back by position, keeping the
 * defaults when the file is missing or too short.
 */
using System.IO;

namespace VideoCaptureApp
{
    public class AppConfig
    {
        /// <summary>
        /// This is a relative path, so the file is read and written in the process's current
        /// working directory.
        /// </summary>
        private static string configPath = "config.txt";

        public string CameraName { get; set; } = "";
        public int PhotoWidth { get; set; } = 1920;
        public int PhotoHeight { get; set; } = 1080;
        public int VideoWidth { get; set; } = 640;
        public int VideoHeight { get; set; } = 480;
        public string PhotoFolder { get; set; } = "Photos";
        public string VideoFolder { get; set; } = "Videos";
        public string VideoFormat { get; set; } = "mp4";
        public bool LayTheoDauVao { get; set; } = true;

        public void Save()
        {
            // Overwrites any existing file, and the write order here must stay in step with the
            // indices Load reads.
            using (StreamWriter w = new StreamWriter(configPath))
            {
                w.WriteLine(CameraName);
                w.WriteLine(PhotoWidth);
                w.WriteLine(PhotoHeight);
                w.WriteLine(VideoWidth);
                w.WriteLine(VideoHeight);
                w.WriteLine(PhotoFolder);
                w.WriteLine(VideoFolder);
                w.WriteLine(VideoFormat);
                // The bool is written as True or False, which bool.Parse reads back.
                w.WriteLine(LayTheoDauVao);
            }
        }

        public static AppConfig Load()
        {
            AppConfig cfg = new AppConfig();
            if (File.Exists(configPath))
            {
                string[] lines = File.ReadAllLines(configPath);
                // With fewer than nine lines nothing is read and every default stays, while lines
                // after the ninth are ignored.
                if (lines.Length >= 9)
                {
                    cfg.CameraName = lines[0];
                    // A non-numeric line makes int.Parse throw, and the exception propagates out
                    // of Load.
                    cfg.PhotoWidth = int.Parse(lines[1]);
                    cfg.PhotoHeight = int.Parse(lines[2]);
                    cfg.VideoWidth = int.Parse(lines[3]);
                    cfg.VideoHeight = int.Parse(lines[4]);
                    cfg.PhotoFolder = lines[5];
                    cfg.VideoFolder = lines[6];
                    cfg.VideoFormat = lines[7];
                    cfg.LayTheoDauVao = bool.Parse(lines[8]);
                }
            }
            return cfg;
        }
    }
}
