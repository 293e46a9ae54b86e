/*
 * Gives BLLBase<QuickLogin> the name "QuickLogin" and adds nothing else.
 */
using Com.Zenvelin.SQLite.Model;

namespace Com.Zenvelin.SQLite.Bll
{
    public class BLLQuickLogin : BLLBase<QuickLogin>
    {
        public BLLQuickLogin() : base("QuickLogin")
        {

        }
    }
}
