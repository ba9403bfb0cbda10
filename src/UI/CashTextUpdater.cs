/*
 * Each frame, writes the empire's cash into UI texts, formatted by LargeNumberHelper with an
 * upper-case unit. Cash shows as 0 while no GameStateUpdater exists. Depending on
 * CombineValueAndDenomination, value and unit go into one Text or are split across two.
 */
using GalneZa.Grunt.Messaging;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Messages;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;
using GalneZa.Pebble.Client.Assets.Code.UI;

namespace GalneZa.Pebble.Client.UI
{
	public class CashTextUpdater : MonoBehaviour
	{
		public bool CombineValueAndDenomination = false;
		public Text NumberValue;
		public Text NumberDemomination;

		public CashTextUpdater()
		{
		}

		void Update()
		{
			double cash = 0;
			if(GameStateUpdater.Instance != null)
			{
				cash = GameStateUpdater.Instance.StarterEmpire.Cash;
			}
			string unit;
			string formattedCash = LargeNumberHelper.toUpperCaseString(cash, out unit);
			// In combined mode NumberDemomination is never written, so it may be left unassigned.
			if (CombineValueAndDenomination) 
			{
				NumberValue.text = Strings.Get("CASH_FORMAT", formattedCash) + " " + unit;
			} 
			else 
			{
				NumberValue.text = Strings.Get("CASH_FORMAT", formattedCash);
				NumberDemomination.text = unit;
			}
		}
	}
}
