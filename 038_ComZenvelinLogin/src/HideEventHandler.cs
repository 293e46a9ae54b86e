/*
 * Declares a delegate with the standard sender and EventArgs event signature.
 */
using System;

namespace Com.Zenvelin.Login
{
    public delegate void HideEventHandler(object sender, EventArgs e);
}
