/*
 * Builds a set of per-certificate sync errors, each holding the certificate's label, its failure
 * code and a localized message chosen from that code.
 */
using System.Collections.Generic;
using CalneVio.CertSync.Resources;

namespace CalneVio.CertSync.ViewModel
{
	public class CertificateError
	{
		public string Name { get; set; }
		public int ErrorCode { get; set; }
		public string ErrorMsg { get; set; }
	}

	public class CertSyncErrors : HashSet<CertificateError>
	{
		public CertSyncErrors(ICertificate[] results)
		{
			// A null array yields an empty set.
			if (results == null)
				return;

			for (int i = 0; i < results.Length; i++)
			{
				var certErr = new CertificateError();
				certErr.ErrorCode = results[i].GetSyncFailError();
				certErr.Name = results[i].Label;
				certErr.ErrorMsg = GetCertSyncErrorString(results[i].GetSyncFailError());
				Add(certErr);
			}
		}

		private string GetCertSyncErrorString(int errorCode)
		{
			// Codes 0x20 and 0x21 get their own messages; any other code, zero included, gets the
			// generic message.
			switch (errorCode)
			{
				case 0x20:
					{
						return Language.PrivateKeyNotExtractedError;
					}

				case 0x21:
					{
						return Language.PrivateKeyNotAvailableError;
					}

				default:
					{
						return Language.GenericCertNotSyncedError;
					}
			}
		}
	}
}
