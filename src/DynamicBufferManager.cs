using System;

namespace JYMethord
{
    /// <summary>
    /// 可增长的接收缓冲区，数据从头部取出
    /// </summary>
    public class DynamicBufferManager
    {
        private byte[] buffer;

        /// <summary>
        /// 缓冲区中的字节数
        /// </summary>
        public int DataCount;

        public DynamicBufferManager(int size)
        {
            buffer = new byte[size];
        }

        /// <summary>
        /// Appends count bytes from offset, doubling the buffer while it is too small.
        /// </summary>
        public void WriteBuffer(byte[] src, int offset, int count)
        {
            if (DataCount + count > buffer.Length)
            {
                int size = buffer.Length * 2;
                while (size < DataCount + count)
                {
                    size *= 2;
                }
                Array.Resize(ref buffer, size);
            }
            Array.Copy(src, offset, buffer, DataCount, count);
            DataCount += count;
        }

        /// <summary>
        /// A copy of the bytes held.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] data = new byte[DataCount];
            Array.Copy(buffer, data, DataCount);
            return data;
        }

        /// <summary>
        /// Drops count bytes from the head.
        /// </summary>
        public void Clear(int count)
        {
            count = Math.Min(count, DataCount);
            Array.Copy(buffer, count, buffer, 0, DataCount - count);
            DataCount -= count;
        }
    }
}
