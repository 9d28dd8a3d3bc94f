using System;
using System.Collections;
using System.Runtime.CompilerServices;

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
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return FWrite - FRead; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TSendOutBuffer()
		{
			FCache = new ArrayList();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Peek(byte[] buf, int offset, int count)
		{
			int result = Math.Min(Size, count);
			Buffer.BlockCopy(FBuffer, FRead, buf, offset, result);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] GetByIndex(int index)
		{
			if (index < FCache.Count)
				return (byte[]) FCache[index];
			else 
				return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Write(byte[] buf, int offset, int count)
		{
			byte[] _bytes = new byte[count];
			Buffer.BlockCopy(buf, offset, _bytes, 0, count);
			FCache.Add(_bytes);
			return true;
		}

		public int Count
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return FCache.Count; }
		}
	
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			FCache.Clear();
		}
	}

} // WeldaLor
