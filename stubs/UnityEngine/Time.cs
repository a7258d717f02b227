// Stand-in for the Unity engine: time, application, screen, cursor and the debug log.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Advanced by StandIn.Frame; timeScale scales time and deltaTime, a capture framerate fixes the step.</summary>
    public static class Time
    {
        internal static double unscaledTimeAsDouble;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int captureFramerate { get; set; }

        internal static void Advance(float dt)
        {
            if (captureFramerate > 0) dt = 1f / captureFramerate;
            unscaledDeltaTime = dt;
            unscaledTimeAsDouble += dt;
            unscaledTime = (float)unscaledTimeAsDouble;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public static class Application
    {
        /// <summary>The environment variable UNITY_DATA_PATH, else a "Data" folder under the current directory.</summary>
        public static string dataPath => Environment.GetEnvironmentVariable("UNITY_DATA_PATH") is string p && p.Length > 0
            ? p : Path.Combine(Directory.GetCurrentDirectory(), "Data");

        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Game";

        /// <summary>Nothing to close here: the call is logged.</summary>
        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit(" + exitCode + ")");
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum SystemLanguage { English, French, Japanese, Korean }

    /// <summary>Writes to the console.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
