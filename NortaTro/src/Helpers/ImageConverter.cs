/*
 * Asynchronously copies a stream from its current position to its end into memory, 16 KB at a
 * time, and returns the bytes; the input stream is left open.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace NortaTro.Helpers
{
    public static class ImageConverter
    {
        public static async Task<byte[]> ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
