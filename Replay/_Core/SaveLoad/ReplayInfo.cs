/*
 * Holds the metadata and recorded input of one replay, with a binary form. Dump writes the fields
 * in a fixed order into a ByteArrayDump, and Load reads them back in the same order. Each array is
 * written after its I32 length. The constructor sets empty strings and arrays, so Dump's Length
 * reads do not meet null on a fresh instance.
 */
using ModsTagLib;
using ModsTagLib.Interface;
using ModsTagLib.Unity;
using System;
using UnityEngine;

namespace Replay._Core.SaveLoad
{
    public sealed class ReplayInfo
    {
        /// <summary>
        /// Used only as the base of Dump's initial buffer capacity.
        /// </summary>
        internal const int SIZE_OF = 132;

        public ReplayInfo()
        {
            LevelPath = "";
            PreviewImagePath = "";
            SongName = "";
            AuthorName = "";
            Keys = new KeyInfo[0];
            Tiles = new TileInfo[0];
            KeyLimit = new KeyCode[0];
            KeyLimitAsync = new ushort[0];
            OtherParamter = new string[0];
            Extension = null;
        }

        public byte[] Dump()
        {
            // The checks only log which fields are null; they don't stop the dump.
            Starter.instance.Log.DEBUG($"Check Class Null:");
            if (LevelPath == null)
                Starter.instance.Log.DEBUG($"  LevelPath");
            if (PreviewImagePath == null)
                Starter.instance.Log.DEBUG($"  PreviewImagePath");
            if (SongName == null)
                Starter.instance.Log.DEBUG($"  SongName");
            if (AuthorName == null)
                Starter.instance.Log.DEBUG($"  AuthorName");
            if (Keys == null)
                Starter.instance.Log.DEBUG($"  Keys");
            if (Tiles == null)
                Starter.instance.Log.DEBUG($"  Tiles");
            if (KeyLimit == null)
                Starter.instance.Log.DEBUG($"  KeyLimit");
            if (KeyLimitAsync == null)
                Starter.instance.Log.DEBUG($"  KeyLimitAsync");

            Starter.instance.Log.DEBUG($"new Dump");
            // Initial capacity: each string counted at two bytes per char, Keys at KeyInfo.SIZE_OF
            // (10) bytes each, Tiles at TileInfo.SIZE_OF (22), key codes at 2. Example: 3 keys and 2
            // tiles add 30 + 44 = 74 bytes.
            var ba = new ByteArrayDump(SIZE_OF +
                (LevelPath.Length + PreviewImagePath.Length + SongName.Length + AuthorName.Length) * 2 +
                Keys.Length * KeyInfo.SIZE_OF + Tiles.Length * TileInfo.SIZE_OF + (KeyLimit.Length + KeyLimitAsync.Length) * 2);
            Starter.instance.Log.DEBUG($"Dump Main");
            // This order is the file format: Load reads the same sequence, so any change here must
            // be mirrored there.
            ba.I32(ReplayVersion);
            ba.I32(ReplayId);
            ba.I32(PathDataHash);
            ba.String(LevelPath);
            ba.String(PreviewImagePath);
            ba.String(SongName);
            ba.String(AuthorName);
            // Difficulty is stored in a single byte.
            ba.Byte((byte)Difficulty);
            ba.F32(Pitch);
            ba.F32(Speed);
            ba.F32(BPM);
            ba.I32(StartTile);
            ba.I32(EndTile);
            ba.I32(AllTile);
            ba.ByteBool(IsOfficialLevel);
            ba.ByteBool(Modify);

            ba.ByteBool(IsAsyncInput);

            ba.I64(PlayTime);
            ba.I64(Time);
            ba.I64(KeyOffset);
            // The colors are written with the generic T and read back as T<Color>.
            ba.T(RedPlanet);
            ba.T(BluePlanet);

            Starter.instance.CompileDebug($"Dump Keys");
            // An empty array writes only its count of 0.
            ba.I32(Keys.Length);
            foreach (var key in Keys)
                ba.Dump(key);

            Starter.instance.CompileDebug($"Dump Tiles");
            ba.I32(Tiles.Length);
            foreach (var tie in Tiles)
                ba.Dump(tie);

            Starter.instance.CompileDebug($"Dump KeyLimit");
            ba.I32(KeyLimit.Length);
            // Each KeyCode is narrowed to ushort.
            foreach (var lim in KeyLimit)
                ba.U16((ushort)lim);

            Starter.instance.CompileDebug($"Dump KeyLimitAsync");
            ba.I32(KeyLimitAsync.Length);
            foreach (var asy in KeyLimitAsync)
                ba.U16(asy);

            Starter.instance.CompileDebug($"Dump OtherParamter");
            ba.I32(OtherParamter.Length);
            foreach (var oth in OtherParamter)
                ba.String(oth);

            Starter.instance.CompileDebug($"Dump Extension");
            // The extension is written last with no marker, so a reader must set a matching
            // Extension before Load to consume these bytes.
            Extension?.Dump(ba);

            return ba.Result;
        }

        public void Load(byte[] data)
        {
            Starter.instance.Log.DEBUG($"new Load");
            // Load overwrites every serialized field. It does not create an Extension; it only
            // fills one that is already set.
            var ba = new ByteArrayLoad(data);

            Starter.instance.Log.DEBUG($"Load Main");
            ReplayVersion = ba.I32();
            ReplayId = ba.I32();
            PathDataHash = ba.I32();
            LevelPath = ba.String();
            PreviewImagePath = ba.String();
            SongName = ba.String();
            AuthorName = ba.String();
            Difficulty = (Difficulty)ba.Byte();
            Pitch = ba.F32();
            Speed = ba.F32();
            BPM = ba.F32();
            StartTile = ba.I32();
            EndTile = ba.I32();
            AllTile = ba.I32();
            IsOfficialLevel = ba.ByteBool();
            Modify = ba.ByteBool();

            IsAsyncInput = ba.ByteBool();
            
            PlayTime = ba.I64();
            Time = ba.I64();
            KeyOffset = ba.I64();
            RedPlanet = ba.T<Color>();
            BluePlanet = ba.T<Color>();

            Starter.instance.CompileDebug($"Load Keys");
            // The counts come from the data itself; a negative count makes the array creation
            // throw.
            Keys = new KeyInfo[ba.I32()];
            Starter.instance.CompileDebug($"     {Keys.Length}");
            for (int i = 0; i < Keys.Length; i++)
                Keys[i] = ba.Load<KeyInfo>();

            Starter.instance.CompileDebug($"Load Tiles");
            Tiles = new TileInfo[ba.I32()];
            Starter.instance.CompileDebug($"     {Tiles.Length}");
            for (int i = 0; i < Tiles.Length; i++)
                Tiles[i] = ba.Load<TileInfo>();

            Starter.instance.CompileDebug($"Load KeyLimit");
            KeyLimit = new KeyCode[ba.I32()];
            Starter.instance.CompileDebug($"     {KeyLimit.Length}");
            for (int i = 0; i < KeyLimit.Length; i++)
                KeyLimit[i] = (KeyCode)ba.U16();

            Starter.instance.CompileDebug($"Load KeyLimitAsync");
            KeyLimitAsync = new ushort[ba.I32()];
            Starter.instance.CompileDebug($"     {KeyLimitAsync.Length}");
            for (int i = 0; i < KeyLimitAsync.Length; i++)
                KeyLimitAsync[i] = ba.U16();

            Starter.instance.CompileDebug($"Load OtherParamter");
            OtherParamter = new string[ba.I32()];
            Starter.instance.CompileDebug($"     {OtherParamter.Length}");
            for (int i = 0; i < OtherParamter.Length; i++)
                OtherParamter[i] = ba.String();

            Starter.instance.CompileDebug($"Load Extension");
            Extension?.Load(ba);
        }

        /// <summary>
        /// First field in the binary form.
        /// </summary>
        public int ReplayVersion = 1;
        public int ReplayId;
        public int PathDataHash;
        public string LevelPath;
        public string PreviewImagePath;
        public string SongName;
        public string AuthorName;
        public string ArtistName;
        public Difficulty Difficulty;
        public float Pitch;
        public float Speed;
        public float BPM;
        public int StartTile;
        public int EndTile;
        public int AllTile;
        public bool IsOfficialLevel;
        public bool Modify = false;

        public bool IsAsyncInput = false;

        public long PlayTime;
        public long Time;
        /// <summary>
        /// Read by KeyIO.Start to shift playback key timing.
        /// </summary>
        public long KeyOffset;
        public KeyInfo[] Keys;
        public TileInfo[] Tiles;
        public KeyCode[] KeyLimit;
        public ushort[] KeyLimitAsync;
        public string[] OtherParamter;
        public ReplayInfoExtension Extension;
        /// <summary>
        /// Red and blue by default unless Load replaces them.
        /// </summary>
        public Color RedPlanet = new Color(1, 0, 0, 1);
        public Color BluePlanet = new Color(0, 0, 1, 1);
    }
}
