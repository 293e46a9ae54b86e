/*
 * Holds the raw payload bytes of a hexadecimal-type message.
 */
namespace MateLuncher.Communication.Models
{
    public class HexadecimalTypeData
    {
        public byte[] Datas { get; set; }
    }
}
