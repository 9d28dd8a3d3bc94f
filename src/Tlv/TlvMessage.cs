/*
 * Wraps a TLV byte buffer: a four-byte header plus a sequence of tag-length-value records held in
 * tlvData. The header holds a two-byte id at offset 0, then one byte giving the tag field width
 * and one giving the length field width, and every record operation reads these two widths to walk
 * the records. FindTag locates a record's start offset, which GetValue reads from and RemoveTag
 * cuts out. SetBytes first removes any record with the same tag, then appends the new one at the
 * end.
 */
using System;
using System.Text;

namespace Tlv
{
	///<summary>提供一[子物件識別碼] 結構。</summary>
	class TlvMessage : TlvBase
	{
		/// <summary>
		/// 傳回或設定[子物件識別碼]</summary>
		public int GetId()
		{
			return ReadId();
		}

		/// <summary>
		/// 傳回或設定[子物件識別碼]</summary>
		public void SetId( int id )
		{
			WriteId( id );
		}

		/// <summary>
		/// 傳回或設定[子物件個數]</summary>
		public int GetTagWidth()
		{
			return ReadTagWidth();
		}

		/// <summary>
		/// 傳回或設定[子物件個數]</summary>
		public void SetTagWidth( int width )
		{
			WriteTagWidth( width );
		}

		/// <summary>
		/// 傳回或設定[子物件值的長度]</summary>
		public int GetLengthWidth()
		{
			return ReadLengthWidth();
		}

		/// <summary>
		/// 傳回或設定[子物件值的長度]</summary>
		public void SetLengthWidth( int width )
		{
			WriteLengthWidth( width );
		}


		///<summary>
		///[TlvMessage建構子]
		///初始(cid)
		/// </summary>
		public TlvMessage( int id ) : base()
		{
			header = new byte[ 4 ];	//[子物件識別碼][子物件個數][子物件值的長度]
			Buffer.BlockCopy( ToBytes( id, 2 ), 0, header, 0, 2 );	//[子物件識別碼],2 bytes
			// The defaults make a new message use two-byte tags and two-byte lengths.
			header[ 2 ] = 2;        //[子物件個數],1 byte, 預設值為2
			header[ 3 ] = 2;        //[子物件值的長度],1 byte, 預設值為2
		}


		///<summary>
		///[TlvMessage建構子]
		///繼承(data)
		/// </summary>
		public TlvMessage( Byte[] data ) : base( data )
		{
			// Only a header too short for the id is flagged here. A header missing the width bytes
			// makes the width readers return 0, which FindTag treats as no match.
			if( header.Length < 2 )
			{
				malformed = true;
			}
		}


		///<summary>
		///傳回或設定[子物件識別碼]
		/// </summary>
		protected int ReadId()
		{
			if( header.Length >= 2 )
			{
				return TlvBase.ToInt32( header, 0, 2 );
			}
			return 0;
		}
		///<summary>
		///傳回或設定[子物件識別碼]
		/// </summary>
		protected void WriteId( int id )
		{
			Buffer.BlockCopy( ToBytes( id, 2 ), 0, header, 0, 2 );	//[子物件識別碼]
		}

		///<summary>
		///傳回或設定[子物件個數]
		/// </summary>
		protected int ReadTagWidth()
		{
			if( header.Length >= 3 )
			{
				return TlvBase.ToInt32( header, 2, 1 );
			}
			return 0;
		}
		///<summary>
		///傳回或設定[子物件個數]
		/// </summary>
		protected void WriteTagWidth( int width )
		{
			CopyBytes( ToBytes( width, 1 ), ref header, 2 );	//[子物件個數]
		}

		///<summary>
		///傳回或設定[子物件值的長度]
		/// </summary>
		protected int ReadLengthWidth()
		{
			if( header.Length >= 4 )
			{
				return TlvBase.ToInt32( header, 3, 1 );
			}
			return 0;
		}
		///<summary>
		///傳回或設定[子物件值的長度]
		/// </summary>
		protected void WriteLengthWidth( int width )
		{
			CopyBytes( ToBytes( width, 1 ), ref header, 3 );	//[子物件值的長度]
		}



		///<summary>
		///傳回[與子物件識別碼比對成功之索引編號]
		/// </summary>
		protected int FindTag( int tag )
		{
			int index, total, tagWidth, lengthWidth, n, length;

			index = -1;
			if( tlvData == null )
			{
				return -1;
			}
			total = tlvData.Length;//[子資料]總長度
			tagWidth = ReadTagWidth();//[子物件個數的長度]
			lengthWidth = ReadLengthWidth();//[子物件值的長度]
			// A zero tag width cannot identify a record, so it ends the search with no match, as a
			// negative length width does.
			if( tagWidth <= 0 || lengthWidth < 0 )
			{
				return -1;
			}

			//【index】：要比對的子物件位置, 初值為-1
			for( n = 0; n < total;)
			{
				// A trailing fragment too short for a full tag and length field is ignored, not
				// read past the end.
				if( tagWidth + lengthWidth > total - n )
				{
					break;
				}
				length = TlvBase.ToInt32( tlvData, n + tagWidth, lengthWidth );
				// A length running past the buffer ends the scan, so records after a corrupt one
				// cannot be found.
				if( length < 0 || length > total - n - tagWidth - lengthWidth )
				{
					break;
				}
				if( tag == TlvBase.ToInt32( tlvData, n, tagWidth ) )
				{
					index = n;
					break;
				}
				// Moves to the next record. With widths 2 and 2, a record of length 3 at offset 0
				// puts the next one at offset 7.
				n = n + length + tagWidth + lengthWidth;
			}

			return index;
		}






		///<summary>
		/// 讀取[子物件識別碼]並傳回其[子資料]
		/// </summary>
		public byte[] GetValue( int tag )
		{
			// An absent tag yields an empty array, the same result as a record with an empty
			// value.
			byte[] value = new byte[ 0 ];
			int tagWidth, lengthWidth, index, length;

			tagWidth = ReadTagWidth();
			lengthWidth = ReadLengthWidth();

			index = FindTag( tag );//【index】：含有標頭及資料之識別標籤索引值
			if( index >= 0 )
			{
				// FindTag has already checked that this length fits in tlvData, so the copy stays
				// in bounds.
				length = TlvBase.ToInt32( tlvData, index + tagWidth, lengthWidth );//【length】：內容值的長度

				value = new Byte[ length ];
				Buffer.BlockCopy( tlvData, index + tagWidth + lengthWidth, value, 0, length );//[內容值]
			}

			return value;
		}

		///<summary>
		/// 指定[子物件識別碼],於子集合添加[字串]子物件
		/// </summary>
		public void SetText( int tag, string text )
		{
			byte[] bytes;
			bytes = Encoding.GetEncoding( 950 ).GetBytes( text );
			SetBytes( tag, bytes );
		}

		///<summary>
		/// 指定[子物件識別碼],於子集合添加[大型位元陣列]子物件
		/// </summary>
		public void SetBytes( int tag, byte[] value )
		{
			byte[] buffer;
			int tagWidth, lengthWidth;

			// Removing first keeps each tag unique, so a replaced record moves to the end of the
			// sequence.
			RemoveTag( tag );

			tagWidth = ReadTagWidth();//[子物件個數]的長度
			lengthWidth = ReadLengthWidth();//[子物件值的長度]

			// With widths 2 and 2, a 3-byte value grows the buffer by 7 bytes.
			buffer = new byte[ tlvData.Length + tagWidth + lengthWidth + value.Length ];//【buffer】：加入資料之【緩衝區】
			Buffer.BlockCopy( tlvData, 0, buffer, 0, tlvData.Length );//[緩衝區]
			Buffer.BlockCopy( ToBytes( tag, tagWidth ), 0, buffer, tlvData.Length, tagWidth );//[子物件識別碼]
			Buffer.BlockCopy( ToBytes( value.Length, lengthWidth ), 0, buffer, tlvData.Length + tagWidth, lengthWidth );//[子物件值的長度]
			Buffer.BlockCopy( value, 0, buffer, tlvData.Length + tagWidth + lengthWidth, value.Length );//[子資料]

			tlvData = buffer;
		}

		///<summary>
		/// 指定子物件識別碼，移除子物件
		/// </summary>
		public void RemoveTag( int tag )
		{
			byte[] result;
			int index, tagWidth, lengthWidth, size;

			index = FindTag( tag );//【index】：[子物件]索引編號 或 -1

			tagWidth = ReadTagWidth();//[子物件個數]
			lengthWidth = ReadLengthWidth();//[子物件值的長度]
			if( index >= 0 )//若已經存在【子物件】
			{
				// The size counts the record's own tag and length fields, so a value of length 3
				// with widths 2 and 2 gives 7.
				size = TlvBase.ToInt32( tlvData, index + tagWidth, lengthWidth ) + tagWidth + lengthWidth;//【size】：每個【子物件】的長度

				result = new Byte[ tlvData.Length - size ];
				Buffer.BlockCopy( tlvData, 0, result, 0, index );//[子物件前段的子資料]
				// This closes the gap left by the removed record. For a record of size 7 at index
				// 4, the bytes from offset 11 onward move down to offset 4.
				Buffer.BlockCopy( tlvData, index + size, result, index, tlvData.Length - index - size );//[子物件後段的子資料]

				tlvData = result;
			}
		}

	}
}
