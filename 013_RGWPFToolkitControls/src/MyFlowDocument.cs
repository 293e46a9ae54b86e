/*
 * A FlowDocument whose IsEnabledCore is always true, so it never disables itself on its own
 * account.
 */
using System.Windows.Documents;

namespace RG.WPF.Toolkit.Controls
{
    public class MyFlowDocument : FlowDocument
    {
        protected override bool IsEnabledCore
        {
            get
            {
                return true;
            }
        }
    }
}
