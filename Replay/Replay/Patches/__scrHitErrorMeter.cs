/*
 * While a replay plays and is not exporting, with MoveErrorMeter on, keeps the meter's wrapper in
 * Var.ErrorMeter and centres it horizontally.
 */
using UnityEngine;

namespace Replay.Replay.Patches
{
    public static class __scrHitErrorMeter
    {
        public static void Postfix_UpdateLayout(scrHitErrorMeter __instance)
        {
            if (!Var.IsPlaying || Var.IsExporting || !Config.MoveErrorMeter) return;
            var trans = __instance.wrapperRectTransform;
            Var.ErrorMeter = trans;
            var position = trans.anchoredPosition;
            // The y offset builds on the current position, so every call raises the meter another
            // 100.
            trans.anchoredPosition = new Vector2(0, position.y + 100);
        }
    }
}
