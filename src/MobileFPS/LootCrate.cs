using UnityEngine;

namespace MobileFPS
{
	public class LootCrate : MonoBehaviour, IDamageable
	{
		[SerializeField]
		[Tooltip("A list with all the objects that could be spawned when the crate breaks.")]
		private GameObject[] lootList;
		[SerializeField]
		private SurfaceType _surfaceType = SurfaceType.Wood;
		[Tooltip("The offset, calculated from this transform's pivot, at which the loot will be spawned.")]
		[SerializeField]
		private Vector3 spawnOffset = new Vector3(0, -0.48f, 0);
		[Tooltip("The root of all the crate's destroyed parts.")]
		[SerializeField]
		private GameObject destroyedCrate;
		[Tooltip("How much the destroyed parts are pushed away when this crate breaks.")]
		[SerializeField]
		private float breakImpulse = 3;

		private Transform thisTransform;
		private Rigidbody[] destroyedParts;
		private float _health = 100;
		private bool dead = false;

		public float health => _health;

		public SurfaceType surfaceType => _surfaceType;

		private void Start()
		{
			//Reset values
			thisTransform = transform;
			// Passing true also finds rigidbodies on parts that start inactive.
			destroyedParts = destroyedCrate.GetComponentsInChildren<Rigidbody>(true);
		}

		public void ReceiveDamage(float damage)
		{
			if (dead)
				return;

			_health = Mathf.Clamp(_health - damage, 0, 100);
			// Zero health breaks the crate once; the clamp means any overkill also lands exactly
			// on zero.
			if (health == 0)
			{
				//Choose random item from the loot list and spawn it
				GameObject lootItem = lootList[Random.Range(0, lootList.Length)];
				Instantiate(lootItem, transform.position + spawnOffset, Quaternion.identity);

				//Deactivate normal parts and activate destroyed parts
				destroyedCrate.transform.SetParent(null);
				destroyedCrate.SetActive(true);

				//Push the destroyed parts
				foreach (Rigidbody part in destroyedParts)
				{
					Vector3 transformUp = thisTransform.up;
					Vector3 partDirection = part.position - thisTransform.position;
					// The cross product's sign along the crate's forward axis tells which side of the
					// crate the part is on, and the part is pushed along the crate's right axis away
					// from the centre.
					float side = Mathf.Sign(Vector3.Dot(Vector3.Cross(transformUp, partDirection), thisTransform.forward));
					Vector3 outwardsDirection = -thisTransform.right * side;
					Vector3 impulseToApply = outwardsDirection * breakImpulse;

					part.AddForce(impulseToApply, ForceMode.Impulse);
				}

				//Destroy normal crate object
				Destroy(gameObject);
				// The dead flag is set after Destroy, which takes effect at the end of the frame,
				// so it still blocks a second call within this frame.
				dead = true;
			}
		}
	}
}
