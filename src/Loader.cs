/*
 * Full-screen transparent loading window driven through static calls. Push opens at most one: the
 * appearing flag blocks repeats while the coroutine helper is still pending, and Pull closes the
 * open instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loader : Window {
	private static CoroutineWithData cor = null;
	private static Loader instance = null;
	static bool appearing;

	public Image loaderImg;
	public Text loaderLabel;

	public float t = 0;
	public const float animT = 5;

	public override bool isTranspirent { get { return true; } }

	public static void Push(){
		Debug.Log("Loader Push");
		if(instance!=null || appearing) return;
		appearing = true;
		cor = new CoroutineWithData(AppLoader.instance, delegate { 
				instance = WinManager.instance.PushWin(WinType.WinTypeLoader).GetComponent<Loader>();
				cor = null;
				appearing = false;
			});
	}

	public static void Pull(){
		Debug.Log("Loader Pull");
		if(instance!=null){
			instance.backClicked();
			instance = null;
		}
	}

	public override void Start ()
	{
		base.Start ();
		loaderLabel.text = Localization.localize("str_white_second_loading");
		titleBar.gameObject.SetActive (false);
	}
	
	/// <summary>
	/// The image fill grows from 0 to 1 over animT seconds (5), then restarts from empty.
	/// </summary>
	public override void Update (){
		base.Update ();
		t += Time.deltaTime;
		loaderImg.fillAmount = t / animT;
		if (t >= animT) {
			t = 0.0f;
		}
	}
}
