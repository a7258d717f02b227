/*
 * Defines the export choices for container, audio codec, video codec, encoder type, rate control
 * and encoder preset, together with display names and ffmpeg option strings laid out by enum
 * value. Storage and ACodec are cast member for member to FFmpegEnum's filesign and acodec. VCodec
 * and VCodecType are combined into its vcodec. Because of this, the member order in these enums
 * carries meaning. StoragesToVACodecsSupportList states, for each container, which video codecs,
 * encoder types and audio codecs it is listed with.
 */
namespace Replay.ReplayExport.Core
{
    public static class VAEnum
    {
        /// <summary>
        /// Member order must match FFmpegEnum.filesign and the Storages names, since each is
        /// reached by casting or indexing with this value.
        /// </summary>
        public enum Storage : int
        {
            MP4 ,
            MKV ,
            MOV ,
        }
        /// <summary>
        /// Same order as FFmpegEnum.acodec and the ACodecs names. GetACodec is a plain cast, so
        /// inserting a member here alone would shift every later codec to a different ffmpeg
        /// encoder.
        /// </summary>
        public enum ACodec : int
        {
            MP3 ,
            AC3 ,
            VORBIS ,
            AAC ,
            OPUS ,
            ALAC ,
            FLAC ,
            PCM_S8 ,
            PCM_S16BE ,
            PCM_S16LE ,
            PCM_S24BE ,
            PCM_S24LE ,
            PCM_S32BE ,
            PCM_S32LE ,
            PCM_F32BE ,
            PCM_F32LE ,
            PCM_F64BE ,
            PCM_F64LE ,
        }
        /// <summary>
        /// The low part of codec*4+type in FFmpegEnum.GetVCodec. It must keep exactly four members
        /// in this order: software, then QSV, NVENC and AMF hardware.
        /// </summary>
        public enum VCodecType : int
        {
            Soft ,
            Hard_qsv ,
            Hard_nvenc ,
            Hard_amf ,
        }
        /// <summary>
        /// The high part of codec*4+type in GetVCodec. AV1 is 2, so its encoders start at vcodec 8
        /// with librav1e.
        /// </summary>
        public enum VCodec : int
        {
            X264 ,
            X265 ,
            AV1 ,
        }
        /// <summary>
        /// Indexes VAProcess's five rate-control templates in this order. VAProcess treats any
        /// value above CQ as CQP.
        /// </summary>
        public enum VBitrateType : int
        {
            CQP ,
            ABR ,
            CBR ,
            CRF ,
            CQ , 
        }
        /// <summary>
        /// Named as x264's presets, from fastest to slowest.
        /// </summary>
        public enum VSoftPreset_X264 : int
        {
            ultrafast ,
            superfast ,
            veryfast ,
            faster ,
            fast ,
            medium ,
            slow ,
            slower ,
            veryslow ,
            placebo ,
        }
        /// <summary>
        /// Same names as x264's presets, which x265 shares.
        /// </summary>
        public enum VSoftPreset_X265 : int
        {
            ultrafast ,
            superfast ,
            veryfast ,
            faster ,
            fast ,
            medium ,
            slow ,
            slower ,
            veryslow ,
            placebo ,
        }
        /// <summary>
        /// Thirteen levels, each mapped in VPreset to a librav1e -speed value.
        /// </summary>
        public enum VSoftPreset_AV1 : int
        {
            cpu0 ,
            cpu1 ,
            cpu2 ,
            cpu3 ,
            cpu4 ,
            cpu5 ,
            cpu6 ,
            cpu7 ,
            cpu8 ,
            cpu9 ,
            cpu10 ,
            cpu11 ,
            cpu12 ,
        }
        /// <summary>
        /// Seven levels, mapped in VPreset to the matching -preset option for the QSV encoders.
        /// </summary>
        public enum VHardPreset_QSV
        {
            veryfast ,
            faster ,
            fast ,
            medium ,
            slow ,
            slower ,
            veryslow ,
        }
        /// <summary>
        /// NVENC's p1 to p7 levels, mapped in VPreset to -preset p1 to p7.
        /// </summary>
        public enum VHardPreset_NVENC
        {
            p1 ,
            p2 ,
            p3 ,
            p4 ,
            p5 ,
            p6 ,
            p7 ,
        }
        /// <summary>
        /// The three preanalysis members map in VPreset to the same preset plus -preanalysis on.
        /// </summary>
        public enum VHardPreset_AMF
        {
            speed ,
            balanced , 
            quality ,
            speed_preanalysis , 
            balanced_preanalysis , 
            quality_preanalysis , 
        }
        /// <summary>
        /// One container's allowed video codecs, encoder types and audio codecs. The constructor
        /// keeps the arrays it is given as they are and does not copy them.
        /// </summary>
        public readonly struct Support
        {
            internal readonly Storage storage;
            internal readonly VCodec[] vc;
            internal readonly VCodecType[] vct;
            internal readonly ACodec[] ac;
            internal Support(Storage storage, VCodec[] vc, VCodecType[] vct, ACodec[] ac)
            {
                this.storage = storage;
                this.vc = vc;
                this.vct = vct;
                this.ac = ac;
            }
        }
        /// <summary>
        /// Holds one entry per Storage, in enum order. Every container lists all three video codecs
        /// and all four encoder types; they differ only in audio. MP4 has 9 codecs; MKV has 12,
        /// with only little-endian PCM; MOV has 17, with every PCM format but no FLAC.
        /// </summary>
        public static readonly Support[] StoragesToVACodecsSupportList = new Support[]
        {
            new Support(Storage.MP4 ,
                new[] { VCodec.X264, VCodec.X265, VCodec.AV1 },
                new[] { VCodecType.Soft, VCodecType.Hard_qsv, VCodecType.Hard_nvenc, VCodecType.Hard_amf, },
                new[] { ACodec.MP3, ACodec.AC3, ACodec.VORBIS, ACodec.AAC, ACodec.OPUS, ACodec.ALAC, ACodec.FLAC, ACodec.PCM_S16BE, ACodec.PCM_S16LE }),
            new Support(Storage.MKV ,
                new[] { VCodec.X264, VCodec.X265, VCodec.AV1 },
                new[] { VCodecType.Soft, VCodecType.Hard_qsv, VCodecType.Hard_nvenc, VCodecType.Hard_amf, },
                new[] { ACodec.MP3, ACodec.AC3, ACodec.VORBIS, ACodec.AAC, ACodec.OPUS, ACodec.ALAC, ACodec.FLAC, ACodec.PCM_S16LE, ACodec.PCM_S24LE, ACodec.PCM_S32LE, ACodec.PCM_F32LE, ACodec.PCM_F64LE }),
            new Support(Storage.MOV ,
                new[] { VCodec.X264, VCodec.X265, VCodec.AV1 },
                new[] { VCodecType.Soft, VCodecType.Hard_qsv, VCodecType.Hard_nvenc, VCodecType.Hard_amf, },
                new[] { ACodec.MP3, ACodec.AC3, ACodec.VORBIS, ACodec.AAC, ACodec.OPUS, ACodec.ALAC, ACodec.PCM_S8, ACodec.PCM_S16BE, ACodec.PCM_S16LE, ACodec.PCM_S24BE, ACodec.PCM_S24LE, ACodec.PCM_S32BE, ACodec.PCM_S32LE, ACodec.PCM_F32BE, ACodec.PCM_F32LE, ACodec.PCM_F64BE, ACodec.PCM_F64LE }),
        };
        /// <summary>
        /// Display names indexed by Storage value. Each of the four name arrays here holds one
        /// entry per member of its enum, in the same order.
        /// </summary>
        public static readonly string[] Storages = new string[]
        {
            "MPEG 4" ,
            "Matroska" ,
            "Quick Time" ,
        };
        /// <summary>
        /// Eighteen names, one per ACodec member, in the same order.
        /// </summary>
        public static readonly string[] ACodecs = new string[]
        {
            "MPEG 3" ,
            "Audio Coding 3" ,
            "Ogg Vorbis" ,
            "Advanced Audio Coding" ,
            "Opus" ,
            "Apple Lossless Audio Codec" ,
            "Free Lossless Audio Codec" ,
            "PCM signed 8-bit" ,
            "PCM signed 16-bit big-endian" ,
            "PCM signed 16-bit little-endian" ,
            "PCM signed 24-bit big-endian" ,
            "PCM signed 24-bit little-endian" ,
            "PCM signed 32-bit big-endian" ,
            "PCM signed 32-bit little-endian" ,
            "PCM floating point 32-bit big-endian" ,
            "PCM_floating point 32-bit little-endian" ,
            "PCM floating point 64-bit big-endian" ,
            "PCM floating point 64-bit little-endian" ,
        };
        public static readonly string[] VCodecs = new string[]
        {
            "X264" ,
            "X265" ,
            "AV1" ,
        };
        /// <summary>
        /// One name per VCodecType, in its Soft, QSV, NVENC, AMF order.
        /// </summary>
        public static readonly string[] VCodecTypes = new string[]
        {
            "Software Encode" ,
            "Intel Quick Sync Video" ,
            "Nvidia Video Encodec" ,
            "AMD Advanced Media Framework" ,
        };
        /// <summary>
        /// ffmpeg option fragments, grouped for x264, x265, AV1, QSV, NVENC and AMF. Each of the
        /// first five groups fills 16 slots, with null padding after its presets. The x264 and x265
        /// groups hold identical strings, since both encoders take the same preset names.
        /// </summary>
        public static readonly string[] VPreset = new string[]
        {
            //x264
            "-preset ultrafast" ,
            "-preset superfast" ,
            "-preset veryfast" ,
            "-preset faster" ,
            "-preset fast" ,
            "-preset medium" ,
            "-preset slow" ,
            "-preset slower" ,
            "-preset veryslow" ,
            "-preset placebo" ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            //x265
            "-preset ultrafast" ,
            "-preset superfast" ,
            "-preset veryfast" ,
            "-preset faster" ,
            "-preset fast" ,
            "-preset medium" ,
            "-preset slow" ,
            "-preset slower" ,
            "-preset veryslow" ,
            "-preset placebo" ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            //av1 (librav1e, whose speed runs 0 to 10: cpu10 to cpu12 are its fastest)
            "-speed 0" ,
            "-speed 1" ,
            "-speed 2" ,
            "-speed 3" ,
            "-speed 4" ,
            "-speed 5" ,
            "-speed 6" ,
            "-speed 7" ,
            "-speed 8" ,
            "-speed 9" ,
            "-speed 10" ,
            "-speed 10" ,
            "-speed 10" ,
            null ,
            null ,
            null ,
            //qsv
            "-preset veryfast" ,
            "-preset faster" ,
            "-preset fast" ,
            "-preset medium" ,
            "-preset slow" ,
            "-preset slower" ,
            "-preset veryslow" ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            //nvenc
            "-preset p1" ,
            "-preset p2" ,
            "-preset p3" ,
            "-preset p4" ,
            "-preset p5" ,
            "-preset p6" ,
            "-preset p7" ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
             //amf
             "-preset speed" ,
             "-preset balanced" , 
             "-preset quality" ,
             "-preset speed -preanalysis on" , 
             "-preset balanced -preanalysis on" , 
             "-preset quality -preanalysis on" , 
             null ,
             null ,
             null ,
            null ,
            null ,
            null ,
            null ,
            null ,
            null ,
        };
    }
}
