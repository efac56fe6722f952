using UnityEngine;
using UnityEngine.UI;

public enum eWinState
{
	WinStateNone,
	WinStateAppear,
	WinStateWork,
	WinStateDisappear,
	WinStateClosed
}

/// <summary>
/// Life-cycle state of a window, ticked by Window.Update.
/// </summary>
public class WindowFSM
{
	private eWinState state = eWinState.WinStateNone;

	public eWinState GetState() {
		return state;
	}

	public void SetState(eWinState _state) {
		state = _state;
	}
}

/// <summary>
/// Base of every screen and popup. WinManager keeps the windows on a stack; a window slides in from
/// appearTranslation, works, and slides out toward disappearTranslation before it is destroyed.
/// </summary>
public class Window : MonoBehaviour
{
	public enum eTranslation
	{
		TranslationTop,
		TranslationBottom
	}

	public virtual bool isTranspirent { get { return false; } }
	public virtual eTranslation appearTranslation { get { return eTranslation.TranslationBottom; } }
	public virtual eTranslation disappearTranslation { get { return eTranslation.TranslationBottom; } }

	protected bool isOverlayMainMenu = false;
	protected TitleBar titleBar;
	protected RectTransform rt;
	[SerializeField]
	protected Image image;
	protected WindowFSM windowFSM = new WindowFSM();

	private float animationEndPosDelta = 0;

	public Window() : base() {}

	public void Awake() {
		rt = GetComponent<RectTransform>();
	}

	public virtual void Start() {
		createTitleBar();
		checkVeryLongScreen();
		// A window that does not cover the main menu ends above it.
		if (!isOverlayMainMenu)
			rt.offsetMin = new Vector2(rt.offsetMin.x, MainMenu.instance.GetComponent<RectTransform>().rect.height);
	}

	public virtual void Update() {
		switch (windowFSM.GetState()) {
		case eWinState.WinStateNone:
			windowFSM.SetState(eWinState.WinStateAppear);
			active();
			AnimatedObject ao = new AnimatedObject(rt, AnimationController.animTime, () => {
				if (windowFSM.GetState() == eWinState.WinStateAppear) {
					windowFSM.SetState(eWinState.WinStateWork);
					WinManager.instance.windowAppeared(this);
				}
			});
			ao.setPosAnimationParam(translationPos(appearTranslation), new Vector2(0, animationEndPosDelta));
			AnimationController.instance.Add(ao);
			break;
		}
	}

	/// <summary>
	/// Slides the window out; WinManager has already taken it off the stack.
	/// </summary>
	public void disappear() {
		windowFSM.SetState(eWinState.WinStateDisappear);
		AnimatedObject ao = new AnimatedObject(rt, AnimationController.animTime, () => {
			if (windowFSM.GetState() == eWinState.WinStateDisappear) {
				windowFSM.SetState(eWinState.WinStateClosed);
				Destroy(gameObject);
			}
		});
		ao.setPosAnimationParam(rt.anchoredPosition, translationPos(disappearTranslation));
		AnimationController.instance.Add(ao);
	}

	private Vector2 translationPos(eTranslation translation) {
		float h = WinManager.instance.canvasSize.y;
		return new Vector2(0, translation == eTranslation.TranslationTop ? h : -h);
	}

	public void setAnimationEndPosDelta(float delta) {
		animationEndPosDelta = delta;
	}

	public virtual void active() {
	}

	public virtual void disactive() {
	}

	public virtual void willAppear() {
	}

	public virtual void willDisappear() {
	}

	public virtual void backClicked() {
		WinManager.instance.PullWin(this);
	}

	/// <summary>
	/// The phone's back key on the top window.
	/// </summary>
	public virtual void esqapeClicked() {
		backClicked();
	}

	public virtual void processSignal(string signal) {
	}

	/// <summary>
	/// Screens taller than the canvas get the extra height, so the window still reaches the bottom.
	/// </summary>
	protected virtual void checkVeryLongScreen() {
		float visibleHeight = WinManager.instance.canvasSize.x * Screen.height / Screen.width;
		if (visibleHeight > WinManager.instance.canvasSize.y)
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y + visibleHeight - WinManager.instance.canvasSize.y);
	}

	protected virtual void createTitleBar() {
		GameObject go = PrefabWorkController.Instantiate("Prefabs/elements/TitleBar");
		go.transform.SetParent(transform, false);
		titleBar = go.GetComponent<TitleBar>();
	}

	/// <summary>
	/// A tab button in the title area at slot index.
	/// </summary>
	protected TherapyScenarioBtn createTopBtn(string text, int index, float width, BtnClickDelegate del) {
		GameObject go = PrefabWorkController.Instantiate("Prefabs/elements/TherapyScenarioBtn");
		go.transform.SetParent(titleBar.transform, false);
		TherapyScenarioBtn btn = go.GetComponent<TherapyScenarioBtn>();
		btn.rt.anchoredPosition = new Vector2(index * width, btn.rt.anchoredPosition.y);
		btn.rt.sizeDelta = new Vector2(width, btn.rt.sizeDelta.y);
		btn.setText(text);
		btn.setDelegate(del);
		return btn;
	}
}
