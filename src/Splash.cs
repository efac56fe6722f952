/*
 * Draws the loading splash. Start launches the game-loading coroutine. setProgress sets a new
 * target fraction, and Update eases the bar toward it over 0.4 seconds. hideSplash fades the
 * splash out and then destroys it.
 */
using UnityEngine;

public class Splash : MonoBehaviour {
    private static bool isAppLounched = false;
    public RectTransform rt;
    public RectTransform loaderBack;
    public RectTransform loaderProgress;

    private float currentProgress;
    private float targetProgres;
    private float animProgress;
    private float startProgress;

    private void Start ()
    {
        isAppLounched = false;
        StartCoroutine(AppLoader.instance.StartGame());
    }

    private void Update() {
        
        if (currentProgress < targetProgres) {
            animProgress += Time.deltaTime;
            // Lerp clamps at 1, so after 0.4 s progress equals the target and the loop stops. For
            // example, easing from 0.2 to 0.6, at 0.2 s in the value is 0.4, drawn as 120 px on a
            // 300 px track.
            float progress = Mathf.Lerp(startProgress, targetProgres, animProgress / 0.4f);

            currentProgress = progress;
            loaderProgress.sizeDelta = new Vector2(loaderBack.rect.width * progress, 0f);
        }
    }

    public void setProgress(float t)
    {
        // Snaps the bar to the previous target first, so a call made mid-animation jumps ahead
        // instead of easing on from a partial value.
        loaderProgress.sizeDelta = new Vector2(loaderBack.rect.width * targetProgres, 0f);
        currentProgress = startProgress = targetProgres;
        targetProgres = t;
        animProgress = 0f;
    }

    public void hideSplash()
    {
        AnimatedObject ao = new AnimatedObject(rt, AnimationController.animTime * 2f, delegate
        {
            Destroy(gameObject);
        }, null);
        ao.setAlphaAnimationParam(1f, 0);

        // If the bar is not yet full, it is sent to 1 and the fade is given a timeOut of 0.2.
        if (currentProgress < 1f)
        {
            ao.timeOut = 0.2f;
            setProgress(1f);
        }

        AnimationController.instance.Add(ao);
    }
}
