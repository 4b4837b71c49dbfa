/*
 * Implements a promise type that a Unity coroutine can yield on, with handlers run from the Update
 * loop of a hidden MonoBehaviour rather than at the moment of settling. Resolving or rejecting a
 * Promise sets its state and result, forces progress to 100 and queues ExecuteCallbacks on
 * PromiseMono. Then builds a derived promise whose fate is driven by wrappers added to the
 * parent's success and error lists. A handler that returns a Promise makes the derived promise
 * follow it. Static helpers build promises from timers and from lists of task factories, and scale
 * their progress into a 0 to 100 range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MS.Task
{
    /// <summary>
    /// Hidden component that lazily becomes a singleton and survives scene loads. Promises use it
    /// to defer their handlers to Update and to host timer coroutines.
    /// </summary>
    class PromiseMono : MonoBehaviour
    {
        static PromiseMono _instance = null;

        /// <summary>
        /// Drained front to back on each Update. Actions queued while the queue is being drained
        /// run in the same pass, because the loop checks Count on every iteration.
        /// </summary>
        static List<UnityEngine.Events.UnityAction> _callsOnUpdate = new List<UnityEngine.Events.UnityAction>();
        public static void QueueUpdate(UnityEngine.Events.UnityAction action)
        {
            // The instance is created only while the application is playing, so outside play mode
            // queued actions wait in the list.
            InitializeIfNot();
            _callsOnUpdate.Add(action);
        }

        /// <summary>
        /// Each frame this reports the remaining seconds, clamped at zero, and then calls action
        /// once. Example: seconds 2 at Time.time 10 gives targetTime 12. At 11.5 onCount gets 0.5.
        /// At 12.1 onCount gets 0, the loop breaks and action runs, so a progress listener always
        /// sees zero before the action.
        /// </summary>
        static IEnumerator _CallAfterSeconds(float seconds, UnityEngine.Events.UnityAction action, UnityEngine.Events.UnityAction<float> onCount)
        {
            float targetTime = Time.time + seconds;
            while (true)
            {
                float remain = targetTime - Time.time;
                if (remain < 0)
                    remain = 0;

                if (onCount != null)
                    onCount(remain);

                // 先执行action在结束coroutine，这样可以保证action执行完之前不会出现任务已经执行完的情况
                if (remain <= 0)
                    break;

                yield return null;
            }

            action();
        }

        public static void CallAfterSeconds(float seconds, UnityEngine.Events.UnityAction action, UnityEngine.Events.UnityAction<float> onCount = null)
        {
            InitializeIfNot();
            _instance.StartCoroutine(_CallAfterSeconds(seconds, action, onCount));
        }

        static void InitializeIfNot()
        {
            if (Application.isPlaying && _instance == null)
            {
                _instance = new GameObject("PromiseMono").AddComponent<PromiseMono>();
                DontDestroyOnLoad(_instance.gameObject);
            }
        }

        /// <summary>
        /// Each action is removed only after it has run. Exceptions are logged rather than
        /// rethrown, so one failing action does not stop the rest of the queue.
        /// </summary>
        static void UpdateAndCleanQueue() {
            while (_callsOnUpdate.Count > 0)
            {
                // take out first action
                var action = _callsOnUpdate[0];
                try{
                    action.Invoke();
                }catch(Exception e){
                    Debug.LogException(e);
                }
                _callsOnUpdate.RemoveAt(0);
            }
        }
        
        void Update()
        {
            UpdateAndCleanQueue();
        }
    }

    /// <summary>
    /// Derives from CustomYieldInstruction, so a coroutine that yields this waits until the state
    /// leaves Pending.
    /// </summary>
    public class Promise : UnityEngine.CustomYieldInstruction
    {
        public enum State
        {
            Pending,
            Resolved,
            Rejected
        }

        /// <summary>
        /// The value a handler returns becomes the derived promise's value. If that value is a
        /// Promise, the derived promise follows it instead.
        /// </summary>
        public delegate object EventPromiseSuccess( object value );
        public delegate object EventPromiseError( object error );
        public delegate void ProgressUpdate( int progress );
        public delegate void PromiseAction( PromiseResolver resolver );
        public delegate Promise PromiseTask();

        State _state = State.Pending;
        List<EventPromiseSuccess> _successList = new List<EventPromiseSuccess>();
        List<EventPromiseError> _errorList = new List<EventPromiseError>();
        object _result = null;
        int _progress = 0;
        ProgressUpdate _progressUpdate = null;

        /// <summary>
        /// Keeps QueueExecuteCallbacksIfCan from queuing ExecuteCallbacks again while a run is
        /// already pending. ExecuteCallbacks clears it at the start.
        /// </summary>
        bool _isCallbacksQueued = false;

        #region PromiseResolver

        /// <summary>
        /// Handle passed to a promise's action so it can settle the promise or report progress.
        /// Settling it a second time only logs a warning.
        /// </summary>
        public class PromiseResolver {
            Promise _promise = null;
            public PromiseResolver(Promise promise) {
                _promise = promise;
            }
            public void Resolve(object value)
            {
                _promise.DoResolve(value);
            }
            public void Reject(object reason)
            {
                _promise.DoReject(reason);
            }
            public void UpdateProgress(int progress)
            {
                _promise.UpdateProgress(progress);
            }
        };
        #endregion

        /// <summary>
        /// The action runs synchronously inside the constructor. A throw rejects the promise, but
        /// if it is already settled this only warns. A null action resolves with null at once.
        /// </summary>
        public Promise(PromiseAction action) {
            _state = State.Pending;
            PromiseResolver resolver = new PromiseResolver(this);
            if (action != null)
            {
                try{
                    action(resolver);
                }catch(Exception e){
                    Debug.LogException(e);
                    DoReject(e);
                }
            }
            else
            {
                resolver.Resolve(null);
            }
        }
        public Promise() : this(null){
        }

        // Custom Yield
        public override bool keepWaiting {
            get {
                return _state == State.Pending;
            }
        }

        /// <summary>
        /// A Promise passed as the value is not stored: this promise stays pending and adopts that
        /// promise's outcome through Then. In either branch, handlers are only queued here and
        /// never run synchronously.
        /// </summary>
        void DoResolve(object value) {
            if (_state != State.Pending) {
                Debug.LogWarning( "Only pending promise can be resolved.");
                return;
            }
            if (value is Promise) {
                (value as Promise).Then(( ret ) => { 
                    DoResolve(ret); 
                    return null;
                }, ( err ) =>
                {
                    DoReject(err);
                    return null;
                });
                return;
            }
            _state = State.Resolved;
            _result = value;
            UpdateProgress(100);
            QueueExecuteCallbacks();
        }

        void DoReject(object err) {
            if (_state != State.Pending) {
                Debug.LogWarning( "Only pending promise can be rejected");
                return;
            }
            _state = State.Rejected;
            _result = err;
            UpdateProgress(100);
            QueueExecuteCallbacks();
        }

        /// <summary>
        /// Listeners hear only changes, so setting the same value twice notifies once. No range
        /// clamping is done.
        /// </summary>
        void UpdateProgress(int progress) {
            if (_progress == progress)
                return;

            _progress = progress;
            if (_progressUpdate != null)
                _progressUpdate(progress);
        }

        void QueueExecuteCallbacks() {
            PromiseMono.QueueUpdate(ExecuteCallbacks);
            _isCallbacksQueued = true;
        }

        /// <summary>
        /// Lets a Then added after settling still get its handlers run. Without it, those handlers
        /// would wait for a settle that never comes again.
        /// </summary>
        void QueueExecuteCallbacksIfCan() {
            if (_state == State.Pending)
                return;
            if (_isCallbacksQueued)
                return;
            QueueExecuteCallbacks();
        }
        
        // 用执行futher时传入的权重计算出Promise实际进度
        int MergeProgress(int progress, int weight)
        {
            // Integer division already floors the result. Example: _progress 100, progress 50,
            // weight 100 gives (10000 + 5000) / 200 = 75. With weight 0 the result equals
            // _progress.
            int totalWeight = 100 + weight;
            return Mathf.FloorToInt((_progress * 100 + progress * weight) / totalWeight);
        }
        
        // 处理callback返回值是Promise相关的
        void ProcessCallbackResult(PromiseResolver resolver, object res, int progressWeight)
        {
            // Even the error handler's plain return value resolves the derived promise, so Catch
            // recovers the chain. A returned promise feeds its progress in, weighted by
            // progressWeight.
            if( res is Promise )
            {
                (res as Promise).OnProgress((pgs) =>
                    {
                        resolver.UpdateProgress(MergeProgress(pgs, progressWeight));
                    })
                    .Then((res2) =>
                    {
                        resolver.Resolve(res2);
                        return res2;
                    },
                    (err) =>
                    {
                        resolver.Reject(err);
                        return err;
                    });
            }
            else
            {
                resolver.Resolve(res);
            }
        }

        public Promise Then(EventPromiseSuccess onSuccess, EventPromiseError onError) {
            return Then(onSuccess, onError, 0);
        }

        public Promise Then(EventPromiseSuccess onSuccess, EventPromiseError onError, int progressWeight)
        {
            // Both wrappers are added to their lists whatever this promise's state, so whichever
            // list ExecuteCallbacks drains calls the matching branch.
            return new Promise( (resolver) => {

                // A handler that throws rejects the derived promise with the exception, as an
                // action does in the constructor, and the other handlers still run.
                Action callOnResolved = () => {
                    if( onSuccess != null )
                    {
                        object result;
                        try{
                            result = onSuccess(_result);
                        }catch(Exception e){
                            Debug.LogException(e);
                            resolver.Reject(e);
                            return;
                        }
                        ProcessCallbackResult(resolver, result, progressWeight);
                    }
                    else
                    {
                        resolver.Resolve(_result);
                    }
                };
                Action callOnReject = () => {
                    // With no onError the rejection reason passes through unchanged to the derived
                    // promise. Likewise, with no onSuccess the value passes through.
                    if (onError != null)
                    {
                        object result;
                        try{
                            result = onError(_result);
                        }catch(Exception e){
                            Debug.LogException(e);
                            resolver.Reject(e);
                            return;
                        }
                        ProcessCallbackResult(resolver, result, progressWeight);
                    }
                    else resolver.Reject(_result);
                };

                // The pgs argument is ignored, because MergeProgress reads this promise's own
                // _progress. Example: _progress 40 with weight 100 gives 4000 / 200 = 20 for the
                // derived promise.
                OnProgress((pgs) =>
                {
                    resolver.UpdateProgress(MergeProgress(0, progressWeight));
                });
                // The wrappers' return values are discarded by ExecuteCallbacks. Only the resolver
                // calls inside callOnResolved and callOnReject matter.
                _successList.Add((res) => { callOnResolved(); return res; } );
                _errorList.Add((res) => { callOnReject(); return res; } );
                QueueExecuteCallbacksIfCan();
            });
        }

        public Promise Then(EventPromiseSuccess onSuccess)
        {
            return Then(onSuccess, 0);
        }
        public Promise Then(EventPromiseSuccess onSuccess, int progressWeight)
        {
            return Then(onSuccess, null, progressWeight);
        }

        public Promise Catch(EventPromiseError onError) {
            return Then(null, onError);
        }

        /// <summary>
        /// Listeners are combined into a multicast delegate and are not called with the current
        /// value. Returning this allows a chained Then.
        /// </summary>
        public Promise OnProgress(ProgressUpdate update) {
            _progressUpdate += update;
            return this;
        }

        public State state { get { return _state; } }
        public object result { get { return _result; } }

        /// <summary>
        /// Each handler is removed before it is called, so handlers added during the loop run in
        /// the same pass. Because every Then adds one wrapper to each list, the missing-catch error
        /// is logged only for a rejected promise that has no Then at all.
        /// </summary>
        void ExecuteCallbacks() {
            _isCallbacksQueued = false;
            if (_state == State.Resolved) {
                while (_successList.Count > 0) {
                    EventPromiseSuccess cb = _successList[0];
                    _successList.RemoveAt(0);
                    cb(_result);
                }
            } else if (_state == State.Rejected) {
                if (_errorList.Count > 0) {
                    while (_errorList.Count > 0) {
                        EventPromiseError cb = _errorList[0];
                        _errorList.RemoveAt(0);
                        cb(_result);
                    }
                } else {
                    Debug.LogErrorFormat("Missing Catch for error:{0}", _result);
                }
            }
        }

        public static Promise Resolve( object value ) {
            return new Promise( (resolver) => { 
                resolver.Resolve(value);
            });
        }

        public static Promise Reject( object reason ) {
            return new Promise( (resolver) => { 
                resolver.Reject(reason);
            });
        }

        /// <summary>
        /// Progress comes from the remaining time. Example: seconds 4 with 1 second left gives
        /// floor(100 * 0.75) = 75, and it reaches 100 when zero remains.
        /// </summary>
        public static Promise WaitSeconds(float seconds)
        {
            return new Promise((resolver) => {
                PromiseMono.CallAfterSeconds(seconds,
                    () => {
                        resolver.Resolve(null);
                    },
                    (pgs) => {
                        int progress = Mathf.FloorToInt(100.0f * (1.0f - (pgs / seconds)));
                        resolver.UpdateProgress(progress);
                    }
                );
            });
        }

        /// <summary>
        /// Every factory is invoked synchronously while the promise is built. The first task to
        /// settle decides the outcome, and the shared flag ignores later ones. An empty collection
        /// leaves the promise pending.
        /// </summary>
        public static Promise Race(IEnumerable<PromiseTask> taskes)
        {
            return new Promise( (resolver) => {
                bool resolved = false;
                foreach( var cb in taskes )
                {
                    cb().Then((res) => {
                        if (resolved)
                            return null;

                        resolver.Resolve(res);
                        resolved = true;
                        return null;
                    }, (err) => {
                        if (resolved)
                            return null;

                        resolver.Reject(err);
                        resolved = true;
                        return null;
                    });
                }
            } );
        }
        
        /// <summary>
        /// The collection is counted first and then enumerated again. Each factory is called only
        /// after the previous task resolves. The final result is the last task's value, and the
        /// first rejection rejects the whole sequence.
        /// </summary>
        public static Promise Sequence(IEnumerable<PromiseTask> taskes)
        {
            int taskCount = taskes.Count();
            if(taskCount == 0)
                return Resolve(null);

            return new Promise( (resolver) => {
                int taskIndex = 0;
                var it = taskes.GetEnumerator();
                Action<object> nextStep = null;
                nextStep = (value)=>{
                    // Each task's share is a slice of 0 to 100. Example: with 3 tasks, task index
                    // 1 spans 33 to 66, and sub-progress 50 maps to floor(Lerp(33, 66, 0.5)) = 49.
                    // After the last task, taskIndex equals taskCount, so progressBegin becomes
                    // 100.
                    int progressBegin = Mathf.FloorToInt(taskIndex * 100.0f / taskCount);
                    int progressEnd = Mathf.FloorToInt((taskIndex + 1)  * 100.0f / taskCount);
                    resolver.UpdateProgress(progressBegin);
                    taskIndex++;
                    if( it.MoveNext() ) 
                    {
                        it.Current().OnProgress((pgs) => {
                            float scale = pgs / 100.0f;
                            pgs = Mathf.FloorToInt(Mathf.Lerp(progressBegin, progressEnd, scale));
                            resolver.UpdateProgress(pgs);
                        }).Then((res)=>{
                            nextStep(res); 
                            return null;
                        }, (err)=>{ 
                            resolver.Reject(err);
                            return null;
                        });
                    }
                    else resolver.Resolve(value);
                };
                nextStep(null);
            } );
        }

        /// <summary>
        /// The provider receives the previous step's result, null on the first call, and is called
        /// again after each resolve until it returns null. The promise then resolves with the last
        /// value.
        /// </summary>
        public static Promise Sequence(Func<object, Promise> promiseProvider)
        {
            return new Promise((resolver) =>
            {
                Action<object> nextStep = null;
                nextStep = (value) => {
                    Promise pm = promiseProvider(value);

                    if (pm != null)
                    {
                        pm.Then((res) => {
                            nextStep(res);
                            return res;
                        }, (err) => {
                            resolver.Reject(err);
                            return err;
                        });
                    }
                    else resolver.Resolve(value);
                };
                nextStep(null);
            });
        }

        /// <summary>
        /// Results are stored in factory order, not in completion order. An empty collection
        /// resolves at once with an empty array. The completed flag stops a later success from
        /// resolving after a rejection.
        /// </summary>
        public static Promise All(IEnumerable<PromiseTask> tasks)
        {
            int total = tasks.Count(); 
            int completeCount = 0;
            object[] results = new object[total];
            bool completed = false;

            if (total == 0)
                return Resolve(results);

            return new Promise((resolver) =>
            {
                int i = 0;
                foreach (var cb in tasks)
                {
                    // A per-iteration copy, so each handler writes to its own slot instead of the
                    // final value of i.
                    var index = i;
                    cb().Then((res) =>
                    {
                        results[index] = res;

                        if ((++completeCount) == total && ! completed)
                        {
                            completed = true;
                            resolver.Resolve(results);
                        }
                        return res;
                    }, (err) => {

                        completed = true;
                        resolver.Reject(err);
                        return err;
                    });
                    i ++;
                }
            
            });
        }
    }
  }
