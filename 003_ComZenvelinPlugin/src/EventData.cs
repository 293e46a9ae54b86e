/*
 * Empty generic subclass of EventCore.EventData with no members of its own.
 */
using EventCore;

namespace Com.Zenvelin.Plugin
{
    public class EventData<T> : EventCore.EventData
    {
    }
}
