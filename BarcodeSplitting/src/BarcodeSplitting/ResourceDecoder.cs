using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace BarcodeSplitting
{
	/// <summary>
	/// Decodes a stream laid out as three ignored bytes, an inverted flags byte, then an optional
	/// DES IV and key, then the payload.
	/// </summary>
	internal class ResourceDecoder
	{

		static ResourceDecoder()
		{
			m_decryptedStream = null;
			m_decompressedStream = null;
			decryptBufferSize = int.MaxValue;
			compressBufferSize = int.MinValue;
			m_decryptedStream = new MemoryStream(0);
			m_decompressedStream = new MemoryStream(0);
			s_lockObject = new object();
		}


		#region Fields

		/// <summary>
		/// The two static buffers below are shared by every call, so decoding through them is
		/// serialized on this lock.
		/// </summary>
		private static readonly object s_lockObject;

		/// <summary>
		/// Initial capacity of the decrypted data buffer
		/// </summary>
		private static readonly int decryptBufferSize;


		/// <summary>
		/// Initial capacity of the decompressed data buffer
		/// </summary>
		private static readonly int compressBufferSize;

		/// <summary>
		/// Buffer for decrypted data
		/// </summary>
		private static readonly MemoryStream m_decryptedStream;

		/// <summary>
		/// Buffer for decompressed data
		/// </summary>
		private static readonly MemoryStream m_decompressedStream;

		private static readonly byte zipHeaderKeyName;

		#endregion


		#region Methods

		private static string GetAssemblyName(Assembly assembly)
		{
			string infoString = assembly.FullName;
			int firstComma = infoString.IndexOf(',');
			if (firstComma >= 0)
				infoString = infoString.Substring(0, firstComma);
			return infoString;
		}

		private static byte[] GetAssemblyPublicKey(Assembly assembly)
		{
			try
			{
				string infoString = assembly.FullName;

				int publicKeyTokenIndex = infoString.IndexOf("PublicKeyToken=");
				if (publicKeyTokenIndex < 0)
					publicKeyTokenIndex = infoString.IndexOf("publickeytoken=");
				if (publicKeyTokenIndex < 0)
					return null;
				// 15 is the length of "PublicKeyToken=", so the index now points at the first hex
				// digit of the token.
				publicKeyTokenIndex += 15;


				// A token written as "null" means the assembly has no strong name, so there is no
				// key to return.
				if (infoString[publicKeyTokenIndex] == 'n' || infoString[publicKeyTokenIndex] == 'N')
					return null;

				// The token is 16 hex digits, which is 8 bytes and matches the DES key length.
				string publicKeyTokenString = infoString.Substring(publicKeyTokenIndex, 16);
				long publicKeyToken = long.Parse(publicKeyTokenString, System.Globalization.NumberStyles.HexNumber);
				byte[] publicKeyTokenBytes = BitConverter.GetBytes(publicKeyToken);

				// BitConverter gives little-endian bytes on the usual platforms, so reversing
				// restores the order written in the name; a token starting "b7" gives a first byte
				// of 0xb7.
				Array.Reverse(publicKeyTokenBytes);

				return publicKeyTokenBytes;
			}
			catch
			{
			}
			// Any index or parse failure also ends here, so callers get null instead of an
			// exception.
			return null;
		}


		/// <summary>
		/// Returns the decrypted and/or decompressed content of the stream, serialized by a lock
		/// </summary>
		/// <param name="inputStream"> Encoded Stream</param>
		internal static byte[] DecodeSynchronized(Stream inputStream)
		{
			byte[] buffer;

			// Without the lock, concurrent calls would overwrite each other's data in the shared
			// buffers.
			lock (s_lockObject)
			{
				buffer = DecodeStream(97L, inputStream);
			}

			return buffer;
		}

		/// <summary>
		/// Returns the decoded content of the stream, decoding without the lock if host protection prevents locking
		/// </summary>
		/// <param name="zipHeaderKeyName">key name of zipHeader</param>
		/// <param name="inputStream">Encoded Stream</param>
		internal static byte[] DecodeWithFallback(long zipHeaderKeyName, Stream inputStream)
		{
			try
			{
				return DecodeSynchronized(inputStream);
			}
			catch (System.Security.HostProtectionException)
			{
				return DecodeStream(97L, inputStream);
			}
		}

		/// <summary>
		/// Returns array of bytes that contains the stream's data, DES-decrypted and/or deflate-decompressed as its flags require
		/// </summary>
		/// <param name="zipHeaderKeyName">key name of zipHeader</param>
		/// <param name="inputStream">Encoded Stream</param>
		internal static byte[] DecodeStream(long zipHeaderKeyName, Stream inputStream)
		{
			Stream compressedStream = inputStream;
			MemoryStream decompressedMemoryStream = null;
			int readIndex;

			// Get and discard first three bytes from the stream
			for (readIndex = 1; readIndex < 4; readIndex++)
				inputStream.ReadByte();

			// Read the flags byte, which is stored inverted
			ushort extraAttributes = (ushort)inputStream.ReadByte();
			// A stored 0xFD becomes 0x02 in the low byte, so bit 0x0002 selects decryption and bit
			// 0x0008 selects decompression. At end of stream, ReadByte gives -1, which complements
			// to 0, so no flags are set.
			extraAttributes = (ushort)~extraAttributes;
			if ((extraAttributes & 0x0002) != 0)
			{
				// Create Symetric algorithm to decrypt
				DESCryptoServiceProvider symetricAlgorithmDES = new DESCryptoServiceProvider();

				// Get IV  from the stream  into symetricAlgorithmDES
				byte[] IV = new byte[8];
				inputStream.Read(IV, 0, 8);
				symetricAlgorithmDES.IV = IV;

				// Get key  from the stream  into symetricAlgorithmDES
				byte[] key = new byte[8];
				inputStream.Read(key, 0, 8);

				// An all-zero key means the assembly's public key token is the key
				bool isKeyPublicToken = true;
				foreach (byte keyByte in key)
					if (keyByte != 0)
					{
						isKeyPublicToken = false;
						break;
					}
				if (isKeyPublicToken)
					key = GetAssemblyPublicKey(Assembly.GetExecutingAssembly());
				symetricAlgorithmDES.Key = key;

				// Create Decryption stream
				if (m_decryptedStream == null)
				{
					if (decryptBufferSize == int.MaxValue)
						m_decryptedStream.Capacity = (int)inputStream.Length;
					else
						m_decryptedStream.Capacity = decryptBufferSize;
				}
				// Clearing the buffer keeps bytes from a previous call from ending up in this
				// result.
				m_decryptedStream.SetLength(0);
				m_decryptedStream.Position = 0;
				ICryptoTransform ictransf = symetricAlgorithmDES.CreateDecryptor();
				int inputBlockSize = ictransf.InputBlockSize;
				int outputBlockSize = ictransf.OutputBlockSize;

				// Create input and output blocks
				byte[] outputBlock = new byte[outputBlockSize];
				byte[] inputBlock = new byte[inputBlockSize];

				// Read everything except the last block into the stream
				int position = (int)inputStream.Position;
				int nRead;

				// The loop stops one block short so that the last block, which may be partial,
				// goes through TransformFinalBlock and its padding is removed.
				while (position + inputBlockSize < inputStream.Length)
				{
					inputStream.Read(inputBlock, 0, inputBlockSize);
					nRead = ictransf.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
					m_decryptedStream.Write(outputBlock, 0, nRead);
					position += inputBlockSize;
				}

				// Read last block into stream
				inputStream.Read(inputBlock, 0, (int)(inputStream.Length - position));
				byte[] output = ictransf.TransformFinalBlock(inputBlock, 0, (int)(inputStream.Length - position));
				m_decryptedStream.Write(output, 0, output.Length);

				// Set Input stream to Stream for decompression
				compressedStream = m_decryptedStream;
				// Rewinding lets the decompressor read the decrypted data from its start.
				compressedStream.Position = 0;

				// Return results in correct Stream
				decompressedMemoryStream = m_decryptedStream;
			}

			if ((extraAttributes & 0x0008) != 0)
			{
				if (m_decompressedStream == null)
				{
					if (compressBufferSize == int.MinValue)
						m_decompressedStream.Capacity = (int)compressedStream.Length * 2;
					else
						m_decompressedStream.Capacity = compressBufferSize;
				}

				// Write output to stream
				m_decompressedStream.SetLength(0);
				m_decompressedStream.Position = 0;
				// If the data was also encrypted, compressedStream is the decrypted buffer. Otherwise
				// it is the input stream at the position just after the header.
				System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(compressedStream, System.IO.Compression.CompressionMode.Decompress);
				int BufferSize = 1000;
				byte[] databuf = new byte[BufferSize];
				int nr;
				do
				{
					nr = deflateStream.Read(databuf, 0, BufferSize);
					if (nr > 0)
						m_decompressedStream.Write(databuf, 0, nr);
				} while (nr >= BufferSize);

				// Return decompressed data
				decompressedMemoryStream = m_decompressedStream;
			}

			// ToArray returns a copy, so later calls that reuse the buffer leave this result
			// unchanged.
			if (decompressedMemoryStream != null)
				return decompressedMemoryStream.ToArray();

			// Return uncompressed data
			byte[] returnbuff = new byte[inputStream.Length - inputStream.Position];
			inputStream.Read(returnbuff, 0, returnbuff.Length);
			return returnbuff;
		}
		#endregion
	}
}
