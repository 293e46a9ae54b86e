/*
 * Holds a named system mutex for each whiteboard type so other processes can tell which whiteboard
 * is active. The static CreateMutex and DisposeMutex keep a per-type reference count in a shared
 * dictionary, and only the first create and the last dispose touch the actual mutex. Each of those
 * transitions also sends a whiteboard-visibility message over the named pipe, but only while a
 * LoginMain process is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Zenvelin.Utils;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SC.Network.RDEP;
using System.Threading;

namespace Com.Zenvelin.Login.Utils
{
    public class MutexTool
    {
        private WhiteboardType whiteBoardType;
        private Mutex mutex;
        private static MutexTool instance = null;

        /// <summary>
        /// Maps each live tool to how many times its type was requested; entries are removed when
        /// the count reaches zero.
        /// </summary>
        private static readonly Dictionary<MutexTool, int> dict = new Dictionary<MutexTool, int>();

        /// <summary>
        /// Created on first access and reused afterwards; independent of the tools held in dict.
        /// </summary>
        public static MutexTool Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MutexTool();
                }
                return instance;
            }
        }

        public WhiteboardType WhiteboardType
        {
            get
            {
                // While the type is NONE, it is resolved from the Constants flags, checked in this
                // order; an explicitly assigned type is kept.
                if (this.whiteBoardType == WhiteboardType.NONE)
                {
                    if (Constants.IsMicrosoftOpenPPT == true)
                    {
                        this.whiteBoardType = WhiteboardType.MicroSoft;
                    }
                    else if (Constants.IsMicrosoftOpenPPT == false)
                    {
                        this.whiteBoardType = WhiteboardType.InkSoft;
                    }
                    else if (Constants.IsAltimeter)
                    {
                        this.whiteBoardType = WhiteboardType.TORCH;
                    }
                    else
                    {
                        this.whiteBoardType = WhiteboardType.BUBBLE;
                    }
                }
                return this.whiteBoardType;
            }
            set
            {
                this.whiteBoardType = value;
            }
        }

        private String MutexName
        {
            get
            {
                // The enum name becomes part of the mutex name, so each type gets its own
                // system-wide mutex, e.g. "Mateluncher_InkSoft".
                return "Mateluncher_" + WhiteboardType;
            }
        }

        public MutexTool()
        {

        }

        public void CreateMutex()
        {
            bool createdNew = true;
            try
            {
                // The initial true asks for ownership; createdNew then reports whether this call
                // made the named mutex or opened an existing one.
                mutex = new Mutex(createdNew, MutexName, out createdNew);
                if (createdNew)
                {
                    // Only the process that created the mutex announces the whiteboard as visible.
                    this.SendWhiteboardVisible();
                    LogUtil.Log.Debug("创建了新的Mutex: " + MutexName);
                }
                else
                {
                    LogUtil.Log.DebugFormat("Mutex: {0} 已经存在了", MutexName);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, leaving mutex unchanged.
                LogUtil.Log.Error(ex);
            }
        }

        public void DisposeMutex()
        {
            try
            {
                if (mutex != null)
                {
                    mutex.Close();
                    mutex.Dispose();
                    mutex = null;
                    LogUtil.Log.DebugFormat("销毁 Mutex: {0}", MutexName);
                    // Sends the notice after the handle is released and mutex is cleared.
                    this.SendWhiteboardVisible();
                }
                else
                {
                    LogUtil.Log.Debug("Mutex 为 null");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }

        private void SendWhiteboardVisible()
        {
            // Nothing is sent unless a LoginMain process is found.
            if (BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("LoginMain.exe")) == null)
            {
                return;
            }
            if (!PipeInterfaces.Instances().IsConnected)
            {
                // Opens the pipe on demand before sending.
                PipeInterfaces.Instances().Start(38406, false);
            }
            PipeInterfaces.Instances().SendWhiteboardVisible(this.WhiteboardType, null);
        }

        public static void CreateMutex(WhiteboardType type)
        {
            if (type == WhiteboardType.NONE)
            {
                return;
            }
            // Linear search by type; each type has at most one tool, since a new one is added only
            // when none is found.
            MutexTool tool = dict.Keys.Where(m => m.WhiteboardType == type).FirstOrDefault();
            if (tool == null)
            {
                // Setting the type here keeps the getter from deriving it from Constants.
                MutexTool mutexTool = new MutexTool { WhiteboardType = type };
                mutexTool.CreateMutex();
                dict.Add(mutexTool, 1);
            }
            else
            {
                dict[tool]++;
            }
        }

        public static void DisposeMutex(WhiteboardType type)
        {
            if (type == WhiteboardType.NONE)
            {
                return;
            }
            MutexTool tool = dict.Keys.Where(m => m.WhiteboardType == type).FirstOrDefault();
            if (tool == null)
            {
                return;
            }
            // Example: after two creates the count is 2; the first dispose stores 1, and the
            // second reaches 0, closes the mutex and drops the entry.
            var count = dict[tool] - 1;
            if (count == 0)
            {
                tool.DisposeMutex();
                dict.Remove(tool);
            }
            else if (count > 0)
            {
                dict[tool] = count;
            }
        }

    }
}
