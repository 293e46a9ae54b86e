/*
 * Handles this device's MQTT traffic for the login module. The constructor subscribes to
 * LoginEventData, sets the broker host and port, initialises the base connection and announces the
 * device at once with Reply2App. That announcement is sent again on every connect, on a mobile
 * screenshot request and when ClassName changes. Incoming messages are read as a plain MqttMsg to
 * get their CommandType, then handed on as raw JSON to a logging, class-end, remote-command or
 * account path, most of which end in an EventBus event. Login events keep the MQTT password equal
 * to the current token and stop the MQTT task on logout.
 */
using System;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Event;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.MQTTInteraction;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.MQTT.Msgs;
using EventCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Com.Zenvelin.MQTTInteraction.Model;
using System.Collections.Generic;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using System.Net.NetworkInformation;
using System.Diagnostics;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.Login.Msgs
{
    class LogMsgInterfaces : MsgInterfaces<LogMsg>
    {
        /// <summary>
        /// The subscription is registered before Init and the first Reply2App, so tokens published
        /// later through GlobalProperty.TokenModel reach LoginEventHanlder.
        /// </summary>
        public LogMsgInterfaces() : base()
        {
            //关注特定事件
            EventBus.GetInstance().Register<LoginEventData>(LoginEventHanlder);
          MqttApp.HostName = Com.Zenvelin.Constant.Constants.BaseService;
            MqttApp.HostPort = Com.Zenvelin.Constant.Constants.MqHostPort;
            Init();
            Reply2App();
        }

        public static LogMsgInterfaces Instances()
        {
            return Instances<LogMsgInterfaces>();
        }

        public void Reply2App()
        {
            // Built from GlobalProperty at call time, so each call carries the current ports,
            // address, class name and login time. It is pushed to client/broadcast/ followed by
            // the current user's id; with no user, that is the id of UserModel.Empty.
            ScreenResponseInfo resInfo = new ScreenResponseInfo();
            resInfo.CommandType = MqttType.截屏;
            resInfo.From = GlobalConfig.IsScreen == true ? AppType.Screen.ToString() : AppType.App_PC_WB.ToString();
            resInfo.PushTopic = "client/broadcast/" + GlobalProperty.Instance.CurUser.Id;
            // Marks the reply as the answer to the mobile screenshot command, the same command
            // that triggers Reply2App in OnMsgReceived.
            resInfo.TriggerCommand = (int)MqttType.移动端截屏;
            resInfo.ClientID = ClientId;
            resInfo.Data = new InteractionInfo()
            {
                ScrcpyPort = 5000,
                FilePort = GlobalProperty.Instance.FileServerPort,
                ClassName = GlobalProperty.Instance.ClassName,
                CtrlPort = GlobalProperty.Instance.ControlServerPort,
                DeviceName = GlobalProperty.Instance.DeviceName,
                HostIp = GlobalProperty.Instance.CurIP,
                SSID = GlobalProperty.Instance.CurSSID,
                LoginTime = GlobalProperty.Instance.LoginTime.ToString("yyyy-MM-dd HH:mm:ss"),
                HostIps = GlobalProperty.Instance.HostIPs,
                ProtocolVersion = 1
            };

            // Published under the message's KeyId.
            PushMsg(resInfo.KeyId, resInfo);
        }

          protected override void OnMsgReceived(string topic, string msgJson)
          {
              // Parsed as the base MqttMsg only to read CommandType; each branch re-reads the raw
              // JSON in its own shape. This call is outside the try block, so an exception from
              // parsing is not handled by the catch below.
              MqttMsg msg = JsonConvert.DeserializeObject<MqttMsg>(msgJson);
              try
              {
                  switch (msg.CommandType)
                  {
                      //日志记录
                      case MqttType.日志记录:
                          GetSoftLog(msgJson);
                          break;
                      //下课
                      case MqttType.移动端下课:
                          //移动端下课
                          MobileAfterClass(msgJson);
                          break;
                      case MqttType.移动端截屏:
                          // Answers with fresh connection details, then prepares the executor for
                          // the screenshot-start command and notifies subscribers that the app
                          // made a request.
                          Reply2App();
                        
                          ExecuterManager.Instance.InitInstanceEvent((int)MqttType.截屏_启动scrcpy);
                          EventBus.GetInstance().AsycTriggerAction(new AppRequestedEventData());
                          break;
                      case MqttType.截屏_启动scrcpy:
                      case MqttType.画中画_请求启动:
                      case MqttType.投屏通知启动投屏:
                      case MqttType.程序分享_视频请求:
                      case MqttType.程序分享_停止视频:
                      case MqttType.PPTCommand:
                          // These commands share one path: the JSON is filtered by sender, and its
                          // data payload goes to ExecuterManager under the command's numeric
                          // value.
                          ExecuteMqCmd(msg.CommandType, msgJson);
                          break;
                      //In this case，电脑端账号在手机APP上登录了，只有在v5.6.1的协议中才上报是否移动端登录
               case MqttType.Other_MobileLogin:
                    //触发事件 退出登录
                        EventBus.GetInstance().AsycTriggerAction(new UserAnotherLoginEventData());
                    break;
                    // Unlike the general class-end command, this one is not filtered by client id
                    // or app type.
                    case MqttType.移动端下课_指定CLIENT:
				           //接收到mqtt后执行下课指令
					        Log.Info("使用下课指令来操作注销账号了");
					        EventBus.GetInstance().AsycTriggerAction(new AfterClassEventData());
				        break;
				  }
			}
		    catch (Exception ex)
            {
                Log.Error("MsgInterfaces_MsgReceived", ex);
            }
		}

        private void ExecuteMqCmd(MqttType type,string cmd)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(cmd);
            object val;
            // A message whose from field is present but not "app_mobile" is dropped; a message
            // with no from field is still executed.
            if (dic.TryGetValue("from", out val) && !Equals(val, "app_mobile"))
                return;
            // Only a present data field is executed, and its value is passed on as text. For
            // example, {"from":"app_mobile","data":{...}} runs Execute with the data object's JSON
            // text.
            if (dic.TryGetValue("data", out val))
            {
                ExecuterManager.Instance.Execute((int)type, val.ToString());
            }
        }
        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="msgJson"></param>
        private void GetSoftLog(String msgJson)
        {
            // Logs at most the first 200 characters; a 500-character message is logged as its
            // first 200.
            Log.Debug(msgJson.Substring(0, Math.Min(msgJson.Length, 200)));
            try
            {
                // The raw JSON is wrapped in an event and published asynchronously; a failure
                // while building the event is logged and the message is dropped.
                MqttMsgEventData<LogMsg> msgBtn = new MqttMsgEventData<LogMsg>(msgJson);
                EventBus.GetInstance().AsycTriggerAction(msgBtn);
            }
            catch (Exception ex)
            {
                Log.Error("OnMsgReceived", ex);
            }
        }
       
     

        /// <summary>
        /// 移动端下课
        /// </summary>
        /// <param name="msgJson"></param>
        private void MobileAfterClass(String msgJson)
        {
            // Invalid JSON is logged with the message text and ignored; a missing data object also
            // ends processing.
            JObject result = null;
            try
            {
                result = JObject.Parse(msgJson);
            }
            catch (JsonReaderException jsonEx)
            {
                Log.Error(jsonEx.Message + "," + msgJson);
                return;
            }

            JToken data = result["data"];
            if (data == null) return;

            JToken jAppType = data["appType"];
            JToken jClientId = data["clientId"];
            bool? isScreen = null;
            string clientId = null;
            string logMsg = "下课MQ：";
            if (jAppType != null)
            {
                logMsg += "AppType{ " + jAppType.ToString() + " }";
                // Only "app_screen" and "app_pc_wb" set isScreen; any other appType leaves it
                // null.
                switch(jAppType.ToString())
                {
                    case "app_screen":
                        isScreen = true;
                        break;
                    case "app_pc_wb":
                        isScreen = false;
                        break;
                }
            }
            if (jClientId != null)
            {
                logMsg += "ClientID{ " + jClientId.ToString() + " ";
                clientId = jClientId.ToString();
            }
            Log.Debug(logMsg);
            // Accepts the message when its clientId equals this connection's ClientId, or when no
            // clientId is given and the appType matches this device's screen setting. For example,
            // {"data":{"appType":"app_screen"}} ends the class on a screen device but is ignored
            // on a PC. An unknown appType without a clientId matches only when
            // GlobalConfig.IsScreen is itself null.
            if (clientId != ClientId)
            {
                //如果没有设置ClientID, 则按照AppType来判断. AppType为当前平台发出
                if (String.IsNullOrEmpty(clientId) && GlobalConfig.IsScreen == isScreen)
                {
                }
                else
                {
                    return;
                }
            }
            EventBus.GetInstance().AsycTriggerAction(new AfterClassEventData());
        }

        /// <summary>
        /// Republishes the connection details after each connection, so the mobile side gets them
        /// again after a reconnect.
        /// </summary>
        protected override void OnConnectioned(string message)
        {
            base.OnConnectioned(message);
            Reply2App();
        }

          /// <summary>
          /// Reacts to tokens published by GlobalProperty.TokenModel: an empty token stops the main
          /// MQTT task, and a non-empty one becomes MsgInterfaces.Pwd.
          /// </summary>
          private void LoginEventHanlder(object sender, IEventData eventData)
          {
              Log.Debug("LoginEventHanlder");
              LoginEventData loginEvent = eventData as LoginEventData;

              // Events of any other type are ignored.
              if (loginEvent == null) return;

        if (loginEvent.Token.IsEmpty())
        {
            //登出
            MqttTask.Main.StopTask();
        }
        else
        {
            //登录
            MsgInterfaces.Pwd = loginEvent.Token.Token;
        }
    }
	}
}
