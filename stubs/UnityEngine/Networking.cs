// Stand-in for Unity's UNet (UnityEngine.Networking), with no transport: NetworkServer.active and
// NetworkClient.active are settable (a single-player host has both); a NetworkIdentity says whether
// this copy has authority; [Command] and [ClientRpc] methods run where they are called;
// NetworkWriter and NetworkReader write and read real bytes.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine.Networking {
    [AttributeUsage(AttributeTargets.Method)] public sealed class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SyncVarAttribute : Attribute { }

    public static class NetworkServer {
        public static bool active { get; set; }
    }

    public static class NetworkClient {
        public static bool active { get; set; }
    }

    public class NetworkIdentity : MonoBehaviour {
        static uint nextNetId;
        bool authority;

        public uint netId { get; private set; } = ++nextNetId;

        /// <summary>Owned by a player's connection: then only that player's copy has authority.</summary>
        public bool localPlayerAuthority { get; set; }

        /// <summary>Set by the host's part; gaining or losing it on a live object calls OnStartAuthority/OnStopAuthority.</summary>
        public bool hasAuthority {
            get => authority;
            // Unity's hasAuthority has no setter, so nothing here plays the part of the server
            // handing out or taking back authority except whatever sets this property.
            set {
                if(authority == value) return;
                authority = value;
                if(!gameObject.activeInHierarchy) return;
                foreach(var behaviour in GetComponents<NetworkBehaviour>()) {
                    if(value) behaviour.OnStartAuthority();
                    else behaviour.OnStopAuthority();
                }
            }
        }

        internal static NetworkIdentity Find(uint netId) =>
            GameObject.all.Select(g => g.GetComponent<NetworkIdentity>()).FirstOrDefault(n => n && n.netId == netId);
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
    }

    public abstract class MessageBase {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() => writer = new BinaryWriter(stream);

        public byte[] ToArray() => stream.ToArray();

        public void Write(float value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(GameObject value) => WritePackedUInt32(value && value.GetComponent<NetworkIdentity>() is NetworkIdentity id && id ? id.netId : 0);
        public void Write(MessageBase message) => message.Serialize(this);

        /// <summary>Seven bits a byte, low bits first; the high bit says that more bytes follow.</summary>
        public void WritePackedUInt32(uint value) {
            // Bytes go out as a plain base-128 varint; for example, 300 gives 0xAC and then 0x02.
            // Unity's UNet writer uses a different packed layout, so these bytes match only this
            // stub's ReadPackedUInt32.
            do {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                writer.Write((byte)(value != 0 ? b | 0x80 : b));
            } while(value != 0);
        }
    }

    public class NetworkReader {
        readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) => reader = new BinaryReader(new MemoryStream(buffer));

        public float ReadSingle() => reader.ReadSingle();
        public bool ReadBoolean() => reader.ReadBoolean();
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public GameObject ReadGameObject() {
            var id = NetworkIdentity.Find(ReadPackedUInt32());
            return id ? id.gameObject : null;
        }
        public T ReadMessage<T>() where T : MessageBase, new() {
            var message = new T();
            message.Deserialize(this);
            return message;
        }

        public uint ReadPackedUInt32() {
            uint value = 0;
            for(int shift = 0; ; shift += 7) {
                byte b = reader.ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if((b & 0x80) == 0) return value;
            }
        }
    }
}
