/*
 * Drives one business row from the simulated empire: each frame UpdateView reads level, cash,
 * timer and counts and rewrites the row's texts, fills and button states. setViewState swaps
 * between the owned and unowned layouts by tag. OnBuyMultiplierUpdated stores the requested buy
 * count in baseMultiplier. UpdateView resolves it into lastMultiplier and the cost shown, and Buy
 * spends that count. The click handlers also complete tutorial steps and play sounds through
 * ScreenManager.
 */
using GalneZa.Grunt.Messaging;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.Messages;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using System;
using UnityEngine;
using UnityEngine.UI;
using GalneZa.Pebble.Client.Tutorial;

namespace GalneZa.Pebble.Client.UI
{
	public class BusinessView : MonoBehaviour
	{
		/// <summary>
		/// Timer totals are in TimeSpan ticks (10,000,000 per second), so this is a quarter second;
		/// below it, a business with a manager shows a full bar with the bubble effect instead of a
		/// moving fill.
		/// </summary>
		public const float SUPER_FAST_INTERVAL = 2500000f;
		/// <summary>
		/// Children with this tag are active only while the business level is zero; children with
		/// OWNED_UI_TAG are active only while it is above zero.
		/// </summary>
		public const string UNOWNED_UI_TAG = "UnownedBusinessUI";
		public const string OWNED_UI_TAG = "OwnedBusinessUI";

		private Button activateButton;
		private Button buyButton;
		private TutorialHelper tutorialHelper;

		// Inspector variables
		public BusinessType BusinessType;
		public Sprite buyEnabledBorderSprite;
		public Sprite buyDisabledBorderSprite;
		public Sprite iconSprite;
		public Sprite iconSpriteDesaturated;

		/// <summary>
		/// Stays false while Init runs its first UpdateView, so the manager indicator starts off;
		/// Start sets it true afterwards, and TurnEffectsOnOff can change it.
		/// </summary>
		private bool isEffectsOn = false;

		[HideInInspector]
		public int total;
		Text txtBuy;
		Text txtBuyMutliplier;
		Text txtCost;
		Text txtCostDenomination;
		Text txtMaxedOut;
		Transform timerRoot;
		Text txtTimer;
		Text txtBusinessCount;
		Image imgCountFill;
		Image iconBorder;
		Image iconImage;
		Image imgTimerFill;
		Transform bubbleEffect;
		GameObject managerOwnedEffect;
		Text txtCashRevenue;
		float startWidth;
		float imgTimerRight;

		/// <summary>
		/// -1 means buy as many as current cash allows; any other value is used directly as the buy
		/// count.
		/// </summary>
		private int baseMultiplier;
		/// <summary>
		/// Count resolved by the latest UpdateView and used by Buy; it is 0 at max level.
		/// </summary>
		private int lastMultiplier;

		private Text txtOriginalCost;
		private Text txtOriginalCostDenomination;

		public GameObject LeafEffectPrefab;

		public enum BusinessViewState
		{
			UNBOUGHT,
			BOUGHT
		}

		public Animator animCircleEffect;

		private BusinessViewState viewState;

		/// <summary>
		/// Returns the instance of the simulated client's business empire object.
		/// </summary>
		private BusinessEmpire Empire
		{
			get
			{
				return GameStateUpdater.Instance.StarterEmpire;
			}
		}

		/// <summary>
		/// Returns the instance of the simulated client's user object.
		/// </summary>
		private User User
		{
			get
			{
				return GameStateUpdater.Instance.User;
			}
		}

		private void Start()
		{
			Init();
			isEffectsOn = true;
		}

		/// <summary>
		/// Initializes the BusinessView
		/// </summary>
		private void Init()
		{
			// Needs a GameObject named System with a TutorialHelper, and every lookup below uses a
			// fixed child path; a missing path makes GetComponent throw on a null Transform.
			tutorialHelper = GameObject.Find("System").GetComponent<TutorialHelper> ();
			txtBuy = transform.Find("BuyPanel/BuyButton/BuyText").GetComponent<Text>();
			txtBuyMutliplier = transform.Find("BuyPanel/BuyButton/MultiplierText").GetComponent<Text>();
			txtCost = transform.Find("BuyPanel/BuyButton/CostText").GetComponent<Text>();
			txtCostDenomination = transform.Find("BuyPanel/BuyButton/AmountDenomination").GetComponent<Text>();
			imgTimerFill = transform.Find("CashProgress/ProgressFill").GetComponent<Image>();
			bubbleEffect = transform.Find("CashProgress/BubbleAnimEffect");
			txtTimer = transform.Find("TimerPanel/TimerText").GetComponent<Text>();
			txtBusinessCount = transform.Find("BusinessCountPanel/CountText").GetComponent<Text>();
			imgCountFill = transform.Find("BusinessCountPanel/Fill").GetComponent<Image>();
			txtCashRevenue = transform.Find("CashProgress/CashRevenueText").GetComponent<Text>();
			buyButton = transform.Find("BuyPanel/BuyButton").GetComponent<Button>();
			activateButton = transform.Find("IconBorder/IconGlow").GetComponent<Button>();
			managerOwnedEffect = transform.Find("IconBorder/CircleAnimEffect").gameObject;
			iconImage = transform.Find("IconBorder/Icon").GetComponent<Image>();
			iconBorder = transform.Find("IconBorder").GetComponent<Image>();
			txtOriginalCost = transform.Find("BuyPanel/BuyButton/OriginalCost").GetComponent<Text>();
			txtOriginalCostDenomination = transform.Find("BuyPanel/BuyButton/OriginalCostDenomination").GetComponent<Text>();
			txtMaxedOut = transform.Find("BuyPanel/BuyButton/MaxedOut").GetComponent<Text>();
			timerRoot = transform.Find("TimerPanel");
			
			// Find child text
			Text txtBusinessName = transform.Find("BuyPanel/BuyButton/BusinessName").GetComponent<Text>();
			txtBusinessName.text = Strings.Get(BusinessType);
			
			// Find child fill
			startWidth = imgTimerFill.rectTransform.rect.width;
			imgTimerRight = imgTimerFill.rectTransform.rect.xMax;
			
			// The opposite of the level's state, so that the first UpdateView applies its layout.
			viewState = Empire.GetBusinessLevel(BusinessType) > 0 ? BusinessViewState.UNBOUGHT : BusinessViewState.BOUGHT;
			UpdateView();
		}

		private void Update()
		{
			UpdateView();
		}
		
		/// <summary>
		/// Returns the current visibility state of this business object.
		/// </summary>
		private BusinessViewState getViewState(){
			return this.viewState;
		}

		/// <summary>
		/// Sets the current visibility state of this business object to the input state.
		/// </summary>
		/// <param name="state"></param>
		private void setViewState(BusinessViewState state){
			if (viewState == state)
				return;

			switch(state){
			case BusinessViewState.BOUGHT:
				// Passing true also visits inactive children, which matters because the layout
				// being shown is currently inactive.
				foreach (Transform transform in this.gameObject.GetComponentsInChildren<Transform>(true)) {
					if (transform.CompareTag (UNOWNED_UI_TAG)) {
						transform.gameObject.SetActive (false);
					} else if (transform.CompareTag (OWNED_UI_TAG)) {
						transform.gameObject.SetActive (true);
					}
				}
				this.iconImage.sprite = iconSprite;
				break;

			case BusinessViewState.UNBOUGHT:
				foreach (Transform transform in this.gameObject.GetComponentsInChildren<Transform>(true)) {
					if (transform.CompareTag (UNOWNED_UI_TAG)) {
						transform.gameObject.SetActive (true);
					} else if (transform.CompareTag (OWNED_UI_TAG)) {
						transform.gameObject.SetActive (false);
					}
				}
				this.iconImage.sprite = iconSpriteDesaturated;
				// Only disabled here; UpdateBoughtState sets it again every frame once the level
				// is above zero.
				activateButton.interactable = false;
				break;

			}

			// Stored after the swap, so a repeated call with the same state returns early.
			this.viewState = state;
		}

		public void UpdateView()
		{
			// Change the current image depending on the business type
			int currBusinessLevel = Empire.GetBusinessLevel(BusinessType);
			// Init sets viewState against the level, so the first call applies the layout.
			if (currBusinessLevel > 0 && getViewState() == BusinessViewState.UNBOUGHT) {
				this.setViewState (BusinessViewState.BOUGHT);
			} else if (currBusinessLevel == 0 && getViewState() != BusinessViewState.UNBOUGHT) {
				this.setViewState (BusinessViewState.UNBOUGHT);
			}

			// New cost stuff
			double cost = 0;
			lastMultiplier = baseMultiplier;
			if(baseMultiplier == -1)
			{
				double cash = Empire.Cash;
				// At max level nothing more can be bought, so both count and cost are zeroed.
				if(currBusinessLevel == BusinessStats.MAX_BUSINESS_LEVEL)
				{
					lastMultiplier = 0;
					cost = 0;
				}
				else
				{
					// Going to buy just one
					int mult = 1;
					cost = Empire.getCost(BusinessType, mult);
					// Grows the count while the next bulk price still fits; a price exactly equal
					// to cash is accepted. With cash 100 and prices 10, 25, 45, 70, 105 for 1 to 5
					// units, the loop stops at mult 4 with cost 70. If even one unit is
					// unaffordable the count stays 1 and the check below disables the button.
					while(cost < cash)
					{
						double nextCost = Empire.getCost(BusinessType, mult+1);
						if(nextCost > cash)
							break;

						cost = nextCost;
						mult++;
					}
					lastMultiplier = mult;
				}
			}
			else
			{
				cost = Empire.getCost(BusinessType, lastMultiplier);
			}
			
			// The zero cost from the max-level branch counts as affordable here.
			if(cost <= Empire.Cash)
			{
				buyButton.interactable = true;
				iconBorder.sprite = buyEnabledBorderSprite;
				// These steps are completed on every frame the condition holds; lemonade also
				// needs cash above 4.2.
				if (BusinessType == BusinessType.LEMONADE && Empire.Cash > 4.2f) {
					tutorialHelper.CompleteStep (User, MainTutorialStep.SALE_DIG);
				} else if (BusinessType == BusinessType.CUPCAKE) {
					tutorialHelper.CompleteStep (User, MainTutorialStep.CUPCAKE_DIG);
				}
			}
			else
			{
				buyButton.interactable = false;
				iconBorder.sprite = buyDisabledBorderSprite;
			}
			
			switch (this.viewState) {
			case BusinessViewState.UNBOUGHT:
				UpdateUnboughtState(cost);
				break;

			case BusinessViewState.BOUGHT:
				UpdateBoughtState(currBusinessLevel, cost);
				break;
			}
			
			// Turn the manager ownership indicator on or off
			var business = Empire.getBusiness (BusinessType);
			// Only a business that is owned, has a manager and has effects on counts as on.
			var managerState = currBusinessLevel > 0 && business.HasManager && isEffectsOn;
			// SetActive is called only when the wanted state differs from the current one.
			if(managerState != managerOwnedEffect.activeSelf)
				managerOwnedEffect.SetActive (managerState);
		}

		/// <summary>
		/// Updates the visuals for when the businesses has not been bought yet.
		/// </summary>
		/// <param name="cost"></param>
		private void UpdateUnboughtState(double cost){
			

			string unit;
			
			// New cost text
			txtOriginalCost.text = Strings.Get("CASH_FORMAT", LargeNumberHelper.toString(cost, out unit));
			// Only the original-cost fields of the unowned layout are written; the owned layout's
			// cost texts are left alone.
			txtOriginalCostDenomination.text = unit;
		}

		/// <summary>
		/// Updates the visuals for when the business has been bought and can generate income.
		/// </summary>
		/// <param name="currBusinessLevel"></param>
		/// <param name="cost"></param>
		private void UpdateBoughtState(int currBusinessLevel, double cost){
			var business = Empire.getBusiness(BusinessType);

			// If business has been maxed out, show MAX stamp instead of buy cost. Else, hide the stamp.
			if (Empire.GetBusinessLevel(BusinessType) >= BusinessStats.MAX_BUSINESS_LEVEL)
			{
				txtMaxedOut.gameObject.SetActive(true);
				txtBuy.gameObject.SetActive(false);
				txtBuyMutliplier.gameObject.SetActive(false);
				txtCost.gameObject.SetActive(false);
				txtCostDenomination.gameObject.SetActive(false);
			}
			else
			{
				txtMaxedOut.gameObject.SetActive(false);
			}
			
			// Buy with multiplier text
			txtBuyMutliplier.text = Strings.Get("MULTIPLIER", lastMultiplier);
			
			// New cost text
			string unit;
			txtCost.text = Strings.Get("CASH_FORMAT", LargeNumberHelper.toString(cost, out unit));
			txtCostDenomination.text = unit;
			
			// Timer (hidden when the interval is shorter than a second)
			long timeLeft = Empire.GetTimeLeft(BusinessType);
			long total = Empire.GetTimerTotal(BusinessType);
			// Totals are in ticks, so an interval under one second hides the countdown panel.
			if(total < TimeSpan.TicksPerSecond)
			{
				timerRoot.gameObject.SetActive(false);
			}
			else
			{
				TimeSpan span = new TimeSpan(timeLeft);
				txtTimer.text = Strings.FormatTimeLeft(span);
			}
			
			// Business count
			txtBusinessCount.text = Convert.ToString(business.Count);
			// Progress fill
			int nextUnlock = Empire.GetNextUnlock(BusinessType);
			float countPercDone = 0f;
			// -1 from GetNextUnlock is read as no further unlock and fills the bar; a next unlock
			// of 0 leaves the fraction at 0, which hides the fill.
			if(nextUnlock == -1)
			{
				countPercDone = 1f;
			}
			else if(nextUnlock > 0)
			{
				int prevUnlock = Empire.GetPrevUnlock(BusinessType);
				// Fraction of the way from the previous unlock to the next: previous 25, next 50
				// and count 30 give (30-25)/(50-25) = 0.2.
				if(prevUnlock > 0)
					countPercDone = (float)(business.Count - prevUnlock) / (float)(nextUnlock - prevUnlock);
				else
					countPercDone = (float)business.Count / (float)nextUnlock;
			}
			if(countPercDone > 0)
			{
				this.imgCountFill.gameObject.SetActive(true);
				RectTransform barRect = (RectTransform) imgCountFill.transform.parent.transform;
				// The fill width is that fraction of the parent bar's width, anchored at the left
				// edge.
				this.imgCountFill.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, countPercDone * barRect.rect.width);
			}
			else
			{
				this.imgCountFill.gameObject.SetActive(false);
			}
			// Update the next unlock value
			if(nextUnlock > -1)
			{
				ScreenManager.instance.UpdateNextUnlockValue(nextUnlock, BusinessType);
			}
			
			// Activation interval indicator
			activateButton.interactable = (currBusinessLevel > 0);
			
			RectTransform parent = (RectTransform) this.imgTimerFill.transform.parent.transform;
			// Elapsed share of the current interval; a finished cycle (exactly 1) is drawn as
			// empty rather than full.
			float percDone = (float)(total - timeLeft) / (float)total;
			if(percDone == 1f)
				percDone = 0f;
			
			if(business.HasManager && total < SUPER_FAST_INTERVAL)
			{
				percDone = 1f;
				
				bubbleEffect.gameObject.SetActive(true);
			}
			else
			{
				bubbleEffect.gameObject.SetActive(false);
			}
			
			float MIN_TIMER_FILL = 0.2f;
			// Pulls small nonzero fills toward 0.2 by two thirds of the gap, so 0.05 becomes 0.05
			// + 0.15/1.5 = 0.15 and a newly started timer stays visible.
			if(percDone > 0 && percDone < MIN_TIMER_FILL)
			{
				percDone += (MIN_TIMER_FILL - percDone) / 1.5f;
			}
			
			// The fill reaches at most 99% of the parent's width.
			this.imgTimerFill.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, parent.rect.width * .99f * percDone);
			
			double perInterval = business.GetRevenueDisplay();
			string timeUnit = "REVENUE_PER_INTERVAL";
			if(business.HasAccountant)
			{
				timeUnit = "REVENUE_PER_SEC";
				// 10,000,000 ticks per second divided by the interval gives intervals per second,
				// so 50 per interval with a 20,000,000-tick interval shows 25 per second.
				perInterval = perInterval * (10000000.0 / business.getInterval());
			}
			
			string unitCashPerTime;
			string cashPerTime = Strings.Get("CASH_FORMAT", LargeNumberHelper.toString(perInterval, out unitCashPerTime));
			txtCashRevenue.text = Strings.Get(timeUnit, cashPerTime, unitCashPerTime);
		}

		public void Activate()
		{
			// The click sound plays only for a manual start of an idle business: no manager and no
			// time left.
			if(ProfileView.IsSoundEnabled() && !Empire.getBusiness(BusinessType).HasManager && Empire.GetTimeLeft(BusinessType) <= 0)
			{
				ScreenManager.Instance.businessActivateClick.Play();
			}

			if (BusinessType == BusinessType.LEMONADE && User.MainTutorialStep == MainTutorialStep.LEMONADE_CLICK)
			{
				tutorialHelper.CompleteStep (User, MainTutorialStep.LEMONADE_CLICK);
				// After the step is completed, the screen manager shows whichever step the user is
				// now on.
				ScreenManager.Instance.showTutorialStep (User.MainTutorialStep);
			}
			if (BusinessType == BusinessType.CUPCAKE && User.MainTutorialStep == MainTutorialStep.CUPCAKE_BUY)
			{
				tutorialHelper.CompleteStep (User, MainTutorialStep.CUPCAKE_BUY);
				ScreenManager.Instance.showTutorialStep (User.MainTutorialStep);
			}

			
			// The activation itself runs after the tutorial checks, whether or not a step was
			// completed.
			Empire.Activate(BusinessType);
		}

		public void Buy()
		{
			if(ProfileView.IsSoundEnabled())
			{
				ScreenManager.Instance.buttonClick.Play();
			}


			// Buys lastMultiplier from the latest UpdateView, so the amount matches the count and
			// cost the button last showed.
			Empire.Buy(BusinessType, lastMultiplier);

			CreateLeafEffect ();

			if (BusinessType == BusinessType.LEMONADE) 
			{
				tutorialHelper.CompleteStep (User, MainTutorialStep.LEMONADE_BUY);
			}
			else if (BusinessType == BusinessType.CUPCAKE) 
			{
				tutorialHelper.CompleteStep (User, MainTutorialStep.CUPCAKE_CLICK);
			}

		}

		// Create a particle effect when the buy button is pressed
		private void CreateLeafEffect()
		{
			GameObject effect = Instantiate (LeafEffectPrefab);
			effect.transform.SetParent (iconBorder.transform, false);
			// Each effect is parented to the icon border, keeping its local layout, and destroyed
			// after three seconds.
			Destroy (effect, 3f);
		}
		
		public void OnBuyMultiplierUpdated(int multiplier)
		{
			// Only stored; the next UpdateView turns it into lastMultiplier and the displayed
			// cost.
			baseMultiplier = multiplier;
		}

		/// <summary>
		/// Applies the same manager-indicator rule as UpdateView at once, without waiting for the
		/// next frame.
		/// </summary>
		public void TurnEffectsOnOff(bool isOn)
		{
			isEffectsOn = isOn;
			var business = Empire.getBusiness (BusinessType);
			int currBusinessLevel = Empire.GetBusinessLevel(BusinessType);
			var managerState = currBusinessLevel > 0 && business.HasManager && isOn;
			if(managerState != managerOwnedEffect.activeSelf)
				managerOwnedEffect.SetActive (managerState);
		}

	}
}
