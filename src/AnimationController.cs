/*
 * Drives simple UI tweens frame by frame. An AnimatedObject holds a RectTransform, a duration, an
 * optional start delay and one animation kind: anchored position, top or bottom offset, opacity,
 * or custom, which only calls the progress callback. A set...Param call picks the kind and snaps
 * the target to its start value. AnimationController's Update advances each registered object by
 * deltaTime over its duration, applies the interpolated state and removes the object once progress
 * reaches 1. DestroyAllAnimation jumps every pending object to its end state and clears the list.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void EventDelegate();
public delegate void ProcessDelegate(float progress);

public enum AnimationType
{
    CUSTOM,
    POSITION,
    TOP_POSITION,
    BOTTOM_POSITION,
    ALPHA
};

//-------------------------------------------------
public class AnimatedObject
{
	public RectTransform rt;
    public EventDelegate endDel;
    public ProcessDelegate processDel;

    public float time;
    /// <summary>
    /// Seconds to wait before progress starts advancing; counted down in Update.
    /// </summary>
    public float timeOut;

    public AnimationType animationType;

    Vector2 startVector;
    Vector2 endVector;

    float startValue;
    float endValue;

    float _progress;

    public AnimatedObject(RectTransform _rt,float _time, EventDelegate _endDel = null, ProcessDelegate _processDel = null)
	{
        animationType = AnimationType.CUSTOM;
        time = _time;
        rt = _rt;
        endDel = _endDel;
        processDel = _processDel;
        _progress = 0f;
        timeOut = 0f;
	}

    public float progress
	{
		get
		{
			return _progress;
		}
		set
		{
            // Each assignment of 1 or more calls endDel, so in Update it fires before
            // setAnimationProgress applies that final frame.
            _progress = Mathf.Clamp(value, 0.0f, 1.0f);  
        
			if (_progress >= 1f && endDel!=null)
			{
                endDel();
			} 
		}
	}

    public void setPosAnimationParam(Vector2 _startPos ,Vector2 _endPos)
    {
        startVector = _startPos;
        endVector = _endPos;
        this.rt.anchoredPosition = _startPos;
        animationType = AnimationType.POSITION;
    }
    public void setTopPosAnimationParam(float _startPos ,float _endPos)
    {
        startValue = _startPos;
        endValue = _endPos;
        this.rt.offsetMax = new Vector2(this.rt.offsetMax.x, startValue);
        animationType = AnimationType.TOP_POSITION;
    }
    public void setBottomPosAnimationParam(float _startPos ,float _endPos)
    {
        startValue = _startPos;   
        endValue = _endPos;
        this.rt.offsetMin = new Vector2(this.rt.offsetMin.x, startValue);
        animationType = AnimationType.BOTTOM_POSITION;
    }
    public void setAlphaAnimationParam(float _startA,float _endA)
    {
        startValue = _startA;
        endValue = _endA;
        Utils.setOpacity(startValue,rt);
        animationType = AnimationType.ALPHA;
    }

    /// <summary>
    /// Expects t from 0 to 1; CUSTOM changes nothing itself and leaves all work to processDel.
    /// </summary>
    public void setAnimationProgress(float t)
    {
        switch(animationType)
        {
        case AnimationType.POSITION:
                rt.anchoredPosition = Vector2.Lerp(startVector,endVector,t);
                break;
        case AnimationType.TOP_POSITION:
            rt.offsetMax = new Vector2(this.rt.offsetMax.x, Mathf.Lerp(startValue,endValue,t));
            break;
        case AnimationType.BOTTOM_POSITION:
            rt.offsetMin = new Vector2(this.rt.offsetMin.x, Mathf.Lerp(startValue,endValue,t));
            break;
        case AnimationType.ALPHA:
            Utils.setOpacity(Mathf.Lerp(startValue,endValue,t),rt);
            break;
        case AnimationType.CUSTOM:
            break;
        }
        if(this.processDel != null) this.processDel(t);
    }

};

//------------------------------------------
public class AnimationController : MonoBehaviour {
	public static AnimationController instance;
    public static float animTime = 0.2f;
	
	private List<AnimatedObject> animatedObjects = new List<AnimatedObject>();

	public void Awake()
	{
		instance = this;
	}

	void Update () {
        for (int i = 0; i < animatedObjects.Count; i++)
        {
            AnimatedObject animatedObject = animatedObjects[i];

            // A frame spent on the delay does not advance progress, even if the remaining delay
            // drops below zero.
            if (animatedObject.timeOut > 0f)
            {
                animatedObject.timeOut -= Time.deltaTime;
                continue;
            } else {
                // Progress grows by deltaTime divided by the duration; for example, time 0.2 at
                // 0.05 s per frame finishes on the fourth frame.
                animatedObject.progress += Time.deltaTime / animatedObject.time;
                animatedObject.setAnimationProgress(animatedObject.progress);
                if (animatedObject.progress >= 1f)
                {
                    animatedObjects.RemoveAt(i);
                    // Stepping back keeps the element that shifted into slot i from being skipped.
                    i--;
                }
            }
        }
	}

	public void Add(AnimatedObject _animatedObject)
	{
        animatedObjects.Add(_animatedObject);
	}
	
	public int CountAnimatedObject()
	{
		return animatedObjects.Count;
	}

	public void DestroyAllAnimation()
	{
        foreach (AnimatedObject animatedObject in animatedObjects)
        {
            animatedObject.timeOut = 0f;
            // Setting progress to 1 fires each endDel, and the final state is applied even to
            // objects still waiting on their delay.
            animatedObject.progress = 1f;
            animatedObject.setAnimationProgress(animatedObject.progress);
        }
		animatedObjects.Clear();
	}
}
