/*
 * Wraps three coroutine patterns behind constructors that each start their coroutine on the given
 * owner right away and expose its handle. The patterns feed a sequence's items to a callback over
 * several frames, call back after a timeout, or call back at the end of the current frame.
 */
using UnityEngine;
using System.Collections;

public delegate void SetResultDel(object result);
public delegate void TimeOutDel();

public class CoroutineWithData
{ 
	private SetResultDel resultDel;
	private TimeOutDel timeOutDel;
	private IEnumerable target;
	
	public CoroutineWithData(MonoBehaviour owner, IEnumerable _target, SetResultDel _resultDel)
	{
		target = _target;
		resultDel = _resultDel;
		coroutine = owner.StartCoroutine(Run());
	}
	
	public CoroutineWithData(MonoBehaviour _owner, float _timeout, TimeOutDel _timeOutDel)
	{
		timeOutDel = _timeOutDel;
		coroutine = _owner.StartCoroutine(TimeOut(_timeout));
	}

	public CoroutineWithData(MonoBehaviour _owner, TimeOutDel _timeOutDel)
	{
		timeOutDel = _timeOutDel;
		coroutine = _owner.StartCoroutine(NextFrame());
	}
	
	public Coroutine coroutine { get; private set; }
	
	/// <summary>
	/// Waits one frame, then 0.3 real seconds unaffected by timeScale, then passes the items. It
	/// yields after every fourth item; ten items yield after the 4th and 8th. A final null marks
	/// the end, so a null item looks the same as completion.
	/// </summary>
	IEnumerator Run()
	{
		yield return null;
		
		var e = target.GetEnumerator();
		yield return new WaitForSecondsRealtime(0.3f);

		int skippedFrames = 0;
		
		while (e.MoveNext())
		{				
			resultDel(e.Current);

			skippedFrames++;
			if(skippedFrames > 3)
			{
				skippedFrames = 0;
				yield return null;
			}
		}
		
		resultDel(null);
	}
	
	IEnumerator TimeOut(float _timeout)
	{
		// Uses scaled time, so a timeScale of 0 holds the callback back.
		yield return new WaitForSeconds(_timeout);
		timeOutDel();
	}

	IEnumerator NextFrame()
	{
		yield return new WaitForEndOfFrame();
		timeOutDel();
	}
}
