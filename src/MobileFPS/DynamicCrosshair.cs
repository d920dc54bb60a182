/*
 * Sizes and colours a four-part crosshair every frame from the player's movement and combat state,
 * and turns a random point inside its spread area into a camera ray. Update picks a scale factor
 * from the movementIO flags, multiplies in the shooting and weapon factors, eases spreadArea
 * toward initialSizeDelta times that scale, and moves each part outward by half the growth. It
 * then casts a ray from the screen centre and tints the parts by whether the hit Target's group is
 * listed as enemy or friendly. Start must run before Update, since it caches the initial size, the
 * part offset and the Image components.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
	public class DynamicCrosshair : PlayerEventsReceiver
	{
		[Header("Crosshair Parts")]
		[SerializeField]
		private RectTransform leftPart;
		[SerializeField]
		private RectTransform rightPart;
		[SerializeField]
		private RectTransform bottomPart;
		[SerializeField]
		private RectTransform topPart;
		[Tooltip("This rect transform determines the spread area of the weapon.")]
		[SerializeField]
		private RectTransform spreadArea;
		[Tooltip("Determine what are the enemy groups.")]
		[SerializeField]
		private TargetGroup[] enemyGroups;
		[Tooltip("Determine what are the friendly groups.")]
		[SerializeField]
		private TargetGroup[] friendlyGroups;
		[SerializeField]
		[Tooltip("These are the layers that will be taken into account when searching for enemies and allies to determine the crosshair color.")]
		private LayerMask targetMask;

		[Tooltip("Usually this is the PlayerMovement script attached to the player.")]
		[Header("External References")]
		[SerializeField]
		private MovementInputOutput movementIO;
		[SerializeField]
		[Tooltip("Usually this is the WeaponManager script attached to the player.")]
		private CombatInputOutput combatIO;
		[Tooltip("Camera that renders the world.")]
		[SerializeField]
		private Camera targetCamera;

		/// <summary>
		/// Filled in Start in the order left, right, bottom, top; Update recolours each entry.
		/// </summary>
		private Image[] crosshairParts;
		private Color targetColor;
		/// <summary>
		/// Spread area size at Start; every scale factor multiplies this, so a scale of 1 restores
		/// it.
		/// </summary>
		private Vector2 initialSizeDelta;
		private Vector2 currentSizeDelta;
		/// <summary>
		/// Distance of the left part from the centre at Start, reused as the resting offset for all
		/// four parts.
		/// </summary>
		private float initialOffset;
		/// <summary>
		/// Time until which the shooting multiplier still applies after attacking stops, so the
		/// spread stays wide briefly between shots.
		/// </summary>
		private float nextTimeShootEnds;

		[Header("Settings")]
		[SerializeField]
		[Tooltip("Scale factor when walking.")]
		private float walkSize = 1.2f;
		[Tooltip("Scale factor when sprinting.")]
		[SerializeField]
		private float sprintSize = 1.5f;
		[Tooltip("Scale factor when in air.")]
		[SerializeField]
		private float inAirSize = 1.8f;
		[Tooltip("Scale factor when crouching.")]
		[SerializeField]
		private float crouchSize = 0.8f;
		[Tooltip("Scale factor when shooting.")]
		[SerializeField]
		private float shootMultiplier = 2.5f;
		[SerializeField]
		[Tooltip("How fast will the crosshair scale change?.")] 
		private float scaleLerpFactor = 16;

		[Header("Color")]
		[SerializeField]
		[Tooltip("This is the color of the crosshair when it's not on an enemy nor ally.")]
		private Color normalColor = Color.white;
		[Tooltip("Crosshair color when is on an enemy.")]
		[SerializeField]
		private Color colorWhenOnEnemy = Color.red;
		[Tooltip("Crosshair color when is on a friendly character.(From the same group)")]
		[SerializeField]
		private Color colorWhenOnFriendly = Color.green;

		/// <summary>
		/// Per-weapon factor taken from the equipped weapon's crosshairSize, or 1 with no weapon.
		/// </summary>
		private float sizeModifier = 1;

		private void Start()
		{
			initialSizeDelta = spreadArea.sizeDelta;
			initialOffset = Mathf.Abs(leftPart.anchoredPosition.x);
			playerEvents.OnWeaponEquipped += HandleWeaponEquip;

			crosshairParts = new Image[4];
			crosshairParts[0] = leftPart.GetComponent<Image>();
			crosshairParts[1] = rightPart.GetComponent<Image>();
			crosshairParts[2] = bottomPart.GetComponent<Image>();
			crosshairParts[3] = topPart.GetComponent<Image>();
		}

		private void Update()
		{
			//---------------COMPUTE DYNAMIC SPREAD----------------
			float standardScale = inAirSize;
			// The checks run in order so later ones win: crouching overrides sprinting, which
			// overrides walking. A squared speed over 2 (about 1.41 units per second) counts as
			// walking.
			if (movementIO.isGrounded)
			{
				standardScale = 1;
				if (movementIO.currentVelocity.sqrMagnitude > 2)
					standardScale = walkSize;
				if (movementIO.isSprinting)
					standardScale = sprintSize;
				if (movementIO.isCrouched)
					standardScale = crouchSize;
			}

			// Sprinting suppresses the shooting spread. While attacking, the window is pushed 0.15
			// seconds ahead each frame, so the multiplier lasts that long after the last attacking
			// frame.
			if (combatIO.isAttacking && !movementIO.isSprinting)
			{
				nextTimeShootEnds = Time.time + 0.15f;
				standardScale *= shootMultiplier;
			}
			else if (Time.time < nextTimeShootEnds)
				standardScale *= shootMultiplier;

			// Example: walking (1.2) while shooting (2.5) with a weapon crosshairSize of 1 gives a
			// target scale of 3.
			standardScale *= sizeModifier;

			//Update precision
			currentSizeDelta = Vector2.Lerp(currentSizeDelta, initialSizeDelta * standardScale, Time.deltaTime * scaleLerpFactor);
			// currentSizeDelta starts at zero, so the spread grows in over the first frames; each
			// frame closes the fraction deltaTime times scaleLerpFactor of the remaining gap.
			spreadArea.sizeDelta = currentSizeDelta;

			//Update crosshair bounds
			leftPart.anchoredPosition = new Vector2(-initialOffset - (currentSizeDelta.x - initialSizeDelta.x) / 2, 0);
			// Each part sits at its resting offset plus half the growth in width, so an initial
			// width of 100 grown to 150 moves the part 25 units further out; the horizontal growth
			// is used for all four parts.
			rightPart.anchoredPosition = new Vector2(initialOffset + (currentSizeDelta.x - initialSizeDelta.x) / 2, 0);
			bottomPart.anchoredPosition = new Vector2(0, -initialOffset - (currentSizeDelta.x - initialSizeDelta.x) / 2);
			topPart.anchoredPosition = new Vector2(0, initialOffset + (currentSizeDelta.x - initialSizeDelta.x) / 2);

			//----------------------COMPUTE TARGET COLOR--------------------
			RaycastHit hit;
			// Aims through the exact screen centre, independent of the spread area.
			Ray ray = targetCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f));
			//Default color
			targetColor = normalColor;

			// Triggers are ignored and the ray reaches at most 1000 units.
			if (Physics.Raycast(ray, out hit, 1000f, targetMask, QueryTriggerInteraction.Ignore))
			{
				// Only a Target on the hit collider's own GameObject counts.
				Target target = hit.collider.GetComponent<Target>();
				
				//Target was found, now check whether they are enemy or friendly target

				if (target)
				{
					//Check for enemy groups
					for (int i = 0; i < enemyGroups.Length; i++)
					{
						if(enemyGroups[i] == target.group)
						{
							targetColor = colorWhenOnEnemy;
							break;
						}
					}
					
					//Check for friendly groups
					for(int i = 0; i < friendlyGroups.Length; i++)
					{
						// The friendly check runs after the enemy check, so a group listed in both
						// arrays shows the friendly colour.
						if(friendlyGroups[i] == target.group)
						{
							targetColor = colorWhenOnFriendly;
							break;
						}
					}
				}
			}

			//Update crosshair color
			for (int i = 0; i < crosshairParts.Length; i++)
			{
				// All four parts share one colour.
				crosshairParts[i].color = targetColor;
			}
		}

		/// <summary>
		/// Picks a uniformly random point inside the spread area's current rectangle and returns
		/// the camera ray through it, so shots scatter over the area the crosshair shows.
		/// </summary>
		public Ray GetRandomRay()
		{
			Vector2 screenPoint = new Vector2();
			Ray ray = new Ray();

			Vector3[] corners = new Vector3[4];
			// Corners come back as bottom-left, top-left, top-right, bottom-right, so corners 0 to
			// 3 span the width and 0 to 1 the height.
			spreadArea.GetWorldCorners(corners);

			//Convert screen coords to world
			float worldPointX = Mathf.Lerp(corners[0].x, corners[3].x, Random.Range(0f, 1f));
			float worldPointY = Mathf.Lerp(corners[0].y, corners[1].y, Random.Range(0f, 1f));

			// A null camera converts the world point as for a screen-space overlay canvas.
			screenPoint = RectTransformUtility.WorldToScreenPoint (null, new Vector3(worldPointX, worldPointY, spreadArea.position.z));
			ray = targetCamera.ScreenPointToRay(screenPoint);

			return ray;
		}

		private void HandleWeaponEquip(Weapon weapon)
		{
			// Unity's overloaded bool check treats a destroyed or missing weapon as none.
			sizeModifier = weapon ? weapon.crosshairSize : 1;
		}

		/// <summary>
		/// Draws the rectangle outline in the scene view for 3 seconds, following the corner order
		/// GetWorldCorners returns.
		/// </summary>
		private void DrawCorners(Vector3[] corners)
		{
			Debug.DrawLine(corners[0], corners[1], Color.red, 3f);
			Debug.DrawLine(corners[1], corners[2], Color.red, 3f);
			Debug.DrawLine(corners[2], corners[3], Color.red, 3f);
			Debug.DrawLine(corners[3], corners[0], Color.red, 3f);
		}
	}
}
