// Plain stand-in for the Microsoft Forms 2.0 image control (Microsoft.Vbe.Interop.Forms): the properties 041 sets on
// the control of a "Forms.Image.1" OLE shape. It only keeps them; no control draws them.
#pragma warning disable 1591

namespace Microsoft.Vbe.Interop.Forms
{
    public enum fmBackStyle
    {
        fmBackStyleTransparent = 0,
        fmBackStyleOpaque = 1
    }

    public enum fmBorderStyle
    {
        fmBorderStyleNone = 0,
        fmBorderStyleSingle = 1
    }

    public enum fmPictureSizeMode
    {
        fmPictureSizeModeClip = 0,
        fmPictureSizeModeStretch = 1,
        fmPictureSizeModeZoom = 3
    }

    public interface Image
    {
        int BackColor { get; set; }

        fmBackStyle BackStyle { get; set; }

        fmBorderStyle BorderStyle { get; set; }

        bool Enabled { get; set; }

        fmPictureSizeMode PictureSizeMode { get; set; }

        stdole.StdPicture Picture { get; set; }
    }
}
