/*
 * Holds register-message payload bytes. ToRegisterTypeData replaces the 16-byte default with Pdu.
 */
namespace MateLuncher.Communication.Models
{
    public class RegisterTypeData
    {
        public byte[] Datas { get; set; } = new byte[16];
    }
}
