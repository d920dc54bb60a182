using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
	public class BloodScreen : PlayerEventsReceiver
	{
		[Tooltip("This is the image that will be shown as blood.")]
		[SerializeField]
		private Image bloodImage;

		private bool dead;

		[Range(0, 1)]
		[Tooltip("The alpha value of the blood image when the player dies.")]
		[SerializeField]
		private float deathBloodAlpha = 0.7f;

		[Tooltip("How long will take for the blood to go away when player lands hard.")]
		[SerializeField] 
		private float hardLandFadeTime = 0.5f;
		[Tooltip("The alpha value for the blood image when player lands hard.")]
		[SerializeField]
		private float hardLandAlpha = 0.3f;


		private void Start()
		{
			//Subscribe important events
			playerEvents.OnDeath += HandleDeath;
			playerEvents.OnRespawn += HandleRespawn;
			playerEvents.OnHealthChanged += HandleHealthChange;
		}

		private IEnumerator FadeBloodScreen(float startAlpha, float endAlpha, float smoothTime)
		{
			//Show blood image
			bloodImage.color = new Color(1, 1, 1, startAlpha);
			bloodImage.gameObject.SetActive(true);

			//Transitions the blood alpha to the end alpha
			float currentVelocity = 0f;
			// The loop stops early if the player dies, so the death overlay is not faded away.
			while (Mathf.Abs(bloodImage.color.a - endAlpha) > 0.01f && !dead)
			{
				Color newColor = new Color(1, 1, 1, Mathf.SmoothDamp(bloodImage.color.a, endAlpha, ref currentVelocity, smoothTime));
				bloodImage.color = newColor;
				
				yield return null;
			}

			//Deactivate blood image if player isn't dead
			if (!dead)
				bloodImage.gameObject.SetActive(false);
		}

		private void HandleDeath()
		{
			//Active blood image when player dies

			bloodImage.gameObject.SetActive(true);
			Color key = Color.white;
			key.a = deathBloodAlpha;
			bloodImage.color = key;
			// The flag stops any flash that is still running from hiding the image.
			dead = true;
		}

		private void HandleRespawn()
		{
			//Deactivate blood image on respawn

			Color key = Color.white;
			key.a = 0;
			bloodImage.color = key;
			bloodImage.gameObject.SetActive(false);
			dead = false;
		}

		private void HandleHealthChange(float healthDelta, float currentHealth, HealthChangeType type)
		{
			//Flash the blood image when a big amount of health is lost

			if (healthDelta < -10)
			{
				// Each big hit starts a new fade, and fades already running keep going at the same
				// time.
				StartCoroutine(FadeBloodScreen(hardLandAlpha, 0, hardLandFadeTime));
			}
		}
	}
}
