namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    /// Handles a message that arrives as a raw string, which the implementer must parse itself.
    /// </summary>
    internal interface IExecuteMq : IExecute
    {
        void ExecuteMq(string msg);
    }
}
