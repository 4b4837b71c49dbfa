/*
 * Central registry of tasks, triggers and an event bus. Listen moves an Idle task to Listening.
 * CheckTriggers then asks the first not yet satisfied trigger, in registration order, to begin
 * listening. A trigger reports back through TriggerContext.Active, which calls ActiveTrigger to
 * mark it and run CheckTriggers again, moving on to the next trigger. Once every trigger is
 * satisfied, the task turns Active and an Active event is emitted. CompleteTask closes an Active
 * task and emits Complete then Closed. CloseTask closes from any status and emits only Closed.
 */
using MS.CommonUtils;
using System.Collections.Generic;
using UnityEngine;
using MS.ULog;
namespace MS.Taskit
{
    /* 
     * Taskit
     * 
     * Taskit 是一套根据任务进度对游戏内外事件注入执行逻辑的框架。
     * 
     * 主要由三个部分组成:
     * 1. Task任务:  游戏需要进行的事
     * 2. Trigger触发点： 触发任务的开始与结束
     * 3. TrackPoint追踪点：通知任务系统Trigger触发点的点
     * 
     * 
     * 
     * */

    /// <summary>
    /// 一个任务处理系统，通过配置Trigger来触发任务的开始。
    /// 如Task 13 拆快递，关联Trigger1 登录检测，关联Trigger2 打开包裹界面检测，关联Trigger2 拿到文件检测
    /// </summary>
    public class TaskSystem
    {

        /// <summary>
        /// Fetched from ULogSystem on every access.
        /// </summary>
        private static ULogSystem.Logger logger { get { return ULogSystem.GetLogger(typeof(TaskSystem)); } }

        // 任务系统有哪些触发器(连接点)
        Dictionary<string, ITrigger> _triggerMap = new Dictionary<string, ITrigger>();
        /// <summary>
        /// Registration order, which fixes the order CheckTriggers asks triggers in; names must be
        /// unique because _triggerMap.Add throws on a repeat.
        /// </summary>
        List<string> _triggerNames = new List<string>();
        public void AddTrigger(ITrigger trigger)
        {
            _triggerNames.Add(trigger.name);
            _triggerMap.Add(trigger.name, trigger);
        }


        // 所有的任务
        Dictionary<int, Task> _taskes = new Dictionary<int, Task>();

        /// <summary>
        /// Creates an Idle task for any unknown ID, so queries never fail but do add entries.
        /// </summary>
        public Task GetTask(int taskID)
        {
            if(!_taskes.ContainsKey(taskID))
            {
                _taskes.Add(taskID, new Task(taskID));
            }
            return _taskes[taskID];
        }

        public TaskStatus GetTaskStatus(int taskID)
        {
            return GetTask(taskID).status;
        }

        // 倾听一个任务
        public void Listen(int taskID)
        {
            var task = GetTask(taskID);

            // A task only listens once; Listening, Active and Closed tasks are rejected.
            if(task.status != TaskStatus.Idle)
            {
                Debug.LogErrorFormat("Only Idle task can be switched to listening");
                return;
            }
            if(logger.isLogEnable)
            {
                logger.LogFormat("Task {0} Listen", taskID);
            }
            task.Listen();
            CheckTriggers(taskID);
        }

        /// <summary>
        /// 任务<paramref name="taskID"/> 打开 触发<paramref name="triggerName"/>
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="triggerName"></param>
        public void ActiveTrigger(int taskID, string triggerName)
        {
            // Uses the indexer, so an ID never seen through GetTask throws KeyNotFoundException.
            var task = _taskes[taskID];
            if (task.IsTriggerActive(triggerName))
                return;
            if (logger.isLogEnable)
            {
                logger.LogFormat("Task {0} Active Trigger {1}", taskID, triggerName);
            }
            task.SetTriggerActive(triggerName, true);
            CheckTriggers(taskID);
        }

        /// <summary>
        /// 任务<paramref name="taskID"/> 关闭 触发<paramref name="triggerName"/>
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="triggerName"></param>
        public void DeactiveTrigger(int taskID, string triggerName)
        {
            var task = _taskes[taskID];
            if (!task.IsTriggerActive(triggerName))
                return;
            if (logger.isLogEnable)
            {
                logger.LogFormat("Task {0} Deactive Trigger {1}", taskID, triggerName);
            }
            task.SetTriggerActive(triggerName, false);
            // If the task is still Listening, the deactivated trigger will be asked again once it
            // is the first unmet one. An Active task is not reverted, because CheckTriggers
            // ignores it.
            CheckTriggers(taskID);
        }

        // 检查任务待开启的Trigger
        void CheckTriggers(int taskID)
        {
            var task = GetTask(taskID);
            // Callbacks arriving after the task turned Active or Closed are ignored here.
            if(task.status != TaskStatus.Listening)
            {
                return;
            }

            bool allActive = true;
            // Only one trigger is asked per call. A trigger that calls ctx.Active synchronously
            // re-enters CheckTriggers before this loop returns. This outer frame then has
            // allActive false, so ActiveTask runs only in the innermost frame.
            foreach(var triggerName in _triggerNames)
            {
                if(!task.IsTriggerActive(triggerName))
                {
                    var trigger = _triggerMap[triggerName];
                    var context = new TriggerContext(this, taskID, triggerName);
                    logger.LogFormat("Task {0} Begin Listen Trigger {1}", taskID, triggerName);
                    trigger.OnBeginListen(context);
                    allActive = false;
                    break;
                }
            }

            // With no triggers registered, a task turns Active directly from Listen.
            if(allActive)
            {
                ActiveTask(taskID);
            }
        }

        void ActiveTask(int taskID)
        {
            var task = GetTask(taskID);
            if (task.status != TaskStatus.Listening)
            {
                Debug.LogErrorFormat("Only Listening Task can be switch to active");
                return;
            }
            if (logger.isLogEnable)
            {
                logger.LogFormat("Task {0} Active", taskID);
            }
            task.Active();

            // Status is set before the event, so Active handlers see the task as Active.
            _eventbus.Emit(TaskEventType.Active, new TaskEvent(taskID, this)); 
        }



        public void CompleteTask(int taskID)
        {
            var task = GetTask(taskID);
            if (task.status != TaskStatus.Active)
            {
                Debug.LogErrorFormat("Only Active Task can be completed, taskID = {0},status = {1}", taskID, task.status);
                return;
            }
            if (logger.isLogEnable)
            {
                logger.LogFormat("Task {0} Complete", taskID);
            }

            task.Close();

            TaskEvent eventData = new TaskEvent(taskID, this);
            _eventbus.Emit(TaskEventType.Complete, eventData);
            // Both events share one TaskEvent; Closed is what the dependency trigger and
            // TaskCloseTree react to.
            _eventbus.Emit(TaskEventType.Closed, eventData);

        }

        public bool IsTaskCompleted(int taskID)
        {
            Task task = GetTask(taskID);
            // True only for tasks that closed after reaching Active, not for ones closed by
            // CloseTask while Idle or Listening.
            return task.status == TaskStatus.Closed && task.isEverActive;
        }

        public void CloseTask(int taskID)
        {
            var task = GetTask(taskID);
            // This early return is what ends close cascades and cycles in TaskCloseTree.
            if (task.status == TaskStatus.Closed)
                return;
            if (logger.isLogEnable)
            {
                logger.LogFormat("Task {0} Closed", taskID);
            }
            task.Close();
            _eventbus.Emit(TaskEventType.Closed, new TaskEvent(taskID, this));
        }

        public Eventbus<TaskEventType, TaskEvent> eventbus { get { return _eventbus; } }
        private Eventbus<TaskEventType, TaskEvent> _eventbus = new Eventbus<TaskEventType, TaskEvent>();



        /// <summary>
        /// 触发器上下文，用于方便触发器回调触发
        /// </summary>
        public class TriggerContext
        {
            private int _taskID;
            private TaskSystem _system;
            private string _triggerName;
            public TriggerContext(TaskSystem system, int taskID, string triggerName)
            {
                _system = system;
                _taskID = taskID;
                _triggerName = triggerName;
            }
            public TaskSystem system { get { return _system; } }
            public int taskID { get { return _taskID; } }
            public void Active()
            {
                _system.ActiveTrigger(_taskID, _triggerName);
            }

            public void Deactive()
            {
                _system.DeactiveTrigger(_taskID, _triggerName);
            }
        }
    }

    public enum TaskEventType
    {
        Active,
        Complete,
        Closed
    }

    /// <summary>
    /// Payload for every TaskEventType; it carries the system so handlers can act on other tasks.
    /// </summary>
    public class TaskEvent
    {
        public TaskEvent(int taskID, TaskSystem system)
        {
            this.taskID = taskID;
            this.system = system;
        }

        public int taskID { get; private set; }
        public TaskSystem system { get; private set; }
    }

}
