/*
 * Replaces scrBarMaker.Start. It resolves the conductor audio, controller and static camera from
 * their singletons, then tiles clones of objBar across the camera's view width. Each clone is
 * positioned, given its parallax start, width, parent and frequency. Returning false skips the
 * original Start under Harmony's prefix rules.
 */
using System;

using UnityEngine;

namespace Replay._Patches;

public static class __scrBarMaker
{
    public static bool Prefix_Start(scrBarMaker __instance)
    {
        __instance.conductoraudio = scrConductor.instance.GetComponent<AudioSource>();
        __instance.controller = scrController.instance;
        __instance.staticcam = scrCamera.instance.Bgcamstatic;
        // orthographicSize is half the view height, so this is the full width. For example, size
        // 5, aspect 16/9 and barwidth 1 give width ≈17.78, firstX ≈ -8.39 and barCount 18.
        float viewWidth = __instance.staticcam.orthographicSize * __instance.staticcam.aspect * 2f;
        float firstX = (__instance.barwidth - viewWidth) / 2f;
        int barCount = Mathf.FloorToInt(viewWidth / __instance.barwidth) + 1;
        for (int i = 0; i < barCount; i++)
        {
            GameObject bar = UnityEngine.Object.Instantiate(__instance.objBar);
            Transform barTransform = bar.transform;
            scrBgbarnew bgbar = bar.GetComponent<scrBgbarnew>();
            __instance.listBgbars.Add(bgbar);
            __instance.listObjbars.Add(bar);
            bar.SetActive(true);
            barTransform.position = scrMisc.setX(barTransform.position, firstX + i * __instance.barwidth);
            barTransform.position = scrMisc.setY(barTransform.position, __instance.transform.position.y);
            bar.GetComponent<scrParallax>().SetNewStartPosition(barTransform.position);
            barTransform.localScale = scrMisc.setX(barTransform.localScale, __instance.barwidth - __instance.barborder);
            bar.GetComponent<scrParallax>().enabled = true;
            barTransform.parent = __instance.gameObject.transform;
            // Spreads frequencies from 70 to just under 1020 across the bars. For example,
            // barCount = 10 and i = 5 give (int)(475 + 0.99) + 70 = 545.
            __instance.listBgbars[i].freq = (int)(i / (float)barCount * 950.0 + 0.99) + 70;
            __instance.listBgbars[i].barmaker = __instance;
        }
        // The template is hidden only after all clones were set active.
        __instance.objBar.SetActive(false);
        return false;
    }
}
