/*
 * Gives a TLV message class TLV-style names for the buffers and helpers it inherits from
 * LANRORABinaryMsg. Every member is a one-line pass-through to a base member, so TLV code reads
 * and writes the same header and body arrays that the base class parses and serializes.
 */
using System;
using WeldaLor;

namespace Tlv
{
	///<summary>
	///TlvMessage 的基底類別: LANRORABinaryMsg 以 Tlv 的名稱呈現
	///(header = FHeader, tlvData = FBody, malformed = FIsInvalid)。
	/// </summary>
	class TlvBase : LANRORABinaryMsg
	{
		/// <summary>
		/// Because these properties return by ref, assigning a new array through header replaces
		/// the base field itself, not a copy of it.
		/// </summary>
		protected ref byte[] header { get { return ref FHeader; } }
		protected ref byte[] tlvData { get { return ref FBody; } }
		protected ref bool malformed { get { return ref FIsInvalid; } }

		public TlvBase() : base()
		{
		}

		public TlvBase( byte[] data ) : base( data )
		{
		}

		protected byte[] ToBytes( int value, int size )
		{
			return GenerateInBuffer( value, size );
		}

		/// <summary>
		/// ToInt32 and BytesToInt are identical and call the same base helper.
		/// </summary>
		public static int ToInt32( byte[] buffer, int index, int size )
		{
			return GetIntegerFromBuffer( buffer, index, size );
		}

		public static int BytesToInt( byte[] buffer, int index, int size )
		{
			return GetIntegerFromBuffer( buffer, index, size );
		}

		public void CopyBytes( byte[] source, ref byte[] destination, int index )
		{
			WriteBufferToBuffer( source, ref destination, index );
		}

		/// <summary>
		/// Returns the base IsInvalid flag, which is the same flag that malformed refers to.
		/// </summary>
		public bool IsEmpty()
		{
			return IsInvalid;
		}

		public byte[] GetByteArray()
		{
			return AsBuffer();
		}
	}
}
