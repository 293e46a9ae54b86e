// Stand-in for the Word interop (moved here from 037, where it stood as an embedded COM type): the member 037 reads.
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Declares only the Pages property of the Word pane interface.
	/// </summary>
	[Guid("00020960-0000-0000-C000-000000000046"), ComImport]
	public interface Pane
	{
		/// <summary>
		/// Returns the pages laid out in this pane.
		/// </summary>
		[DispId(19)]
		Pages Pages
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(19)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
