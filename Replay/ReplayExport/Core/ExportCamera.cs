/*
 * Records gameplay to video. ExportCamera creates a UI-only camera and moves chosen canvases onto
 * it; ExportRender redirects the game cameras into one render texture, reads it back after each
 * render and captures the audio mix each frame. StartExport must run first: canvases are bound to
 * the camera it creates, and that camera's ExportCamera component then drives ExportRender.Update
 * each frame and ExportRender.Render after each render. Frames and audio wait in two concurrent
 * queues until CreateStreamTask pushes them into the VAProcess. After Release, the next Update
 * waits for pending readbacks, calls Free to restore the cameras, then Output drains the queues,
 * muxes both streams and reports the result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using Replay._Core;
using Object = UnityEngine.Object;

namespace Replay.ReplayExport.Core
{
    // Unity 控制类
    public class ExportCamera : MonoBehaviour
    {
        /// <summary>
        /// Camera of the "UI Camera2" object, set by CreateUICamera; SetCC and SetCCS bind canvases
        /// to it, and ExportRender routes it into the export texture.
        /// </summary>
        static Camera _onlyCam;
        static ConcurrentQueue<byte[]> _vf = new ConcurrentQueue<byte[]>();  // 中转列表

        /// <summary>
        /// Display lines from the last ApplyObjectUI scan, shown by GUI; empty until a scan has
        /// run.
        /// </summary>
        static string[] _gmobjs = Array.Empty<string>();

        /// <summary>
        /// Walks from obj up to the root, giving each transform a Canvas (added when missing) and
        /// binding it to the overlay camera, so every ancestor canvas of obj is moved too.
        /// </summary>
        internal static void SetTPC(Transform obj)
        {
            GameObject self = obj?.gameObject;
            Canvas canvas = self?.GetComponent<Canvas>();
            if (canvas == null) canvas = self?.AddComponent<Canvas>();

            SetCCS(canvas);

            if (obj.parent != null)
            {
                SetTPC(obj.parent);
            }
        }


        // 设置 Overlay_UI 参数
        internal static void SetCCS(Canvas canvas) // Set Camer Canvas Scaler
        {
            // Raised by 10000 once: a canvas already bound to the overlay camera (found again by a
            // child search, or in a later export) keeps its order.
            if (canvas.worldCamera != _onlyCam) canvas.sortingOrder += 10000;
            canvas.worldCamera = _onlyCam;
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
        }
        // 与 Overlay_UI 参数无关
        internal static void SetCC(Canvas canvas) // Set Camer Canvas
        {
            // Unlike SetCCS, leaves sortingOrder as it is, so the canvas keeps its place among
            // others.
            canvas.worldCamera = _onlyCam;
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
        }

        // obj 标记至 UI 和 UI Camera2 层级
        internal static Canvas SetGC(GameObject obj)
        {
            // GetComponentsInChildren returns only active descendants here. They go to the UI
            // layer because the overlay camera's culling mask holds that layer alone.
            var trans = obj.GetComponentsInChildren<Transform>();
            foreach (var tran in trans)
                tran.gameObject.layer = LayerMask.NameToLayer("UI");

            var canvas = TryGetCanvas(obj);
            SetCCS(canvas);
            return canvas;
        }
        /// <summary>
        /// Uses the canvas the graphic already renders through instead of adding one to its object.
        /// </summary>
        internal static Canvas SetGC(UnityEngine.UI.Graphic obj)
        {
            var trans = obj.GetComponentsInChildren<Transform>();
            foreach (var tran in trans)
                tran.gameObject.layer = LayerMask.NameToLayer("UI");

            var canvas = obj.canvas;
            SetCCS(canvas);
            return canvas;
        }
        
        internal static Canvas TryGetCanvas(GameObject obj) => obj.GetComponent<Canvas>() ?? obj.AddComponent<Canvas>();
        /// <summary>
        /// Draws one horizontal row per scanned line; the lines carry rich-text color tags from
        /// ApplyObjectUI.
        /// </summary>
        internal static void GUI()
        {
            foreach (var col in _gmobjs)
            {
                ModsTagLib.Unity.ModLayout.GUIL.BeginHorizontal();
                ModsTagLib.Unity.ModLayout.GUIL.Label(col, false);
                ModsTagLib.Unity.ModLayout.GUIL.EndHorizontal();
            }
        }


        // 创建 UICamera2 进行 Overlayer UI 渲染
        static void CreateUICamera()
        {
            // 应用 UI
            GameObject UI2_cam = GameObject.Find("UI Camera2");
            if (UI2_cam == null)
            {
                // Built only when no active object of that name exists; otherwise the existing
                // camera is reused and gets a fresh ExportCamera component.
                UI2_cam = new GameObject("UI Camera2");
                _onlyCam = UI2_cam.AddComponent<Camera>();
                // Clearing only depth lets this camera draw UI over the picture earlier cameras
                // left in the shared target texture.
                _onlyCam.clearFlags = CameraClearFlags.Depth;
                // The mask is one bit at the UI layer's index, e.g. index 5 gives 1 << 5 = 32.
                _onlyCam.cullingMask = 1 << LayerMask.NameToLayer("UI");

                // Var.CurrentCamera holds the component whose Update and OnPostRender drive the
                // export. Free destroys only this component, so the object survives and the next
                // export finds it again.
                Var.CurrentCamera = UI2_cam.AddComponent<ExportCamera>();
                DontDestroyOnLoad(Var.CurrentCamera);
            }
            else
            {
                _onlyCam = UI2_cam.GetComponent<Camera>();
                Var.CurrentCamera = UI2_cam.AddComponent<ExportCamera>();
                DontDestroyOnLoad(Var.CurrentCamera);
            }
        }


        // ==================== UI 渲染 ====================
        
        // 设置 UI 元素渲染
        static void ApplyObjectUI()
        {
            // 游戏内置
            if (scrUIController.instance != null) SetCC(scrUIController.instance.canvas);

            // 游戏内置 Overlayer 元素
            if (scnEditor.instance != null)
            {
                // Editor overlay controls go to the UI layer and are bound to the overlay camera,
                // so the camera that draws into the export texture renders them.
                SetGC(scnEditor.instance.autoImage.gameObject);
                SetGC(scnEditor.instance.buttonNoFail.gameObject);
                SetGC(scnEditor.instance.editorDifficultySelector.gameObject);
            }
            if (scrController.instance?.errorMeter != null)
            {
                SetGC(scrController.instance.errorMeter.gameObject);
                SetGC(scrController.instance.errorMeter.scaler.gameObject);
            }

            // 扫描全屏
            int result;
            // Every object is classified: ignored ones are skipped, included ones are listed with
            // all their components, and the rest are judged component by component.
            List<string> listing = new List<string>(256);
            foreach (var obj in ReplayUtils.GetAllGameObjects())
            {
                // MatchGameObject and MatchMonoBehaviour also bind included objects, so the scan
                // changes rendering as well as building the list.
                result = MatchGameObject(obj);
                var monos = obj.GetComponents<MonoBehaviour>();

                if (result == 0)
                {
                    continue;
                }
                if (result == 1)
                {
                    // An included object is listed in cyan, with each of its components indented
                    // in plain text below it.
                    listing.Add(Main(obj.name, false));
                    foreach (var mono in monos)
                    {
                        string monoName = mono.GetType().ToString();
                        listing.Add(None(monoName, true));
                    }
                    continue;
                }

                // contains ends true only if no component is ignored; contains_recorded marks that
                // at least one component was included.
                bool contains = false, contains_recorded = false;
                Stack<string> cacheMonos = new Stack<string>();
                foreach (var mono in monos)
                {
                    string monoName = mono.GetType().ToString();
                    result = MatchMonoBehaviour(obj, monoName);
                    if (result == 1)
                    {
                        contains = true;
                        contains_recorded = true;
                        cacheMonos.Push(Main(monoName, true));
                        continue;
                    }
                    if (result == -1)
                    {
                        contains = true;
                        cacheMonos.Push(None(monoName, true));
                        continue;
                    }
                    if (result == 0)
                    {
                        // One ignored component drops the whole object from the list, though
                        // components matched before it have already been bound.
                        contains = false;
                        break;
                    }
                }
                if (contains)
                {
                    // The stack reverses component order. For components [A normal, B included]
                    // the lines are the object in green, then "    B" in cyan, then "    A". An
                    // object with no components is never listed.
                    listing.Add(contains_recorded ? Base(obj.name, false) : None(obj.name, false));
                    while (cacheMonos.Count > 0) listing.Add(cacheMonos.Pop());
                }
            }

            // Replaces the whole list, so GUI shows the latest scan.
            _gmobjs = listing.ToArray();

            static string Main(string name, bool sub)
            {
                return (sub ? "    <color=#00ffff>" : "<color=#00ffff>") + name + "</color>";
            }
            static string Base(string name, bool sub)
            {
                return (sub ? "    <color=#00ff00>" : "<color=#00ff00>") + name + "</color>";
            }
            static string None(string name, bool sub)
            {
                return (sub ? "    " : "") + name;
            }

            // 1  => Important
            // 0  => Ignore
            // -1 => Normal
            static int MatchGameObject(GameObject obj)
            {
                // Ignore
                if (obj.name == "floorMeshLong(Clone)" || obj.name == "Tick(Clone)" ||
                    obj.name == "0/Floor 0" || obj.name == "Floor" || obj.name == "Floors" ||
                    obj.name.StartsWith("Planet") || obj.name.StartsWith("ball ") || obj.name == "UI Camera2")
                    return 0;

                // Include
                if (Config.RenderObjectName.Contains(obj.name) ||
                    (obj.name == "JudgementSwitcher_WatermarkDrawer" && Starter.FindModSupport("JudgementSwitcher")) ||
                    (obj.name == "KeyViewer Canvas" && Starter.FindModSupport("RainingKeys")) ||
                    (obj.name == "OttoKeyViewer" && Starter.FindModSupport("OttoKeyViewer")) ||
                    ((obj.name == "[Cover.dll]Render" || obj.name == "[Cover.dll]KeyViewer") && Starter.FindModSupport("Cover")) ||
                    (obj.name.StartsWith("OverlayerText_") && Starter.FindModSupport("Overlayer")))
                {
                    // SetGC gives the object its own canvas on the overlay camera before it is
                    // reported as included.
                    SetGC(obj);
                    return 1;
                }

                // Normal
                return -1;
            }
            // 1  => Important
            // 0  => Ignore
            // -1 => Normal
            static int MatchMonoBehaviour(GameObject obj, string mono)
            {
                // Ignore
                if (mono == "SpriteAlphaMask" ||
                    mono == "scrTextDecoration" ||
                    mono == "scrVisualDecoration" ||
                    mono == "scrParallax" || mono == "scrRing" ||
                    mono == "ToggleVisible" ||
                    mono == "BlendModes.BlendModeEffect" ||
                    mono.StartsWith("UnityStandardAssets"))
                    return 0;

                // Include
                if (Config.RenderMonoName.Contains(mono))
                {
                    // Each include branch first puts obj on the UI layer with its own bound
                    // canvas, then binds the canvas the component draws through, which each mod
                    // keeps in a different place.
                    var canv = SetGC(obj);
                    SetCCS(canv.GetComponentInChildren<Canvas>() ?? canv.transform.Find("Canvas").GetComponent<Canvas>());
                }
                else if (mono == "AdofaiTweaks.Tweaks.KeyViewer.KeyViewer" && Starter.FindModSupport("ADOFAI Tweaks"))
                {
                    var canv = SetGC(obj);
                    SetCCS(canv.GetComponentInChildren<Canvas>());
                }
                else if (mono == "KeyViewer.KeyManager" && Starter.FindModSupport("KeyViewer"))
                {
                    var canv = SetGC(obj);
                    // Transform.Find with a plain name searches only direct children for one
                    // called exactly "Canvas".
                    SetCCS(canv.transform.Find("Canvas").GetComponent<Canvas>());
                }
                else if (mono == "KeyViewer.Unity.KeyManager" && Starter.FindModSupport("KeyViewer"))
                {
                    var canv = SetGC(obj);
                    SetCCS(canv.transform.Find("Keys Canvas").GetComponent<Canvas>());
                }
                else if (mono.StartsWith("JipperResourcePack") && Starter.FindModSupport("JipperResourcePack"))
                {
                    // Ancestor canvases are bound first, then obj's own through SetGC.
                    SetTPC(obj.transform);
                    var canv = SetGC(obj);
                    SetCCS(canv.GetComponentInChildren<Canvas>());
                }
                else if ((mono == "LineKeyViewer.Component.Key" || mono == "LineKeyViewer.Component.AsyncImage") && Starter.FindModSupport("LineKeyViewer"))
                {
                    var canv = SetGC(obj);
                    SetCCS(canv.GetComponentInChildren<Canvas>());
                }
                else // Normal
                {
                    return -1;
                }

                return 1;
            }
        }
        // ==================== UI 渲染 ====================


        // 准备导出
        public static void StartExport(int w, int h, int f)
        {
            // The camera must exist before canvases are bound to it, and Create routes that camera
            // into the export texture.
            CreateUICamera();
            ApplyObjectUI();

            ExportRender.Create(w, h, f);
        }
        
        // UI 渲染
        void OnPostRender()
        {
            // Unity calls this after the camera on this object renders; Render then reads the
            // export texture.
            ExportRender.Render();
        }
        void Update()
        {
            // Fits the preview quad to the video aspect inside the overlay camera's view. E.g.
            // orthographic size 5 gives height 10, and a 1920 × 1080 video makes the width 17.78.
            // On a 1280 × 1024 viewport the view is only 12.5 wide, so the width becomes 12.5 and
            // the height 12.5 × 1080 / 1920 ≈ 7.03.
            var camy = ADOBase.controller.camy;
            // 更新渲染界面大小
            float quadHeight = camy.Overlaycam.orthographicSize * 2;
            float quadWidth = quadHeight * ExportRender.Content.Video_Width / ExportRender.Content.Video_Height;
            var viewportRect = camy.Overlaycam.pixelRect;
            float viewWidth = quadHeight * viewportRect.width / viewportRect.height;
            if (viewWidth < quadWidth)
            {
                quadWidth = viewWidth;
                quadHeight = quadWidth * ExportRender.Content.Video_Height / ExportRender.Content.Video_Width;
            }
            camy.quad.transform.localScale = new Vector3(quadWidth, quadHeight, 1);
            // Called every frame, also after Release; that is how the finishing step in
            // ExportRender.Update is reached.
            ExportRender.Update();
        }


        // 给外面使用的 cam
        internal static Camera OverlayCam => _onlyCam;
    }

    // 实际渲染逻辑
    public static class ExportRender
    {
        /// <summary>
        /// _awaked is true from Create until Release; _advanced is Config.Advanced as read at
        /// Create and enables streaming on a background task.
        /// </summary>
        static bool _awaked, _advanced;
        /// <summary>
        /// Set by failed pushes or muxing (_processException) and by GPU readback errors
        /// (_asyncException); Print picks its message from them.
        /// </summary>
        static bool _processException, _asyncException;
        static bool _cancel;
        internal static int _channelCount;
        static ConcurrentQueue<byte[]> _audioBuffer;

        // 视频处理
        static VAProcess _process;
        static Task _task;
        static RenderTexture _drawCameraTexture;
        static MeshRenderer _quadMeshRenderer;
        /// <summary>
        /// Frames still to read fresh before frames are repeated; set to 1 on each render when
        /// custom FPS is off.
        /// </summary>
        static int _renderCount;
        /// <summary>
        /// Readbacks requested but not yet delivered. The finishing step waits for this to reach 0,
        /// then sets it to -1 so it runs once.
        /// </summary>
        static int _renderingFrame;

        // 原始图像起始数据
        static ConcurrentQueue<byte[]> _videoBuffer;
        /// <summary>
        /// Last delivered frame, queued again whenever a frame is not read fresh.
        /// </summary>
        static byte[] _lastFramePixels;

        // 管理
        public static int VCount
        { get
            {
                if (!_awaked) return -1;
                return _videoBuffer.Count;
            }
        }
        public static int ACount
        { get
            {
                if (!_awaked) return -1;
                return _audioBuffer.Count;
            }
        }
        public static bool Awaked => _awaked;
        public static bool IsExceptioned => _processException || _asyncException;
        public static bool IsCancel { get => _cancel; set => _cancel = value; }


        public static VAProcess Content => _process;


        // 初始化渲染
        public static void Create(int width, int height, int framerate)
        {
            if (_awaked) return;
            _awaked = true;

            _advanced = Config.Advanced;

            _task = null;

            _renderCount = 0;
            _renderingFrame = 0;
            _processException = _asyncException = false;
            _lastFramePixels = null;

            _videoBuffer = new ConcurrentQueue<byte[]>();
            _audioBuffer = new ConcurrentQueue<byte[]>();

            // A fixed capture framerate makes game time advance one video frame per rendered
            // frame, however slow rendering is; the conductor follows that clock meanwhile.
            Time.captureFramerate = framerate;
            Var.IsExportingCamera = true;

            // A 32-bit depth buffer; the color format is the platform default for HDR or LDR,
            // depending on Config.HDRMode.
            _drawCameraTexture = new RenderTexture(width, height, 32, SystemInfo.GetGraphicsFormat(Config.HDRMode ? UnityEngine.Experimental.Rendering.DefaultFormat.HDR :
                UnityEngine.Experimental.Rendering.DefaultFormat.LDR), 0)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            _drawCameraTexture.Create();

            var camy = scrCamera.instance;

            // The quad shows the export texture as a preview while the game cameras draw into it.
            _quadMeshRenderer = camy.quad.GetComponent<MeshRenderer>();
            camy.quad.SetActive(true);
            camy.Overlaycam.gameObject?.SetActive(true);
            _quadMeshRenderer.material.mainTexture = _drawCameraTexture;
            // Official levels route Bgcamstatic, BGcam and camobj; other levels route the overlay
            // and editor cameras instead of camobj. AddCam skips disabled or inactive cameras.
            if (Var.Current.Info.IsOfficialLevel)
            {
                AddCam(camy.Bgcamstatic);
                AddCam(camy.BGcam);
                AddCam(camy.camobj);
            }
            else
            {
                AddCam(camy.Bgcamstatic);
                AddCam(camy.BGcam);
                AddCam(camy.Overlaycam);
                AddCam(scnEditor.instance.camera);
            }
            AddCam(ExportCamera.OverlayCam);


            // Channel count sizes the audio buffer read each frame and tells the audio encoder
            // its input, so the process is made once it is known.
            _channelCount = AudioSettings.speakerMode switch
            {
                AudioSpeakerMode.Mono => 1,
                AudioSpeakerMode.Stereo => 2,
                AudioSpeakerMode.Quad => 4,
                AudioSpeakerMode.Surround => 5,
                AudioSpeakerMode.Mode5point1 => 6,
                AudioSpeakerMode.Mode7point1 => 8,
                AudioSpeakerMode.Prologic => 2,

                _ => 1,
            };
            _process = new VAProcess(Path.Combine(Starter.instance.ModEntry.Path, "global"), Path.Combine(Starter.instance.ModEntry.Path, "global"),
                        Config.Current, AudioSettings.outputSampleRate, 192000, width, height, framerate, true, Config.HDRMode);
            // AudioRenderer records the output mix from here on, so Update can take one capture
            // frame of samples each frame.
            AudioRenderer.Start();

            if (Var.Current.Info.IsOfficialLevel) scrController.instance.TogglePauseGame();
        }

        // 释放渲染
        public static void Release()
        {
            // Only changes state and stops capture; Free, called from the next Update, restores
            // the cameras.
            if (!_awaked) return;
            _awaked = false;
            Time.captureFramerate = 0;
            Var.IsExportingCamera = false;

            if (_drawCameraTexture)
            {
                _drawCameraTexture.Release();
                Object.DestroyImmediate(_drawCameraTexture);
            }

            CancelButton.UnLoad();
            AudioRenderer.Stop();
        }

        // 退出释放
        public static void Free()
        {
            // 释放游戏资源
            if (Var.CurrentCamera != null)
            {
                // Destroying the component stops its Update and OnPostRender calls.
                Object.Destroy(Var.CurrentCamera);
                Var.CurrentCamera = null;
            }

            if (Var.Preview != null)
            {
                Object.Destroy(Var.Preview);
                Var.Preview = null;
            }

            var camy = ADOBase.controller.camy;
            // 资源还原
            RemCam(ExportCamera.OverlayCam);
            // Undoes AddCam in reverse order; like AddCam, RemCam only touches cameras that are
            // enabled and active.
            if (Var.Current.Info.IsOfficialLevel)
            {
                RemCam(camy.camobj);
                RemCam(camy.BGcam);
                RemCam(camy.Bgcamstatic);
            }
            else if (camy.Overlaycam != null)
            {
                RemCam(scnEditor.instance.camera);
                RemCam(camy.Overlaycam);
                RemCam(camy.BGcam);
                RemCam(camy.Bgcamstatic);
            }
        }

        
        // 每帧预处理
        public static void Update()
        {
            if (!_awaked)
            {
                // Runs once, and only after every requested readback has been delivered.
                if (_renderingFrame == 0) 
                {
                    _renderingFrame = -1;
                    // Drops the last three characters of the replay path and appends the storage
                    // value; only the last element of the result is kept and placed in
                    // Config.SavePath.
                    string basePath = Var.Current.FilePath.Remove(Var.Current.FilePath.Length - 3, 3);
                    string endpath = basePath + _process.Data.v_storage.ToString();
                    ModsTagLib.Path path = new ModsTagLib.Path(endpath, true);
                    // Free reads the replay that Output's return to the menu clears, so it runs first.
                    Free();
                    Output(Path.Combine(Config.SavePath, path[path.Count - 1]));
                }
                return;
            }
            // Pushes queued data on each captured frame so the queues stay short.
            CreateStreamTask();

            // 强制刷新预览
            if (Var.Preview != null) Var.Preview.texture = _drawCameraTexture;

            // One capture frame of samples for every channel: at 48000 Hz and a capture rate of 60
            // that is 800 samples per channel, or 1600 floats in stereo.
            var audiodata = new Unity.Collections.NativeArray<float>(AudioRenderer.GetSampleCountForCaptureFrame() * _channelCount, Unity.Collections.Allocator.Persistent);
            AudioRenderer.Render(audiodata);
            _audioBuffer.Enqueue(audiodata.ToByteArray());
            audiodata.Dispose();
        }

        // 给外部渲染用的 delegate
        public static void Render()
        {
            if (!_awaked) return;

            // Without custom FPS every render reads a fresh frame; with it, AllocRenderCount
            // supplies the budget.
            if (!(scrCamera.instance?.enableCustomFPS ?? false)) _renderCount = 1;

            // When the budget is spent, the previous frame is queued again, keeping one video
            // frame per capture frame.
            if (_renderCount == 0 && _lastFramePixels != null)
            {
                _videoBuffer.Enqueue(_lastFramePixels);
            }
            else
            {
                _renderCount--;
                _renderingFrame++;

                // An async readback is delivered later through RenderRequest, in request order.
                // The sync path reads at once and so undoes the increment itself.
                if (!Config.ForceSync && SystemInfo.supportsAsyncGPUReadback) AsyncGPUReadback.Request(_drawCameraTexture, 0, _drawCameraTexture.graphicsFormat, new RenderRequest().Request);
                else
                {
                    // ReadPixels copies from the active render texture, so the export texture is
                    // made active and the previous one restored after.
                    RenderTexture prev = RenderTexture.active;
                    RenderTexture.active = _drawCameraTexture;

                    Texture2D original = new Texture2D(_drawCameraTexture.width, _drawCameraTexture.height, _drawCameraTexture.graphicsFormat, 0, UnityEngine.Experimental.Rendering.TextureCreationFlags.None);
                    original.ReadPixels(new Rect(0, 0, _drawCameraTexture.width, _drawCameraTexture.height), 0, 0);
                    original.Apply();

                    _renderingFrame--;
                    _lastFramePixels = original.GetPixelData<byte>(0).ToArray();
                    _videoBuffer.Enqueue(_lastFramePixels);

                    Object.Destroy(original);
                    RenderTexture.active = prev;
                }
            }

            // While more than one second of frames waits, the main thread pushes and sleeps about
            // half a frame, e.g. deltaTime 1/60 gives (int)(8.33 + 0.5) = 8 ms.
            while (_videoBuffer.Count > _process.Video_Framerate)
            {
                CreateStreamTask();
                Thread.Sleep((int)(Time.deltaTime * 500 + 0.5f));
            }
        }
        public static void AllocRenderCount(int count)
        {
            // Adds to the budget, capped at a quarter second of frames: at 60 fps the cap is 15,
            // so 10 + 8 gives 15.
            _renderCount = _renderCount + count > _process.Video_Framerate / 4 ? _process.Video_Framerate / 4 : _renderCount + count;
        }
        // 打开渲染完的 mp4 / 然后直接 Free | {path} 就是 保存地址
        // 无论是否渲染成功，执行到这里一定执行 Free();
        static void Output(string path)
        {
            if (_awaked) return;

            int a = 0, v = 0;
            // Waits for both queues to drain and a running stream task to end; the queues are read
            // here, since ACount and VCount read -1 once Release has run.
            while(_audioBuffer.Count + _videoBuffer.Count > 0 || !(_task?.IsCompleted ?? true))
            {
                if (a != _audioBuffer.Count || v != _videoBuffer.Count)
                {
                    a = _audioBuffer.Count; v = _videoBuffer.Count;
                    Starter.instance.Log.INFO($"Waiting, {v}/{a}");
                }
                CreateStreamTask();
                Thread.Sleep((int)(Time.deltaTime * 500 + 0.5f));
            }

            try
            {
                _process.Audio_Close();
                _process.Video_Close();

                // The input offset in milliseconds becomes seconds, e.g. 120 gives "0.12"; the
                // invariant culture keeps a dot as the decimal separator.
                string offset = (scrConductor.currentPreset.inputOffset / 1000f).ToString(CultureInfo.InvariantCulture);
                // Both streams are copied without re-encoding; -itsoffset shifts the second input,
                // the audio, by that offset.
                var mux = VAProcess.CreateProcess("-i \"" + _process.Video_FilePath + "\" -itsoffset " + offset + " -i \"" + _process.Audio_FilePath + "\" -map 0:v -map 1:a -vcodec copy -acodec copy -y -loglevel quiet \"" + path + "\"");
                mux.WaitForExit();
                // A file that could not be written (e.g. the export folder is gone) is a failure,
                // unless the export was cancelled.
                if (mux.ExitCode != 0 && !_cancel) _processException = true;

                // Frees the process before returning to the menu; any exception in this block
                // marks the export as failed.
                _process.Free();
                scrController.instance.QuitToMainMenu();
            }
            catch(Exception ex)
            {
                _processException = true;
                Starter.instance.Log.FAIL(ex);
            }
            // Print runs whether muxing succeeded or threw.
            Print();
            Var.IsExporting = false;
        }
        static void Print()
        {
            // Failure wins over cancel, and a GPU error wins over a process error in the message
            // chosen.
            if (_asyncException || _processException)
            {
                GlobalLanguage.SaveSuccess = Starter.CurrentLanguage.Export["ExportFail"];
                ReplayUI.Instance.gameObject.SetActive(true);
                ReplayUI.Instance.ShowSaveLabel(() => { });
                // ${0} and ${1} in the message become the video and audio arguments.
                string errorKey = _asyncException ? "AsyncGPUHasError" : _processException ? "FFmpegIOException" : "OtherExcept";
                GlobalLanguage.OK = Starter.CurrentLanguage.Export["RestartGame"];
                GlobalLanguage.No = Starter.CurrentLanguage.Export["Ok"];
                ReplayUI.Instance.ShowNotification(Starter.CurrentLanguage.Export["Name"],
                    Starter.CurrentLanguage.Export[errorKey].Replace("${0}", _process.Video_Args).Replace("${1}", _process.Audio_Args),
                    () =>
                    {
                        // The OK action starts the game executable next to the data folder and
                        // quits with code -1.
                        System.Diagnostics.Process proc = new System.Diagnostics.Process
                        {
                            StartInfo = new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = Application.dataPath + "\\..\\A Dance of Fire and Ice.exe"
                            }
                        };
                        proc.Start();
                        Application.Quit(-1);
                        return true;
                    },
                    () => { return true; },
                    RDString.language);
                return;
            }
            if (_cancel)
            {
                GlobalLanguage.SaveSuccess = Starter.CurrentLanguage.Export["ExportCancel"];
                ReplayUI.Instance.gameObject.SetActive(true);
                ReplayUI.Instance.ShowSaveLabel(() => { });
                return;
            }
            GlobalLanguage.SaveSuccess = Starter.CurrentLanguage.Export["ExportSuccess"];
            ReplayUI.Instance.gameObject.SetActive(true);
            ReplayUI.Instance.ShowSaveLabel(() => { });
            return;
        }
        

        static void Request(bool has_error, byte[] result)
        {
            // RenderRequest calls this in request order, once per readback.
            _renderingFrame--;

            // A failed readback queues the previous frame again in its place.
            if (has_error)
            {
                _asyncException = true;
                Starter.instance.Log.ERROR("WTFFFFFFFFFFFFFFFFFFFFFFFFF");
            }
            else
                _lastFramePixels = result;

            _videoBuffer.Enqueue(_lastFramePixels);
        }

        static void AddCam(Camera cam)
        {
            // Only enabled cameras on active objects are routed; RemCam uses the same test to undo
            // it.
            if (cam.enabled && cam.gameObject.activeInHierarchy)
            {
                cam.allowHDR = Config.HDRMode;
                cam.targetTexture = _drawCameraTexture;
            }
        }
        static void RemCam(Camera cam)
        {
            if (cam.enabled && cam.gameObject.activeInHierarchy)
            {
                cam.allowHDR = false;
                cam.targetTexture = null;
            }
        }

        static void CreateStreamTask()
        {
            // With advanced mode and a nonzero raw.vct, at most one background task runs at a
            // time; otherwise the push happens inline on the main thread.
            if (_advanced && _process.Data.raw.vct != 0)
            {
                if (_task?.IsCompleted ?? true) _task = Task.Run(UpdateStream);
            }
            else UpdateStream();
        }
        static void UpdateStream()
        {
            // Video is pushed before audio; pushingVideo tells the log which stream failed.
            bool pushingVideo = true;
            try
            {
                for (int i = 0; _videoBuffer.TryDequeue(out var result) && i < _process.Video_Framerate; i++) _process.Video_Push(result);
                pushingVideo = false;
                while (_audioBuffer.TryDequeue(out var data)) _process.Audio_Push(data);
            }
            catch (IOException ioe)
            {
                _processException = true;
                Starter.instance.Log.ERROR((pushingVideo ? "Video FFmpeg: " : "Audio Ffmpeg: ") + ioe.Message);
            }
            catch (Exception e)
            {
                _processException = true;
                Starter.instance.Log.ERROR("Stream Thread ERROR");
                Starter.instance.Log.ERROR(e.Message);
            }
        }
        

        /// <summary>
        /// Reorders async readbacks. Each request takes the next sequence number, and callbacks
        /// that arrive early wait in one of 16 slots indexed by distance from last, the next index
        /// to deliver.
        /// </summary>
        class RenderRequest
        {
            static readonly byte[][] frames = new byte[16][];
            static readonly bool[] errors = new bool[16];

            static volatile int count = 0;
            static volatile int last = 0;

            readonly int curr;

            public RenderRequest() { curr = count; count++; }
            public void Request(AsyncGPUReadbackRequest req)
            {
                // A callback that is not the next one expected is logged.
                bool outOfOrder = last != curr;
                int i = curr - last;
                if (outOfOrder) // Debug
                    Starter.instance.Log.WARN("Render Frame Index " + curr + " sort error");

                frames[i] = req.GetData<byte>(0).ToArray();
                errors[i] = req.hasError;
                int delivered;
                // Delivers consecutive filled slots from slot 0. E.g. with last 0, frame 2 lands
                // in slot 2 and nothing is delivered. Frame 0 then fills slot 0 and is delivered
                // (last becomes 1), and frame 2 shifts to slot 1. When frame 1 arrives it fills
                // slot 0, and both go out in order.
                for (delivered = 0; frames[delivered] != null; delivered++)
                {
                    last++;
                    ExportRender.Request(errors[delivered], frames[delivered]);
                    frames[delivered] = null;
                }
                // Moves the slots still pending down by the number delivered, so slot 0 stays the
                // one after the last delivered index.
                Array.Copy(frames, delivered, frames, 0, frames.Length - delivered);
                Array.Copy(errors, delivered, errors, 0, errors.Length - delivered);
                Array.Clear(frames, frames.Length - delivered, delivered);
            }
        }
    }
}
