// Stand-in for Unity's UI Image (UnityEngine.UI): a screen element that keeps what it is asked to show.
namespace UnityEngine.UI {
    public class Image : MonoBehaviour {
        public float fillAmount { get; set; } = 1;
        public Color color { get; set; }
    }
}
