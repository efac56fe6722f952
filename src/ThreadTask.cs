/*
 * Runs a delegate on a new background thread as soon as the task is built, and lets a Unity
 * coroutine poll IsDone once per frame through WaitFor until that thread ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class ThreadTask
{
    private object m_Handle = new object();
    private bool m_IsDone = false;
    System.Threading.Thread m_Thread = null;
    private EventDelegate threadFunc;

    public bool IsDone
    {
        get
        {
            bool tmp;
            lock (m_Handle)
            {
                tmp = m_IsDone;
            }
            return tmp;
        }
        set
        {
            lock (m_Handle)
            {
                m_IsDone = value;
            }
        }
    }
    public ThreadTask(EventDelegate _threadFunc)
    {
		
        threadFunc = _threadFunc;
        m_Thread = new System.Threading.Thread(Run);
        m_Thread.Start();
    }
    public IEnumerator WaitFor()
    {
        while (!IsDone)
        {
            yield return null;
        }
    }
    private void Run()
    {
        try
        {
            threadFunc();
        }
        finally
        {
            // Set in finally, so WaitFor ends even when threadFunc throws; the exception itself is
            // not handled here.
            IsDone = true;
        }
    }
}
