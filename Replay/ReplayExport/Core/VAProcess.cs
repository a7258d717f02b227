/*
 * Drives ffmpeg.exe to encode exported audio and video into output files. Audio samples are
 * written to one ffmpeg process through its standard input; the process starts on the first
 * Audio_Push and is finished by Audio_Close. Video goes one of two ways. In stream mode, raw
 * frames are piped to a single process in the same way. Otherwise each frame is written as a PNG,
 * every batch of framerate frames is encoded into a numbered segment, and Video_Close encodes the
 * last batch and joins all segments without re-encoding. The constructor builds every argument
 * string and wipes and recreates the output and temporary folders.
 */
using ModsTagLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ModsTagLib.Storage;
using Path = System.IO.Path;

namespace Replay.ReplayExport.Core
{
    using VADatas = VAProcess.VADatas;
    public class VAProcess
    {
        private string m_path;
        private string m_temppath;
        private bool m_hdr;

        private VADatas m_data;
        private string m_aarg;
        private Process m_affmpeg;
        private Stream m_ai;
        
        private string m_varg;
        private Process m_vffmpeg;
        private Stream m_vi;
        /// <summary>
        /// Item1 counts the frames written in the current batch and names their PNG files. Item2
        /// counts finished segments and names the next one.
        /// </summary>
        private SStorage<int,int> m_vindex;
        private string m_vcombarg;
        /// <summary>
        /// One slot per pending PNG write. Its length, the framerate, is the batch size.
        /// </summary>
        private Task[] m_vcombtask;

        private bool first;

        /// <summary>
        /// Resolved once, when the type is first used, to ffmpeg.exe in the mod's folder.
        /// </summary>
        private static readonly string ffmpeg = Path.Combine(Starter.instance.ModEntry.Path, "ffmpeg.exe");
        /// <summary>
        /// Rate-control templates in VBitrateType order, where each ${0} is replaced by the
        /// bitrate. For example, CBR at 8000000 gives -b:v 8000000 -minrate 8000000 -maxrate
        /// 8000000.
        /// </summary>
        private static readonly string[] v_bts = new string[]
        {
            "-qp ${0}" ,
            "-b:v ${0}" ,
            "-b:v ${0} -minrate ${0} -maxrate ${0}" ,
            "-crf ${0}" ,
            "-cq ${0}" , 
        };
        #region base
        /// <summary>
        /// Starts ffmpeg with only standard input redirected and no window, and returns the running
        /// process. The code here ends input by closing StandardInput and then waits for exit.
        /// </summary>
        public static Process CreateProcess(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new Exception("Command is empty");
            }

            Starter.instance.Log.DEBUG(@"FFmpeg Arguments: " + command);

            var ffmpegprocess = new Process
            {
                StartInfo =
                {
                    FileName = VAProcess.ffmpeg,
                    Arguments = command,
                    RedirectStandardInput  = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };

            ffmpegprocess.Start();
            return ffmpegprocess;
        }
        /// <summary>
        /// Wraps a path in double quotes, so a path with spaces stays one argument on the command
        /// line.
        /// </summary>
        public static string PathCV(string path) => $"\"{path}\"";
        #endregion
        public VAProcess(string path,string temp_path, Config.VAData cdata,int a_simplerate,int a_bitrate,int v_width,int v_height,int v_framerate ,bool v_stream, bool hdr)
        {
            m_path = path;
            m_temppath = temp_path;
            // m_data must be filled before the argument strings are built, because the path
            // properties they embed read a_codec and v_storage from it.
            m_data = new VADatas
            {
                raw = cdata ,
                a_simplerate = a_simplerate , 
                a_bitrate = a_bitrate, 
                a_codec = cdata.ac.GetACodec() , 
                v_width = v_width, 
                v_height = v_height , 
                v_framerate = v_framerate, 
                v_bitrate = cdata.BitRate, 
                v_codec = FFmpegEnum.GetVCodec(cdata.vc, cdata.vct), 
                v_storage = cdata.id.GetFileSign() , 
                v_bitratetype = cdata.vbt, 
                v_preset = cdata.PresetString, 
                v_stream = v_stream ,
            };

            // Input is raw 32-bit float little-endian on stdin at the given sample rate, with the
            // channel count the audio is rendered in.
            m_aarg = string.Join(" ",
                "-loglevel" , "quiet" , 
                "-ar" , m_data.a_simplerate.ToString() , 
                "-ac" , ExportRender._channelCount.ToString() , 
                "-f" , "f32le" , 
                "-max_delay" , "1000" , 
                "-thread_queue_size" , "4096" , 
                "-rtbufsize" , "256M" , 
                "-i" , "-" , 
                "-ar" , m_data.a_simplerate.ToString() ,
                "-b:a" , m_data.a_bitrate.ToString() ,
                "-c:a" , m_data.a_codec.ToString() , 
                PathCV(this.Audio_FilePath));

            m_hdr = hdr;

            // Values above 4 would index past v_bts, so they fall back to CQP.
            if ((int)m_data.v_bitratetype > 4)
            {
                m_data.v_bitratetype = VAEnum.VBitrateType.CQP;
            }

            var bts = v_bts[(int)m_data.v_bitratetype].Replace("${0}" , m_data.v_bitrate.ToString());
            // Stream mode reads raw RGBA frames from standard input, with 16 bits per channel when
            // hdr is set, and flips them vertically. HDR output is 10-bit BT.2020 with the SMPTE
            // 2084 transfer; otherwise it is 8-bit BT.709.
            if (v_stream)
            {
                m_varg = string.Join(" ", 
                    "-y" ,
                    "-loglevel" , "quiet" , 
                    "-f" , "rawvideo" , 
                    "-vcodec" , "rawvideo", 
                    "-pix_fmt" , (hdr ? "rgba64le" : "rgba"), 
                    "-color_primaries" , (hdr ? "bt2020" : "bt709") , 
                    "-color_range" , (hdr ? "pc" : "unknown") , 
                    "-colorspace" , (hdr ? "bt2020nc" : "bt709") , 
                    "-color_trc" , (hdr ? "smpte2084" : "bt709") , 
                    "-video_size" , m_data.v_width.ToString() + "x" + m_data.v_height.ToString() , 
                    "-framerate" , m_data.v_framerate.ToString() , 
                    "-thread_queue_size" , "4096" , 
                    "-rtbufsize" , "256M" , 
                    "-i" , "-" , 
                    "-vf" , (hdr ? "\"vflip,format=yuv420p10le, scale=out_color_matrix=bt2020:out_h_chr_pos=0:out_v_chr_pos=0\" -x265-params \"hdr-opt=1:repeat-headers=1:master-display=G(13250,34500)B(7500,3000)R(34000,16000)WP(15635,16450)L(10000000,1):max-cll=1000,400\"" : "\"vflip\""),
                    "-pix_fmt" , (hdr ? "p010le" : "yuv420p") ,
                    "-color_primaries" , (hdr ? "bt2020" : "bt709") , 
                    "-color_range" , (hdr ? "tv" : "unknown") , 
                    "-colorspace" , (hdr ? "bt2020nc" : "bt709") , 
                    "-color_trc" , (hdr ? "smpte2084" : "bt709") , 
                    // librav1e knows no profile names; its main profile (0) holds 8 and 10 bits.
                    "-profile:v" , (m_data.v_codec == FFmpegEnum.vcodec.librav1e ? "0" : hdr ? "main10": "main") ,
                    "-c:v" , m_data.v_codec.ToString() ,
                    m_data.v_preset ,
                    bts ,
                    PathCV(this.Video_FilePath) );
            }
            else
            {
                // In non-stream mode this is the final join, reading the segment list that
                // Video_Combine writes. -safe 0 lets the list hold absolute paths, and copy keeps
                // the segments' encoded streams as they are.
                m_varg = string.Join(" ", 
                    "-y" , 
                    "-loglevel" , "quiet" ,
                    "-safe" , "0" , 
                    "-f" , "concat" , 
                    "-i" , PathCV(this.Video_StackFilePath) , 
                    "-c:v" , "copy" , 
                    "-c:a" , "copy" , 
                    PathCV(this.Video_FilePath));

                m_vindex = new SStorage<int, int>();
                // Encodes one batch of numbered PNGs with the same flip, colour and encoder
                // settings as stream mode. Video_FrameCombine appends each batch's output segment
                // path to this string.
                m_vcombarg = string.Join(" " , 
                    "-y" , 
                    "-loglevel" , "quiet" , 
                    "-f" , "image2" ,
                    "-pix_fmt" , (hdr ? "rgba64le" : "rgba"),
                    "-color_primaries" , (hdr ? "bt2020" : "bt709") , 
                    "-color_range" , (hdr ? "pc" : "unknown") , 
                    "-colorspace" , (hdr ? "rgb" : "bt709") , 
                    "-color_trc" , (hdr ? "linear" : "bt709") , 
                    "-video_size" , m_data.v_width.ToString() + "x" + m_data.v_height.ToString() , 
                    "-framerate" , m_data.v_framerate.ToString() , 
                    "-i" , PathCV(Path.Combine(this.Video_FramePath , "%d.png")) , 
                    "-vf" , "\"vflip\"" + (hdr ? " -x265-params \"hdr-opt=1:repeat-headers=1:master-display=G(13250,34500)B(7500,3000)R(34000,16000)WP(15635,16450)L(10000000,1):max-cll=1000,400\"" : "") , 
                    "-pix_fmt" , (hdr ? "p010le" : "yuv420p") , 
                    "-color_primaries" , (hdr ? "bt2020" : "bt709") , 
                    "-color_range" , (hdr ? "pc": "unknown") , 
                    "-colorspace" , (hdr ? "bt2020nc" : "bt709") ,  
                    "-color_trc" , (hdr ? "smpte2084" : "bt709") , 
                    "-profile:v" , (m_data.v_codec == FFmpegEnum.vcodec.librav1e ? "0" : hdr ? "main10": "main") ,  
                    "-c:v" , m_data.v_codec.ToString() , 
                    m_data.v_preset , 
                    bts);
                m_vcombtask = new Task[m_data.v_framerate];
            }

            // Runs last, once every path can be computed from m_data and the two folders.
            this.CheckDir();
        }
        public VADatas Data => m_data;
        
        /// <summary>
        /// The extension comes from the audio codec, so opus gives o_a.ogg.
        /// </summary>
        public string Audio_FilePath => Path.Combine(m_path , "o_a." + FFmpegEnum.GetFileSign(m_data.a_codec));
        public string Audio_Args => m_aarg;
        public long Audio_Simplerate => m_data.a_simplerate;
        public long Audio_Bitrate => m_data.a_bitrate;

        /// <summary>
        /// The extension is the filesign name, so mkv gives o_v.mkv.
        /// </summary>
        public string Video_FilePath => Path.Combine(m_path , "o_v." + m_data.v_storage.ToString());
        public string Video_StackFilePath => Path.Combine(Video_StackPath, "ls.txt") ;
        public string Video_FramePath => Path.Combine(m_temppath , "frame") ;
        /// <summary>
        /// Lies inside the frame folder, so deleting that folder also removes the segments and
        /// their list.
        /// </summary>
        public string Video_StackPath => Path.Combine(m_temppath , "frame" , "stack");
        public int Video_Width => m_data.v_width;
        public int Video_Height => m_data.v_height;
        public int Video_Framerate => m_data.v_framerate;
        public long Video_Bitrate => m_data.v_bitrate;
        public string Video_Args => m_varg;

        private void CheckDir()
        {
            // Clears old outputs first. Free's recursive delete of the frame folder also removes
            // the stack folder, which is then recreated below.
            this.Free();

            new ModsTagLib.Path(m_path).CreateDirectory();
            new ModsTagLib.Path(m_temppath).CreateDirectory();
            new ModsTagLib.Path(Video_FramePath).CreateDirectory();
            new ModsTagLib.Path(Video_StackPath).CreateDirectory();
        }
        /// <summary>
        /// Deletes the output audio and video files and the whole temporary frame folder, including
        /// segments and list. Items that do not exist are skipped.
        /// </summary>
        public void Free()
        {
            if (File.Exists(Video_FilePath))
            {
                File.Delete(Video_FilePath);
            }
            if (File.Exists(Audio_FilePath))
            {
                File.Delete(Audio_FilePath);
            }
            if (Directory.Exists(Video_FramePath))
            {
                Directory.Delete(Video_FramePath, true);
            }
        }
        public void Audio_Push(byte[] buffer)
        {
            // The process starts on the first buffer, so an export that pushes no audio never
            // launches ffmpeg for it.
            if (m_affmpeg == null)
            {
                m_affmpeg = VAProcess.CreateProcess(Audio_Args);
                m_ai = m_affmpeg.StandardInput?.BaseStream;
            }

            // Without an input stream, the buffer is dropped.
            if (m_ai == null) return;
            m_ai.Write( buffer , 0 , buffer.Length);
            m_ai.Flush();
        }
        public void Audio_Close()
        {
            if (m_affmpeg == null) return;

            Starter.instance.Log.DEBUG("Close ffmpeg") ;
            // Closing standard input signals the end of input, so ffmpeg can finish the file
            // before WaitForExit returns.
            if (m_ai != null)
            {
                m_ai.Flush();
                m_ai.Close();
            }
            m_affmpeg.WaitForExit();
            m_affmpeg.Close();
            // Cleared so that a later Audio_Push would start a new process.
            m_affmpeg = null;
        }

        public void Video_Push(byte[] buffer)
        {
            if (m_data.v_stream)
            {
                // Started on the first frame, like the audio process.
                if (m_vffmpeg == null)
                {
                    m_vffmpeg = VAProcess.CreateProcess(Video_Args);
                    m_vi = m_vffmpeg.StandardInput?.BaseStream;
                }

                if (m_vi == null) return;
                m_vi.Write( buffer , 0 , buffer.Length);
                m_vi.Flush();
            }
            else
            {
                // Each pass puts the frame in the first free slot and returns. When all slots are
                // taken, the batch is encoded and the loop retries, so the frame lands in slot 0.
                // With framerate 60, frames 0 to 59 become 0.png to 59.png, and the 61st push
                // encodes them into segment 0 before being written as 0.png.
                while (true)
                {
                    for (int i = 0; i < m_vcombtask.Length; i++)
                    {
                        if (m_vcombtask[i] == null)
                        {
                            // Copied before the task starts, because Item1 is incremented right
                            // after and the task must keep its own file number.
                            int index = m_vindex.Item1;
                            // The task encodes buffer later, so the caller's array must stay
                            // unchanged until this batch is combined.
                            m_vcombtask[i] = Task.Run(() =>
                            {
                                using (FileStream writer = new FileStream(
                                    Path.Combine(Video_FramePath, $"{index}.png"),
                                    FileMode.OpenOrCreate, FileAccess.ReadWrite , FileShare.Read , 32768 ))
                                {
                                    // Encodes the raw pixels at the video size; on a null result
                                    // nothing is written to the file.
                                    byte[] png = StbImage.StbPng.EncodeToMem(buffer, Video_Width , Video_Height);
                                    if (png != null)
                                    {
                                        writer.Write(png, 0, png.Length);
                                    }
                                }
                            });
                            m_vindex.Item1++;
                            return;
                        }
                    }
                    
                    Video_FrameCombine();
                    // Reset only after Video_FrameCombine, which uses the old count to delete that
                    // batch's PNGs.
                    m_vindex.Item1 = 0;
                }
            }
        }
        public void Video_Close()
        {
            if (m_data.v_stream)
            {
                if (m_vffmpeg == null) return;
                Starter.instance.Log.DEBUG("Close ffmpeg");
                if (m_vi != null)
                {
                    m_vi.Flush();
                    m_vi.Close();
                }
                m_vffmpeg.WaitForExit();
                m_vffmpeg.Close();
                m_vffmpeg = null;
            }
            else
            {
                // Encodes the frames left in the last, possibly partial, batch before joining all
                // the segments.
                Video_FrameCombine();
                Video_Combine();
            }
            
        }
        private void Video_FrameCombine()
        {
            // The segment is named by Item2, so successive batches give 0.mp4, 1.mp4 and so on in
            // the stack folder.
            var arg = m_vcombarg + " " + PathCV( Path.Combine(Video_StackPath, string.Format("{0}.mp4", m_vindex.Item2)) );
            
            for (int i = 0; i < m_vcombtask.Length; i++)
            {
                Starter.instance.CompileDebug("waiting " + i.ToString() + " combine");
                
                // Every pending PNG write must finish before ffmpeg reads the files. Each slot is
                // emptied for the next batch.
                m_vcombtask[i]?.Wait();
                m_vcombtask[i] = null;
            }
            using (Process combine = VAProcess.CreateProcess(arg))
            {
                // Input comes from files, so standard input is closed at once.
                combine.StandardInput.Close();
                combine.WaitForExit();
            }

            // Deletes exactly this batch's Item1 PNGs, numbered from 0.
            for(int i = 0; i < m_vindex.Item1; i++)
            {
                File.Delete( Path.Combine(Video_FramePath , string.Format("{0}.png" , i)) );
            }
            // Advances to the next segment number. Video_Combine later lists segments 0 up to this
            // count.
            m_vindex.Item2++;
        }
        private void Video_Combine()
        {
            // The capacity is a per-segment estimate; the builder grows if it is short.
            StringBuilder concatList = new StringBuilder(136 * m_vindex.Item2);
            for (int i = 0; i < m_vindex.Item2; i++)
            {
                // Quoted, so a path with spaces or backslashes is read as written; a quote inside is
                // written '\'' as the concat list parser reads it.
                concatList.Append("file '" + Path.Combine(Video_StackPath , string.Format("{0}.mp4", i) ).Replace("'" , "'\\''") + "'\n");
            }

            // Written to the list path that the join arguments read from.
            File.WriteAllText( Video_StackFilePath, concatList.ToString());

            // Runs the join built in the constructor's non-stream branch, which writes the final
            // video file.
            m_vffmpeg = VAProcess.CreateProcess(Video_Args);
            m_vffmpeg.StandardInput.Close();
            m_vffmpeg.WaitForExit();
            m_vffmpeg.Close();
        }

        /// <summary>
        /// Settings resolved in the constructor. Because this is a struct, Data returns a copy.
        /// </summary>
        public struct VADatas
        {
            public Config.VAData raw;
            
            public int a_simplerate;
            public int a_bitrate;
            public FFmpegEnum.acodec a_codec;
            
            public int v_width;
            public int v_height;
            public int v_framerate;
            public int v_bitrate;
            public FFmpegEnum.vcodec v_codec;
            public FFmpegEnum.filesign v_storage;
            public string v_preset;
            public VAEnum.VBitrateType v_bitratetype;
            public bool v_stream;
        }
    }
}
