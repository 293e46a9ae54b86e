// Plain stand-in for the PowerPoint interop collections (moved here from 024); no PowerPoint stands behind them.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Microsoft.Office.Interop.PowerPoint
{
    #region Presentations Class

    /// <summary>
    /// Interop interface, as 024 first embedded it (GUID and DispIds kept); in this stand-in the
    /// application's own class implements it.
    /// </summary>
    [ComImport]
    [DefaultMember("Item")]
    [Guid("91493462-5A91-11CF-8700-00AA0060263B")]
    public interface Presentations : Collection
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2005)]
        Presentation Open([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] Microsoft.Office.Core.MsoTriState ReadOnly = Microsoft.Office.Core.MsoTriState.msoFalse, [In] Microsoft.Office.Core.MsoTriState Untitled = Microsoft.Office.Core.MsoTriState.msoFalse, [In] Microsoft.Office.Core.MsoTriState WithWindow = Microsoft.Office.Core.MsoTriState.msoTrue);

        Presentation Add(Microsoft.Office.Core.MsoTriState WithWindow = Microsoft.Office.Core.MsoTriState.msoTrue);
    }

    #endregion Presentations Class

    #region Slides Class

    /// <summary>
    /// Declares only Count, the indexer and Add, while the PowerPoint interop Slides interface also
    /// has members such as Range, Paste, InsertFromFile and FindBySlideID, which code built on this
    /// stub cannot call.
    /// </summary>
    [ComImport]
    [Guid("91493469-5A91-11CF-8700-00AA0060263B")]
    public interface Slides : Collection
    {
        [DispId(11)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(11)]
            get;
        }

        [DispId(0)]
        Slide this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }

        Slide Add(int Index, PpSlideLayout Layout);
    }

    #endregion Slides Class

    #region _Slide Interface

    [ComImport]
    [Guid("9149346A-5A91-11CF-8700-00AA0060263B")]
    public interface _Slide
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2025)]
        void Export([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In, MarshalAs(UnmanagedType.BStr)] string FilterName, [In] int ScaleWidth = 0, [In] int ScaleHeight = 0);
    }
    #endregion _Slide Interface

}
