/*
 * Holds received bytes first-in first-out in a growable array, with FRead marking the next unread
 * byte and FWrite the next free slot. Write doubles the array as needed and then appends. Peek
 * copies bytes without consuming them. Read consumes them, then either resets both positions once
 * the buffer is drained or moves the unread bytes to the front.
 */
using System;

// ------------------------------------------------------------------------------------
namespace WeldaLor
{
	/// <summary>
	/// 資料緩衝區。保存底層每次讀到的資料，存取的方式為先進先出。
	/// </summary>
	
	public class TDataBuffer
	{
		private const int DefInitSize = 1024;
		private byte[] FBuffer;
		private int FRead;
		private int FWrite;
		
		//-----------------------------------------------------------
		public int Size
		{ 
			get { return FWrite - FRead; }
		}

		//------------------------------------------------------------
		public TDataBuffer()
		{
			Initialize(DefInitSize);
		}

		public TDataBuffer(int InitSize)
		{
			Initialize(InitSize);
		}

		//------------------------------------------------------------
		//由Buffer中讀取資料, 保留並移動FRead的位置
		public int Read(byte[] buf, int offset, int count)
		{
			// Reads at most what is buffered: asking for 100 bytes with 40 stored copies 40 and
			// returns 40.
			int	R = Math.Min(Size, count);
			Buffer.BlockCopy(FBuffer, FRead, buf, offset, R);
			FRead += R;

		    if(FRead == FWrite)
				FRead = FWrite = 0;
			else 
				//-- 當 Read 超過 buffer size 的一半時則進行搬移資料動作
				if (FRead > FBuffer.Length >> 1)
			{
				// Once FRead passes half the array, the unread bytes move to offset 0. FWrite is
				// set from Size before FRead is zeroed, because Size depends on both.
				Buffer.BlockCopy(FBuffer, FRead, FBuffer, 0, Size);
				FWrite = Size;
				FRead = 0;
			}
			return R;
		}

		//由Buffer中讀取資料, 不保留並移動FRead的位置，相較於Read, Peek的效能較高
		//因為沒有作資料搬移動作。
		public int Peek(byte[] buf, int offset, int count)
		{
			int	result =  Math.Min(Size, count);
			Buffer.BlockCopy(FBuffer, FRead, buf, offset, result);
			return result;
		}

		//------------------------------------------------------------
		//寫入 Buffer 並移動 FWrite 的位置
		public bool Write(byte[] buf, int offset, int count)
		{
			//-- 如果 buf 沒有足夠的空間則進行 buf 擴張
			while (count > FBuffer.Length - FWrite)
				Expand();

            //-- 將收到的 buf 放入 FBuffer
			Buffer.BlockCopy(buf, offset, FBuffer, FWrite, count);
			FWrite += count;
			
			return true;
		}

		public void Clear()
		{
			FWrite = FRead = 0;
		}

		protected void Initialize(int InitSize)
		{
			FBuffer = new byte[InitSize];
		}

		protected void Expand()
		{
			// 重新配置緩衝區大小，並重新設定 FWrite 及 FRead 的位置設定
			byte[] buf = new byte[FBuffer.Length << 1];
			
			Buffer.BlockCopy(FBuffer, FRead, buf, 0, FWrite - FRead);
			FBuffer = buf;
			
			// Size still uses the old FRead here, so this must run before FRead is reset.
			FWrite = Size;
			FRead = 0;
		}
	}

} // WeldaLor
