/*
 * Holds numeric identifiers for token invalidation and network change events.
 */
using System;

namespace Com.Zenvelin.MsgCore
{
    public class BaseEventType
    {
        //Token失效
        public const Int64 TokenInvalid = 201;

        //网络链接变化事件
        public const Int64 NetChanged = 202;
    }
}
