/*
 * Records key presses and releases while a level plays, and plays a recording's keys back by time.
 * Start picks the mode from Replay.Var.IsPlaying and resets that mode's state. TUpdate takes an
 * elapsed tick value: T_In compares live key state with I_PressedArray and queues each press or
 * release into Record.Var.Keys, while T_Out advances a running time and moves each key that is due
 * into O_CCKeys. Update drains O_CCKeys through SendKeyInfo. While exporting, Update drives T_Out
 * from Unity frame times instead of TUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using ModsTagLib.Storage;
using ModsTagLib.Unity;
using ModsTagLib.Win32;
using SkyHook;
using UnityEngine;
using ModsTagLib.Time;
using Replay._Core;
using Replay._Core.SaveLoad;
using Replay._ModSupport;

namespace Replay._Core
{
    public static class KeyIO
    {
        private static GetTick GT;

        #region normal input
        internal static long StartTime;
        internal static bool I_Start;
        /// <summary>
        /// Indexed by each VirtualKeys value cast to byte; it keeps the last seen down state, so
        /// T_In queues only changes, not held keys.
        /// </summary>
        internal static bool[] I_PressedArray = new bool[256];
        private static readonly VirtualKeys[] vk_array = (VirtualKeys[])Enum.GetValues(typeof(VirtualKeys));
        #endregion

        #region replay output
        internal static bool O_Start;
        internal static long O_KeyOffset;
        internal static long O_MoveViewOffset;
        internal static bool O_Paused;
        internal static long O_PauseTime;
        internal static long O_RunningTime;
        internal static long O_StartTime;
        /// <summary>
        /// The playback rate against the recording; the viewing tool's pitch changes it.
        /// </summary>
        internal static double O_Multiply = 1;

        /// <summary>
        /// Filled by T_Out, drained by Update, and emptied without sending by TUpdate when input
        /// stops.
        /// </summary>
        private static ConcurrentQueue<SStorage_RO<VirtualKeys, KeyCode, bool>> O_CCKeys;
        #endregion

        public static void Start()
        {
            GT = TimeInstance.GTick;
            // Both modes measure time from this baseline, and T_Out also shifts it forward after a
            // pause.
            StartTime = GT.I_Tick();

            if (Replay.Var.IsPlaying)
            {
                O_StartTime = GT.I_Tick();
                Replay.Var.Current.KeyIndex = 0;

                // Start runs on every frame of the countdown's last beat, so the move offset is
                // kept for the run; the viewing tool sets it on each move and clears it at a
                // replay's first start.
                O_KeyOffset = Replay.Var.Current.Info.KeyOffset - O_MoveViewOffset;

                O_Paused = false;
                O_PauseTime = 0;

                O_RunningTime = 0;

                O_CCKeys = new ConcurrentQueue<SStorage_RO<VirtualKeys, KeyCode, bool>>();

                O_Start = true;
            }
            else
            {
                // A new recording drops earlier keys and marks every key as up, so a key held at
                // the start is queued as a fresh press.
                Record.Var.Keys = new Queue<KeyInfo>(256);

                for (var i = 0; i < 256; i++)
                    I_PressedArray[i] = false;

                I_Start = true;
            }
        }

        public static void SafeStop()
        {
            // During export no lock request is made, so TUpdate's LockResponse check doesn't end
            // input.
            if (ReplayExport.Var.IsExporting) return;
            Record.Var.Lock.LockRequest();
            Record.Var.Lock.UnlockRequest(false);
        }

        public static bool GetKeyPressed() => GetKeyPressedIndex() != -1;
        public static int GetKeyPressedIndex()
        {
            // The result is the VirtualKeys byte value of the lowest pressed key, or -1 when none
            // is down.
            int index = 0;
            foreach (var b in I_PressedArray)
                if (b)
                {
                    return index;
                }
                else index++;
            return -1;
        }

        public static void SendKeyInfo(VirtualKeys vk, KeyCode kc, bool p_r)
        {
            if (p_r) KeyInput.SandKeyPressed(kc);
            else KeyInput.SandKeyReleased(kc);

            InputManager.SetForce(vk, p_r);
            APIController.I_SendKeyInfo(vk, kc, p_r);
        }

        public static void Update()
        {
            if (!Replay.Var.IsPlaying)
            {
                O_Start = false;
                return;
            }

            if (O_CCKeys == null) return;

            // During export, T_Out gets the unscaled frame time in milliseconds and the game's
            // time scale as speed. Example: unscaledDeltaTime 0.02 and deltaTime 0.01 give tick 20
            // and speed 0.5.
            if (O_Start && ReplayExport.Var.IsExporting)
            {
                T_Out(Time.unscaledDeltaTime * 1000d, (double)Time.deltaTime / Time.unscaledDeltaTime);
            }

            int i = 0;
            // At most 256 keys are sent per call; any others stay queued for the next call.
            while (i <= 255 && O_CCKeys.TryDequeue(out var skr))
            {
                SendKeyInfo(skr.Item1, skr.Item2, skr.Item3);
                i++;
            }
        }

        
        public static void TUpdate(double tick)
        {
            // A lock response or a non-playing state ends both modes and discards queued playback
            // keys.
            if (Record.Var.Lock.LockResponse() || !StateClass.IsPlaying(StateClass.Current))
            {
                I_Start = false;
                O_Start = false;

                if (O_CCKeys != null)
                    while (O_CCKeys.TryDequeue(out _)) ;

                return;
            }
            
            if (I_Start)
                T_In();

            if (O_Start && !ReplayExport.Var.IsExporting)
            {
                T_Out(tick, 1);
            }
        }

        private static void T_In()
        {
            foreach (var vk in vk_array)
            {
                if (vk == VirtualKeys.NONE) continue;
                if (InputManager.GetUpdate(vk) || InputManager.GetForce(vk))
                {
                    // Only a change from up to down is queued, with its time relative to
                    // StartTime.
                    if (!I_PressedArray[(byte)vk])
                    {
                        Record.Var.Keys.Enqueue(new()
                        {
                            Key = vk,
                            Time = GT.I_Tick() - StartTime,
                            P_R = true
                        });
                        I_PressedArray[(byte)vk] = true;
                    }
                }
                else if (I_PressedArray[(byte)vk])
                {
                    Record.Var.Keys.Enqueue(new()
                    {
                        Key = vk,
                        Time = GT.I_Tick() - StartTime,
                        P_R = false
                    });
                    I_PressedArray[(byte)vk] = false;
                }
            }
        }

        private static void T_Out(double tick, double speed)
        {
            // Running time grows by tick × 10000 × speed. Example: tick 16 at speed 1 adds 160000.
            O_RunningTime += (long)(tick * 10000 * speed);

            do
            {
                // While paused, the pause start is taken once and nothing plays. On resume,
                // StartTime moves forward by the paused length, which delays each later key's due
                // time by that amount.
                if (Replay.Var.Paused || Replay.Var.IsPaused)
                {
                    if (O_Paused is false) O_PauseTime = GT.I_Tick();
                    O_Paused = true;
                    return;
                }
                else if (O_Paused)
                {
                    O_Paused = false;
                    StartTime += GT.I_Tick() - O_PauseTime;
                }
                var key = Replay.Var.Current.Key;
                long keyTime = key.Time - O_StartTime;

                // A key is due once running time reaches (StartTime + keyTime − O_KeyOffset) /
                // O_Multiply. Example: 1000 + 5000 − 0 at a multiply of 2 gives 3000. Keys that
                // are not yet due wait for a later call.
                if (O_RunningTime < (StartTime + keyTime - O_KeyOffset) / O_Multiply) return;

                var kc = key.Key.ConvertFormsKey(false);
                // KeyCode.Plus is sent as KeyCode.Equals.
                if(kc == KeyCode.Plus) kc = KeyCode.Equals;

                O_CCKeys.Enqueue(new(key.Key, kc, key.P_R));
                // The forced state is set at once, so InputManager sees the key before Update
                // sends it.
                InputManager.SetForce(key.Key, key.P_R);
            } while (Replay.Var.Current.NextKey());

            // Reached only after NextKey returns false at the end of the key list, so playback
            // output stops.
            O_Start = false;
        }
    }
}
