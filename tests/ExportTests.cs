using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ModsTagLib.NewtonsoftJson.Linq;
using Replay._Core.SaveLoad;
using Replay.ReplayExport.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Replay.ReplayExport.Core.VAEnum;
using ExportConfig = Replay.ReplayExport.Config;
using RecordConfig = Replay.Record.Config;

namespace Tests
{
    /// <summary>
    /// Exporting a replay to video through ffmpeg, and the encoder arguments built from the settings.
    /// </summary>
    public class ExportTests : IDisposable
    {
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"));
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
            AudioSettings.speakerMode = AudioSpeakerMode.Stereo;
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void Export_FromTheReplayCard_WritesTheReplayAtTheChosenSizeRateLengthAndChannels()
        {
            var ui = ModHost.ExportSetup();
            try
            {
                RecordConfig.JObject = new JObject();
                RecordConfig.SavePath = mDir;
                RecordConfig.SaveEverytime = true;
                ModHost.OpenLevel();
                Assert.Equal(States.Won, ModHost.PlayLevel());
                ModHost.RunReal(0.1, false);
                var file = Directory.GetFiles(mDir, "*.rgf").Single();

                ExportConfig.SavePath = mDir;
                ExportConfig.Resolution = new Vector2Int(160, 90);
                ExportConfig.Framerate = 25;
                ExportConfig.Storage = Storage.MP4;
                ExportConfig.Current.vc = VCodec.X264;
                AudioSettings.speakerMode = AudioSpeakerMode.Mode7point1;
                Assert.StartsWith("Export finished", ModHost.ExportReplay(ui));

                // Video of the configured size and rate, 7.1 sound, as long as the replay and the
                // second recorded after its end.
                var probe = ModHost.Probe(Path.ChangeExtension(file, ".mp4")).Split(';');
                Assert.Equal("h264 160 90 25/1", probe[0]);
                Assert.Equal(" aac 48000 8", probe[1]);
                double expected = SaveLoad.Load(file).PlayTime / 1000.0 + ExportConfig.WaitingTime;
                Assert.InRange(double.Parse(probe[2], CultureInfo.InvariantCulture), expected - 0.2, expected + 0.2);
            }
            finally
            {
                SceneManager.LoadScene("scnLevelSelect");
                ModHost.Frames(2);
                File.Delete(ModHost.ModFfmpeg);
                Directory.Delete(Path.Combine(ModHost.ModPath, "global"), true);
            }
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
            Assert.Equal(new[] { "mp4", "mkv", "mov" }, new[] { Storage.MP4, Storage.MKV, Storage.MOV }.Select(s => s.GetFileSign().ToString()));
            Assert.Equal(new[] { "m4a", "ogg", "flac", "wav" },
                new[] { FFmpegEnum.acodec.aac, FFmpegEnum.acodec.opus, FFmpegEnum.acodec.flac, FFmpegEnum.acodec.pcm_s24le }.Select(FFmpegEnum.GetFileSign));
        }

        [Fact]
        public void Storage_PresetAndBitrate_FollowTheCodecAndBitrateType()
        {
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
            Assert.Equal("-cpu-used=8", data.PresetString);
            data.vct = VCodecType.Hard_nvenc;
            Assert.Equal("-preset p7", data.PresetString);
            data.vct = VCodecType.Hard_amf;
            Assert.Equal("-preset quality -preanalysis on", data.PresetString);

            // The bitrate is the value of the current type; the others keep theirs.
            data.vbt = VBitrateType.CRF;
            data.BitRate = 30;
            Assert.Equal((30, 20000000, 23), (data.vb_crf, data.vb_abr, data.vb_cqp));
            data.vbt = VBitrateType.CBR;
            Assert.Equal(20000000, data.BitRate);
        }

        [Fact]
        public void Storages_LoadEachContainerFromItsKey_KeepingDefaultsForMissingKeys()
        {
            ExportConfig.JObject = new JObject
            {
                { "Storage", 1 },
                { "Resolution", new JArray { 640 } },
                { "Storages", new JObject { { "MKV", new JObject { { "vc", 0 }, { "vb_crf", 18 } } }, { "MOV", new JObject { { "ac", 6 } } } } },
            };
            Assert.Equal(Storage.MKV, ExportConfig.Current.id);
            Assert.Equal((VCodec.X264, 18, ACodec.AAC), (ExportConfig.Current.vc, ExportConfig.Current.vb_crf, ExportConfig.Current.ac));
            Assert.Equal(ACodec.FLAC, ExportConfig.Storages[(int)Storage.MOV].ac);
            Assert.Equal(VCodec.X265, ExportConfig.Storages[(int)Storage.MP4].vc);
            Assert.Equal(new Vector2Int(640, Screen.height), ExportConfig.Resolution);

            // What is saved loads back the same.
            ExportConfig.Storages[(int)Storage.MP4].vbt = VBitrateType.CQ;
            var saved = ExportConfig.JObject;
            ExportConfig.JObject = saved;
            Assert.Equal(saved.ToString(), ExportConfig.JObject.ToString());
        }

        [Fact]
        public void VAProcess_BuildsTheEncoderCommandsFromTheSettings()
        {
            var data = new ExportConfig.VAData(Storage.MKV) { vc = VCodec.X264, vbt = VBitrateType.CRF, vp_s1 = VSoftPreset_X264.veryfast };
            ExportRender._channelCount = 6;
            var process = new VAProcess(mDir, mDir, data, 44100, 128000, 640, 360, 24, true, false);
            Assert.Equal(Path.Combine(mDir, "o_v.mkv"), process.Video_FilePath);
            Assert.Contains("-video_size 640x360 -framerate 24 ", process.Video_Args);
            Assert.Contains("-c:v libx264 -preset veryfast -crf 20 \"" + process.Video_FilePath + "\"", process.Video_Args);
            // Raw float samples in the rendered channel count, encoded at the given rate.
            Assert.StartsWith("-loglevel quiet -ar 44100 -ac 6 -f f32le ", process.Audio_Args);
            Assert.EndsWith("-b:a 128000 -c:a aac \"" + Path.Combine(mDir, "o_a.m4a") + "\"", process.Audio_Args);

            // A bitrate type out of range (a hand-edited Config.json) is encoded as CQP.
            data.vbt = (VBitrateType)7;
            Assert.Contains(" -qp ", new VAProcess(mDir, mDir, data, 44100, 128000, 640, 360, 24, true, false).Video_Args);
        }

        [Fact]
        public void ExportTab_NearLosslessAt1080p60_IsCappedAtTheHighestBitrate()
        {
            ExportConfig.Advanced = true;
            ExportConfig.Resolution = new Vector2Int(1920, 1080);
            ExportConfig.Framerate = 60;
            ExportConfig.Current.vbt = VBitrateType.ABR;
            ModHost.ExportTab("设置为接近无损");
            Assert.Equal(2000000000, ExportConfig.Current.vb_abr);
        }
    }
}
