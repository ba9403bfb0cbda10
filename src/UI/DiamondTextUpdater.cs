using UnityEngine;
using UnityEngine.UI;
using GalneZa.Pebble.Client.Util;

namespace GalneZa.Pebble.Client.UI
{
	// Keeps a UI Text element showing the user's current diamond count
	class DiamondTextUpdater : MonoBehaviour
	{
		private Text textValue;

		private void Start()
		{
			// Searches the scene for a GameObject with this object's name, which need not be this
			// same object.
			textValue = GameObject.Find(name).GetComponent<Text>();
		}

		private void Update()
		{
			if(textValue != null)
			{
				int amount = 0;
				// Shows 0 while the game state or its user is not yet available.
				if(GameStateUpdater.Instance != null && GameStateUpdater.Instance.User != null)
				{
					amount = GameStateUpdater.Instance.User.Diamonds;
				}
				
				textValue.text = LargeNumberHelper.toPlainString(amount);
			}
		}
	}
}
