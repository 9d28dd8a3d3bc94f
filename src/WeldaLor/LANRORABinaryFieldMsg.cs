/*
 * Reads and edits a message whose inner header holds a two-byte opcode, then one byte each for the
 * width of an attribute id and the width of an attribute length, and whose body is a run of id,
 * length and value entries. SearchAttribute walks those entries using the two widths from the
 * header; GetAttribute, SetAttribute and RemoveAttribute all use it to find an entry's start
 * offset. SetAttribute first removes any entry with the same id and then appends the new one at
 * the end, so an id set through it appears at most once.
 */
using System;

namespace WeldaLor
{
	class LANRORABinaryFieldMsg : LANRORABinaryMsg
	{
        public Int32 OpCode
        {
            get { return GetOpCode(); }
            set { SetOpCode(value); }
        }

        public Int32 IdSize { get { return GetFIdSize(); } set { SetFIdSize(value); } }
        public Int32 SizeSize { get { return GetFSizeSize(); } set { SetFSizeSize(value); } }

        //Constructor for an new message
        public LANRORABinaryFieldMsg(int opcode)
            : base()
        {
            // The header is 4 bytes here: opcode, then an id width of 2 and a length width of 2.
            FHeader = new byte[4];
            Buffer.BlockCopy(GenerateInBuffer(opcode, 2), 0, FHeader, 0, 2); //opcode
            FHeader[2] = 2; //IdSize for LANRORA
            FHeader[3] = 2; //SizeSize for LANRORA
        }

        //Constructor for receiving message
        public LANRORABinaryFieldMsg(byte[] msgbuf)
            : base(msgbuf)
        {
            // The base constructor leaves FHeader empty when the frame is rejected, so this check
            // also catches those frames.
            if (FHeader.Length < 2)
            {
                FIsInvalid = true;
                return;
            }
        }

        protected Int32 GetOpCode()
        {
            if (FHeader.Length >= 2)
                return GetIntegerFromBuffer(FHeader, 0, 2);
            else
                return 0;
        }

        protected void SetOpCode(int opcode)
        {
            Buffer.BlockCopy(GenerateInBuffer(opcode, 2), 0, FHeader, 0, 2);
        }

        protected Int32 GetFIdSize()
        {
            if (FHeader.Length >= 3)
                return GetIntegerFromBuffer(FHeader, 2, 1);
            else
                return 0;
        }

        /// <summary>
        /// WriteBufferToBuffer grows FHeader when it is shorter than 3 bytes, zero-filling any gap.
        /// </summary>
        protected void SetFIdSize(int size)
        {
            WriteBufferToBuffer(GenerateInBuffer(size, 1), ref FHeader, 2);
        }

        protected Int32 GetFSizeSize()
        {
            if (FHeader.Length >= 4)
                return GetIntegerFromBuffer(FHeader, 3, 1);
            else
                return 0;
        }

        protected void SetFSizeSize(int size)
        {
            WriteBufferToBuffer(GenerateInBuffer(size, 1), ref FHeader, 3);
        }

        //To search attribute by attribute Id or Index
        protected Int32 SearchAttribute(Int32 index)
        {
            //Validate the internal Body
			if(FBody == null)
				return -1;

            Int32 ret = -1;
            Int32 len = FBody.Length;
            Int32 idsize = GetFIdSize();
            Int32 sizesize = GetFSizeSize();
            Int32 i = 0;
            while (i < len)
            {
                // Each entry needs its id and length fields in full; the long cast keeps the sum
                // from wrapping past Int32.MaxValue.
                if ((long)i + idsize + sizesize > len)
                    break;
                Int32 fieldlen = GetIntegerFromBuffer(FBody, i + idsize, sizesize);
                // A 4-byte length with its top bit set reads as negative, so it stops the walk
                // here instead of breaking the offset arithmetic.
                if (fieldlen < 0 || (long)i + idsize + sizesize + fieldlen > len)
                    break;
                // An id is compared only after its entry was checked to fit inside the body, so a
                // returned offset always points at a complete entry.
                if (index == GetIntegerFromBuffer(FBody, i, idsize))
                {
                    ret = i;
                    break;
                }
                Int32 step = fieldlen + idsize + sizesize;
                // With both widths and the length all zero the step would be 0 and the loop would
                // never advance.
                if (step <= 0)
                    break;
                i += step;
            }
            return ret;
        }

        //Get attribute with attribute Id
        public byte[] GetAttribute(Int32 index)
        {
            // A missing id gives an empty array, not null.
            byte[] ret = new byte[0];

            Int32 idsize = GetFIdSize();
            Int32 sizesize = GetFSizeSize();

            Int32 i = SearchAttribute(index);
            if (i >= 0)
            {
                // Example: entry 00 05 00 03 41 42 43 at offset 0 with widths 2 and 2 gives len 3,
                // copied from offset 4.
                Int32 len = GetIntegerFromBuffer(FBody, i + idsize, sizesize);
                ret = new byte[len];
                Buffer.BlockCopy(FBody, i + idsize + sizesize, ret, 0, len);
            }

            return ret;
        }

        //Set attribut with attribute Id
        public void SetAttribute(Int32 index, String value)
        {
            // Strings are encoded with code page 950 before being stored as raw bytes.
            Byte[] temp = System.Text.Encoding.GetEncoding(950).GetBytes(value);
            SetAttribute(index, temp);
        }

        public void SetAttribute(Int32 index, byte[] value)
        {
            RemoveAttribute(index);

            Int32 idsize = GetFIdSize();
            Int32 sizesize = GetFSizeSize();

            // Example: empty body, widths 2 and 2, index 5 and a 3-byte value give a 7-byte body
            // 00 05 00 03 followed by the value.
            Byte[] tempbuf = new Byte[FBody.Length + idsize + sizesize + value.Length];
            Buffer.BlockCopy(FBody, 0, tempbuf, 0, FBody.Length);
            Buffer.BlockCopy(GenerateInBuffer(index, idsize), 0, tempbuf, FBody.Length, idsize);
            Buffer.BlockCopy(GenerateInBuffer(value.Length, sizesize), 0, tempbuf, FBody.Length + idsize, sizesize);
            Buffer.BlockCopy(value, 0, tempbuf, FBody.Length + idsize + sizesize, value.Length);
            FBody = tempbuf;
        }

        public void RemoveAttribute(Int32 index)
        {
            Int32 i = SearchAttribute(index);
            Int32 idsize = GetFIdSize();
            Int32 sizesize = GetFSizeSize();
            if (i >= 0)
            {
                // Total entry size, counting its id and length fields as well as the value.
                Int32 len = GetIntegerFromBuffer(FBody, i + idsize, sizesize) + idsize + sizesize;
                Byte[] tempbuf = new Byte[FBody.Length - len];
                Buffer.BlockCopy(FBody, 0, tempbuf, 0, i);
                // Copies everything after the removed entry down to its start; only the first
                // matching entry is removed.
                Buffer.BlockCopy(FBody, i + len, tempbuf, i, FBody.Length - i - len);
                FBody = tempbuf;
            }
        }
	}
}
