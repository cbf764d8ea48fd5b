/*
 * The constructor binds two entries in the section named after this TextHud, Shown and Position,
 * and hooks Shown's change to toggle the label if one exists. UpdateText keeps exactly one label
 * under the first HUD's main container. It creates the label, or destroys and remakes it, whenever
 * the label is missing or sits under another container, as after a new HUD. It then applies the
 * current position and text on every call.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RoR2.UI;
using UnityEngine;

namespace Lanrania {
    /// <summary>
    /// A line of text on the game's HUD, with its shown flag and position in the config section of its name.
    /// </summary>
    public class TextHud {
        readonly string name;
        readonly ConfigEntry<bool> shown;
        readonly ConfigEntry<Vector2> position;
        HGTextMeshProUGUI label;

        public static HUD hud => HUD.instancesList.Count > 0 ? HUD.instancesList[0] : null;

        /// <summary>
        /// A Unity object tests false when it is null or destroyed, so enabled is false while there
        /// is no HUD.
        /// </summary>
        public bool enabled => shown.Value && hud;

        public TextHud(ConfigFile config, string name, Vector2 position) {
            this.name = name;
            shown = config.Bind(name, "Shown", true, "If the text is shown on the HUD");
            this.position = config.Bind(name, "Position", position, "Position of the text on the HUD");
            shown.SettingChanged += (_, _) => {
                if(label) {
                    label.gameObject.SetActive(shown.Value);
                }
            };
        }

        /// <summary>
        /// This needs a HUD: with none, hud is null and mainContainer throws, which is why callers
        /// check enabled first.
        /// </summary>
        public void UpdateText(string text) {
            var container = hud.mainContainer.transform;
            if(!label || label.transform.parent != container) {
                if(label) {
                    Object.Destroy(label.gameObject);
                }
                var textObject = new GameObject(name, typeof(RectTransform), typeof(HGTextMeshProUGUI));
                textObject.transform.SetParent(container);
                label = textObject.GetComponent<HGTextMeshProUGUI>();
            }
            ((RectTransform)label.transform).anchoredPosition = position.Value;
            label.text = text;
        }

        public void AddRoOVector2Option(string category) {
            ModSettingsManager.AddOption(new RoO.Vector2ScreenOption(position, category), Utilities.guid);
        }
    }
}
