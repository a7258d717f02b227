/*
 * Forwards pointer press and release to static actions shared by every ReplaySlider instance; with
 * no subscriber the calls do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReplaySlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public static Action OnMouseDown;

    public static Action OnMouseUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnMouseDown?.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnMouseUp?.Invoke();
    }
}
