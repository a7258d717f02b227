/*
 * Checks exporting a replay to video. The export tests record a won level run into a temporary
 * folder, point the export settings at that folder and run the export through ModHost. They then
 * read the written file with ffprobe. The other tests build VAData settings, encoder arguments and
 * enum mappings directly, with no game run. The constructor saves the record and export
 * configuration objects and Dispose puts them back, so a test may change any setting. Each export
 * test must end with LeaveExport, and some tests reach private statics of ExportRender by
 * reflection, so renaming those fields breaks them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ModsTagLib.NewtonsoftJson.Linq;
using Replay._Core.SaveLoad;
using Replay.ReplayExport.Core;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;
using static Replay.ReplayExport.Core.VAEnum;
using ExportConfig = Replay.ReplayExport.Config;
using ExportVar = Replay.ReplayExport.Var;
using Object = UnityEngine.Object;
using RecordConfig = Replay.Record.Config;

namespace Tests
{
    /// <summary>
    /// Exporting a replay to video through ffmpeg, and the encoder arguments built from the settings.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The record and export settings as they were before the test, restored in Dispose.
        /// </summary>
        private readonly JObject mRecord, mExport;

        public ExportTests()
        {
            Mod.Load();
            Directory.CreateDirectory(mDir);
            mRecord = RecordConfig.JObject;
            mExport = ExportConfig.JObject;
        }

        public void Dispose()
        {
            RecordConfig.JObject = mRecord;
            ExportConfig.JObject = mExport;
            Replay.ReplayExport.Load.Save();
            // The first export test switches to 7.1 sound, so stereo is set back for the tests
            // after it.
            AudioSettings.speakerMode = AudioSpeakerMode.Stereo;
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void Export_FromTheReplayCard_WritesTheReplayAtTheChosenSizeRateLengthAndChannels()
        {
            var ui = ModHost.ExportSetup();
            try
            {
                // Records into mDir and sets a 160x90, 25 fps MP4 export with x264; the return
                // value is the recorded .rgf file.
                var file = RecordToExport(Storage.MP4, VCodec.X264);
                AudioSettings.speakerMode = AudioSpeakerMode.Mode7point1;
                Assert.StartsWith("Export finished", ModHost.ExportReplay(ui));

                // Video of the configured size and rate, 7.1 sound, as long as the replay and the
                // second recorded after its end.
                var probe = ModHost.Probe(Path.ChangeExtension(file, ".mp4")).Split(';');
                // The first probe field is codec, width, height and frame rate, all taken from
                // RecordToExport's settings.
                Assert.Equal("h264 160 90 25/1", probe[0]);
                Assert.Equal(" aac 48000 8", probe[1]);
                // PlayTime is in milliseconds and WaitingTime is added as seconds: for example,
                // 3500 ms and a 1 s wait expect 4.5 s, so 4.3 to 4.7 s passes.
                double expected = SaveLoad.Load(file).PlayTime / 1000.0 + ExportConfig.WaitingTime;
                // Parsed with the invariant culture because ffprobe writes a dot as the decimal
                // sign.
                Assert.InRange(double.Parse(probe[2], CultureInfo.InvariantCulture), expected - 0.2, expected + 0.2);
            }
            finally
            {
                LeaveExport();
            }
        }

        [Fact]
        public void Export_RecordsEveryFrameDrawn_AndBindsAConfiguredComponentsCanvasOnce()
        {
            var ui = ModHost.ExportSetup();
            var drawn = new GameObject("drawn").AddComponent<DrawnFrames>();
            // Kept through the scene loads of recording and export, which destroy every other root
            // object.
            Object.DontDestroyOnLoad(drawn);
            try
            {
                var file = RecordToExport(Storage.MKV, VCodec.X264);
                // A nested type's ToString gives the namespace-qualified name with a plus sign.
                // The test adds no Canvas itself, so the Canvas read below must come from the
                // export binding this component.
                ExportConfig.RenderMonoName = new List<string> { typeof(DrawnFrames).ToString() };
                Assert.StartsWith("Export finished", ModHost.ExportReplay(ui));
                // The frames and sound still queued when the export ends reach the file too.
                Assert.Equal(drawn.Count.ToString(), VideoFrames(Path.ChangeExtension(file, ".mkv")));
                // The private static audio queue is read by reflection; it must be empty once the
                // export has finished.
                Assert.Empty((ConcurrentQueue<byte[]>)typeof(ExportRender).GetField("_audioBuffer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
                // The configured component's canvas is drawn by the overlay camera, raised once.
                var canvas = drawn.GetComponent<Canvas>();
                Assert.Equal((ExportCamera.OverlayCam, 10000), (canvas.worldCamera, canvas.sortingOrder));
            }
            finally
            {
                Object.Destroy(drawn.gameObject);
                LeaveExport();
            }
        }

        [Fact]
        public void Export_ThatFails_IsReportedFailed_AndTheNextOneFinishes()
        {
            var ui = ModHost.ExportSetup();
            var drawn = new GameObject("drawn").AddComponent<DrawnFrames>();
            Object.DontDestroyOnLoad(drawn);
            try
            {
                RecordToExport(Storage.MP4, VCodec.X264);
                // The export folder is gone, so ffmpeg cannot write the video; the notice is read.
                ExportConfig.SavePath = Path.Combine(mDir, "gone");
                Assert.StartsWith("Export failed", ModHost.ExportReplay(ui));
                ModHost.Frames(300);
                // ffmpeg is gone once the encoders run, so the final mux cannot start.
                ExportConfig.SavePath = mDir;
                // Count still holds the first export's frames, so ffmpeg is deleted on the tenth
                // frame drawn in this export. For example, a Count of 40 deletes it when Count
                // reaches 50.
                drawn.DropFfmpegAt = drawn.Count + 10;
                Assert.StartsWith("Export failed", ModHost.ExportReplay(ui));
                ModHost.Frames(300);
                // ffmpeg back: the next export is not taken for failed.
                ModHost.ExportSetup();
                Assert.StartsWith("Export finished", ModHost.ExportReplay(ui));
            }
            finally
            {
                Object.Destroy(drawn.gameObject);
                LeaveExport();
            }
        }

        [Fact]
        public void Export_WithSoftwareAV1_WritesAnAV1Video()
        {
            var ui = ModHost.ExportSetup();
            try
            {
                var file = RecordToExport(Storage.MKV, VCodec.AV1);
                ExportConfig.Current.vp_s3 = VSoftPreset_AV1.cpu10;
                Assert.StartsWith("Export finished", ModHost.ExportReplay(ui));
                // The AV1 stream must have the same size and rate as the x264 exports.
                Assert.StartsWith("av1 160 90 25/1", ModHost.Probe(Path.ChangeExtension(file, ".mkv")));
            }
            finally
            {
                LeaveExport();
            }
        }

        [Fact]
        public void SongPosition_WhileTheCameraExports_FollowsTheGameClock()
        {
            // The patches are applied before the conductor is made, so its songposition_minusi is
            // read through them.
            Replay.ReplayExport.Load.DP.Patch();
            var conductor = new GameObject("conductor").AddComponent<scrConductor>();
            try
            {
                ExportVar.IsExportingCamera = true;
                // For example, with Time.time at 10.5, TimeSong is 8.5, and a song position of 2
                // is checked to three decimals.
                ExportVar.TimeSong = Time.time - 2;
                // Two seconds of game time since the song's start, whatever the conductor's own clock says.
                Assert.Equal(2, conductor.songposition_minusi, 3);
            }
            finally
            {
                // Reset so later tests do not see an export camera in progress.
                ExportVar.IsExportingCamera = false;
                Object.DestroyImmediate(conductor.gameObject);
            }
        }

        [Fact]
        public void Readbacks_ThatCompleteOutOfOrder_AreQueuedInRequestOrder()
        {
            var queue = new ConcurrentQueue<byte[]>();
            // A fresh queue in the private static _videoBuffer holds only the frames of these four
            // requests.
            typeof(ExportRender).GetField("_videoBuffer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, queue);
            var type = typeof(ExportRender).GetNestedType("RenderRequest", BindingFlags.NonPublic);
            // The nested RenderRequest type has no public constructor, so CreateInstance is told
            // to use a non-public one.
            var requests = Enumerable.Range(0, 4).Select(_ => Activator.CreateInstance(type, true)).ToArray();
            // Frame i reads back i + 1 pixels; the third completes first.
            foreach (int i in new[] { 2, 0, 1, 3 })
                type.GetMethod("Request").Invoke(requests[i], new object[] { AsyncGPUReadback.Request(new Texture2D(i + 1, 1), 0, GraphicsFormat.R8G8B8A8_SRGB, null) });
            // Frame i is (i + 1) pixels of four bytes, so frame 0 gives 4 and frame 3 gives 16.
            // Each readback completes during its own Request call, in the order 2, 0, 1, 3, so
            // ascending lengths show that the queue kept request order.
            Assert.Equal(new[] { 4, 8, 12, 16 }, queue.Select(f => f.Length));
        }

        [Fact]
        public void FFmpegEnum_NamesTheEncodersAndFilesOfEachSetting()
        {
            // Cast by value: each codec's ffmpeg name is the setting's own.
            foreach (ACodec codec in Enum.GetValues(typeof(ACodec)))
                Assert.Equal(codec.ToString().ToLowerInvariant(), codec.GetACodec().ToString());
            Assert.Equal(FFmpegEnum.vcodec.libx264, FFmpegEnum.GetVCodec(VCodec.X264, VCodecType.Soft));
            Assert.Equal(FFmpegEnum.vcodec.hevc_nvenc, FFmpegEnum.GetVCodec(VCodec.X265, VCodecType.Hard_nvenc));
            Assert.Equal(FFmpegEnum.vcodec.av1_amf, FFmpegEnum.GetVCodec(VCodec.AV1, VCodecType.Hard_amf));
            // Each container maps to its own file extension.
            Assert.Equal(new[] { "mp4", "mkv", "mov" }, new[] { Storage.MP4, Storage.MKV, Storage.MOV }.Select(s => s.GetFileSign().ToString()));
            Assert.Equal(new[] { "m4a", "ogg", "flac", "wav" },
                new[] { FFmpegEnum.acodec.aac, FFmpegEnum.acodec.opus, FFmpegEnum.acodec.flac, FFmpegEnum.acodec.pcm_s24le }.Select(FFmpegEnum.GetFileSign));
        }

        [Fact]
        public void Storage_PresetAndBitrate_FollowTheCodecAndBitrateType()
        {
            // Each preset field holds a different value, so PresetString shows which field the
            // codec and codec type read.
            var data = new ExportConfig.VAData(Storage.MKV)
            {
                vp_s1 = VSoftPreset_X264.ultrafast,
                vp_s2 = VSoftPreset_X265.slow,
                vp_s3 = VSoftPreset_AV1.cpu8,
                vp_hn = VHardPreset_NVENC.p7,
                vp_ha = VHardPreset_AMF.quality_preanalysis,
            };
            // Each software codec reads its own preset.
            data.vc = VCodec.X264;
            Assert.Equal("-preset ultrafast", data.PresetString);
            data.vc = VCodec.X265;
            Assert.Equal("-preset slow", data.PresetString);
            data.vc = VCodec.AV1;
            Assert.Equal("-speed 8", data.PresetString);
            // vc stays AV1, so the hardware codec type decides the preset even though a software
            // AV1 preset is set.
            data.vct = VCodecType.Hard_nvenc;
            Assert.Equal("-preset p7", data.PresetString);
            data.vct = VCodecType.Hard_amf;
            Assert.Equal("-preset quality -preanalysis on", data.PresetString);

            // The bitrate is the value of the current type; the others keep theirs.
            data.vbt = VBitrateType.CRF;
            data.BitRate = 30;
            // Setting CRF's bitrate leaves vb_abr and vb_cqp at the values that VAData for MKV
            // starts with.
            Assert.Equal((30, 20000000, 23), (data.vb_crf, data.vb_abr, data.vb_cqp));
            data.vbt = VBitrateType.CBR;
            // CBR reads vb_abr, the field ABR also uses.
            Assert.Equal(20000000, data.BitRate);
        }

        [Fact]
        public void Storages_LoadEachContainerFromItsKey_KeepingDefaultsForMissingKeys()
        {
            // Storage 1 selects MKV. Resolution has only a width, so the height falls back to
            // Screen.height. Only MKV and MOV have entries, so the other containers keep their
            // defaults.
            ExportConfig.JObject = new JObject
            {
                { "Storage", 1 },
                { "Resolution", new JArray { 640 } },
                { "Storages", new JObject { { "MKV", new JObject { { "vc", 0 }, { "vb_crf", 18 } } }, { "MOV", new JObject { { "ac", 6 } } } } },
            };
            Assert.Equal(Storage.MKV, ExportConfig.Current.id);
            Assert.Equal((VCodec.X264, 18, ACodec.AAC), (ExportConfig.Current.vc, ExportConfig.Current.vb_crf, ExportConfig.Current.ac));
            Assert.Equal(ACodec.FLAC, ExportConfig.Storages[(int)Storage.MOV].ac);
            // MP4 has no key in Storages, so its codec stays at the default X265.
            Assert.Equal(VCodec.X265, ExportConfig.Storages[(int)Storage.MP4].vc);
            Assert.Equal(new Vector2Int(640, Screen.height), ExportConfig.Resolution);

            // What is saved loads back the same.
            ExportConfig.Storages[(int)Storage.MP4].vbt = VBitrateType.CQ;
            // A round trip: the saved object, loaded back, must give the same JSON text.
            var saved = ExportConfig.JObject;
            ExportConfig.JObject = saved;
            Assert.Equal(saved.ToString(), ExportConfig.JObject.ToString());
        }

        [Fact]
        public void VAProcess_BuildsTheEncoderCommandsFromTheSettings()
        {
            var data = new ExportConfig.VAData(Storage.MKV) { vc = VCodec.X264, vbt = VBitrateType.CRF, vp_s1 = VSoftPreset_X264.veryfast };
            // Sets the rendered channel count that the audio arguments give as -ac.
            ExportRender._channelCount = 6;
            var process = new VAProcess(mDir, mDir, data, 44100, 128000, 640, 360, 24, true, false);
            Assert.Equal(Path.Combine(mDir, "o_v.mkv"), process.Video_FilePath);
            Assert.Contains("-video_size 640x360 -framerate 24 ", process.Video_Args);
            // CRF 20 is the vb_crf that VAData for MKV starts with, since the test does not set
            // it.
            Assert.Contains("-c:v libx264 -preset veryfast -crf 20 \"" + process.Video_FilePath + "\"", process.Video_Args);
            // Raw float samples in the rendered channel count, encoded at the given rate.
            Assert.StartsWith("-loglevel quiet -ar 44100 -ac 6 -f f32le ", process.Audio_Args);
            Assert.EndsWith("-b:a 128000 -c:a aac \"" + Path.Combine(mDir, "o_a.m4a") + "\"", process.Audio_Args);

            // A bitrate type out of range (a hand-edited Config.json) is encoded as CQP.
            data.vbt = (VBitrateType)7;
            // 7 is not a defined VBitrateType, so the cast produces a value outside the enum.
            Assert.Contains(" -qp ", new VAProcess(mDir, mDir, data, 44100, 128000, 640, 360, 24, true, false).Video_Args);
        }

        [Fact]
        public void VAProcess_InFrameMode_JoinsItsSegmentsInAFolderWithASpace()
        {
            ModHost.ExportSetup();
            try
            {
                string dir = Path.Combine(mDir, "with space");
                var process = new VAProcess(dir, dir, new ExportConfig.VAData(Storage.MKV) { vc = VCodec.X264 }, 48000, 128000, 16, 16, 2, false, false);
                // Two frames a segment: two segments joined.
                for (int i = 0; i < 3; i++)
                    process.Video_Push(new byte[16 * 16 * 4]);
                process.Video_Close();
                // Only the first two segments are full, so a count of 3 shows the part-filled last
                // segment was joined too.
                Assert.Equal("3", VideoFrames(process.Video_FilePath));
            }
            finally
            {
                // ExportSetup is called at the start, so the file at ModHost.ModFfmpeg is removed
                // here; mDir is removed by Dispose.
                File.Delete(ModHost.ModFfmpeg);
            }
        }

        [Fact]
        public void ExportTab_NearLosslessAt1080p60_IsCappedAtTheHighestBitrate()
        {
            ExportConfig.Advanced = true;
            ExportConfig.Resolution = new Vector2Int(1920, 1080);
            ExportConfig.Framerate = 60;
            ExportConfig.Current.vbt = VBitrateType.ABR;
            // The argument is the tab's button label, passed as it stands; 1080p at 60 fps with
            // ABR selected must set vb_abr to the highest bitrate, 2000000000.
            ModHost.ExportTab("设置为接近无损");
            Assert.Equal(2000000000, ExportConfig.Current.vb_abr);
        }

        /// <summary>
        /// Records a won run into the test's folder and sets the export of it there: 160x90 at 25
        /// fps in the given container and codec. Returns the replay file.
        /// </summary>
        private string RecordToExport(Storage storage, VCodec codec)
        {
            // Starts from an empty record configuration so no earlier setting changes where or
            // when the run is saved.
            RecordConfig.JObject = new JObject();
            RecordConfig.SavePath = mDir;
            RecordConfig.SaveEverytime = true;
            ModHost.OpenLevel();
            Assert.Equal(States.Won, ModHost.PlayLevel());
            ModHost.RunReal(0.1, false);
            ExportConfig.SavePath = mDir;
            ExportConfig.Resolution = new Vector2Int(160, 90);
            ExportConfig.Framerate = 25;
            ExportConfig.Storage = storage;
            ExportConfig.Current.vc = codec;
            // Single throws unless the run wrote exactly one replay into the fresh folder.
            return Directory.GetFiles(mDir, "*.rgf").Single();
        }

        private static void LeaveExport()
        {
            // Two frames let the scene change take effect and destroy what Object.Destroy queued,
            // which happens at the end of each frame.
            SceneManager.LoadScene("scnLevelSelect");
            ModHost.Frames(2);
            File.Delete(ModHost.ModFfmpeg);
            // Deleted recursively with everything the export put in it.
            Directory.Delete(Path.Combine(ModHost.ModPath, "global"), true);
        }

        /// <summary>The number of video frames in the file, as ffprobe counts them.</summary>
        private static string VideoFrames(string path)
        {
            // ffprobe must be on the PATH. -count_frames decodes the stream to count its frames,
            // and csv=p=0 prints only the number.
            var p = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -count_frames -select_streams v -show_entries stream=nb_read_frames -of csv=p=0 \"{path}\"")
                { RedirectStandardOutput = true, UseShellExecute = false });
            // Trimmed of the newline and returned as text, so callers compare strings.
            string frames = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return frames;
        }

        /// <summary>
        /// Counts the frames drawn while an export records (it draws after LateUpdate); when told,
        /// takes ffmpeg away on that frame.
        /// </summary>
        private class DrawnFrames : MonoBehaviour
        {
            public int Count;
            /// <summary>
            /// -1 is never reached, since Count starts at 0 and only goes up.
            /// </summary>
            public int DropFfmpegAt = -1;

            private void LateUpdate()
            {
                // Count is raised before the comparison, so ffmpeg is deleted on the frame whose
                // new count equals DropFfmpegAt.
                if (ExportRender.Awaked && ++Count == DropFfmpegAt)
                    File.Delete(ModHost.ModFfmpeg);
            }
        }
    }
}
