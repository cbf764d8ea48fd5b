/*
 * Starts a projectile's ghost anchor at the owner's barrel exit, offset from the aim origin the
 * shot actually leaves from, then slides it back onto the projectile at 30 units per second.
 */
using RoR2.Projectile;
using UnityEngine;

namespace Magrider.Components
{
    internal class MagriderProjectile : MonoBehaviour
    {
        public Transform ghostAnchor;

        private void Start() {
            MagriderAnimator anim = GetComponent<ProjectileController>().owner.GetComponent<MagriderAnimator>();

            Vector3 ghostWorldOffset = anim.barrelExit.position - anim.characterBody.aimOriginTransform.position;
            // The inverse rotation turns the world offset into the projectile's local frame.
            ghostAnchor.localPosition = Quaternion.Inverse(transform.rotation) * ghostWorldOffset;
        }

        private void Update() {
            if (ghostAnchor.localPosition.sqrMagnitude > 1E-15f) {
                ghostAnchor.localPosition = Vector3.MoveTowards(ghostAnchor.localPosition, Vector3.zero, 30f * Time.deltaTime);
            }
        }
    }
}
