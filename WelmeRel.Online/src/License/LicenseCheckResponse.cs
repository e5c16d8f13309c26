/*
 * Holds the license server's answer to a _LicCheck command: server info, a list of per-license key
 * flags and a base64 RSA signature. One constructor parses a received command's FRROW rows by
 * their first field. ToCommand goes the other way: it writes the same rows and signs them with a
 * supplied private key. IsGenuine checks the parsed checksum against the embedded public key. Both
 * sides sign the SHA-1 hash built by ComputeSignatureHash, so only the key rows are covered and
 * server_info is not.
 */
using Privitix.Nmea;
using Privitix.Nmea.Command;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace WelmeRel.Online.License
{
	public sealed class LicenseCheckResponse
	{
		private List<KeyInfo> m_keys = new List<KeyInfo>();
		private ServerInfo m_Server = new ServerInfo();
		private string m_Checksum = null;

		//
		// Constructors
		//
		public LicenseCheckResponse()
		{
		}

		public LicenseCheckResponse(GenericCmd response)
		{
			if (response == null) throw new ArgumentException("response empty");
			if (response.Command != "_LicCheck") throw new ArgumentException("response is not _LicCheck");

			for (int iP = 0; iP <= response.SentenceCount; iP++)
			{
				Sentence sentence = response.ToSentence(iP);
				if (FRROW.IsFRROW(sentence))
				{
					FRROW frrow = new FRROW(sentence);
					// Rows with any other first field are ignored; the field positions follow the
					// order in which ToCommand writes them.
					switch (frrow.GetField(0))
					{
						case "server_info":
							m_Server = new ServerInfo()
							{
								IP = frrow.GetField(1),
								IsNew = (bool)FRVAL.ToValue(frrow.GetField(2), typeof(bool))
							};
							break;
						case "key_info":
							m_keys.Add(new KeyInfo()
							{
								LicenseID = frrow.GetField(1),
								Duplicated = (bool)FRVAL.ToValue(frrow.GetField(2), typeof(bool)),
								IsNew = (bool)FRVAL.ToValue(frrow.GetField(3), typeof(bool))
							});
							break;
						case "checksum":
							m_Checksum = frrow.GetField(1);
							break;
					}
				}
			}
		}

		//
		// Properiets
		//
		public ServerInfo Server
		{
			get { return m_Server; }
		}

		public List<KeyInfo> Keys
		{
			get { return m_keys; }
		}

		//
		// Methods
		//
		public FRRET ToCommand(string strSigningKey)
		{
			RetBuilder retB = new RetBuilder("_LicCheck", ParameterType.Nmea);
			retB.AddRetSentence(new FRROW("server_info", Server.IP, FRVAL.ToField(Server.IsNew)));
			foreach (KeyInfo key in Keys)
			{
				retB.AddRetSentence(new FRROW("key_info", key.LicenseID, FRVAL.ToField(key.Duplicated), FRVAL.ToField(key.IsNew)));
			}
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				// SignHash needs a key that includes private parameters, otherwise it throws a
				// CryptographicException.
				rsa.FromXmlString(strSigningKey);
				string checksum = Convert.ToBase64String(rsa.SignHash(ComputeSignatureHash(Keys), CryptoConfig.MapNameToOID("SHA-1")));
				retB.AddRetSentence(new FRROW("checksum", checksum));
			}

			return retB;
		}

		public bool IsGenuine()
		{
			bool isGenuine = false;

			// Without a checksum row the response is treated as not genuine, and no verification
			// is attempted.
			if (m_Checksum != null)
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(PUBLIC_KEY);

					byte[] data = ComputeSignatureHash(Keys);
					byte[] signature = Convert.FromBase64String(m_Checksum);
					isGenuine = rsa.VerifyHash(data, CryptoConfig.MapNameToOID("SHA-1"), signature);
				}
			}

			return isGenuine;
		}

		private static byte[] ComputeSignatureHash(List<KeyInfo> keys)
		{
			// The list is copied so that sorting does not reorder the caller's Keys.
			List<KeyInfo> sortedKeys = new List<KeyInfo>(keys);

			// Make sure the sort the keys to get a deterministic hash
			sortedKeys.Sort(delegate(KeyInfo k1, KeyInfo k2)
			{
				return String.Compare(k1.LicenseID, k2.LicenseID, StringComparison.InvariantCultureIgnoreCase);
			});

			StringBuilder sb = new StringBuilder();
			foreach (KeyInfo key in sortedKeys)
			{
				// Each key appends its ID followed by two flag digits; for example, ID "A" that is
				// duplicated but not new gives "A10".
				sb.Append(key.LicenseID + (key.Duplicated ? "1" : "0") + (key.IsNew ? "1" : "0"));
			}

			SHA1 hash = new SHA1Managed();
			byte[] result = hash.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));

			return result;
		}

		/// <summary>
		/// Only IsGenuine uses this public key, so a checksum verifies only if it was signed with
		/// the matching private key.
		/// </summary>
		private static readonly string PUBLIC_KEY = "<RSAKeyValue><Modulus>xvk/JgQdzoOcgYrCCtXnGU1E/iHey8MTqkMhSIQRQE0fMS6y2LdKhSxuz7ZqSfmmYc1F+Mq7o4tncUYbPfF7ketULM2hr5YDFo8Vd/6Wy/vIVaGWkicaQw63Jr059ZYAQv2cDTh0k+yX+fr/OVqHManR6RD2vAIAxi2IuDdTZ4M=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
	}
}
