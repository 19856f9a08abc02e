/*
 * Encrypts and decrypts strings, streams and files with symmetric keys derived from a caller's
 * text key. The string methods turn text into UTF-8 bytes, write them through a CryptoStream into
 * a MemoryStream and return Base64, and decryption runs the same path in reverse. The 64 variants
 * use DES with an 8-character key, and the 256 variants use Rijndael with a key cut to 24
 * characters. The file methods open both files, pass the whole input through the stream methods in
 * memory, and then copy the result out.
 */
using System;

using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Bralerio.Shared
{
	internal class Security
	{
		/// <summary>
		/// Sixteen bytes, which matches Rijndael's default 128-bit block size and so is accepted as
		/// its IV. Every 256 call uses this same IV.
		/// </summary>
		byte[] VECTOR_IV_256 = new byte[] {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F};
		/// <summary>
		/// Appended to the caller's key in GetByteKeys256 so that short keys still reach 24
		/// characters. Changing it changes every derived Rijndael key, so data encrypted before the
		/// change no longer decrypts.
		/// </summary>
		string	SEED_KEY_BASE = "SEED_KEY_BASE_PLACEHOLDER";
		/// <summary>
		/// Eight bytes, the DES block size. Encrypt and Decrypt must share it for a round trip to
		/// work.
		/// </summary>
		byte[] VECTOR_IV_64 = new byte[] {0x00,0x01,0x02,0x03,0x04,0x05,0x06,0x07};

		internal Security() {}
		#region advanced encrytion

		/// <summary>
		/// Builds the Rijndael key: trims, upper-cases, appends the seed, keeps the first 24
		/// characters and UTF-8 encodes them. Keys that differ only in case or in outer whitespace
		/// give the same bytes. Twenty-four ASCII characters give a 192-bit key, while characters
		/// outside ASCII take more than one byte each and change the key length. A null key throws
		/// at Trim.
		/// </summary>
		private byte[] GetByteKeys256(string strKey)
		{
			UTF8Encoding utf8 = null;
			byte[] byteKey = null;

			try
			{
				//convert key and initialization vector to character bytes
				utf8 = new UTF8Encoding();
		                
				strKey = strKey.Trim().ToUpper();
				strKey += SEED_KEY_BASE;
				strKey = strKey.Substring(0,24);
				byteKey = utf8.GetBytes(strKey);
                
				return byteKey;
			}
			catch
			{
				throw;
			}
			finally
			{
				utf8 = null;
			}
		}

		/// <summary>
		/// Builds the DES key by trimming, upper-casing, padding with spaces to 8 characters and
		/// then keeping the first 8. For example, " abc " becomes "ABC     ". Because only 8
		/// characters survive, "password1" and "password2" both give "PASSWORD".
		/// </summary>
		private byte[] GetByteKeys64(string strKey)
		{
			UTF8Encoding utf8 = null;
			byte[] byteKey = null;

			try
			{
				//convert key and initialization vector to character bytes
				utf8 = new System.Text.UTF8Encoding();
                
				strKey = strKey.Trim().ToUpper();
				strKey = strKey.PadRight(8);
				strKey = strKey.Substring(0,8);
				byteKey = utf8.GetBytes(strKey);
                return byteKey;
			}
			catch
			{
				throw;
			}
			finally
			{
				utf8 = null;
			}
		}

		/// <summary>
		/// Delegates to Encrypt, the DES path.
		/// </summary>
		internal string Encrypt64(string strKey, string strString)
		{
			try
			{
				return Encrypt(strKey, strString);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Delegates to Decrypt, so it reads Base64 from Encrypt or Encrypt64.
		/// </summary>
		internal string Decrypt64(string strKey, string strString)
		{
			try
			{
				return Decrypt(strKey, strString);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Uses DES with the provider's default CBC mode and PKCS7 padding, and returns Base64.
		/// Padding always adds 1 to 8 bytes: a 5-byte string becomes 8 bytes (12 Base64
		/// characters), and an 8-byte string becomes 16 bytes.
		/// </summary>
		internal string Encrypt(string strKey, string strString)
		{
			UTF8Encoding utf8 = null;
			byte[] byteKey = null;
			byte[] byteString = null;
			MemoryStream memoryStream = null;
			CryptoStream cryptoStream = null;
			SymmetricAlgorithm crypto = null;
			string strValue = "";
			try
			{
				byteKey = GetByteKeys64(strKey);

				//convert key and initialization vector to character bytes
				utf8 = new System.Text.UTF8Encoding();
				byteString = utf8.GetBytes(strString);

				memoryStream = new MemoryStream();
				crypto = new DESCryptoServiceProvider();
                
				
				//create a cryptography stream pointing to the memory stream,
				cryptoStream = new CryptoStream(memoryStream,
														crypto.CreateEncryptor(byteKey, VECTOR_IV_64),
														CryptoStreamMode.Write);

				//write encrypted string into it
				cryptoStream.Write(byteString, 0, byteString.Length);

				//read the encrypted text from memoryStream as a string
				cryptoStream.FlushFinalBlock();

				// FlushFinalBlock above has already written the padded last block. Reading
				// memoryStream before that call would drop the block.
				strValue = Convert.ToBase64String(memoryStream.ToArray());

				return strValue;
			}
			catch
			{
				throw;
			}
			finally
			{
				utf8 = null;
				byteKey = null;
				byteString = null;
				memoryStream = null;
				crypto = null;
				cryptoStream = null;
			}
		}

		/// <summary>
		/// Reverses Encrypt. Malformed Base64 throws FormatException. A wrong key or altered text
		/// usually fails the padding check in FlushFinalBlock with a CryptographicException.
		/// </summary>
		internal string Decrypt(string strKey, string strString)
		{
			UTF8Encoding utf8 = null;
			byte[] byteKey = null;
			byte[] byteString = null;
			MemoryStream memoryStream = null;
			string strValue = "";
			SymmetricAlgorithm crypto = null;
			CryptoStream cryptoStream = null;
			try
			{
				byteKey = GetByteKeys64(strKey);

				//convert key and initialization vector to character bytes
				utf8 = new System.Text.UTF8Encoding();
				byteString = Convert.FromBase64String(strString);

				memoryStream = new MemoryStream();
				crypto = new DESCryptoServiceProvider();
                
				
				//create a cryptography stream pointing to the memory stream,
				cryptoStream = new CryptoStream(memoryStream,
														crypto.CreateDecryptor(byteKey, VECTOR_IV_64),
														CryptoStreamMode.Write);

				//write encrypted string into it
				cryptoStream.Write(byteString, 0, byteString.Length);

				//read the encrypted text from memoryStream as a string
				cryptoStream.FlushFinalBlock();
				strValue = utf8.GetString(memoryStream.ToArray());

				return strValue;
			}
			catch
			{
				throw;
			}
			finally
			{
				utf8 = null;
				byteKey = null;
				byteString = null;
				memoryStream = null;
				crypto = null;
				cryptoStream = null;
			}
		}

		/// <summary>
		/// Follows the Encrypt path but with Rijndael, whose 16-byte blocks mean a 20-byte string
		/// encrypts to 32 bytes, or 44 Base64 characters.
		/// </summary>
		internal string Encrypt256(string strKey, string strString)
		{
			UTF8Encoding utf8 = null;
			byte[] byteKey = null;
			byte[] byteString = null;
			MemoryStream memoryStream = null;
			CryptoStream cryptoStream = null;
			string strValue = "";
			SymmetricAlgorithm crypto = null;

			try
			{
				byteKey = GetByteKeys256(strKey);

				//convert key and initialization vector to character bytes
				utf8 = new System.Text.UTF8Encoding();
				byteString = utf8.GetBytes(strString);

				memoryStream = new MemoryStream();
				crypto = new RijndaelManaged();
                
				
				//create a cryptography stream pointing to the memory stream,
				cryptoStream = new CryptoStream(memoryStream,
														crypto.CreateEncryptor(byteKey, VECTOR_IV_256),
														CryptoStreamMode.Write);

				//write encrypted string into it
				cryptoStream.Write(byteString, 0, byteString.Length);

				//read the encrypted text from memoryStream as a string
				cryptoStream.FlushFinalBlock();

				strValue = Convert.ToBase64String(memoryStream.ToArray());

				return strValue;
			}
			catch
			{
				throw;
			}
			finally
			{
				utf8 = null;
				byteKey = null;
				byteString = null;
				memoryStream = null;
				crypto = null;
				cryptoStream = null;
			}
		}

		/// <summary>
		/// Reverses Encrypt256. The key must yield the same 24 characters in GetByteKeys256, or
		/// decryption normally fails at padding.
		/// </summary>
		internal string Decrypt256(string strKey, string strString)
		{
			UTF8Encoding utf8 = null;
			byte[] byteKey = null;
			byte[] byteString = null;
			MemoryStream memoryStream = null;
			CryptoStream cryptoStream = null;
			string strValue = "";
			SymmetricAlgorithm crypto = null;

			try
			{

				byteKey = GetByteKeys256(strKey);

				//convert key and initialization vector to character bytes
				utf8 = new System.Text.UTF8Encoding();
				byteString = Convert.FromBase64String(strString);

				memoryStream = new MemoryStream();
				crypto = new RijndaelManaged();
                
				
				//create a cryptography stream pointing to the memory stream,
				cryptoStream = new CryptoStream(memoryStream,
														crypto.CreateDecryptor(byteKey, VECTOR_IV_256),
														CryptoStreamMode.Write);

				//write encrypted string into it
				cryptoStream.Write(byteString, 0, byteString.Length);

				//read the encrypted text from memoryStream as a string
				cryptoStream.FlushFinalBlock();
				strValue = utf8.GetString(memoryStream.ToArray());

				return strValue;
			}
			catch
			{
				throw;
			}
			finally
			{
				utf8 = null;
				byteKey = null;
				byteString = null;
				memoryStream = null;
				crypto = null;
				cryptoStream = null;
			}
		}

		/// <summary>
		/// Rewinds inputStream to position 0, so the stream must be seekable and any earlier reads
		/// are ignored. It then encrypts the stream in 1000-byte chunks.
		/// </summary>
		internal MemoryStream EncryptStream256(string strKey, Stream inputStream)
		{
			byte[] byteKey = null;
			MemoryStream outputStream = null;
			byte[] buffer = null;
			int bytesRead=0;
			SymmetricAlgorithm crypto = null;
			CryptoStream cryptoStream = null;
			
			try
			{
				buffer = new byte[1000];
				byteKey = GetByteKeys256(strKey);
				
				outputStream = new MemoryStream();
				crypto = new RijndaelManaged();            
				
				cryptoStream = new CryptoStream(outputStream,
					crypto.CreateEncryptor(byteKey, VECTOR_IV_256),
					CryptoStreamMode.Write);

				inputStream.Position = 0;
				while ( (bytesRead = inputStream.Read(buffer, 0 ,1000)) > 0 )
				{
					cryptoStream.Write(buffer, 0, bytesRead);
				}
				cryptoStream.FlushFinalBlock();
				
				outputStream.Flush();
				
				// cryptoStream is left open because closing it would also close outputStream. The
				// returned stream sits at its end, so a reader must reset Position first; WriteTo
				// ignores Position.
				return outputStream;
			}
			catch
			{
				throw;
			}
			finally
			{
				byteKey = null;
				crypto = null;
				cryptoStream = null;
				buffer = null;
			}
		}

		/// <summary>
		/// Mirrors EncryptStream256 with a decryptor, and expects complete ciphertext from it.
		/// </summary>
		internal MemoryStream DecryptStream256(string strKey, Stream inputStream)
		{
			byte[] byteKey = null;
			byte[] buffer = null;
			int bytesRead=0;
			CryptoStream cryptoStream = null;
			MemoryStream outputStream = null;
			SymmetricAlgorithm crypto = null;			

			try
			{

				buffer = new byte[1000];
				byteKey = GetByteKeys256(strKey);

				outputStream = new MemoryStream();
				crypto = new RijndaelManaged();
                				
				cryptoStream = new CryptoStream(outputStream,
					crypto.CreateDecryptor(byteKey, VECTOR_IV_256),
					CryptoStreamMode.Write);

				inputStream.Position = 0;
				while ( (bytesRead = inputStream.Read(buffer, 0 ,1000)) > 0 )
				{
					cryptoStream.Write(buffer, 0, bytesRead);
				}

				cryptoStream.FlushFinalBlock();
				
				outputStream.Flush();				

				return outputStream;
			}
			catch
			{
				throw;
			}
			finally
			{
				crypto = null;
				cryptoStream = null;
				byteKey = null;
				buffer = null;
			}
		}

		/// <summary>
		/// Throws a plain Exception when the file is missing under FileMode.Open. Other modes go
		/// straight to the FileStream constructor, which can throw its own IO exceptions.
		/// </summary>
		internal Stream OpenFile(string fileName, FileMode fileMode, FileAccess fileAccess)
		{
			Stream fileStream = null;
			FileInfo fileInfo = null;

			try
			{	
				fileInfo = new FileInfo(fileName);
				
				if (! fileInfo.Exists && fileMode == FileMode.Open)
				{
					throw new System.Exception("System exception occured in Security. File does not exists.");
				}

				fileStream = new FileStream(fileName, fileMode, fileAccess);
				return fileStream;
			}
			catch
			{
				throw;
			}
			finally
			{
				fileInfo = null;
			}
		}

		/// <summary>
		/// Encrypts the whole input in memory and copies it to fileNameOutput, which is created if
		/// absent. The output file opens before encryption starts, and finally closes both files on
		/// success or failure.
		/// </summary>
		internal void EncryptFile256(string strKey, string fileNameInput, string fileNameOutput)
		{
			Stream inputStream = null, outputStream = null;
			MemoryStream memoryStream = null;
			try 
			{
				inputStream = this.OpenFile(fileNameInput,FileMode.Open,FileAccess.Read);
				outputStream = this.OpenFile(fileNameOutput,FileMode.OpenOrCreate,FileAccess.Write);
				memoryStream = this.EncryptStream256(strKey,inputStream);
				memoryStream.WriteTo(outputStream);			
			}
			catch
			{
				throw;
			}
			finally
			{
				if (inputStream != null) inputStream.Close();
				if (outputStream != null) outputStream.Close();
				memoryStream = null;
			}
		}

		/// <summary>
		/// Follows the same route as EncryptFile256 but uses DecryptStream256. A wrong key surfaces
		/// only after the output file is already open.
		/// </summary>
		internal void DecryptFile256(string strKey, string fileNameInput, string fileNameOutput)
		{
			Stream inputStream = null, outputStream = null;
			MemoryStream outputMemoryStream = null;
			try
			{
				inputStream = this.OpenFile(fileNameInput,FileMode.Open,FileAccess.Read);
				outputStream = this.OpenFile(fileNameOutput,FileMode.OpenOrCreate,FileAccess.Write);
				outputMemoryStream = this.DecryptStream256(strKey, inputStream);
				outputMemoryStream.WriteTo(outputStream);			
			}
			catch
			{
				throw;
			}
			finally
			{
				if (inputStream != null) inputStream.Close();
				if (outputStream != null) outputStream.Close();
				outputMemoryStream = null;
			}
		}
		#endregion advanced encryption
	}
}
