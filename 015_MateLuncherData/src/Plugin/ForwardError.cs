/*
 * Carries a session string and an int id for a forwarding error.
 */
namespace MateLuncher.Data.Plugin
{
    public class ForwardError
    {
        public string Session { get; set; }
        public int id { get; set; }
    }
}
