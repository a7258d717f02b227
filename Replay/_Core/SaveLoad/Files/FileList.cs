/*
 * An empty class whose only member is a parameterless constructor.
 */
using Replay.Record;

namespace Replay._Core.SaveLoad.Files
{
    public class FileList
    {
        public FileList()
        {

        }
    }
}
