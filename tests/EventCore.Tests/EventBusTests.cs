using System;
using System.Collections.Generic;
using System.Threading;
using Com.Zenvelin.MsgCore;
using EventCore;
using Xunit;

namespace EventCore.Tests
{
    /// <summary>
    /// One class, so the tests share the singleton bus one after another.
    /// </summary>
    public class EventBusTests
    {
        private class LoginEventData : EventData
        {
        }

        [Fact]
        public void AsycTriggerId_DeliversContentToHandlersOfThatId()
        {
            var got = new ManualResetEventSlim();
            string content = null;
            object source = "unset";
            BusEventHanlder handler = (sender, data) =>
            {
                content = (data as EventData<string>)?.Content;
                source = sender;
                got.Set();
            };
            EventBus.GetInstance().Register(201L, handler);
            EventBus.GetInstance().AsycTriggerId(new EventData<string>(201L, "token"));

            Assert.True(got.Wait(5000));
            Assert.Equal("token", content);
            Assert.Null(source);
            EventBus.GetInstance().UnRegister(201L, handler);
        }

        [Fact]
        public void TriggerAction_CallsTypeRegisteredHandlerAtOnce()
        {
            var calls = 0;
            BusEventHanlder handler = (sender, data) => calls++;
            EventBus.Instance.Register<LoginEventData>(handler);
            EventBus.Instance.Register<LoginEventData>(handler);

            EventBus.Instance.TriggerAction(new LoginEventData());
            EventBus.Instance.TriggerAction(new EventData());

            Assert.Equal(1, calls);
            EventBus.Instance.UnRegister<LoginEventData>(handler);
        }

        [Fact]
        public void UnRegister_StopsDelivery()
        {
            var calls = 0;
            var done = new ManualResetEventSlim();
            BusEventHanlder handler = (sender, data) => calls++;
            BusEventHanlder last = (sender, data) => done.Set();
            EventBus.GetInstance().Register(17L, handler);
            EventBus.GetInstance().Register<LoginEventData>(last);
            EventBus.GetInstance().UnRegister(17L, handler);

            EventBus.GetInstance().AsycTriggerId(new ModuleEventData(17L, "close"));
            EventBus.GetInstance().AsycTriggerAction(new LoginEventData());

            Assert.True(done.Wait(5000));
            Assert.Equal(0, calls);
            EventBus.GetInstance().UnRegister<LoginEventData>(last);
        }

        [Fact]
        public void ThrowingHandler_DoesNotStopTheNext()
        {
            var got = new ManualResetEventSlim();
            var order = new List<string>();
            BusEventHanlder first = (sender, data) => { order.Add("first"); throw new InvalidOperationException(); };
            BusEventHanlder second = (sender, data) => { order.Add(((ModuleEventData)data).EventParams); got.Set(); };
            EventBus.GetInstance().Register(ModuleMsgType.SetToken, first);
            EventBus.GetInstance().Register(ModuleMsgType.SetToken, second);

            EventBus.GetInstance().AsycTriggerId(new ModuleEventData(ModuleMsgType.SetToken, "{}"));

            Assert.True(got.Wait(5000));
            Assert.Equal(new[] { "first", "{}" }, order);
            EventBus.GetInstance().UnRegister(ModuleMsgType.SetToken, first);
            EventBus.GetInstance().UnRegister(ModuleMsgType.SetToken, second);
        }

        [Fact]
        public void UnInstances_DropsRegistrationsAndGivesANewBus()
        {
            var calls = 0;
            var old = EventBus.GetInstance();
            old.Register<LoginEventData>((sender, data) => calls++);

            EventBus.UnInstances();
            old.TriggerAction(new LoginEventData());
            EventBus.GetInstance().TriggerAction(new LoginEventData());

            Assert.NotSame(old, EventBus.GetInstance());
            Assert.Equal(0, calls);
        }
    }
}
