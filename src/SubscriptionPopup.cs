/*
 * Offers a subscription. push sets the info text and a result action; Start builds the product id
 * from two A/B values and shows that product's trial length and cost. buyClicked runs the purchase
 * with a loader and closes on success or cancel. Update eases the popup back to y 0 after a drag,
 * and rulesClicked plays a short bounce.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Belbetra;

public class SubscriptionPopup : Popup, IDragHandler,IBeginDragHandler, IEndDragHandler {
	public Text title;
	public Text info;
	public Text activateFor;
	public Text freeLength;
	public Text forGet;
	public Text importantLabel;
	public Text importantInfoLabel;
	public Text buyBtnLabel;
	public Text costLabel;

	public RectTransform rulesBack;
	public Text rulesLabel;
	public Text relesInfoLabel;

	private System.Action resultAction;

	private ShopItem shopItem;

	/// <summary>
	/// Either flag pauses the return easing in Update.
	/// </summary>
	private bool _startDrag;
	private bool _jampAnim = false;
	private Vector2 _startPosition = new Vector2();
	private Vector2 _lastPosition = new Vector2();

	/// <summary>
	/// Time since the drag ended and the y at that moment; they drive the easing.
	/// </summary>
	private float backAnimTimer = 0;
	private float backAnimStartPos = 0;

	public static SubscriptionPopup push(System.Action _resultAction,string infoText) {
		SubscriptionPopup sp = WinManager.instance.PushWin("Prefabs/popup/SubscriptionPopup").GetComponent<SubscriptionPopup>();
		sp.resultAction = _resultAction;
		sp.info.text = infoText;
		return sp;
	}

	/// <summary>
	/// Builds the in-app product id from two A/B config values: the free-trial length first, then
	/// the price tier. Unknown values fall back to 1 week and tier2, for example giving
	/// "com.ixsavik.belbetra.inapp_subs_1week_free_tier2".
	/// </summary>
	string getInappForAB() {
		string shopID = "com.ixsavik.belbetra.inapp_subs";

		switch (Saves.ABConfig1) {
		case "AB_subscriptio_free_3days":
			shopID += "_3days_free";
			break;
		case "AB_subscriptio_free_1week":
			shopID += "_1week_free";
			break;
		case "AB_subscriptio_free_1month":
			shopID += "_1month_free";
			break;
		default:
			shopID += "_1week_free";
			break;
		}

		switch (Saves.ABConfig2) {
		case "AB_subscriptio_tier1":
			shopID += "_tier1";
			break;
		case "AB_subscriptio_tier2":
			shopID += "_tier2";
			break;
		case "AB_subscriptio_tier3":
			shopID += "_tier3";
			break;
		default:
			shopID += "_tier2";
			break;
		}

		return shopID;
	}

	public override void Start() {
		base.Start();

		isAutoHide = false;

		string shopId = getInappForAB();

		shopItem = ShopConfig.instance.getShopItemForInappId(shopId);

		title.text = Localization.localize("str_get_full_access");
		activateFor.text = Localization.localize("str_activate_subscr_for_get_access_1");
		freeLength.text = shopItem.length;
		forGet.text = Localization.localize("str_activate_subscr_for_get_access_2");
		importantLabel.text = Localization.localize("str_important");
		importantInfoLabel.text = Localization.localize("str_important_text");
		buyBtnLabel.text = Localization.localize("str_full_access");
		costLabel.text = string.Format(Localization.localize("str_cost_label"), Saves.getCost(shopId));

		rulesBack.gameObject.SetActive(false);
	}

	public override void Update() {
		base.Update();

		if (windowFSM.GetState() == eWinState.WinStateWork &&
			!_startDrag && !_jampAnim) {
			// Duration scales with distance, 0.3 s per 310 units: from y 155 it takes 0.15 s, and
			// at 0.075 s prog is 0.5 and y is 77.5. Lerp clamps prog above 1 at y 0.
			if (rt.anchoredPosition.y != 0) {
				backAnimTimer += Time.deltaTime;
				float prog = backAnimTimer / (0.3f*(backAnimStartPos/310f));

				float yPos = Mathf.Lerp(backAnimStartPos, 0, prog);

				rt.anchoredPosition = new Vector2(0, yPos);
			}
		}
	}

	public void buyClicked() {

		// Offline taps do nothing, without a message.
		if (!ServerConnector.isInternetAvailible) {
			return;
		}

		Analitycs.sendEvent("buy_clicked", new Dictionary<string, object>() {
			{ "inapp_id", shopItem.inapp_id }
		});

		Loader.Push();
		// Closes whatever the bool reports; both callbacks pull the loader pushed above.
		Store.instance.BuyProductID(shopItem.inapp_id, delegate(bool suc) {
			Loader.Pull();
			WinManager.instance.PullWin(this);
			Analitycs.sendEvent("offer_bought", new Dictionary<string, object>() {
				{ "inapp_id", shopItem.inapp_id }
			});
		}, delegate() {
			Analitycs.sendEvent("purchase_cancel", new Dictionary<string, object>() {
				{ "inapp_id", shopItem.inapp_id }
			});
			Loader.Pull();
			WinManager.instance.PullWin(this);
		});
	}

	public void OnBeginDrag(PointerEventData eventData) {
		// Only drags starting below screen y 450 count; they stop every animation in
		// AnimationController and pause the easing.
		if (eventData.position.y < 450) {
			AnimationController.instance.DestroyAllAnimation();
			_startPosition = eventData.position;
			_startDrag = true;
		}
	}

	public void OnDrag(PointerEventData eventData) {
	}

	/// <summary>
	/// Records the current y so Update eases back from it.
	/// </summary>
	public void OnEndDrag(PointerEventData eventData) {
		if (_startDrag) {
			backAnimTimer = 0;
			_startDrag = false;
			backAnimStartPos = rt.anchoredPosition.y;
		}
	}

	public void rulesClicked() {
		_jampAnim = true;

		// Over half the usual time, y rises 0 to 40 then falls to 0 (p 0.25 and 0.75 both give
		// 20); the finish callback lets Update resume.
		AnimatedObject ao = new AnimatedObject(rt,AnimationController.animTime*0.5f,delegate {
			_jampAnim = false;
		},delegate(float p) {
			float yPos = 0;
			if (p < 0.5f) {
				yPos = Mathf.Lerp(0,40,p*2);
			} else {
				yPos = Mathf.Lerp(40,0,(p-0.5f)*2);
			}

			rt.anchoredPosition = new Vector2(0, yPos);
		});

		AnimationController.instance.Add(ao);
	}
}
