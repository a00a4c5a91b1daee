/*
 * Records video by piping raw frames into an external ffmpeg process. A start method launches
 * ffmpeg to read bgr24 frames from its standard input and keeps the process and that stream in
 * static fields. WriteFrame packs each Bitmap's rows into that stream, and StopRecording closes
 * the input, waits for ffmpeg to exit and clears the fields. A second start before stopping
 * replaces the fields, so only one recording runs at a time.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace VideoCaptureApp
{
    public static class FFmpegHelper
    {
        private static Process ffmpegProcess;
        private static Stream ffmpegStream;

        /// <summary>
        /// Always encodes with libx264, whatever extension outputFile has.
        /// </summary>
        public static void StartRecording_OK(string outputFile, int width, int height, int fps)
        {
            string ffmpegPath = "ffmpeg.exe";
            // The -i - input makes ffmpeg read stdin, and width and height must match every frame
            // passed to WriteFrame, since ffmpeg splits the raw stream purely into width*height*3
            // byte frames.
            string args =
                $"-y -f rawvideo -pixel_format bgr24 " +
                $"-video_size {width}x{height} " +
                $"-framerate {fps} " +
                $"-i - -c:v libx264 -preset ultrafast -tune zerolatency -pix_fmt yuv420p \"{outputFile}\"";

            ffmpegProcess = new Process();
            ffmpegProcess.StartInfo = new ProcessStartInfo(ffmpegPath, args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true
            };
            ffmpegProcess.Start();
            ffmpegStream = ffmpegProcess.StandardInput.BaseStream;
        }
        public static void StartRecording(string outputFile, int width, int height, int fps)
        {
            string ffmpegPath = "ffmpeg.exe";

            // Xác định codec theo phần mở rộng của outputFile
            string ext = Path.GetExtension(outputFile).ToLowerInvariant().TrimStart('.');
            string vcodec;

            switch (ext)
            {
                case "avi":
                    // MPEG-4 Part 2 (DivX/Xvid)
                    vcodec = "mpeg4";
                    break;
                case "mp4":
                case "mov":
                    // H.264 cho mp4/mov
                    vcodec = "libx264";
                    break;
                default:
                    // mặc định H.264
                    vcodec = "libx264";
                    break;
            }

            string args =
                $"-y -f rawvideo -pixel_format bgr24 " +
                $"-video_size {width}x{height} " +
                $"-framerate {fps} " +
                $"-i - -c:v {vcodec} -preset ultrafast -tune zerolatency -pix_fmt yuv420p \"{outputFile}\"";

            ffmpegProcess = new Process();
            ffmpegProcess.StartInfo = new ProcessStartInfo(ffmpegPath, args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true
            };
            ffmpegProcess.Start();
            ffmpegStream = ffmpegProcess.StandardInput.BaseStream;
        }

        public static void WriteFrame(Bitmap frame)
        {
            // When no recording has been started, the frame is dropped without error.
            if (ffmpegStream == null) return;
            // Locking as Format24bppRgb converts other pixel formats, and that format's in-memory
            // byte order is blue, green, red, which matches bgr24.
            BitmapData data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                // Only width * 3 bytes of each row are copied, leaving out the stride padding. At
                // 640x480 that gives 921600 bytes per frame.
                int rowBytes = data.Width * 3;
                int bytes = rowBytes * data.Height;
                byte[] buffer = new byte[bytes];
                for (int y = 0; y < data.Height; y++)
                {
                    // Stride pads each row to a multiple of four bytes, so at width 641 rowBytes
                    // is 1923 while Stride is 1924.
                    Marshal.Copy(data.Scan0 + y * data.Stride, buffer, y * rowBytes, rowBytes);
                }
                ffmpegStream.Write(buffer, 0, bytes);
            }
            finally
            {
                // Unlocked even if the write fails, so the frame stays usable.
                frame.UnlockBits(data);
            }
        }

        public static void StopRecording()
        {
            try
            {
                // Closing stdin tells ffmpeg the input has ended so it can finalize the file, and
                // waiting before Close means the file is complete when this returns. Errors are
                // swallowed and the fields cleared anyway, so a repeated call, or one without a
                // start, just resets the state.
                ffmpegStream?.Flush();
                ffmpegStream?.Close();
                ffmpegProcess?.WaitForExit();
                ffmpegProcess?.Close();
            }
            catch { }
            ffmpegStream = null;
            ffmpegProcess = null;
        }
    }
}
