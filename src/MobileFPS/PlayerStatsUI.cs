/*
 * Shows the player's current health rounded to a whole number, rewritten on each OnHealthChanged
 * event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
	public class PlayerStatsUI : PlayerEventsReceiver
	{
		[SerializeField]
		private Text healthText;

		private void Start()
		{
			//Subscribe important events
			playerEvents.OnHealthChanged += HandleHealthChange;
		}

		public void HandleHealthChange(float healthDelta, float currentHealth, HealthChangeType changeType)
		{
			healthText.text = Mathf.RoundToInt(currentHealth).ToString();
		}
	}
}
