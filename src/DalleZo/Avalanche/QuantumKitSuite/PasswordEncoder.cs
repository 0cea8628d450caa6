/*
 * Turns a password into the string sent with service requests. The MD5 of its UTF-8 bytes is
 * appended to a fixed 16-byte prefix, and that 32-byte buffer is hashed with MD5 again. The result
 * is returned as lowercase hex.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for PasswordEncoder.
	/// </summary>
	internal class PasswordEncoder
	{
		public static string EncodePassword(string password)
		{
			MD5 hasher = new MD5CryptoServiceProvider();
			byte[] hashedPassword = hasher.ComputeHash(Encoding.UTF8.GetBytes(password));

			byte[] xmlRpcSalt = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
			byte[] xmlRpcString = new byte[xmlRpcSalt.Length + hashedPassword.Length];
			xmlRpcSalt.CopyTo(xmlRpcString, 0);
			hashedPassword.CopyTo(xmlRpcString, xmlRpcSalt.Length);

			hasher = new MD5CryptoServiceProvider();
			byte[] finalHash = hasher.ComputeHash(xmlRpcString);

			string toReturn = "";
			for (int i=0; i< finalHash.Length; i++)
			{
				string ch = String.Format("{0:x}", finalHash[i]);
				// Pads single-digit bytes, so 0x0a becomes "0a" and the result is always 32
				// characters long.
				if (ch.Length == 1)
					ch = "0" + ch;
				toReturn += ch;
			}

			return toReturn;
		}
	}
}
