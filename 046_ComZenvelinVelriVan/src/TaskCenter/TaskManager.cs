using System;
using System.Collections.Generic;

namespace Com.Zenvelin.VelriVan.TaskCenter
{
    /// <summary>
    /// 任务管理：StartLoading加入任务，用户切换时重新初始化，退出时全部释放
    /// </summary>
    public class TaskManager : LogObject
    {
        private static TaskManager main;
        private readonly List<ITask> tasks = new List<ITask>();

        public static TaskManager Instances()
        {
            if (main == null)
            {
                main = new TaskManager();
            }
            return main;
        }

        /// <summary>
        /// 释放所有任务并丢弃实例
        /// </summary>
        public static bool UnInstances()
        {
            if (main == null)
            {
                return true;
            }
            main.tasks.ForEach(task =>
            {
                try
                {
                    task.Dispose();
                }
                catch (Exception e)
                {
                    main.Log.Error("UnInstances", e);
                }
            });
            main.tasks.Clear();
            main = null;
            return true;
        }

        public void AddTask(ITask task)
        {
            if (task != null && !tasks.Contains(task))
            {
                tasks.Add(task);
            }
        }

        /// <summary>
        /// 初始化尚未初始化、未释放的任务
        /// </summary>
        public void InitTasks()
        {
            foreach (ITask task in tasks.ToArray())
            {
                if (!task.IsInit && !task.IsDispose)
                {
                    task.Init();
                }
            }
        }
    }
}
