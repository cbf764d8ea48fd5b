// Stand-in for the game's HUD and its text element (RoR2.UI): a HUD joins instancesList while
// enabled, follows targetBodyObject and holds its elements under mainContainer; a text element keeps
// the text it was asked to show, so what the screen shows can be read. Each frame the HUD takes the
// overlays of its target body.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI {
    public class HUD : MonoBehaviour {
        public static readonly List<HUD> instancesList = new List<HUD>();

        public GameObject targetBodyObject { get; set; }
        public GameObject mainContainer;

        void Awake() {
            mainContainer = new GameObject("MainContainer", typeof(RectTransform));
            mainContainer.transform.SetParent(transform);
        }

        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);
        void Update() => HudOverlay.HudOverlayManager.UpdateHud(this);
    }

    public class HGTextMeshProUGUI : MonoBehaviour {
        public string text { get; set; }
    }
}
