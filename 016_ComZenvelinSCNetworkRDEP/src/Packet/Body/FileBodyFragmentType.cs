/*
 * Kinds of content a file packet body fragment can carry.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    public enum FileBodyFragmentType
    {
        FileData,

        FileType,

        FileNameAndDate,

        FileNameAndHash,
    }
}
