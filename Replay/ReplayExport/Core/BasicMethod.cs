/*
 * Drives a replay export from the game's lifecycle hooks: Start builds the progress overlay and
 * cancel button, Start_Rewind launches the capture camera, and SetExportText reports progress
 * while Var.IsExporting holds. Reaching the portal sets the success flag through ExportWait. One
 * of three end routines then clears that flag and the text reference and releases the renderer,
 * and the forced one also raises the cancel flag. PrePlay applies the patches that Load.Patch
 * registered, so Load.Patch has to run first.
 */
using Replay.Replay;
using Replay.UI;
using ReplayLoader;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace Replay.ReplayExport.Core
{
    internal static class BasicMethod
    {
        internal static void PrePlay()
        {
            Load.DP.Patch();
        }

        internal static void PostPlay()
        {
        }

        internal static void Update()
        {
            // Outside an export, the viewing tool's clock is advanced only when the level has
            // floors.
            if(!Var.IsExporting && scrLevelMaker.instance.listFloors.Count > 0)
            {
                ReplayViewingTool.UpdateTime();
            }
        }

        internal static void SetExportText()
        {
            if (Var.IsExporting && Var.ExportText is not null)
            {
                // Progress percent, capped at 100: with PlayTime 60000 and Pitch times Speed of 1,
                // 30 seconds after ExportStartTime gives 100000*30/60000 = 50.
                float ratio = Mathf.Min(100, 100000f * (Time.time - Var.ExportStartTime) / Var.Current.Info.PlayTime / (Var.Current.Info.Pitch * Var.Current.Info.Speed));
                string p = ratio.ToString("f2");
                Var.ExportText.text = $"{Starter.CurrentLanguage.Export["Exporting"]} - {p}%({ExportRender.VCount} : {ExportRender.ACount})";
            }
        }

        internal static void ReplayExportException()
        {
            Var.IsExportingSuccess = false;
            // Nulling the text reference makes SetExportText stop writing progress.
            Var.ExportText = null;
            Starter.instance.CompileDebug("End Export with exception");
            ExportRender.Release();
        }

        internal static void ReplayExportEnd()
        {
            Var.IsExportingSuccess = false;
            Var.ExportText = null;
            Starter.instance.CompileDebug("End Export with normal");
            ExportRender.Release();
        }

        internal static void ReplayExportForce()
        {
            Var.IsExportingSuccess = false;
            Var.ExportText = null;
            Starter.instance.CompileDebug("End Export with force");
            // The cancel flag is raised before Release runs, and Start lowers it again for the
            // next export.
            ExportRender.IsCancel = true;
            ExportRender.Release();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ExportWait()
        {
            // OR-assignment: once set, success stays true until an end routine resets it.
            Var.IsExportingSuccess |= Var.IsPlaying && Var.IsExporting;
        }

        internal static void Start()
        {
            if (Var.IsExporting)
            {
                scrController.instance.levelWasSkipped = true;
                var tui = Object.Instantiate(ReplayAssets.Assets.LoadAsset<GameObject>("assets/prefs/exporingtui.prefab"));
                tui.SetActive(true);
                tui.transform.localScale = Vector3.one;
                ExportRender.IsCancel = false;
                CancelButton.Load(tui, ReplayExportForce);
                Var.Preview = tui.GetComponentInChildren<RawImage>();
                Var.ExportText = GameObject.Find("ExportText").GetComponent<TextMeshProUGUI>();
                // Builds a dynamic-atlas TextMeshPro font from the OS font Consolas at size 24 for
                // the progress label.
                Var.ExportText.font = TMP_FontAsset.CreateFontAsset(Font.CreateDynamicFontFromOSFont("Consolas", 24), 100, 10, GlyphRenderMode.SDFAA, 128, 128, AtlasPopulationMode.Dynamic, true);
                Var.ExportText.text = Starter.CurrentLanguage.Export["Exporting"];
                // SetExportText measures elapsed progress from this start time.
                Var.ExportStartTime = Time.time;
                global::Replay._Core.ReplayUtils.TryGetGameObject(ReplayUI.Instance)?.SetActive(false);
            }
        }

        internal static void Start_Rewind()
        {
            if (Var.IsExporting)
            {
                ExportCamera.StartExport(Config.Resolution.x, Config.Resolution.y, Config.Framerate);
            }
        }
    }
}
