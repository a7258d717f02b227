/*
 * Before scrFailBar.DidFail runs, fills its controller field from scrController.instance when
 * unset; ref writes the field back.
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

public static class __scrFailBar
{
    public static void Prefix_DidFail(ref scrController ___controller)
    {
        if (___controller == null)
        {
            ___controller = scrController.instance;
        }
    }
}
