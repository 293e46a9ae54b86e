// Stand-in for the Word interop (moved here from 037, where it stood as an embedded COM type): the member 037 reads.
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Only Count and the indexer are declared; the type is also enumerable for foreach.
	/// </summary>
	[Guid("91807402-6C6F-47CD-B8FA-C42FEE8EE924"), ComImport]
	public interface Pages : IEnumerable
	{
		[DispId(2)]
		int Count
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
		}

		/// <summary>
		/// Default member of the COM collection, reached through C# indexing.
		/// </summary>
		[DispId(0)]
		Page this[[In] int Index]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
