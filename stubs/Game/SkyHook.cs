// Stand-in for the host game's keyboard hook library: the labels of the keys it reports.
namespace SkyHook
{
    public enum KeyLabel
    {
    }
}
