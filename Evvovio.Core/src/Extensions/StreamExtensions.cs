using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="Stream"/>.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the content of the <paramref name="stream"/> as text using the given <see cref="Encoding"/>.
        /// </summary>
        /// <param name="stream">The stream from which the content is read.</param>
        /// <param name="encoding">The encoding that should be used to read the content of the file.</param>
        /// <returns>The <see cref="string"/> content of the <paramref name="stream"/>.</returns>
        /// <remarks>
        /// If the <paramref name="encoding"/> or preamble differs from the content, the function may return unexpected results.
        /// </remarks>
        public static string ReadAsString(this Stream stream, Encoding? encoding = null)
        {
            ArgumentGuard.ThrowIfNull(stream, nameof(stream));

            // leaveOpen keeps the caller's stream open after the reader is disposed. A byte order
            // mark found in the data overrides the given encoding.
            using var streamReader = new StreamReader(
                stream, 
                encoding ?? Encoding.UTF8, 
                detectEncodingFromByteOrderMarks: true, 
                bufferSize: 4096, 
                leaveOpen: true);
            // Reading starts at the current position of the stream, not at its beginning.
            return streamReader.ReadToEnd();
        }

        /// <summary>
        /// Reads the content of the <paramref name="stream"/> as text using the given <see cref="Encoding"/> asynchronously.
        /// </summary>
        /// <param name="stream">The stream from which the content is read.</param>
        /// <param name="encoding">The encoding that should be used to read the content of the file.</param>
        /// <returns>The <see cref="string"/> content of the <paramref name="stream"/>.</returns>
        /// <remarks>
        /// If the <paramref name="encoding"/> or preamble differs from the content, the function may return unexpected results.
        /// </remarks>
        public static async Task<string> ReadAsStringAsync(this Stream stream, Encoding? encoding = null)
        {
            ArgumentGuard.ThrowIfNull(stream, nameof(stream));

            using var streamReader = new StreamReader(
                stream,
                encoding ?? Encoding.UTF8,
                true,
                4096,
                true);
            // Reading starts at the current stream position and runs to the end; leaveOpen is true
            // so the caller still owns the stream.
            return await streamReader.ReadToEndAsync().ConfigureAwait(false);
        }
    }
}
