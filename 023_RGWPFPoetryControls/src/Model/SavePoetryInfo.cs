/*
 * Carries saved settings for one poetry item: path, id, display flags, poetry data and last
 * content and background music positions.
 */
namespace RG.WPF.Poetry.Controls.Model
{
    public class SavePoetryInfo
    {
        public string Path { get; set; }
        public string Id { get; set; }
        public bool TitleFlag { get; set; }
        public bool PoetFlag { get; set; }
        public bool OCheck { get; set; }
        public bool ICheck { get; set; }
        /// <summary>
        /// A public field rather than a property, starting true on every new instance.
        /// </summary>
        public bool isNew = true;
        /// <summary>
        /// Starts as an empty PoetryInfo rather than null.
        /// </summary>
        public PoetryInfo poetryInfo { get; set; } = new PoetryInfo();
        public double LastContentPosition { get; set; }
        public double LastBgmPosition { get; set; }
    }
}
