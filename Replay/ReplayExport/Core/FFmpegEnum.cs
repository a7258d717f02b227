/*
 * Maps the export choices in VAEnum to the names ffmpeg takes, since VAProcess passes these enums'
 * ToString text as codec names and file extensions. The casts rely on each pair of enums listing
 * their members in the same order.
 */
namespace Replay.ReplayExport.Core
{
    public static class FFmpegEnum
    {
        public enum filesign : int
        {
            mp4 ,
            mkv ,
            mov ,
        }
        public enum acodec : int
        {
            mp3 , 
            ac3 , 
            vorbis , 
            aac ,
            opus , 
            alac , 
            flac , 
            pcm_s8 , 
            pcm_s16be , 
            pcm_s16le , 
            pcm_s24be , 
            pcm_s24le , 
            pcm_s32be , 
            pcm_s32le , 
            pcm_f32be , 
            pcm_f32le , 
            pcm_f64be , 
            pcm_f64le , 
        }
        public enum vcodec
        {
            libx264 ,
            h264_qsv ,
            h264_nvenc ,
            h264_amf ,
            libx265 ,
            hevc_qsv,
            hevc_nvenc,
            hevc_amf,
            librav1e,
            av1_qsv,
            av1_nvenc,
            av1_amf,
        }
        /// <summary>
        /// Picks the file extension for an audio codec's output. Several codecs share one: vorbis
        /// and opus both give ogg, and every pcm_* codec gives wav. Any value outside the enum
        /// gives aac.
        /// </summary>
        public static string GetFileSign(acodec c)
        {
            switch(c)
            {
                case acodec.mp3: return "mp3"; 
                case acodec.ac3: return "ac3"; 
                case acodec.vorbis: return "ogg"; 
                case acodec.aac: return "m4a"; 
                case acodec.opus: return "ogg"; 
                case acodec.alac: return "m4a"; 
                case acodec.flac: return "flac"; 
                case acodec.pcm_s8: return "wav"; 
                case acodec.pcm_s16be: return "wav"; 
                case acodec.pcm_s16le: return "wav"; 
                case acodec.pcm_s24be: return "wav"; 
                case acodec.pcm_s24le: return "wav"; 
                case acodec.pcm_s32be: return "wav"; 
                case acodec.pcm_s32le: return "wav"; 
                case acodec.pcm_f32be: return "wav"; 
                case acodec.pcm_f32le: return "wav"; 
                case acodec.pcm_f64be: return "wav"; 
                case acodec.pcm_f64le: return "wav"; 
                default: return "aac"; 
            }
        }
        /// <summary>
        /// A plain cast, so ACodec and acodec must keep the same members in the same order.
        /// </summary>
        public static acodec GetACodec(this VAEnum.ACodec c)
        {
            return (acodec)c;
        }
        /// <summary>
        /// vcodec lists four encoders per codec in VCodecType order, so its index is codec times
        /// four plus type. For example, X265 with Hard_nvenc gives 1*4+2=6, which is hevc_nvenc.
        /// </summary>
        public static vcodec GetVCodec(VAEnum.VCodec c,VAEnum.VCodecType ct)
        {
            return (vcodec)((int)c*4 + (int)ct);
        }
        /// <summary>
        /// Cast by position, so MP4 gives mp4, whose name VAProcess uses as the video file's
        /// extension.
        /// </summary>
        public static filesign GetFileSign(this VAEnum.Storage s)
        {
            return (filesign)s;
        }
    }
}
