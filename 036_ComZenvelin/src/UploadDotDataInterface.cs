/*
 * Buffers dot records in memory and, on a background thread started with the singleton, writes
 * each one as a numbered .data JSON file into the Temp folder that HttpService uploads from.
 * Producers call GenerateDotModelData, which only appends under a lock on dicData; the writer
 * thread takes entries from the head of the same list under that lock. Before writing, a record
 * without EqtypeId may wait for the platform DeviceId and take it. Dispose ends the writer once
 * the buffer has drained.
 */
using System;
using log4net;
using Com.Zenvelin.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;
using System.Threading;

namespace Com.Zenvelin
{
    public class UploadDotDataInterface
    {
        readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built when the class is first used; its constructor starts the writer thread.
        /// </summary>
        private static readonly UploadDotDataInterface instance = new UploadDotDataInterface();
        private bool isClosed = false;

        public static readonly string Version = "1.0.0";
        /// <summary>
        /// 当前构件单例对象。
        /// </summary>
        public static UploadDotDataInterface Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// FIFO buffer shared with producers; the list itself is both the lock and the monitor the
        /// writer waits on.
        /// </summary>
        List<DataType> dicData = new List<DataType>();
        /// <summary>
        /// Counts files written since the process started, so the first file is 1.data.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Consecutive write failures of the entry at the head of the buffer.
        /// </summary>
        private int errorNum = 0;
        /// <summary>
        /// Total one-second waits spent for a DeviceId, shared by all entries; once it reaches 30
        /// the EqtypeId step is skipped for every later entry.
        /// </summary>
        private int waitingCont = 0;
        private UploadDotDataInterface()
        {
            BasicUtil.SetThreads(ThreadWriteMsg, "WriteDao");
        }
        /// <summary>
        /// 写埋点活动，未写成功的将暂存
        /// </summary>
        /// <param name="activity"></param>
        public static void GenerateDotModelData(DotModel activity)
        {
            lock (Instance.dicData)
            {
                Instance.dicData.Add(new DataType(DataTypeEnum.Operator, activity));
            }
        }
        /// <summary>
        /// 资源释放
        /// </summary>
        public static void Dispose()
        {
            // Only raises the flag; the writer keeps running until dicData is empty.
            if (instance != null)
            {
                instance.isClosed = true;
            }
        }
        private bool ThreadGenerateDotModelData(object o)
        {
            try
            {
                DotModel dotModel = o as DotModel;
                WriteDao(dotModel);
            }
            catch (Exception e)
            {
                log.Error("GenerateActivity", e);
                return false;
            }
            return true;
        }
        private void ThreadWriteMsg()
        {
            // Keeps going after Dispose until the buffer is drained.
            while (!isClosed || (dicData.Count > 0))
            {
                try
                {
                    if (dicData.Count == 0)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    lock (dicData)
                    {
                        DataType entry = dicData.First();
                        // For example, with no DeviceId yet, the head record waits one second per
                        // pass, up to 30 waits in total, before being written without EqtypeId.
                        if (waitingCont < 30 && entry.Payload is DotModel dot)
                            {
                                if (string.IsNullOrEmpty(dot.EqtypeId))
                                {
                                    if (string.IsNullOrEmpty(Constants.PlatformInfo?.DeviceId))
                                    {
                                        waitingCont++;
                                        // Monitor.Wait releases the lock for up to a second so
                                        // producers can keep appending; the same head entry is
                                        // checked again next pass.
                                        Monitor.Wait(dicData, 1000);
                                        continue;
                                    }
                                    dot.EqtypeId = Constants.PlatformInfo?.DeviceId;
                                }
                                else
                                {
                                    // An entry that already has an EqtypeId sets the counter to
                                    // 30, so later entries are written as they are.
                                    waitingCont = 30;
                                }
                            }

                            bool isSucess = true;
                            
                            // Entries of any other type are removed with isSucess still true,
                            // without being written.
                            if (entry.Type == DataTypeEnum.Operator)
                            {
                                isSucess = ThreadGenerateDotModelData(entry.Payload);
                            }
                            
                            if (isSucess)
                            {
                                errorNum = 0;
                                dicData.RemoveAt(0);
                            }
                            else
                            {
                                errorNum++;
                                // After the fourth failure in a row the head entry is dropped;
                                // errorNum is not reset by the drop, so while failures continue
                                // each further failure drops its entry at once.
                                if (errorNum > 3)
                                {
                                    dicData.RemoveAt(0);
                                }
                                Monitor.Wait(dicData, 1000);
                            }
                        }
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                    Thread.Sleep(1000);

                }
            }
        }
        void WriteDao(DotModel dto)
        {
            try
            {
                if (dto != null)
                {
                    string tempPath = Path.Combine(Constants.BaseFolder, "Temp");
                    // The counter advances before the write, so a failed write still uses up its
                    // number.
                    index++;
                    var data = JsonConvert.SerializeObject(dto);
                    // Name is the counter plus .data, e.g. 12.data; GetDefTempFile decides the
                    // final path inside the Temp folder.
                    var tempFile = FileUtil.GetDefTempFile(index + ".data", tempPath);

                    log.Debug("WriteDao:" + tempFile);
                    FileUtil.WriteFile(tempFile, data, null);
                }
            }
            catch (Exception e)
            {
                log.Error("WriteDao", e);
            }
        }
    }
}
