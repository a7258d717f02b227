/*
 * Holds one UI language read from a JSON object. Each named section becomes a KVPair of string
 * lookups, and the indexer routes an IndexType to its section. A missing key returns "Section.key"
 * instead of failing, so an absent translation shows its own id.
 */
using ModsTagLib.Storage;
using ModsTagLib.NewtonsoftJson.Linq;

namespace Replay._Core
{
    public sealed class Language
    {
        private string m_Name;
        private readonly KVPair m_OptionGUI;
        private readonly KVPair m_Basic;
        private readonly KVPair m_Record;
        private readonly KVPair m_Replay;
        private readonly KVPair m_Export;
        private readonly KVPair m_Select;
        private readonly KVPair m_File;

        public Language(JObject obj)
        {
            m_OptionGUI = new(obj.GetObject("OptionGUI"), "OptionGUI");
            m_Basic = new(obj.GetObject("Basic"), "Basic");
            m_Record = new(obj.GetObject("Record"), "Record");
            m_Replay = new(obj.GetObject("Replay"), "Replay");
            m_Export = new(obj.GetObject("Export"), "Export");
            m_Select = new(obj.GetObject("Select"), "Select");
            // The File section has no IndexType entry, so it is reached only through the File
            // property.
            m_File = new(obj.GetObject("File"), "File");
            m_Name = obj.GetValue<string>("Name");
        }

        public enum IndexType
        {
            OptionGUI,
            Basic,
            Record,
            Replay,
            Export,
            Select
        }

        public string this[IndexType t, string name]
        {
            get
            {
                // An IndexType value outside the six cases returns the name unchanged.
                return t switch
                {
                    IndexType.OptionGUI => OptionGUI[name],
                    IndexType.Basic => Basic[name],
                    IndexType.Record => Record[name],
                    IndexType.Replay => Replay[name],
                    IndexType.Export => Export[name],
                    IndexType.Select => Select[name],
                    _ => name
                };
            }
        }

        public string Name => m_Name;

        public KVPair OptionGUI => m_OptionGUI;
        public KVPair Basic => m_Basic;
        public KVPair Record => m_Record;
        public KVPair Replay => m_Replay;
        public KVPair Export => m_Export;
        public KVPair Select => m_Select;
        public KVPair File => m_File;

        public sealed class KVPair
        {
            private string m_id;
            /// <summary>
            /// Kept in the JSON object's order and searched linearly on each lookup.
            /// </summary>
            private CStorage_RO<string, string>[] m_values;

            public KVPair(JObject obj, string id)
            {
                m_values = new CStorage_RO<string, string>[obj.Count];
                int i = 0;
                foreach (var pair in obj)
                {
                    // Each value is turned into text with ToString, so numbers and booleans are
                    // stored as strings.
                    m_values[i] = new(pair.Key, pair.Value.ToValue<object>().ToString());
                    i++;
                }
                m_id = id;
            }

            public string this[string name]
            {
                get
                {
                    foreach (var item in m_values)
                    {
                        if (item.Item1 == name)
                        {
                            return item.Item2;
                        }
                    }
                    // Example: a Basic section without "Ok" returns "Basic.Ok".
                    return $"{m_id}.{name}";
                }
            }
        }
    }
}
