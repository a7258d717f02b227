/*
 * Runs before scrCountdown.Update and calls KeyIO.Start once the countdown is near its end.
 * Returns true, so the original Update still runs.
 */
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using HarmonyLib;

using MonsterLove.StateMachine;

using Replay;
using Replay.Replay;
using Replay._Core;

namespace Replay._Patches;

public static class __scrCountdown
{
    public static bool Prefix_Update(scrCountdown __instance)
    {
        // Missing references are filled from the singletons and cached back on the instance.
        scrController controller = __instance.controller ?? (__instance.controller = scrController.instance);
        scrConductor conductor = __instance.conductor ?? (__instance.conductor = scrConductor.instance);

        // Requires not loading, go not yet shown and a countdown state; fastTakeoff skips the
        // timing check.
        if (!Var.IsLoading && !controller.goShown
            && (controller.state == States.CountdownN1
             || controller.state == States.CountdownN2
             || controller.state == States.CountdownN3))
        {
            if (conductor.fastTakeoff
                || AudioSettings.dspTime - scrConductor.calibration_i > conductor.GetCountdownTime(conductor.countdownTicks - 1)) //大约倒数完成的时间
            {
                KeyIO.Start();
            }
        }
        return true;
    }
}
