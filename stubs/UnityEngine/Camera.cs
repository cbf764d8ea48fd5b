// Stand-in for Unity's Camera (UnityEngine): the component a scene camera carries.
namespace UnityEngine {
    public class Camera : Behaviour { }
}
