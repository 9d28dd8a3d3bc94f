/*
 * Queues outgoing messages as separate byte arrays in an ArrayList, in the order they were
 * written. A caller walks them by index with Count and GetByIndex, then empties the queue with
 * Clear.
 */
using System;
using System.Collections;

// ------------------------------------------------------------------------------------
namespace WeldaLor
{
	/// <summary>
	/// 發送輸出緩衝區，依序保存待送出的資料
	/// </summary>
	public class TSendOutBuffer
	{
		private const int InitialBufSize = 1024;
		private byte[] FBuffer;
		private int FRead;
		private int FWrite;
		private ArrayList FCache;

		public int Size
		{
			get { return FWrite - FRead; }
		}

		public TSendOutBuffer()
		{
			FCache = new ArrayList();
		}

		public int Peek(byte[] buf, int offset, int count)
		{
			int result = Math.Min(Size, count);
			Buffer.BlockCopy(FBuffer, FRead, buf, offset, result);
			return result;
		}

		public byte[] GetByIndex(int index)
		{
			// An index past the end returns null instead of throwing.
			if (index < FCache.Count)
				return (byte[]) FCache[index];
			else 
				return null;
		}

		public bool Write(byte[] buf, int offset, int count)
		{
			// Copies the given range so later changes to the caller's array do not alter the
			// queued message.
			byte[] _bytes = new byte[count];
			Buffer.BlockCopy(buf, offset, _bytes, 0, count);
			FCache.Add(_bytes);
			return true;
		}

		public int Count
		{
			get { return FCache.Count; }
		}
	
		public void Clear()
		{
			FCache.Clear();
		}
	}

} // WeldaLor
