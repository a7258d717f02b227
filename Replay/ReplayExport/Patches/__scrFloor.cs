/*
 * Rewrites scrFloor.Update so each read of Time.unscaledTime becomes Time.time, putting floor
 * updates on the same scaled clock the conductor patches use.
 */
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Replay.ReplayExport.Core;
using ReplayLoader;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace Replay.ReplayExport.Patches
{
    public static class __scrFloor
    {
        /// <summary>
        /// Time.unscaledTime
        /// => Time.time
        /// </summary>
        public static IEnumerable<CodeInstruction> Transpiler_Update(IEnumerable<CodeInstruction> instructions)
        {
            var unscaledTimeGetter = typeof(Time).GetProperty("unscaledTime").GetGetMethod();
            var timeGetter = typeof(Time).GetProperty("time").GetGetMethod();
            foreach (var i in instructions)
            {
                // Time's getters are static and appear as plain call instructions; every other
                // instruction passes through unchanged.
                if (i.opcode == OpCodes.Call && i.operand as MethodInfo == unscaledTimeGetter)
                {
                    i.operand = timeGetter;
                }
                yield return i;
            }
        }
    }
}
