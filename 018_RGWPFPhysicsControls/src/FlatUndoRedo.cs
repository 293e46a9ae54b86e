namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// One undo or redo step of the horizontal-throw card. Target is "H", "V" or "play"; IndexH and IndexV
    /// hold the combobox index to go back to, Value the slider progress. A "play" step keeps Value at -1,
    /// which takes the card back to its state before the first play.
    /// </summary>
    public class FlatUndoRedo
    {
        public string Target { get; set; }

        public int IndexH { get; set; }

        public int IndexV { get; set; }

        public double Value { get; set; } = -1;
    }
}
