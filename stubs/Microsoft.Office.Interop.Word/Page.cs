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
	/// Embedded COM type: only the members declared here can be called through this interface.
	/// </summary>
	[Guid("352840A9-AF7D-4CA4-87FC-21C68FDAB3E4"), ComImport]
	public interface Page
	{
		/// <summary>
		/// Returned as a VARIANT, so the value arrives boxed as object.
		/// </summary>
		[DispId(8)]
		object EnhMetaFileBits
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}
	}
}
