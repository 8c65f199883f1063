/*
 * One entry of a ClientPermissionSet list, pairing an area key with its flag; the parameterless
 * form gives key 0 and false.
 */
using ZenvaFen.Security;

namespace ZenvaFen.Security
{
    public class ClientPermissionSetItem
    {
        public long Key { get; set; }
        public bool Value { get; set; }

        public ClientPermissionSetItem()
        {
            Key = 0;
            Value = false;
        }

        public ClientPermissionSetItem(long key, bool value)
        {
            Key = key;
            Value = value;
        }
    }
}
