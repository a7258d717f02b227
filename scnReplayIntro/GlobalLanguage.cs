/*
 * Holds the UI label strings as mutable statics; other classes copy them into text fields during
 * Awake or Setup, so later changes reach only UI built afterwards.
 */
using UnityEngine;

public class GlobalLanguage
{
    public static string LevelLengthTitle = "레벨 길이";

    public static string ProgressTitle = "진행률";

    public static string PlayButtonTitle = "재생";

    public static string ReplayingTitle = "재생 중";

    public static string SaveSuccess = "저장되었습니다";

    public static string SaveError = "저장하지 못했습니다";

    public static string ReplayListTitle = "리플레이 목록";

    public static string ToQuit = "뒤로";

    public static string OK = "네";

    public static string No = "아니요";
}
