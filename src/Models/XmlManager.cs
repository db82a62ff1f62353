using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
	class XmlNotEncryptedException : XmlException
	{
		public XmlNotEncryptedException()
			: base()
		{
		}

		public XmlNotEncryptedException(string message)
			: base(message)
		{
		}
	}

	class XmlAlreadyEncryptedException : XmlException
	{
		public XmlAlreadyEncryptedException()
			: base()
		{
		}

		public XmlAlreadyEncryptedException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Encrypts and decrypts one element of an XmlDocument with XML Encryption. All calls share one
	/// RijndaelManaged instance, which Init creates and DeInit clears around each call.
	/// </summary>
	static class XmlManager
	{
		#region Fields
		private static RijndaelManaged algorithm;
		#endregion

		#region Methods
		/// <summary>
		/// Does nothing when the instance already exists, so these settings apply only on the first
		/// use after a DeInit. KeySize 256 must match the 32-byte key, and GetEncryptionMethod
		/// reads KeySize to choose the URI.
		/// </summary>
		private static void Init()
		{
			if(algorithm == null)
			{
				algorithm = new RijndaelManaged();

				algorithm.BlockSize = 128;
				algorithm.FeedbackSize = 128;
				algorithm.KeySize = 256;
				algorithm.Padding = PaddingMode.PKCS7;
				algorithm.Mode = CipherMode.CBC;
				// Placeholder values: supply the real IV and key.
				algorithm.IV = new byte[]
				{
					0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
				};
				algorithm.Key = new byte[]
				{
					0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
				};
			}
		}

		private static void DeInit()
		{
			if(algorithm != null)
			{
				// Clear wipes the key material, and setting the field to null makes the next Init
				// build a new instance.
				algorithm.Clear();
				algorithm = null;
			}
		}

		/// <summary>
		/// Encrypts the root element of file and writes the result to outfile, or back over file
		/// when outfile is null. An already encrypted document is left as it is and nothing is
		/// written.
		/// </summary>
		public static void EncryptFile(string file, string outfile = null)
		{
			if(file == null)
			{
				throw new ArgumentNullException("file");
			}

			if(!File.Exists(file))
			{
				throw new ArgumentException("File does not exist", "file");
			}

			// Only the directory of outfile has to exist, not the file itself.
			if(outfile != null && Directory.Exists(new FileInfo(outfile).Directory.FullName) == false)
			{
				throw new ArgumentException("Path to write file does not exist: " + outfile, "outfile");
			}

			StreamReader sr = new StreamReader(file);

			string inputStr = sr.ReadToEnd();
			sr.Close();

			XmlDocument doc = new XmlDocument();
			// Trimming lets LoadXml accept text that has whitespace before the first tag.
			doc.LoadXml(inputStr.Trim());

			try
			{
				Encrypt(doc, doc.DocumentElement.Name);
			}
			catch(XmlAlreadyEncryptedException)
			{
				// Ignore this exception, we don't need to encrypt again.
				return;
			}


			if(outfile == null)
			{
				doc.Save(file);
			}
			else
			{
				doc.Save(outfile);
			}
		}

		public static void Encrypt(XmlDocument Doc)
		{
			Encrypt(Doc, Doc.DocumentElement.Name);
		}

		public static void Encrypt(XmlDocument xmlDoc, string elementName)
		{
			if(xmlDoc == null)
			{
				throw new ArgumentNullException("xmlDoc");
			}

			if(elementName == null)
			{
				throw new ArgumentNullException("elementName");
			}

			Init();
			SymmetricAlgorithm alg = XmlManager.algorithm;
			// Each encryption gets a fresh IV; EncryptedXml stores it in front of the cipher value.
			alg.GenerateIV();

			XmlElement elementToEncrypt = GetElementToEncrypt(xmlDoc, elementName);

			EncryptedXml encryptedXml = new EncryptedXml();
			// Passing false encrypts the whole element and not just its content. This matches the
			// XmlEncElementUrl type set in BuildEncryptedData.
			byte[] encryptedElement = encryptedXml.EncryptData(elementToEncrypt, alg, false);
			EncryptedData elementEncryptedData = BuildEncryptedData(encryptedElement);
			EncryptedXml.ReplaceElement(elementToEncrypt, elementEncryptedData, false);

			DeInit();
		}

		/// <summary>
		/// Gets a reference to the element in the configuration specified by the <paramref name="elementName"/> to be encrypted.
		/// </summary>
		/// <param name="xmlDoc">The XML dof containing the element to encrypt.</param>
		/// <param name="elementName">The name of the element to encrypt.</param>
		/// <remarks>
		/// This method will only return the specified element if it has not already been encrypted.  If the method is unable to find the specified element in the
		/// configuration, or the element has already been encrypted, an exception will be thrown.
		/// </remarks>
		/// <exception cref="System.Xml.XmlException">Thrown when the specified element name could not be located in the specified XML document.</exception>
		/// <exception cref="XmlAlreadyEncryptedException">Thrown when the specified element does not exist and the document is already encrypted.</exception>
		/// <returns>The requested element to encrypt</returns>
		private static XmlElement GetElementToEncrypt(XmlDocument xmlDoc, string elementName)
		{
			// Only the first match in document order is used, and the tag name must match exactly,
			// including case.
			XmlElement result = xmlDoc.GetElementsByTagName(elementName)[0] as XmlElement;
			if(result == null)
			{
				// When the element is missing, an existing EncryptedData element shows that the
				// document was encrypted earlier.
				XmlElement encryptData = xmlDoc.GetElementsByTagName("EncryptedData")[0] as XmlElement;
				if(encryptData != null)
				{
					throw new XmlAlreadyEncryptedException("The xml document is already encrypted.");
				}
				else
				{
					throw new XmlException("The specified element was not found");
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the AES URI that matches KeySize. A Rijndael key size other than 128, 192 or 256
		/// returns null, and any other algorithm type throws.
		/// </summary>
		private static string GetEncryptionMethod(SymmetricAlgorithm algorithm)
		{
			string encryptionMethod = null;

			if(algorithm is TripleDES)
			{
				encryptionMethod = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
			}
			else if(algorithm is DES)
			{
				encryptionMethod = "http://www.w3.org/2001/04/xmlenc#des-cbc";
			}
			if(algorithm is Rijndael)
			{
				switch(algorithm.KeySize)
				{
					case 128:
						encryptionMethod = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
						break;
					case 192:
						encryptionMethod = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
						break;
					case 256:
						encryptionMethod = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
						break;
				}
			}
			else
			{
				throw new CryptographicException("The specified algorithm is not supported for XML Encryption.");
			}

			return encryptionMethod;
		}

		private static EncryptedData BuildEncryptedData(byte[] encryptedElement)
		{
			EncryptedData ed = new EncryptedData();

			ed.Type = EncryptedXml.XmlEncElementUrl;

			// Reads the shared field, so this must run after Init and before DeInit.
			string encryptionMethod = GetEncryptionMethod(XmlManager.algorithm);

			ed.EncryptionMethod = new EncryptionMethod(encryptionMethod);

			ed.CipherData.CipherValue = encryptedElement;

			return ed;
		}

		/// <summary>
		/// Decrypts the first EncryptedData element in place. Throws XmlNotEncryptedException when
		/// the document has none.
		/// </summary>
		public static void Decrypt(XmlDocument Doc)
		{
			if(Doc == null)
			{
				throw new ArgumentNullException("xmlDoc");
			}

			Init();
			SymmetricAlgorithm alg = XmlManager.algorithm;

			XmlElement encryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;

			if(encryptedElement == null)
			{
				throw new XmlNotEncryptedException("The EncryptedData element was not found.");
			}

			EncryptedData ed = new EncryptedData();
			ed.LoadXml(encryptedElement);
			EncryptedXml exml = new EncryptedXml();
			byte[] rgbOutput = null;

			try
			{
				// DecryptData reads the IV from the front of the cipher value, so the IV currently
				// held by the algorithm does not matter here.
				rgbOutput = exml.DecryptData(ed, alg);
			}
			catch(Exception)
			{
				// The key is cleared before rethrowing, so a failed decrypt does not leave the
				// algorithm set.
				DeInit();
				throw;
			}

			if(rgbOutput != null)
			{
				// ReplaceData swaps the EncryptedData element for the decrypted XML.
				exml.ReplaceData(encryptedElement, rgbOutput);
			}

			DeInit();
		}
		#endregion
	}
}
