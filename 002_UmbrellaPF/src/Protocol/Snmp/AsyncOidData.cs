/*
 * Collects the results of one received SNMP response when the caller hands a container to the
 * decoder instead of using SnmpBase's own list. It holds the error status, the error index and the
 * decoded bindings in arrival order, and Clear resets all three so the object can be reused.
 */
using System.Collections.Generic;

namespace Umbrella.PF.Protocol.Snmp
{
    public class AsyncOidData
    {
        public string Address { get; set; }
        public int Count { get { return _list.Count; } }

        public int ErrSts { get; set; }
        public int ErrIdx { get; set; }

        public AsyncOidData()
        {
            ErrIdx = 0;
            ErrSts = 0;
            _list = new List<OidData>();
        }

        public void Clear()
        {
            ErrIdx = 0;
            ErrSts = 0;
            _list.Clear();
        }

        public void Add(OidData data)
        {
            _list.Add(data);
        }

        public OidData GetValue(int i)
        {
            // Returns null for any index at or past the end, rather than throwing.
            if (_list.Count > i)
            {
                return _list[i];
            }

            return null;
        }

        private readonly List<OidData> _list;
    }
}
