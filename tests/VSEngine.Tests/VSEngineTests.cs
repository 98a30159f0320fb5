/*
 * Tests VSEngine's loading, error answers, playback, seeking, analysis and saving on tiny
 * YUV4MPEG2 clips written to a temporary folder, with each frame's bytes set to its index. xUnit
 * builds a new instance for each test, so the constructor and Dispose create and destroy the
 * engine and the folder around every test. Playback is awaited through an event that OnPlay sets
 * on Stopped, while analysis and save reports are read once those calls return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using static VideoTrimWpf.VSEngine;

namespace VideoTrimWpf.Tests
{
    /// <summary>
    /// VSEngine as the program uses it, against the native engine stand-in. The native engine is
    /// one per process, so all its tests sit in this one class and run one after another.
    /// </summary>
    public class VSEngineTests : IDisposable
    {
        #region Fields

        /// <summary>
        /// 4 x 2 pictures in 4:2:0 (12 bytes each) at 25 frames a second.
        /// </summary>
        private const string Header = "YUV4MPEG2 W4 H2 F25:1 Ip A1:1\n";
        /// <summary>
        /// A fresh random folder per test instance, removed with everything in it by Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Filled by OnPlay, which may run on the engine's thread, so every read and write takes
        /// its lock.
        /// </summary>
        private readonly List<(double Progress, VSE_CallbackStates State)> _played = new List<(double, VSE_CallbackStates)>();
        private readonly List<(double Progress, VSE_CallbackStates State)> _reported = new List<(double, VSE_CallbackStates)>();
        private readonly List<int> _graphFrames = new List<int>();
        private readonly List<float> _graphValues = new List<float>();
        /// <summary>
        /// Set by OnPlay on a Stopped report; the playback tests wait on it for at most ten
        /// seconds.
        /// </summary>
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim();
        /// <summary>
        /// Held in a field so the delegate stays reachable as long as the engine that calls it.
        /// </summary>
        private readonly ProgressCallback _playCallback;
        private readonly VSEngine _engine;

        #endregion

        public VSEngineTests()
        {
            Directory.CreateDirectory(_folder);
            _playCallback = new ProgressCallback(OnPlay);
            _engine = new VSEngine(_playCallback);
        }

        public void Dispose()
        {
            _engine.DestroyVSEngine();
            Directory.Delete(_folder, true);
        }

        #region Load

        [Fact]
        public void LoadFile_ReadsTheStreamData()
        {
            string path = WriteClip(5);

            Assert.Equal(VSE_Errors.Success, _engine.LoadFile(path));

            VideoData data = _engine.Data;
            Assert.Equal((4, 2, 5, 4 * 2 * 3), (data.width, data.height, data.frame_count, data.frame_size));
            Assert.Equal(25.0, data.frame_rate, 9);
            // Five frames at 25 a second play for 5 / 25 = 0.2 seconds.
            Assert.Equal(0.2, data.play_time, 9);
            // The bit rate is the file's bits over the play time: length × 8 / 0.2, which is
            // length × 8 × 5.
            Assert.Equal(new FileInfo(path).Length * 8 * 5, data.bit_rate);
        }

        [Fact]
        public void LoadFile_AnswersWhyAClipDidNotLoad()
        {
            string notAStream = Path.Combine(_folder, "notes.txt");
            File.WriteAllText(notAStream, "not a video\n");

            // A missing file and a file that is not a stream give different answers, the second
            // being the one MainWindow reports as an unsupported format.
            Assert.Equal(VSE_Errors.FileNotLoaded, _engine.LoadFile(Path.Combine(_folder, "missing.y4m")));
            Assert.Equal(VSE_Errors.VideoCodecNotSupported, _engine.LoadFile(notAStream));
        }

        [Fact]
        public void CallsThatNeedAClip_AnswerFileNotLoadedBeforeOne()
        {
            Assert.Equal(VSE_Errors.FileNotLoaded, _engine.Start());
            Assert.Equal(VSE_Errors.FileNotLoaded, _engine.Resume());
            Assert.Equal(VSE_Errors.FileNotLoaded, _engine.Seek(0));
            Assert.Equal(VSE_Errors.FileNotLoaded, _engine.SetDeshakeRange(0, 1));
            Assert.Equal(VSE_Errors.FileNotLoaded, _engine.StartAnalysis(OnReport));
            Assert.Equal(VSE_Errors.FileNotLoaded, _engine.SaveFile(Path.Combine(_folder, "out.y4m"), VSE_SaveType.x264_Mp4, OnReport));
            // A refused save must not leave an output file behind.
            Assert.False(File.Exists(Path.Combine(_folder, "out.y4m")));
        }

        #endregion

        #region Playback

        [Fact]
        public void Start_ReportsEachFrameThenStopsAtTheEnd()
        {
            _engine.LoadFile(WriteClip(5));

            Assert.Equal(VSE_Errors.Success, _engine.Start());

            Assert.True(_stopped.Wait(TimeSpan.FromSeconds(10)));
            lock (_played)
            {
                // There is one Running report as each frame starts, at n / 5 for frame n, then a
                // last report of Stopped at 1.0.
                Assert.Equal(new[] { 0, 0.2, 0.4, 0.6, 0.8 }, Progresses(_played, VSE_CallbackStates.Running));
                Assert.Equal((1.0, VSE_CallbackStates.Stopped), _played.Last());
            }
        }

        [Fact]
        public void StopThenResume_PlaysOnFromWherePlaybackStopped()
        {
            // 25 frames last one second, so Stop, called right after Start, lands before the clip
            // ends and stoppedAt stays below 1.
            _engine.LoadFile(WriteClip(25));
            _engine.Start();

            Assert.Equal(VSE_Errors.Success, _engine.Stop());
            double stoppedAt;
            lock (_played)
            {
                // Stop gives exactly one Stopped report; the list and the event are cleared inside
                // the lock, so the wait below only sees the resumed run ending.
                stoppedAt = Assert.Single(_played, p => p.State == VSE_CallbackStates.Stopped).Progress;
                _played.Clear();
                _stopped.Reset();
            }
            Assert.True(stoppedAt < 1);

            Assert.Equal(VSE_Errors.Success, _engine.Resume());

            Assert.True(_stopped.Wait(TimeSpan.FromSeconds(10)));
            lock (_played)
            {
                // The resumed run's first report repeats the progress at which playback stopped.
                Assert.Equal(stoppedAt, _played.First().Progress, 9);
            }
        }

        [Fact]
        public void SeekThenResume_PlaysFromTheSoughtSecond()
        {
            _engine.LoadFile(WriteClip(5));

            // 0.12 seconds at 0.04 seconds a frame is frame 3, so Resume without any Start plays
            // frames 3 and 4, reporting 3 / 5 and 4 / 5.
            Assert.Equal(VSE_Errors.Success, _engine.Seek(0.12));
            _engine.Resume();

            Assert.True(_stopped.Wait(TimeSpan.FromSeconds(10)));
            lock (_played)
            {
                Assert.Equal(new[] { 0.6, 0.8 }, Progresses(_played, VSE_CallbackStates.Running));
            }
        }

        #endregion

        #region Deshake and save

        [Fact]
        public void StartAnalysis_CallsTheGraphForEachFrameOfTheRange()
        {
            _engine.LoadFile(WriteClip(5));
            RealTimeGraphCallback graphCallback = new RealTimeGraphCallback(OnGraph);
            // Registered with the Roll type, as MainWindow does; OnGraph gets a frame index and a
            // value for each analysed frame.
            _engine.RegisterForGraphCallback(graphCallback, VSE_RealtimeCallbackType.Roll);
            // Frames start every 0.04 seconds, so frames 2 and 3 lie inside this range.
            _engine.SetDeshakeRange(0.05, 0.15);

            // Two frames in range give Running reports at 1 / 2 and 2 / 2, then Completed.
            Assert.Equal(VSE_Errors.Success, _engine.StartAnalysis(OnReport));

            // Only a local holds the graph delegate, so it is kept reachable until analysis has
            // finished.
            GC.KeepAlive(graphCallback);
            Assert.Equal(new[] { 2, 3 }, _graphFrames);
            // Each frame's luma differs by 1 in every byte from the frame before it.
            Assert.Equal(new[] { 1f, 1f }, _graphValues);
            Assert.Equal(new[] { 0.5, 1.0 }, Progresses(_reported, VSE_CallbackStates.Running));
            Assert.Equal(VSE_CallbackStates.Completed, _reported.Last().State);
        }

        [Fact]
        public void SaveFile_WritesOnlyTheFramesOfTheRange()
        {
            _engine.LoadFile(WriteClip(5));
            _engine.SetDeshakeRange(0.05, 0.15);
            string saved = Path.Combine(_folder, "saved.y4m");

            Assert.Equal(VSE_Errors.Success, _engine.SaveFile(saved, VSE_SaveType.mpeg4_Mov, OnReport));

            // One Muxing report per saved frame, then Completed.
            Assert.Equal(new[] { VSE_CallbackStates.Muxing, VSE_CallbackStates.Muxing, VSE_CallbackStates.Completed },
                _reported.Select(r => r.State));
            // The saved file is the same header with frames 2 and 3 copied unchanged, and it loads
            // back as a two-frame clip.
            Assert.Equal(Encoding.ASCII.GetBytes(Header).Concat(Frame(2)).Concat(Frame(3)), File.ReadAllBytes(saved));
            Assert.Equal(VSE_Errors.Success, _engine.LoadFile(saved));
            Assert.Equal(2, _engine.Data.frame_count);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Writes a clip whose frame n has every picture byte set to n.
        /// </summary>
        private string WriteClip(int frames)
        {
            // Every call writes the same clip.y4m, replacing any earlier clip.
            string path = Path.Combine(_folder, "clip.y4m");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(Header)
                .Concat(Enumerable.Range(0, frames).SelectMany(Frame)).ToArray());
            return path;
        }

        private static IEnumerable<byte> Frame(int n)
        {
            // A FRAME line followed by 12 bytes, all equal to n.
            return Encoding.ASCII.GetBytes("FRAME\n").Concat(Enumerable.Repeat((byte)n, 12));
        }

        private static double[] Progresses(List<(double Progress, VSE_CallbackStates State)> calls, VSE_CallbackStates state)
        {
            // Rounding to nine places lets computed progresses such as 3 / 5 equal literals like
            // 0.6.
            return calls.Where(c => c.State == state).Select(c => Math.Round(c.Progress, 9)).ToArray();
        }

        private int OnPlay(double dProgress, int nState)
        {
            lock (_played)
            {
                _played.Add((dProgress, (VSE_CallbackStates)nState));
                if (nState == (int)VSE_CallbackStates.Stopped)
                {
                    _stopped.Set();
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes no lock; its list is read only after the reporting call returns.
        /// </summary>
        private int OnReport(double dProgress, int nState)
        {
            _reported.Add((dProgress, (VSE_CallbackStates)nState));
            return 0;
        }

        private int OnGraph(int nFrame, float fData)
        {
            _graphFrames.Add(nFrame);
            _graphValues.Add(fData);
            return 0;
        }

        #endregion
    }
}
