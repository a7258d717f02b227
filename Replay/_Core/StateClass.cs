/*
 * Tracks a coarse game state and sorts states into groups. Update reads the active scene and
 * ADOBase flags to set Current. Match asks whether a state falls in the group named by another
 * StateEnum, using the Is methods. KeyIO.TUpdate stops recording and playback when
 * IsPlaying(Current) is false.
 */
namespace Replay._Core
{
    public static class StateClass
    {
        /// <summary>
        /// Starts as NotPlaying, the enum's default, and keeps its last value whenever Update
        /// matches no case.
        /// </summary>
        private static StateEnum m_state;

        public static bool Match(this StateEnum match, StateEnum param)
        {
            // The first argument names the group and the second is tested. Example:
            // Play_CustomLevel.Match(Play_Workshop) is true and Official.Match(Play_Workshop) is
            // false. An undefined group gives false.
            return match switch
            {
                StateEnum.Playing => IsPlaying(param),
                StateEnum.Play_CustomLevel => IsPlay_CustomLevel(param),
                StateEnum.Play_LevelEditor => IsPlay_LevelEditor(param),
                StateEnum.Play_Workshop => IsPlay_Workshop(param),
                StateEnum.Play_Official => IsPlay_Official(param),
                StateEnum.NotPlaying => IsNotPlaying(param),
                StateEnum.NotPlay_CustomLevel => IsNotPlay_CustomLevel(param),
                StateEnum.NotPlay_LevelEditor => IsNotPlay_LevelEditor(param),
                StateEnum.NotPlay_Workshop => IsNotPlay_Workshop(param),
                StateEnum.NotPlay_Official => IsNotPlay_Official(param),
                StateEnum.All => IsAll(param),
                StateEnum.CustomLevel => IsCustomLevel(param),
                StateEnum.LevelEditor => IsLevelEditor(param),
                StateEnum.Workshop => IsWorkshop(param),
                StateEnum.Official => IsOfficial(param),
                _ => false,
            };
        }

        /// <summary>
        /// Tests the state set by the last Update.
        /// </summary>
        public static bool Match(this StateEnum match)
        {
            return match.Match(Current);
        }

        /// <summary>
        /// The Playing group is Playing itself plus all four Play_ states.
        /// </summary>
        public static bool IsPlaying(this StateEnum pe)
        {
            return
                pe is
                StateEnum.Playing or
                StateEnum.Play_CustomLevel or
                StateEnum.Play_LevelEditor or
                StateEnum.Play_Workshop or
                    StateEnum.Play_Official;
        }
        /// <summary>
        /// The custom level group covers editor and workshop plays but not official ones.
        /// </summary>
        public static bool IsPlay_CustomLevel(this StateEnum pe)
        {
            return
                pe is
                StateEnum.Play_CustomLevel or
                StateEnum.Play_LevelEditor or
                StateEnum.Play_Workshop;
        }
        public static bool IsPlay_LevelEditor(this StateEnum pe)
        {
            return pe is StateEnum.Play_LevelEditor;
        }
        public static bool IsPlay_Workshop(this StateEnum pe)
        {
            return pe is StateEnum.Play_Workshop;
        }
        public static bool IsPlay_Official(this StateEnum pe)
        {
            return pe is StateEnum.Play_Official;
        }


        /// <summary>
        /// Mirrors IsPlaying with the NotPlay_ states.
        /// </summary>
        public static bool IsNotPlaying(this StateEnum pe)
        {
            return 
                pe is 
                StateEnum.NotPlaying or 
                StateEnum.NotPlay_CustomLevel or 
                StateEnum.NotPlay_LevelEditor or 
                StateEnum.NotPlay_Workshop or 
                    StateEnum.NotPlay_Official;
        }
        public static bool IsNotPlay_CustomLevel(this StateEnum pe)
        {
            return
                pe is
                StateEnum.NotPlay_CustomLevel or
                StateEnum.NotPlay_LevelEditor or
                StateEnum.NotPlay_Workshop;
        }
        public static bool IsNotPlay_LevelEditor(this StateEnum pe)
        {
            return pe is StateEnum.NotPlay_LevelEditor;
        }
        public static bool IsNotPlay_Workshop(this StateEnum pe)
        {
            return pe is StateEnum.NotPlay_Workshop;
        }
        public static bool IsNotPlay_Official(this StateEnum pe)
        {
            return pe is StateEnum.NotPlay_Official;
        }

        /// <summary>
        /// Lists all fifteen members, so it is false only for undefined values.
        /// </summary>
        public static bool IsAll(this StateEnum pe)
        {
            return
                pe is
                StateEnum.Playing or StateEnum.NotPlaying or StateEnum.All or
                StateEnum.Play_CustomLevel or StateEnum.NotPlay_CustomLevel or StateEnum.CustomLevel or
                StateEnum.Play_LevelEditor or StateEnum.NotPlay_LevelEditor or StateEnum.LevelEditor or
                StateEnum.Play_Workshop or StateEnum.NotPlay_Workshop or StateEnum.Workshop or
                StateEnum.Play_Official or StateEnum.NotPlay_Official or StateEnum.Official;
        }
        /// <summary>
        /// Covers every editor and workshop state plus CustomLevel, but no official state.
        /// </summary>
        public static bool IsCustomLevel(this StateEnum pe)
        {
            return
                pe is
                StateEnum.Play_CustomLevel or StateEnum.NotPlay_CustomLevel or StateEnum.CustomLevel or
                StateEnum.Play_LevelEditor or StateEnum.NotPlay_LevelEditor or StateEnum.LevelEditor or
                StateEnum.Play_Workshop or StateEnum.NotPlay_Workshop or StateEnum.Workshop;
        }
        public static bool IsLevelEditor(this StateEnum pe)
        {
            return
                pe is StateEnum.Play_LevelEditor or StateEnum.NotPlay_LevelEditor or StateEnum.LevelEditor;
        }
        public static bool IsWorkshop(this StateEnum pe)
        {
            return
                pe is StateEnum.Play_Workshop or StateEnum.NotPlay_Workshop or StateEnum.Workshop;
        }
        public static bool IsOfficial(this StateEnum pe)
        {
            return
                pe is StateEnum.Play_Official or StateEnum.NotPlay_Official or StateEnum.Official;
        }

        public static StateEnum Current => m_state;

        /// <summary>
        /// False when no conductor exists.
        /// </summary>
        public static bool IsGameWorld() => ADOBase.conductor?.isGameWorld ?? false;

        public static bool IsPaused() => ADOBase.controller?.paused ?? false;
        /// <summary>
        /// Update assigns only Workshop and the Play_ and NotPlay_ states of the level editor,
        /// workshop and official levels. The other states are never set here.
        /// </summary>
        internal static void Update()
        {
            // The replay intro scene counts as Workshop and is checked first, so it overrides
            // every other check.
            if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "scnReplayIntro")
            {
                m_state = StateEnum.Workshop;
                return;
            }

            if (IsGameWorld())
            {
                // The editor check comes first. A paused editor is NotPlay_LevelEditor, while
                // workshop and official levels count as playing whether paused or not.
                if (ADOBase.editor is not null)
                {
                    m_state = IsPaused() ? StateEnum.NotPlay_LevelEditor : StateEnum.Play_LevelEditor;
                    return;
                }
                else if (ADOBase.isCLSLevel)
                {
                    m_state = StateEnum.Play_Workshop;
                    return;
                }
                else if(ADOBase.isOfficialLevel)
                {
                    m_state = StateEnum.Play_Official;
                    return;
                }
            }
            else
            {
                // Outside the game world, a level that is neither workshop nor official keeps the
                // previous state.
                if (ADOBase.isCLS)
                {
                    m_state = StateEnum.NotPlay_Workshop;
                    return;
                }
                else if (ADOBase.isOfficialLevel)
                {
                    m_state = StateEnum.NotPlay_Official;
                    return;
                }
            }
        }

    }

    /// <summary>
    /// The game states that StateClass detects, and the groups that Match tests against: Play_ and
    /// NotPlay_ per kind of level, the kind alone for both, Playing and NotPlaying for every kind.
    /// NotPlaying comes first, so it is the state until Update detects another.
    /// </summary>
    public enum StateEnum
    {
        NotPlaying,
        Playing,
        All,
        CustomLevel,
        Play_CustomLevel,
        NotPlay_CustomLevel,
        LevelEditor,
        Play_LevelEditor,
        NotPlay_LevelEditor,
        Workshop,
        Play_Workshop,
        NotPlay_Workshop,
        Official,
        Play_Official,
        NotPlay_Official
    }
}
