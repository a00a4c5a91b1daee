/*
 * Records short clips to random temp files through FFmpegHelper's static calls: a start method,
 * then WriteFrame, then StopRecording. The clips are then checked with the ffprobe and ffmpeg
 * command-line tools. Probe reports the codec, size and decoded frame count, while FirstFrame
 * decodes one frame for pixel checks. Every test stops recording before it inspects the file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

namespace VideoCaptureApp.Tests
{
    /// <summary>
    /// Records real clips through ffmpeg and reads them back with ffprobe.
    /// </summary>
    public class FFmpegHelperTests
    {
        private static string NewPath(string ext)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "." + ext);
        }

        /// <summary>
        /// Each frame is black with a 10 by 10 white square that moves 10 pixels right per frame,
        /// so consecutive frames differ. With six frames, the last square starts at x 50.
        /// </summary>
        private static void WriteFrames(int count, int width, int height)
        {
            for (int i = 0; i < count; i++)
            {
                using (Bitmap frame = new Bitmap(width, height))
                using (Graphics g = Graphics.FromImage(frame))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, i * 10, 0, 10, 10);
                    FFmpegHelper.WriteFrame(frame);
                }
            }
        }

        // Returns "codec,width,height,frames" of the first video stream.
        private static string Probe(string file)
        {
            // -count_frames makes ffprobe decode the stream so that nb_read_frames is a real
            // count. csv=p=0 drops the section name, giving a line such as h264,160,120,6.
            ProcessStartInfo info = new ProcessStartInfo("ffprobe",
                $"-v error -select_streams v:0 -count_frames " +
                $"-show_entries stream=codec_name,width,height,nb_read_frames -of csv=p=0 \"{file}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process p = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // process while this one waits for it to exit.
                string output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return output;
            }
        }

        // Decodes the first frame of the clip to a PNG and loads it.
        private static Bitmap FirstFrame(string file)
        {
            string png = file + ".png";
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg",
                $"-v error -y -i \"{file}\" -frames:v 1 \"{png}\"")
            {
                UseShellExecute = false
            };
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
            }
            return new Bitmap(png);
        }

        [Theory]
        [InlineData("mp4", "h264")]
        [InlineData("avi", "mpeg4")]
        public void StartRecordingPicksCodecByExtension(string ext, string codec)
        {
            string file = NewPath(ext);
            FFmpegHelper.StartRecording(file, 160, 120, 10);
            WriteFrames(6, 160, 120);
            FFmpegHelper.StopRecording();

            // Only the extension decides the codec: mp4 gives h264 and avi gives mpeg4. All six
            // frames must also be present.
            Assert.Equal(codec + ",160,120,6", Probe(file));
        }

        [Fact]
        public void StartRecordingOkUsesH264EvenForAvi()
        {
            string file = NewPath("avi");
            FFmpegHelper.StartRecording_OK(file, 160, 120, 10);
            WriteFrames(4, 160, 120);
            FFmpegHelper.StopRecording();

            // This start method gives h264 even though the path ends in avi.
            Assert.Equal("h264,160,120,4", Probe(file));
        }

        [Fact]
        public void FrameAfterStopIsDropped()
        {
            string file = NewPath("mp4");
            FFmpegHelper.StartRecording(file, 160, 120, 10);
            WriteFrames(3, 160, 120);
            FFmpegHelper.StopRecording();
            // These two frames arrive after StopRecording and must neither throw nor reach the
            // file, so the count stays at 3.
            WriteFrames(2, 160, 120);

            Assert.Equal("h264,160,120,3", Probe(file));
        }

        [Fact]
        public void FrameWithPaddedRowsIsNotSkewed()
        {
            // 150 * 3 bytes is not a multiple of 4, so each locked row carries padding.
            string file = NewPath("mp4");
            FFmpegHelper.StartRecording(file, 150, 120, 10);
            using (Bitmap frame = new Bitmap(150, 120))
            using (Graphics g = Graphics.FromImage(frame))
            {
                g.Clear(Color.Black);
                g.FillRectangle(Brushes.White, 0, 0, 30, 120);
                FFmpegHelper.WriteFrame(frame);
            }
            FFmpegHelper.StopRecording();

            using (Bitmap decoded = FirstFrame(file))
            {
                // Row 119 is where a per-row error accumulates most. Ignoring 2 padding bytes per
                // row would put it 238 bytes off, moving the white band away from x 5. The
                // thresholds of 200 and 50 leave room for lossy encoding.
                Assert.True(decoded.GetPixel(5, 119).G > 200);
                Assert.True(decoded.GetPixel(100, 60).G < 50);
            }
        }
    }
}
