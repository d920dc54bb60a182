using UnityEngine;

namespace MobileFPS
{
	public class ExplosiveBarrel : MonoBehaviour, IDamageable
	{
		[Tooltip("Layers that are affected by the explosion.")]
		[SerializeField]
		private LayerMask mask;
		[SerializeField]
		[Tooltip("What surface type has this object? metal ? wood?.")]
		private SurfaceType _surfaceType = SurfaceType.Metal;
		[SerializeField]
		[Tooltip("The root of all the destroyed parts.")]
		private GameObject destroyedParts;
		[SerializeField]
		[Tooltip("Explosion object that will be spawned when this object is destroyed.")]
		private GameObject explosion;
		[SerializeField]
		[Tooltip("Has this object available destroyed parts? if so, you should use them for the object destruction.")]
		private bool hasDestroyedParts = true;
		[SerializeField]
		private float explosionForce = 200;
		[SerializeField]
		private float explosionRadius = 10;
		[SerializeField]
		[Tooltip("This is the maximum damage that the explosion will do, it will decrease when an object is farther away.")]
		private float maxDamage = 120;

		private float _health = 100;
		private bool dead = false;

		public float health => _health;

		public SurfaceType surfaceType => _surfaceType;

		public void ReceiveDamage(float damage)
		{
			// The dead flag keeps nearby explosions that damage this barrel again from exploding
			// it twice.
			if (dead)
				return;

			// Health is clamped to 0 to 100, so overkill damage still lands exactly on zero.
			_health = Mathf.Clamp(health - damage, 0, 100);
			if(_health == 0)
			{
				dead = true;

				if (hasDestroyedParts)
					Instantiate(destroyedParts, transform.position, transform.rotation);

				Instantiate(explosion, transform.position, transform.rotation);

				//Go through all the hitcolliders colliders to achieve the explosive effect on al the rigidbodies nearby
				Collider[] hitColliders = Physics.OverlapSphere(transform.position, explosionRadius, mask);
				// A collider can be both pushed and damaged; an object with several colliders is
				// pushed once for each, but damaged once.
				var damaged = new System.Collections.Generic.List<IDamageable>();
				foreach (Collider collider in hitColliders)
				{
					//Add explosive force on the object
					Rigidbody rb = collider.attachedRigidbody;
					if (rb)
						rb.AddExplosionForce(explosionForce, transform.position, explosionRadius);

					//Even though it is not destroyed, if contains IDamageable, receive explosion damage
					IDamageable damageable = collider.GetComponent<IDamageable>();
					if (damageable != null && !damaged.Contains(damageable))
					{
						damaged.Add(damageable);
						//Set damage according to the distance of the object
						float distance = Vector3.Distance(collider.transform.position, transform.position);
						// Damage falls off linearly, for example at 5 of 10 units the ratio is
						// 0.5, so 120 gives 60. Distance is taken to the transform, so it can go
						// past the radius, where the ratio stays at 0.
						float distanceRatio = Mathf.Clamp01(1 - distance / explosionRadius);
						float neededHealth = distanceRatio * maxDamage;

						// Other barrels caught in the blast may explode in turn, which chains the
						// explosions.
						damageable.ReceiveDamage(neededHealth);
					}
				}

				//Destroy the barrel
				Destroy(gameObject);
			}
		}
	}
}
