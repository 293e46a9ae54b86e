/*
 * Lists a document's progress from absent through downloading and opening to played.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    internal enum DocumentStatus
    {
        FileNoExist = 0,
        Downloading,
        Opening,
        Played,
    }
}
