/*
 * Serializes a PhysForceInfo for the networking layer as its force vector followed by its flags as
 * a packed unsigned integer; reading must take the fields in this same order.
 */
using UnityEngine.Networking;
using RoR2;

namespace Unity
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        public static PhysForceInfo _ReadPhysForceInfo_None(NetworkReader reader)
        {
            return new PhysForceInfo
            {
                force = reader.ReadVector3(),
                _flags = (int)reader.ReadPackedUInt32()
            };
        }
        public static void _WritePhysForceInfo_None(NetworkWriter writer, PhysForceInfo value)
        {
            writer.Write(value.force);
            // The int-to-uint cast keeps the bits, so negative flags round-trip.
            writer.WritePackedUInt32((uint)value._flags);
        }

    }
}
