using System;

using UnityEngine;

namespace Replay._Patches;

public static class __scrBarMaker
{
    /// <summary>
    /// Replaces the original Start, which is skipped by returning false.
    /// </summary>
    public static bool Prefix_Start(scrBarMaker __instance)
    {
        __instance.conductoraudio = scrConductor.instance.GetComponent<AudioSource>();
        __instance.controller = scrController.instance;
        __instance.staticcam = scrCamera.instance.Bgcamstatic;
        // Visible width in world units. Bar count is width / barwidth + 1, so the bars cover the
        // whole view.
        float num = __instance.staticcam.orthographicSize * __instance.staticcam.aspect * 2f;
        float num2 = (__instance.barwidth - num) / 2f;
        int num3 = Mathf.FloorToInt(num / __instance.barwidth) + 1;
        for (int i = 0; i < num3; i++)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate(__instance.objBar);
            Transform transform = gameObject.transform;
            scrBgbarnew component = gameObject.GetComponent<scrBgbarnew>();
            __instance.listBgbars.Add(component);
            __instance.listObjbars.Add(gameObject);
            gameObject.SetActive(true);
            transform.position = scrMisc.setX(transform.position, num2 + i * __instance.barwidth);
            transform.position = scrMisc.setY(transform.position, __instance.transform.position.y);
            gameObject.GetComponent<scrParallax>().SetNewStartPosition(transform.position);
            transform.localScale = scrMisc.setX(transform.localScale, __instance.barwidth - __instance.barborder);
            gameObject.GetComponent<scrParallax>().enabled = true;
            transform.parent = __instance.gameObject.transform;
            // Spreads frequencies from 70 to just under 1020 across the bars. For example, num3 =
            // 10 and i = 5 give (int)(475 + 0.99) + 70 = 545.
            __instance.listBgbars[i].freq = (int)((double)((float)i / (float)num3) * 950.0 + 0.99) + 70;
            __instance.listBgbars[i].barmaker = __instance;
        }
        // The template is hidden after cloning, which is why each clone is activated explicitly.
        __instance.objBar.SetActive(false);
        return false;
    }
}
