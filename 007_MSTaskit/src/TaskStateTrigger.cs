/*
 * The "State" trigger is satisfied once every string state configured for the task is active.
 * States are switched from outside through SetStateActive. CheckStates stops at the first inactive
 * state and queues a callback on it. When that state turns active, the callback re-runs
 * CheckStates from the start. Waiting therefore moves one state at a time until all are active,
 * and only then calls ctx.Active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MS.Taskit
{
    public class TaskStateTrigger : ITrigger
    {
        private const string NAME = "State";
        public string name { get { return NAME; } }
        /// <summary>
        /// Task ID to the states it needs.
        /// </summary>
        Dictionary<int, string[]> _dependStates = new Dictionary<int, string[]>();
        /// <summary>
        /// State to callbacks waiting for it to turn active; each list is removed once it runs.
        /// </summary>
        Dictionary<string,  List<UnityEngine.Events.UnityAction>> _stateActiveCalls = new Dictionary<string, List<UnityEngine.Events.UnityAction>>();
        HashSet<string> _activeStateIds = new HashSet<string>();

        public void ConfigRequireStates(int taskId, string[] states)
        {
            _dependStates.Add(taskId, states);
        } 
        public void OnBeginListen(TaskSystem.TriggerContext ctx)
        { 
            if(!_dependStates.ContainsKey(ctx.taskID))
            {
                ctx.Active();
                return;
            }
            CheckStates(ctx);
        }

        void CheckStates(TaskSystem.TriggerContext ctx)
        { 
            int taskId = ctx.taskID;
            var states = _dependStates[taskId];
         
            // Example: the task needs ["a","b"] and only "b" is active. The check waits on "a".
            // Once "a" turns active, it re-checks both; if "b" went inactive meanwhile, it waits
            // on "b" next.
            foreach(var state in states)
            {
                if(!IsStateActive(state))
                {
                    CallOnStateActive(state, () => {
                        CheckStates(ctx);
                    });
                    return;
                }
            }
                
            ctx.Active();         
        }

        void CallOnStateActive(string state, UnityEngine.Events.UnityAction action)
        {
            if(!_stateActiveCalls.ContainsKey(state))
            {
                _stateActiveCalls.Add(state, new List<UnityEngine.Events.UnityAction>());
            }
            _stateActiveCalls[state].Add(action);
        }

        void OnStateChanged(string state, bool active)
        {
            if (active)
            {
                if(_stateActiveCalls.ContainsKey(state))
                {
                    var _actions = _stateActiveCalls[state];
                    // The list is removed before the callbacks run, so a callback that queues
                    // again on the same state starts a new list rather than changing the one being
                    // iterated.
                    _stateActiveCalls.Remove(state);
                    foreach (var action in _actions)
                    {
                        action();
                    }
                }
            }
        }


        public bool IsStateActive(string stateId)
        {
            return _activeStateIds.Contains(stateId);
        }

        /// <summary>
        /// Setting a state to the value it already has does nothing. Deactivating runs no callbacks
        /// and does not undo a trigger already activated.
        /// </summary>
        public void SetStateActive(string stateId, bool active)
        {
            if(active && !IsStateActive(stateId))
            {
                _activeStateIds.Add(stateId);
                OnStateChanged(stateId, true);
            }else if(!active && IsStateActive(stateId))
            {
                _activeStateIds.Remove(stateId);
                OnStateChanged(stateId, false);
            }
        }
    }
}
