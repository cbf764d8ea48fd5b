// Stand-in for the game's projectiles (RoR2.Projectile): the manager spawns the projectile prefab
// with its owner and damage; impact explosions name their effect.
using UnityEngine;

namespace RoR2.Projectile {
    public struct FireProjectileInfo {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileController : MonoBehaviour {
        public GameObject owner;
    }

    public class ProjectileDamage : MonoBehaviour {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileImpactExplosion : MonoBehaviour {
        public GameObject impactEffect;
    }

    public class ProjectileManager {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo info) {
            var projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            projectile.SetActive(true);
            projectile.GetComponent<ProjectileController>().owner = info.owner;
            var damage = projectile.GetComponent<ProjectileDamage>();
            if(damage) {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
                damage.damageColorIndex = info.damageColorIndex;
            }
        }
    }
}
