/*
 * A full-screen video window with no title bar. PlayVideo starts a coroutine that waits for the
 * player to prepare, shows its texture and sets isPlaying. Update takes the player stopping while
 * isPlaying is set as a full play, logs it and opens VideoEndsPopup. The back button appears after
 * 2 s. Each way out sends a video_stop_show event with its own status, and clearing isPlaying
 * before closing keeps Update from also reporting a full play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoWin : Window
{
	public RawImage screenImg;
	public VideoPlayer videoPlayer;

	public Image backBtn;

	private EventDelegate closeDel;
	private bool isPlaying;

	public override void Start()
	{
		base.Start();

		// The back button stays hidden for the first 2 seconds.
		Invoke ("showBtn", 2f);
		Debug.Log("!!!!!!!!!!!!!!!!!!!!!!! Start video_start_show");
		Analitycs.sendEvent ("video_start_show", string.Empty);
	}

	protected override void createTitleBar()
	{
		//нет тайтл-бара
	}


	public override void Update()
	{
		base.Update();

		// isPlaying turns true only after the texture is shown, so the player not yet running
		// during preparation is not taken as an end.
		if (isPlaying && !videoPlayer.isPlaying) {
			Debug.Log("!!!!!!!!!!!!!!!!!!!!!!! Update video_stop_show");

			Analitycs.sendEvent ("video_stop_show", new Dictionary<string, object> {
				{ "status", "full_played" }
			});

			isPlaying = false;

			VideoEndsPopup.push ();
		}
	}

	public void bannerClicked() {
		Debug.Log("!!!!!!!!!!!!!!!!!!!!!!! bannerClicked video_stop_show");
		Analitycs.sendEvent ("video_stop_show", new Dictionary<string, object> {
			{ "status", "video_click" }
		});

		videoPlayer.Stop ();
		isPlaying = false;

		backClicked ();

		Debug.Log("!!!!!!!!!!!!!!!!!!!!!!! bannerClicked video_click");
		Analitycs.sendEvent ("video_click", new Dictionary<string, object> {
			{ "place", "on_video" }
		});
		Application.OpenURL ("http://www.advertised-product.example/?utm_source=aptechka&utm_medium=cpm&utm_content=video&utm_campaign=promo");
	}


	public VideoWin PlayVideo()
	{
		StartCoroutine (PlayVideoEn ());

		return this;
	}

	public VideoWin setCLoseDel(EventDelegate _closeDel) {
		closeDel = _closeDel;

		return this;
	}

	private void showBtn() {
		backBtn.gameObject.SetActive (true);
	}

	/// <summary>
	/// Checks preparation once per second, then assigns the texture and plays again.
	/// </summary>
	IEnumerator PlayVideoEn() {
		videoPlayer.Play ();
		WaitForSeconds wait = new WaitForSeconds (1);
		while (!videoPlayer.isPrepared) {
			yield return wait;
		}

		screenImg.texture = videoPlayer.texture;

		videoPlayer.Play ();

		isPlaying = true;
	}

	public override void backClicked() {
		isPlaying = false;
		Debug.Log("!!!!!!!!!!!!!!!!!!!!!!! backClicked video_stop_show");
		Analitycs.sendEvent ("video_stop_show", new Dictionary<string, object> {
			{ "status", "back_clicked" }
		});

		base.backClicked ();

		// The close delegate is optional and runs after the base close.
		if (closeDel != null) {
			closeDel ();
		}
	}
}
