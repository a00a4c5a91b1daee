using System;
using System.Drawing;
using System.IO;

namespace VideoCaptureApp
{
    /// <summary>
    /// Records a short clip with the settings in config.txt of the current directory.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            AppConfig cfg = AppConfig.Load();
            Directory.CreateDirectory(cfg.VideoFolder);
            string clip = Path.Combine(cfg.VideoFolder, "clip." + cfg.VideoFormat);

            FFmpegHelper.StartRecording(clip, cfg.VideoWidth, cfg.VideoHeight, 25);
            for (int i = 0; i < 50; i++)
            {
                // A box that moves across the frame, so each frame differs.
                using (Bitmap frame = new Bitmap(cfg.VideoWidth, cfg.VideoHeight))
                using (Graphics g = Graphics.FromImage(frame))
                {
                    g.Clear(Color.Navy);
                    g.FillRectangle(Brushes.Orange, i * (cfg.VideoWidth - 40) / 49, cfg.VideoHeight / 2 - 20, 40, 40);
                    FFmpegHelper.WriteFrame(frame);
                }
            }
            FFmpegHelper.StopRecording();

            cfg.Save();
            Console.WriteLine(clip);
        }
    }
}
