/*
 * Holds the replay exporter's settings as static state and converts them to and from JSON. The
 * JObject setter rebuilds every list and the three per-container VAData entries from defaults,
 * then overlays whatever the JSON supplies. The getter writes the same keys back, so the two
 * round-trip. Storage picks the active VAData, and Current hands out that live entry, so GUI edits
 * made through it are what the next JObject get writes. Each VAData keeps one bitrate per
 * rate-control mode and one preset per encoder family, and routes BitRate, BitRateMM and
 * PresetString through its vbt and vct selections.
 */
using ModsTagLib.NewtonsoftJson.Linq;
using Replay._Core;
using static Replay._Core.Language;
using Replay.ReplayExport.Core;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ModsTagLib.Unity.ModLayout;
using static ModsTagLib.Unity.ModLayout.GUILEx;
using static Replay.ReplayExport.Core.VAEnum;
using UnityEngine;

namespace Replay.ReplayExport
{
    /*作为配置指向类 和参数生成类示范
     */
    public static class Config
	{
        /*文件夹路径
         */
        public static string SavePath;

        /*高级设置 复选框
         */
        public static bool Advanced;

        /*强制使用 vsync关键词　 此选项可导致崩溃
         */
        public static bool ForceSync;

        /*封装HDR数据到视频中
         */
        public static bool HDRMode;

        /*等待时长,即延迟启动
         */
        public static float WaitingTime;

        /*分辨率 x y
         */
        public static Vector2Int Resolution;

        /*视频帧率 n/f
         */
        public static int Framerate;

        /*不渲染模组(即屏蔽插件的渲染命令缓冲区)
         */
        public static List<string> NoRenderMod;

        /*处理渲染命令缓冲区时 指定对象名称渲染,即黑名单
         */
        public static List<string> RenderObjectName;

        /*直接提取摄像机渲染目标的 类名
         */
        public static List<string> RenderMonoName;

        /*当前使用的容器
         */
        public static Storage Storage;

        /*配置
         */
        public static VAData[] Storages;

        /*json序列化
         */
        public static JObject JObject
        {
            // Needs the setter to have run first, because that is where Storages and the three
            // lists are created; before then they are unset.
            get
            {
                // Container entries are keyed by the Storage name text, which are the same keys
                // the setter looks up. Each slot is read by the enum's int value.
                JObject storages = new JObject
                {
                    { Storage.MP4.ToString(), Storages[(int)Storage.MP4].JObject },
                    { Storage.MKV.ToString(), Storages[(int)Storage.MKV].JObject },
                    { Storage.MOV.ToString(), Storages[(int)Storage.MOV].JObject }
                };
                // The three string lists are copied element by element into new JArrays, and an
                // empty list gives an empty array.
                JArray noRenderMod = new JArray();
                for (int i = 0; i < NoRenderMod.Count; i++)
                {
                    noRenderMod.Add(NoRenderMod[i]);
                }
                JArray renderObjectName = new JArray();
                for (int i = 0; i < RenderObjectName.Count; i++)
                {
                    renderObjectName.Add(RenderObjectName[i]);
                }
                JArray renderMonoName = new JArray();
                for (int i = 0; i < RenderMonoName.Count; i++)
                {
                    renderMonoName.Add(RenderMonoName[i]);
                }
                // Resolution is stored as a two-element [x, y] array and Storage as its int value,
                // and the setter reads both back in that shape.
                return new JObject
                {
                    { "SavePath", SavePath },
                    { "Advanced", Advanced },
                    { "ForceSync", ForceSync },
                    { "HDRMode", HDRMode },
                    { "WaitingTime", WaitingTime },
                    { "Resolution", new JArray { Resolution.x, Resolution.y } },
                    { "Framerate", Framerate },
                    { "RenderObjectName", renderObjectName },
                    { "RenderMonoName", renderMonoName },
                    { "NoRenderMod", noRenderMod },
                    { "Storage", (int)Storage},
                    { "Storages", storages }
                };
            }
            set
            {
                // Everything is reset before reading. A key missing from the input therefore
                // leaves the built-in default rather than the previous setting, and the lists
                // never pile up entries across repeated loads.
                Resolution = new Vector2Int();
                RenderObjectName = new List<string>();
                RenderMonoName = new List<string>();
                NoRenderMod = new List<string>();
                // There are three slots, addressed by the Storage value cast to int, so MP4, MKV
                // and MOV have to map to 0, 1 and 2. Each entry starts with the VAData constructor
                // defaults, which the per-container JSON then overlays.
                Storages = new VAData[3];
                Storages[(int)Storage.MP4] = new VAData(Storage.MP4);
                Storages[(int)Storage.MKV] = new VAData(Storage.MKV);
                Storages[(int)Storage.MOV] = new VAData(Storage.MOV);

                // The second GetValue argument is the fallback used when the key gives no value;
                // here it is a ReplayExports folder under Application.dataPath.
                SavePath = value.GetValue("SavePath", Path.Combine(Application.dataPath,"ReplayExports"));
                Advanced = value.GetValue("Advanced", false);
                ForceSync = value.GetValue("ForceSync", false);
                HDRMode = value.GetValue("HDRMode", false);
                WaitingTime = value.GetValue("WaitingTime", 1);
                // Each axis has its own fallback, the current screen width for x and the screen
                // height for y.
                Resolution.x = value.GetArray("Resolution").GetValue(0, Screen.width);
                Resolution.y = value.GetArray("Resolution").GetValue(1, Screen.height);
                Framerate = value.GetValue("Framerate", 60);
                // The stored int becomes Storage as is. Current indexes Storages with it, so it
                // has to be one of the three container values.
                Storage = (Storage)value.GetValue("Storage", 0);

                var storages = value.GetObject("Storages");
                // Each container's object goes through VAData's JObject setter, whose fallbacks
                // are the fields' current values. Keys missing for one container therefore keep
                // the constructor defaults set just above.
                Storages[(int)Storage.MP4].JObject = storages.GetObject(Storage.MP4.ToString());
                Storages[(int)Storage.MKV].JObject = storages.GetObject(Storage.MKV.ToString());
                Storages[(int)Storage.MOV].JObject = storages.GetObject(Storage.MOV.ToString());

                var renderObjectName = value.GetArray("RenderObjectName");
                var renderMonoName = value.GetArray("RenderMonoName");
                var noRenderMod = value.GetArray("NoRenderMod");
                // An entry with no readable string is added as an empty string, so each list keeps
                // the array's length and order.
                for (int i = 0; i < renderObjectName.Count; i++)
                {
                    RenderObjectName.Add(renderObjectName.GetValue(i, ""));
                }
                for (int i = 0; i < renderMonoName.Count; i++)
                {
                    RenderMonoName.Add(renderMonoName.GetValue(i, ""));
                }
                for (int i = 0; i < noRenderMod.Count; i++)
                {
                    NoRenderMod.Add(noRenderMod.GetValue(i, ""));
                }
            }
        }

        /*当前容器的配置
         */
        public static VAData Current
        {
            get
            {
                // Returns the stored VAData instance itself, because VAData is a class, so changes
                // made through it show up in Storages and in the next JObject get.
                return Storages[(int)Storage];
            }
        }

        /*配置类型
         */
        public sealed class VAData
        {
            /*容器
             */
            public Storage id;
            /*音频编码器
             */
            public ACodec ac;
            /*视频编码器
             */
            public VCodec vc;
            /*视频编码器类型
             */
            public VCodecType vct;
            /*码率类型
             */
            public VBitrateType vbt;
            //--------------其他参数---------------
            public VSoftPreset_X264 vp_s1;
            public VSoftPreset_X265 vp_s2;
            public VSoftPreset_AV1 vp_s3;
            public VHardPreset_QSV vp_hi;
            public VHardPreset_NVENC vp_hn;
            public VHardPreset_AMF vp_ha;
            //--------------其他参数---------------
            /*码率 cqp
             */
            public int vb_cqp;
            /*码率 abr
             */
            public int vb_abr;
            /*码率 cbr
             */
            public int vb_cbr;
            /*码率 crf
             */
            public int vb_crf;
            /*码率 cq
             */
            public int vb_cq;

            /*默认配置
             */
            public VAData(Storage t)
            {
                // The defaults are the same for every container: AAC audio, software x265, ABR at
                // 20000000 bps (20 Mbps), and a fixed preset for each encoder family. The id is
                // kept so the DrawEnum helpers can limit the choices to what this container
                // supports.
                id = t;
                ac = ACodec.AAC;
                vc = VCodec.X265;
                vct = VCodecType.Soft;
                vbt = VBitrateType.ABR;
                vp_s1 = VSoftPreset_X264.medium;
                vp_s2 = VSoftPreset_X265.medium;
                vp_s3 = VSoftPreset_AV1.cpu5;
                vp_hi = VHardPreset_QSV.medium;
                vp_hn = VHardPreset_NVENC.p4;
                vp_ha = VHardPreset_AMF.balanced;
                // CQP, CRF and CQ values sit in the 1 to 51 range of d_BitRatesMM. ABR and CBR are
                // bits per second within 1000000 to 2000000000.
                vb_cqp = 23;
                vb_abr = 20000000;
                vb_cbr = 20000000;
                vb_crf = 20;
                vb_cq = 20;
            }

            /*json序列化
             */
            public JObject JObject
            {
                get
                {
                    // Enums are written as ints. The container id is not written, because the
                    // parent object's key already names it.
                    return new JObject
                    {
                        { "ac", (int)ac },
                        { "vc", (int)vc },
                        { "vct", (int)vct },
                        { "vbt", (int)vbt },

                        { "vp_s1", (int)vp_s1 },
                        { "vp_s2", (int)vp_s2 },
                        { "vp_s3", (int)vp_s3 },

                        { "vp_hi", (int)vp_hi },
                        { "vp_hn", (int)vp_hn },
                        { "vp_ha", (int)vp_ha },

                        { "vb_cqp", vb_cqp },
                        { "vb_abr", vb_abr },
                        { "vb_cbr", vb_cbr },
                        { "vb_crf", vb_crf },
                        { "vb_cq", vb_cq }
                    };
                }
                set
                {
                    // Each field reads back with its present value as the fallback, so an object
                    // holding only some keys changes only those fields.
                    ac = (ACodec)value.GetValue("ac", (int)ac);
                    vc = (VCodec)value.GetValue("vc", (int)vc);
                    vct = (VCodecType)value.GetValue("vct", (int)vct);
                    vbt = (VBitrateType)value.GetValue("vbt", (int)vbt);

                    vp_s1 = (VSoftPreset_X264)value.GetValue("vp_s1", (int)vp_s1);
                    vp_s2 = (VSoftPreset_X265)value.GetValue("vp_s2", (int)vp_s2);
                    vp_s3 = (VSoftPreset_AV1)value.GetValue("vp_s3", (int)vp_s3);

                    vp_hi = (VHardPreset_QSV)value.GetValue("vp_hi", (int)vp_hi);
                    vp_hn = (VHardPreset_NVENC)value.GetValue("vp_hn", (int)vp_hn);
                    vp_ha = (VHardPreset_AMF)value.GetValue("vp_ha", (int)vp_ha);

                    vb_cqp = value.GetValue("vb_cqp", vb_cqp);
                    vb_abr = value.GetValue("vb_abr", vb_abr);
                    vb_cbr = value.GetValue("vb_cbr", vb_cbr);
                    vb_crf = value.GetValue("vb_crf", vb_crf);
                    vb_cq = value.GetValue("vb_cq", vb_cq);
                }
            }

            /*对应的预设字符串
             */
            public string PresetString
            {
                get
                {
                    // Hardware preset lists start at fixed offsets 48, 64 and 80 in
                    // VAEnum.VPreset, 16 apart like the soft blocks. For example, an NVENC preset
                    // whose int value is 3 reads index 67. An unknown codec type gives an empty
                    // string.
                    switch (vct)
                    {
                        case VCodecType.Soft:
                            // Soft presets are read from a block of 16 entries per video codec,
                            // chosen by the codec's enum value; the codec's own preset index is
                            // added to the block start.
                            return VAEnum.VPreset[16 * (int)vc + (vc == VCodec.X264 ? (int)vp_s1 : vc == VCodec.X265 ? (int)vp_s2 : (int)vp_s3)];
                        case VCodecType.Hard_qsv:
                            return VAEnum.VPreset[48 + (int)vp_hi];
                        case VCodecType.Hard_nvenc:
                            return VAEnum.VPreset[64 + (int)vp_hn];
                        case VCodecType.Hard_amf:
                            return VAEnum.VPreset[80 + (int)vp_ha];
                        default:
                            return "";
                    }
                }
            }

            /*码率
             */
            public int BitRate
            {
                get
                {
                    // Only the field for the current rate-control mode is read or written. The
                    // others keep their values, so switching vbt back brings back the earlier
                    // number. An unknown mode reads as 0.
                    switch (vbt)
                    {
                        case VBitrateType.CQP:
                            return vb_cqp;
                        case VBitrateType.ABR:
                            return vb_abr;
                        case VBitrateType.CBR:
                            return vb_cbr;
                        case VBitrateType.CRF:
                            return vb_crf;
                        case VBitrateType.CQ:
                            return vb_cq;
                        default:
                            return 0;
                    }
                }
                set
                {
                    // For a mode not listed here, the assignment is dropped and no field changes.
                    switch (vbt)
                    {
                        case VBitrateType.CQP:
                            vb_cqp = value;
                            return;
                        case VBitrateType.ABR:
                            vb_abr = value;
                            return;
                        case VBitrateType.CBR:
                            vb_cbr = value;
                            return;
                        case VBitrateType.CRF:
                            vb_crf = value;
                            return;
                        case VBitrateType.CQ:
                            vb_cq = value;
                            return;
                    }
                }
            }

            /// <summary>
            /// Gives the bounds for the current mode, which the fields and sliders in both layouts
            /// use.
            /// </summary>
            public LimitFinal<int> BitRateMM
            {
                get
                {
                    // d_BitRatesMM is indexed by the vbt int value, so its entries must follow the
                    // VBitrateType values in the order its comments give: cqp, abr, cbr, crf, cq.
                    return d_BitRatesMM[(int)vbt];
                }
            }

            /*简洁型GUI 对调试友好
             */
            public void EZGUI(KVPair self)
            {
                // This is the simplified layout. Each draw overwrites vc with X265 and vbt with
                // ABR, so loaded values for those two fields are replaced once it is shown. Only
                // the audio codec, encoder type, ABR rate and preset stay editable.
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_AudioCodec"]);
                        // The unqualified DrawEnum resolves to this class's private overload,
                        // which offers only the audio codecs this container supports.
                        DrawEnum(ref ac);
                    GUIL.Space();
                }
                GUIL.EndHorizontal();
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_VideoCodec"]);
                    vc = VCodec.X265;
                    DrawEnum(ref vct);
                    GUIL.Space();
                }
                GUIL.EndHorizontal();
                vbt = VBitrateType.ABR;
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_BitRate_1"]);
                    // The slider works in whole Mbps. For example, 20000000 becomes 20 by integer
                    // division, is limited to 1 to 100 by the byte field, then multiplied back, so
                    // any part below 1 Mbps is dropped each time this row is drawn.
                    BitRate = GUIL.ByteField((byte)GUILEx.HorizontalSliderPlus(BitRate / 1000000, new LimitSlider<int>(1, 100, 1)), new Limit<byte>(1, 100)) * 1000000;
                    GUIL.Label("Mbps");
                    if (GUIL.Button("设置为默认值"))
                    {
                        BitRate = 20000000;
                    }
                    if (GUIL.Button("设置为推荐值"))
                    {
                        // The recommended rate is one tenth of a bit per pixel per frame:
                        // 1920x1080 at 60 fps gives 124416000 / 10 = 12441600.
                        BitRate = Resolution.x * Resolution.y * Framerate / 10;
                    }
                    if (GUIL.Button("设置为接近无损"))
                    {
                        // Near-lossless value is 24 bits per pixel per frame, capped at the
                        // type's maximum; at 1920x1080 and 60 fps that is 2985984000, so the cap.
                        BitRate = (int)System.Math.Min((long)Resolution.x * Resolution.y * Framerate * 24, BitRateMM.Max);
                    }
                }
                GUIL.EndHorizontal();
                GUIL.BeginHorizontal();
                {
                    // A second, exact field follows in the same frame, so a value set by the
                    // slider or a button passes through it with the BitRateMM range. The label key
                    // ends with the mode's int value.
                    GUIL.Label(self["S3_BitRate_" + (int)vbt]);
                    BitRate = GUIL.I32Field(BitRate, (Limit<int>)BitRateMM);
                }
                GUIL.EndHorizontal();
                // Only the preset list that PresetString would use for the current vct and vc is
                // shown, and the other presets keep their values.
                switch (vct)
                {
                    case VCodecType.Soft:
                        GUIL.BeginHorizontal();
                        switch (vc)
                        {
                            case VCodec.X264:
                                GUIL.DrawEnum(ref vp_s1);
                                break;
                            case VCodec.X265:
                                GUIL.DrawEnum(ref vp_s2);
                                break;
                            case VCodec.AV1:
                                GUIL.DrawEnum(ref vp_s3);
                                break;
                        }
                        GUIL.EndHorizontal();
                        break;
                    case VCodecType.Hard_qsv:
                        GUIL.BeginHorizontal();
                        GUIL.DrawEnum(ref vp_hi);
                        GUIL.EndHorizontal();
                        break;
                    case VCodecType.Hard_nvenc:
                        GUIL.BeginHorizontal();
                        GUIL.DrawEnum(ref vp_hn);
                        GUIL.EndHorizontal();
                        break;
                    case VCodecType.Hard_amf:
                        GUIL.BeginHorizontal();
                        GUIL.DrawEnum(ref vp_ha);
                        GUIL.EndHorizontal();
                        break;
                }
            }

            /*高级GUI 对用户友好
             */
            public void GUI(KVPair self)
            {
                // This is the full layout. Every stored choice is editable, and the codec and
                // encoder-type lists are filtered by container through the private DrawEnum
                // overloads.
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_AudioCodec"]);
                        DrawEnum(ref ac);
                    GUIL.Space();
                }
                GUIL.EndHorizontal();
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_VideoCodec"]);
                    DrawEnum(ref vc);
                    DrawEnum(ref vct);
                    GUIL.Space();
                }
                GUIL.EndHorizontal();
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_BitRateType"]);
                    GUIL.DrawEnum(ref vbt);
                    GUIL.Space();
                }
                GUIL.EndHorizontal();
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_BitRate_" + (int)vbt]);
                    // This is the same ranged field as in EZGUI. For ABR and CBR a readable unit
                    // label and two buttons follow it, and for the other modes a slider edits the
                    // same value again.
                    BitRate = GUIL.I32Field(BitRate, (Limit<int>)BitRateMM);
                    switch (vbt)
                    {
                        case VBitrateType.ABR:
                        case VBitrateType.CBR:
                        {
                            // The readable unit label shows 20000000 as 20.000000 Mbps, 1500 as
                            // 1.500 Kbps, and values under 1000 as plain bps.
                            if (BitRate >= 1000000)
                            {
                                GUIL.Label((BitRate / 1000000.0).ToString("f6") + " Mbps");
                            }
                            else if (BitRate >= 1000)
                            {
                                GUIL.Label((BitRate / 1000.0).ToString("f3") + " Kbps");
                            }
                            else
                            {
                                GUIL.Label(BitRate + " bps");
                            }
                            if (GUIL.Button("设置为默认值"))
                            {
                                BitRate = 20000000;
                            }
                            if (GUIL.Button("设置为接近无损"))
                            {
                                // This uses the same near-lossless cap as the simplified layout.
                                // The field above was already drawn this frame, so it shows the
                                // new value on the next draw.
                                BitRate = (int)System.Math.Min((long)Resolution.x * Resolution.y * Framerate * 24, BitRateMM.Max);
                            }
                        }
                        break;
                        default:
                        {
                            // For CQP, CRF and CQ, the BitRateMM range becomes the slider's
                            // limits.
                            BitRate = GUILEx.HorizontalSliderPlus(BitRate, (LimitSlider<int>)BitRateMM);
                        }
                        break;
                    }
                }
                GUIL.EndHorizontal();
                GUIL.BeginHorizontal();
                {
                    GUIL.Label(self["S3_Preset"]);
                    switch (vct)
                    {
                        case VCodecType.Soft:
                            switch (vc)
                            {
                                case VCodec.X264:
                                    GUIL.DrawEnum(ref vp_s1);
                                    break;
                                case VCodec.X265:
                                    GUIL.DrawEnum(ref vp_s2);
                                    break;
                                case VCodec.AV1:
                                    GUIL.DrawEnum(ref vp_s3);
                                    break;
                            }
                            break;
                        case VCodecType.Hard_qsv:
                            GUIL.DrawEnum(ref vp_hi);
                            break;
                        case VCodecType.Hard_nvenc:
                            GUIL.DrawEnum(ref vp_hn);
                            break;
                        case VCodecType.Hard_amf:
                            GUIL.DrawEnum(ref vp_ha);
                            break;
                    }
                    GUIL.Space();
                }
                GUIL.EndHorizontal();
            }

            private void DrawEnum(ref ACodec a)
            {
                // Choices come from the support list for this VAData's container. Each choice's
                // display name is looked up in ACodecs by its int value, so that table has to line
                // up with the enum.
                var supported = StoragesToVACodecsSupportList[(int)id].ac;
                GUIL.DrawEnum(ref a, supported.Select(x => ACodecs[(int)x]).ToArray(), supported);
            }
            private void DrawEnum(ref VCodec a)
            {
                var supported = StoragesToVACodecsSupportList[(int)id].vc;
                // This applies the same container filtering to video codecs, with display names
                // taken from VCodecs.
                GUIL.DrawEnum(ref a, supported.Select(x => VCodecs[(int)x]).ToArray(), supported);
            }
            private void DrawEnum(ref VCodecType a)
            {
                var supported = StoragesToVACodecsSupportList[(int)id].vct;
                // This applies the same container filtering to encoder types, with display names
                // taken from VCodecTypes.
                GUIL.DrawEnum(ref a, supported.Select(x => VCodecTypes[(int)x]).ToArray(), supported);
            }
        }

        /*预设好的码率最大最小值
         */
        public static readonly LimitFinal<int>[] d_BitRatesMM = new LimitFinal<int>[]
        {
            //cqp
            new LimitFinal<int>(1, 51, 1, ""),
            //abr
            new LimitFinal<int>(1000000, 2000000000, 1, ""),
            //cbr
            new LimitFinal<int>(1000000, 2000000000, 1, ""),
            //crf
            new LimitFinal<int>(1, 51, 1, ""),
            //cq
            new LimitFinal<int>(1, 51, 1, ""),
        };
    }
}
