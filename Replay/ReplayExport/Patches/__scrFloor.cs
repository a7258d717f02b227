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
            // Only plain call instructions to the getter are rewritten; any other use is passed
            // through unchanged.
            var wtfupdate_a1 = typeof(Time).GetProperty("unscaledTime").GetGetMethod();
            var wtfupdate_o1 = typeof(Time).GetProperty("time").GetGetMethod();
            foreach (var i in instructions)
            {
                if (i.opcode == OpCodes.Call && i.operand as MethodInfo == wtfupdate_a1)
                {
                    i.operand = wtfupdate_o1;
                }
                yield return i;
            }
        }
    }
}
