// Stand-in for the host game's build constants.
// The release number of this stand-in game is 100 (GCNS.releaseNumber, read by the mod through reflection);
// its engine version is the engine stand-in's Application.version ("1.0.0").
// The mod's VersionBind.j and Patch.j key their entries by these two values ("100" and "1.0.0:100").

public static class GCNS
{
    public const int releaseNumber = 100;
}
