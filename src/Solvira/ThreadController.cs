/*
 * Component that owns one background thread at a time, created by the static Instantiate on a new
 * child GameObject. StartThread runs the action on a new thread, catches aborts and other
 * exceptions, then runs the optional callback whether the action finished, threw or was aborted.
 * StopThread aborts a live thread and resets the state. OnApplicationQuit calls StopThread when
 * the last StartThread asked for it.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Solvira
{
    public class ThreadController : MonoBehaviour
    {
        public delegate void ThreadAction();

        private Thread _thread;

        private bool _isThreadStarted;

        private bool _secureForceQuit;

        public static ThreadController Instantiate(Transform parent, string genratedObjectName)
        {
            GameObject controllerObject = new GameObject(genratedObjectName);
            controllerObject.transform.SetParent(parent);
            ThreadController threadController = controllerObject.AddComponent<ThreadController>();
            threadController.Init();
            return threadController;
        }

        private void Init()
        {
            _thread = null;
            _isThreadStarted = false;
        }

        public Thread StartThread(ThreadAction threadAction, ThreadAction threadCancelledAction = null, bool secureForceQuit = true)
        {
            // Each call overwrites _thread and the quit setting without stopping an earlier
            // thread, so only the last started thread is tracked.
            _secureForceQuit = secureForceQuit;
            _thread = new Thread(() =>
            {
                try
                {
                    // Set inside the new thread, so IsRunning can be false right after StartThread
                    // until the thread actually begins.
                    _isThreadStarted = true;
                    threadAction();
                }
                catch (ThreadAbortException)
                {
                    _thread = null;
                    _isThreadStarted = false;
                    // Cancels the automatic re-raise of the abort, so execution goes on to the
                    // callback.
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    // Clears the controller state without aborting this thread, so the cancel
                    // callback still runs.
                    _thread = null;
                    _isThreadStarted = false;
                }

                if (threadCancelledAction != null)
                {
                    threadCancelledAction();
                }
            });
            _thread.Start();
            return _thread;
        }

        public bool IsRunning()
        {
            // _isThreadStarted stays true after normal completion, so IsAlive is what reports a
            // finished thread as not running.
            return _isThreadStarted && _thread != null && _thread.IsAlive;
        }

        public void StopThread()
        {
            if (IsRunning())
            {
                _thread.Abort();
            }

            // State is reset even when nothing was running, leaving the controller ready for
            // another StartThread.
            _thread = null;
            _isThreadStarted = false;
        }

        private void OnApplicationQuit()
        {
            if (_secureForceQuit)
            {
                StopThread();
            }
        }
    }

}
