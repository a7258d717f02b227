/*
 * Marker exception that ReplayUI.ShowSaveLabel catches separately from other save failures.
 */
using System;

public class PathIsNullException : Exception
{
    public PathIsNullException()
    {

    }
}
