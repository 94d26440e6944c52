/*
 * Holds one CAN frame: the index of the adapter it belongs to, its identifier and its payload. Its
 * text form serves both display and equality. Two messages are equal when the device, the low 16
 * bits of the ID and every data byte match. Static helpers write and read variable-length
 * big-endian integers.
 */
using System;
using System.Text;

namespace TormeLia.CAN
{
    public class CANMessage : IEquatable<CANMessage>
    {
        /// <summary>
        /// This is compared with ICanInterface.Index to choose the adapter that sends the message.
        /// </summary>
        public uint deviceId;
        public uint CANId;
        public bool extended = false;
        public byte[] data;

        public CANMessage(uint canid)
        {
            CANId = canid;
        }

        /// <summary>
        /// Only the low 16 bits survive, high byte first on little-endian hosts; for example,
        /// 0x00012345 gives {0x23, 0x45}.
        /// </summary>
        public byte[] CanIdBA
        {
            get
            {
                byte[] ret = new byte[2];

                byte[] idba = BitConverter.GetBytes(CANId);
                ret[0] = idba[1];
                ret[1] = idba[0];

                return ret;
            }
        }

        /// <summary>
        /// This compares text forms, so it throws if other is null or if either message's data is
        /// null, since GetBufferStr reads arr.Length.
        /// </summary>
        public bool Equals(CANMessage other)
        {
            return ToString().Equals(other.ToString());
        }

        public override string ToString()
        {
            return "Device <"+deviceId.ToString()+"> " + GetBufferStr(CanIdBA) + " " + GetBufferStr(data);
        }

        private string GetBufferStr(byte[] arr)
        {
            StringBuilder sb = new StringBuilder(arr.Length * 2);
            foreach (byte b in arr)
            {
                sb.AppendFormat("{0:x2}", b);
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Leading zero bytes are skipped but the last byte is always written. For example, 258
        /// writes 0x01 0x02 and 0 writes 0x00, while 0x010002 writes 01 00 02. Negative values
        /// always take four bytes. The return value is the next free index.
        /// </summary>
        public static int EncodeBigEndian(int value, byte[] buffer, int index)
        {        
            bool stripZero = true;
            int temp = 0;
            
            temp = (value >> 24) & 0xFF;  
            if (temp > 0)
            {
                buffer[index++] = Convert.ToByte(temp);
                stripZero = false;
            }

            temp = (value >> 16) & 0xFF;
            if (temp > 0 || !stripZero)
            {
                buffer[index++] = Convert.ToByte(temp);
                stripZero = false;
            }

            temp = (value >> 8) & 0xFF;
            if (temp > 0 || !stripZero)
            {
                buffer[index++] = Convert.ToByte(temp);
                stripZero = false;
            }

            temp = value & 0xFF;
            buffer[index++] = Convert.ToByte(temp);
            return index;
        }

        /// <summary>
        /// This reads length bytes high byte first; for example, {0x01, 0x02} gives 258. With more
        /// than four bytes, the earliest ones are shifted out.
        /// </summary>
        public static int DecodeBigEndian(byte[] buffer, int index, int length)
        {
            int result = 0;

            for (int ux = length; ux > 0; ux--)
            {
                result = (result << 8) | buffer[index++];
            }

            return result;
        }
    }
}
