/*
 * Plain data holder with settable BaseService and AuthService strings.
 */
namespace Com.Zenvelin.Constant
{
    class Services
    {
        public string BaseService { get; set; }
        public string AuthService { get; set; }
    }
}
