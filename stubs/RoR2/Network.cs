// Stand-in for the game's networking parts (RoR2, RoR2.Networking): the character network transform
// and its update message, the network manager (scene changes, round-trip time) and PlatformSystems.
using System.Collections.Generic;
using System.Reflection;
using MonoMod.RuntimeDetour;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
    public static class PlatformSystems {
        public static Networking.NetworkManagerSystem networkManager { get; set; } = new Networking.NetworkManagerSystem();
    }
}

namespace RoR2.Networking {
    public class CharacterNetworkTransform : MonoBehaviour {
        public struct Snapshot {
            public float serverTime;
            public Vector3 position, moveVector, aimDirection, groundNormal;
            public Quaternion rotation;
            public bool isGrounded;
        }

        public Snapshot newestNetSnapshot;
        public readonly List<Snapshot> snapshots = new List<Snapshot>();

        public Snapshot BuildSnapshot() {
            var inputBank = GetComponent<InputBankTest>();
            return new Snapshot {
                serverTime = Time.time,
                position = transform.position,
                rotation = transform.rotation,
                moveVector = inputBank ? inputBank.moveVector : default,
                aimDirection = inputBank ? inputBank.aimDirection : default,
                groundNormal = Vector3.up,
            };
        }

        /// <summary>Inserts the snapshot in server-time order.</summary>
        public void PushSnapshot(Snapshot snapshot) {
            int i = snapshots.FindLastIndex(s => s.serverTime <= snapshot.serverTime);
            snapshots.Insert(i + 1, snapshot);
            newestNetSnapshot = snapshots[snapshots.Count - 1];
        }
    }

    public static class CharacterNetworkTransformManager {
        public class CharacterUpdateMessage : MessageBase {
            public float timestamp;
            public GameObject gameObject;
            public Vector3 newPosition, aimDirection, moveVector, groundNormal;
            public Quaternion rotation;
            public bool isGrounded;

            public override void Serialize(NetworkWriter writer) {
                writer.Write(timestamp);
                writer.Write(gameObject);
                writer.Write(newPosition);
                writer.Write(aimDirection);
                writer.Write(moveVector);
                writer.Write(rotation);
                writer.Write(isGrounded);
                writer.Write(groundNormal);
            }

            public override void Deserialize(NetworkReader reader) {
                timestamp = reader.ReadSingle();
                gameObject = reader.ReadGameObject();
                newPosition = reader.ReadVector3();
                aimDirection = reader.ReadVector3();
                moveVector = reader.ReadVector3();
                rotation = reader.ReadQuaternion();
                isGrounded = reader.ReadBoolean();
                groundNormal = reader.ReadVector3();
            }
        }
    }

    public class NetworkManagerSystem {
        public float filteredClientRttFixed;
        public string networkSceneName { get; private set; }

        /// <summary>Starts loading the scene; what it gives back is the scene load in progress.</summary>
        public object ChangeSceneImplementation(string newSceneName) =>
            Hook.Chain<System.Func<NetworkManagerSystem, string, object>>(MethodBase.GetCurrentMethod(), (self, sceneName) => {
                self.networkSceneName = sceneName;
                return new AsyncOperation();
            })(this, newSceneName);
    }
}
