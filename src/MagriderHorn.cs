/*
 * Chooses and plays random horn sound variants. Each HornName indexes a HornInfo that holds its
 * variant count, a default cooldown, and per-variant cooldown exceptions. GetRandomIndex returns a
 * 1-based variant number together with its cooldown, and PlaySound builds the sound event name
 * from the horn name and that number.
 */
using System;
using UnityEngine;

namespace Magrider {
    internal static class MagriderHorn {
        public enum HornName {
            Bus,
            Car,
            Colossus,
            Organ,
            Toy,
            Wahwah,
            Warning,
            Whale,
            Witch
        }
        private readonly struct HornInfo {
            private readonly int count;
            private readonly float cooldown;
            private readonly (int index, float cooldown)[] outliers;

            /// <summary>
            /// Outlier indices are 0-based and are compared with the random value before the 1 is
            /// added.
            /// </summary>
            internal HornInfo(int count, float cooldown, params (int, float)[] outliers) {
                this.count = count;
                this.cooldown = cooldown;
                this.outliers = outliers;
            }

            /// <summary>
            /// RangeInt(0, count) gives 0 to count-1, and 1 is added so that sound numbers run from
            /// 1 to count. For example, for Whale a roll of 2 returns 3 with cooldown 3, and a roll
            /// of 1 returns 2 with the default 2.
            /// </summary>
            internal int GetRandomIndex(out float cooldown) {
                var rand = RoR2.RoR2Application.rng.RangeInt(0, count);
                for(int i = 0; i < outliers.Length; i++) {
                    if(outliers[i].index == rand) {
                        cooldown = outliers[i].cooldown;
                        return rand + 1;
                    }
                }
                cooldown = this.cooldown;
                return rand + 1;
            }
        }

        private static readonly HornInfo[] hornInfos;

        static MagriderHorn() {
            // The array length matches the nine HornName members, and each one is filled below by
            // its enum value.
            hornInfos = new HornInfo[9];
            hornInfos[(int)HornName.Bus] = new HornInfo(4, 1.5f, (1, 2f), (2, 1f));
            hornInfos[(int)HornName.Car] = new HornInfo(5, 1f, (0, 0.6f), (2, 0.6f));
            hornInfos[(int)HornName.Colossus] = new HornInfo(5, 2f, (4, 3.5f));
            hornInfos[(int)HornName.Organ] = new HornInfo(5, 1.5f, (3, 1f));
            hornInfos[(int)HornName.Toy] = new HornInfo(5, 0.6f);
            hornInfos[(int)HornName.Wahwah] = new HornInfo(3, 2.7f);
            hornInfos[(int)HornName.Warning] = new HornInfo(4, 1f, (2, 1.5f));
            hornInfos[(int)HornName.Whale] = new HornInfo(8, 2f, (0, 3f), (2, 3f), (4, 3f));
            hornInfos[(int)HornName.Witch] = new HornInfo(4, 2.5f);
        }

        /// <summary>
        /// Plays a preview of the newly selected horn on the first camera rig's scene camera and
        /// discards the cooldown. Nothing plays when no camera rig exists.
        /// </summary>
        internal static void OnHornChanged(object sender, EventArgs args) {
            var hornname = Config.hornName.value;
            if(RoR2.CameraRigController.instancesList.Count > 0) {
                hornname
                    .PlaySound(
                        hornname.GetRandomIndex(out float _),
                        RoR2.CameraRigController.instancesList[0].sceneCam?.gameObject);
            }
        }
        public static int GetRandomIndex(this HornName name, out float cooldown) {
            return hornInfos[(int)name].GetRandomIndex(out cooldown);
        }
        public static void PlaySound(this HornName name, int index, GameObject gameObject) {
            // The enum name is inserted as written, so Whale with index 3 posts
            // "magrider_horn_Whale_3".
            AkSoundEngine.PostEvent($"magrider_horn_{name}_{index}", gameObject);
        }
    }
}
