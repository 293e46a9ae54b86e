/*
 * Keeps streams in a static, lock-guarded dictionary keyed by integer ids that start at 1 and
 * increase, so a stream can be referred to by an int and fetched later. Get returns null for an
 * unknown or unregistered id. Unregister only removes the entry and does not close the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Zenvelin.DocumentViewer.Helper
{
	/// <summary>
	/// 用于解决卸载成功后，不能立即释放文件内存资源
	/// </summary>
	static class StreamManager
	{
		private static readonly object _syncRoot = new object();
		private static int _nextId = 1;
		private static readonly Dictionary<int, Stream> _files = new Dictionary<int, Stream>();

		/// <summary>
		/// 注册文件
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public static int Register(Stream stream)
		{
			if (stream == null) 
				throw new ArgumentNullException("stream");
			lock (_syncRoot)
			{
				int id = _nextId++;
				_files.Add(id, stream);
				return id;
			}
		}

		/// <summary>
		/// 注销文件
		/// </summary>
		/// <param name="id"></param>
		public static void Unregister(int id)
		{
			lock (_syncRoot)
			{
				_files.Remove(id);
			}
		}

		/// <summary>
		/// 获取文件
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static Stream Get(int id)
		{
			lock (_syncRoot)
			{
				Stream value;
				_files.TryGetValue(id, out value);
				return value;
			}
		}
	}
}
