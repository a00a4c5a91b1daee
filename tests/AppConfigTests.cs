/*
 * Checks that AppConfig keeps every value through a save and load, keeps its defaults when
 * config.txt is missing or too short, and throws on a line that is not a number. The constructor
 * gives each test a fresh random temp directory as the working directory, and Dispose switches
 * back, so Load and Save only ever see that test's config.txt.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoCaptureApp.Tests
{
    /// <summary>
    /// AppConfig reads and writes config.txt in the current directory, so each test runs in a
    /// fresh one.
    /// </summary>
    public class AppConfigTests : IDisposable
    {
        /// <summary>
        /// Read when the instance is built so that Dispose can return here. The working directory
        /// is shared by the whole process, which is why the assembly attribute above turns off
        /// parallel test runs.
        /// </summary>
        private readonly string oldDir = Directory.GetCurrentDirectory();

        public AppConfigTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
        }

        [Fact]
        public void SaveThenLoadKeepsEveryValue()
        {
            AppConfig cfg = new AppConfig
            {
                CameraName = "Cam 2",
                PhotoWidth = 800,
                PhotoHeight = 600,
                VideoWidth = 320,
                VideoHeight = 240,
                PhotoFolder = "P",
                VideoFolder = "V",
                VideoFormat = "avi",
                LayTheoDauVao = false
            };
            // Writes config.txt into the temp directory that the constructor made current.
            cfg.Save();

            AppConfig loaded = AppConfig.Load();
            Assert.Equal("Cam 2", loaded.CameraName);
            Assert.Equal(800, loaded.PhotoWidth);
            Assert.Equal(600, loaded.PhotoHeight);
            Assert.Equal(320, loaded.VideoWidth);
            Assert.Equal(240, loaded.VideoHeight);
            Assert.Equal("P", loaded.PhotoFolder);
            Assert.Equal("V", loaded.VideoFolder);
            Assert.Equal("avi", loaded.VideoFormat);
            Assert.False(loaded.LayTheoDauVao);
        }

        [Fact]
        public void MissingOrShortFileKeepsDefaults()
        {
            // No config.txt exists yet in the new directory, so Load returns defaults, such as a
            // VideoWidth of 640.
            Assert.Equal(640, AppConfig.Load().VideoWidth);

            // These are eight lines, one fewer than the other two tests write. Load keeps every
            // default instead of using the first eight, so VideoWidth stays 640 even though the
            // fourth line says 320.
            File.WriteAllLines("config.txt", new[] { "Cam", "800", "600", "320", "240", "P", "V", "avi" });
            AppConfig cfg = AppConfig.Load();
            Assert.Equal(640, cfg.VideoWidth);
            Assert.Equal("mp4", cfg.VideoFormat);
        }

        [Fact]
        public void NonNumericLineThrows()
        {
            // The fourth line, which holds VideoWidth in the round trip, is not numeric. The
            // FormatException escapes Load rather than falling back to a default.
            File.WriteAllLines("config.txt", new[] { "Cam", "800", "600", "wide", "240", "P", "V", "avi", "True" });
            Assert.Throws<FormatException>(() => AppConfig.Load());
        }
    }
}
