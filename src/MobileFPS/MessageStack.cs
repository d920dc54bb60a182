/*
 * Shows short text messages as copies of a prefab parented under one global MessageStack, each
 * fading out and being destroyed on its own timer. Awake sets the static instance and caches the
 * delay; DisplayMessage places the newest copy first among the children and starts DestroyMessage,
 * which waits, eases alpha toward zero and then destroys the copy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
	public class MessageStack : MonoBehaviour
	{
		[Tooltip("The message prefab that will be created with a specific message, needs to have a 'Text' component attached.")]
		[SerializeField]
		private RectTransform messageUI;
		[Tooltip("In how much time the message UI will fade out?.")]
		[SerializeField]
		private float messageFadeTime = 1f;
		[Tooltip("Time between displaying the message and starting to fade it out.")]		
		[SerializeField]
		private float messageFadeDelay = 1.5f;
		[SerializeField]
		[Tooltip("If this is enabled, messages related to this script will be printed in the console.")]
		private bool logInfo = true;
		
		private RectTransform thisRT;
		/// <summary>
		/// Built once in Awake, so every message shares this delay and later edits to
		/// messageFadeDelay have no effect.
		/// </summary>
		private WaitForSeconds yield_messageFadeDelay;

		public static MessageStack instance { get; private set; }

		private void Awake()
		{
			//Singleton implementation
			if (!instance)
				instance = this;
			else
			{
				// A second MessageStack destroys its own GameObject, keeping the first as
				// instance.
				if (instance != this)
					Destroy(gameObject);
			}

			//Get components
			thisRT = GetComponent<RectTransform>();
			yield_messageFadeDelay = new WaitForSeconds(messageFadeDelay);
		}

		public void DisplayMessage(string message)
		{
			//Instantiate message ui
			RectTransform instantiatedMessage = Instantiate(messageUI);
			instantiatedMessage.SetParent(thisRT);
			// Newer messages come before older ones in the child order.
			instantiatedMessage.SetAsFirstSibling();

			//Set message text and start the fading coroutine
			Text messageText = instantiatedMessage.GetComponent<Text>();
			messageText.text = message;
			StartCoroutine(DestroyMessage(messageText));
		}

		private IEnumerator DestroyMessage(Text messageText)
		{
			Color messageColor = messageText.color;
			// Alpha is tracked in a local and written back each frame; SmoothDamp only approaches
			// 0, so the loop ends once alpha is at or below 0.01.
			float currentAlpha = messageText.color.a;
			float currentVelocity = 0;

			//Delay until we start to fade the message
			yield return yield_messageFadeDelay;

			//Fade the message over time until alpha reaches 0
			while (messageText.color.a > 0.01f)
			{
				currentAlpha = Mathf.SmoothDamp(currentAlpha, 0, ref currentVelocity, messageFadeTime);
				messageColor.a = currentAlpha;
				messageText.color = messageColor;
				yield return null;
			}

			//Destroy the message
			Destroy(messageText.gameObject);
			if (logInfo)
				print("UI Message destroyed!");
		}
	}
}
