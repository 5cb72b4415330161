#region

using System;

#endregion

namespace FCU_Updater.Classes
{
    public class SoxPacket
    {
        public const int MAX_SOX_DATA_LEN = 512;

        public void AddChunk(byte[] chunk, int offset, int chunk_len)
        {
            // Don't overflow the given buffer length as we are assembling the chunks into one coherent buffer
            // and the length is not known till we actually assemble and return it to the caller
            if (PacketLen + chunk_len > MAX_SOX_DATA_LEN)
            {
                // An oversized chunk is dropped whole and PacketLen stays unchanged. For example,
                // 500 plus 20 exceeds 512.
                return;
            }

            Array.Copy(chunk, offset, Packet, PacketLen, chunk_len);

            PacketLen += chunk_len;
        }

        /// <summary>
        /// The buffer always holds 512 bytes. Only the first PacketLen bytes are assembled data.
        /// </summary>
        public byte[] Packet { get; private set; } = new byte[MAX_SOX_DATA_LEN];
        public int PacketLen { get; private set; }
    }
}
