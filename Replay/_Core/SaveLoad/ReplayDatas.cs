/*
 * Containers for replay data. ReplayDatas groups the info, file lists and window size. A
 * ReplayInfoExtension dumps and loads extra data after ReplayInfo's own fields, with an Extension
 * field for a further extension.
 */
using ModsTagLib;
using ModsTagLib.Interface;
using ModsTagLib.Win32;
using UnityEngine;
using Replay._Core.SaveLoad.Files;

namespace Replay._Core.SaveLoad
{
    public class ReplayDatas
    {
        public ReplayInfo info;

        public FileList levelDataList;

        public FileList[] modFileList;

        public Vector2Int window;
    }

    public abstract class ReplayInfoExtension
    {
        public ReplayInfoExtension Extension;
        public abstract void Dump(ByteArrayDump ba);
        public abstract void Load(ByteArrayLoad ba);
    }
}
