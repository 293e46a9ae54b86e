/*
 * Contract for executors that take a message string and report their reply through
 * ExecuteMqDoneEvent.
 */
using System;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    internal interface IExecuteMq : IExecute
    {
        /// <summary>
        /// 执行完成事件：参数为回给移动端的消息(PPT状态)，由ExecuterManager经MQTT发布
        /// </summary>
        event Action<string> ExecuteMqDoneEvent;

        void ExecuteMq(string msg);
    }
}
