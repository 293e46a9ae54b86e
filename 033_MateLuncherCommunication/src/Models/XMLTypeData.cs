/*
 * Holds an XML-type message payload, decoded from Pdu as UTF-8 text.
 */
namespace MateLuncher.Communication.Models
{
    public class XMLTypeData
    {
        public string XMLData { get; set; }
    }
}
