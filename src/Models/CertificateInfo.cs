/*
 * Wraps an X509Certificate2 with display strings. The constructor takes the short name from the
 * first component of the subject. Type classifies the certificate by looking for "A1" or "A3" in
 * the full subject, and FormatedName labels the short name with that type. FullInfo and ShortInfo
 * describe the certificate and return null when none is set.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace CyraRel.Models
{
	public class CertificateInfo
	{
		public string ShortName { get; set; }

		public string FullName { get; set; }

		public string FormatedName
		{
			get
			{
				if (Type == CertificateTypeEnum.A1)
					return string.Format("{0} (Certificado A1)", ShortName);
				else if (Type == CertificateTypeEnum.A3)
					return string.Format("{0} (Certificado A3)", ShortName);
				else
					return ShortName;
			}
		}

		public string FullInfo
		{
			get
			{
				if (Certificate == null)
					return null;

				var info = new StringBuilder();

				// Each line ends with CRLF except the last one, the public key size.
				info.AppendFormat("Subject Name: {0}\r\n", Certificate.SubjectName.Name);
				info.AppendFormat("Issuer Name: {0}\r\n", Certificate.IssuerName.Name);
				info.AppendFormat("Expiration: {0}\r\n", Certificate.NotAfter.ToString("yyyy-MM-dd HH:mm:ss"));
				info.AppendFormat("Content Type: {0}\r\n", X509Certificate2.GetCertContentType(Certificate.RawData));
				info.AppendFormat("Serial Number: {0}\r\n", Certificate.SerialNumber);
				info.AppendFormat("Friendly Name: {0}\r\n", Certificate.FriendlyName);
				info.AppendFormat("Certificate Verified: {0}\r\n", Certificate.Verify());
				info.AppendFormat("Simple Name: {0}\r\n", Certificate.GetNameInfo(X509NameType.SimpleName, true));
				info.AppendFormat("Signature Algorithm Name: {0}\r\n", Certificate.SignatureAlgorithm.FriendlyName);
				info.AppendFormat("Has PrivateKey: {0}\r\n", Certificate.HasPrivateKey);
				info.AppendFormat("Certificate Archived?: {0}\r\n", Certificate.Archived);
				info.AppendFormat("Length of Raw Data: {0}\r\n", Certificate.RawData.Length);
				info.AppendFormat("Thumbprint: {0}\r\n", Certificate.Thumbprint);
				info.AppendFormat("PublicKey size: {0}", Certificate.PublicKey.Key.KeySize);

				return info.ToString();
			}
		}

		public string ShortInfo
		{
			get
			{
				if (Certificate == null)
					return null;

				return string.Format("Subject: {0} -- Issuer: {1}", Certificate.SubjectName.Name, Certificate.IssuerName.Name);
			}
		}

		public override string ToString()
		{
			return ShortInfo;
		}

		// Left out of the JSON sent to the ERP: the certificate itself cannot be serialised on
		// every platform.
		[Newtonsoft.Json.JsonIgnore]
		public X509Certificate2 Certificate { get; set; }

		public CertificateTypeEnum Type
		{
			get
			{
				// FullName must be set before Type or FormatedName is read, since Contains is
				// called on it. "A1" is tested first and matches anywhere in the subject, so a
				// subject holding both gives A1.
				if (FullName.Contains("A1"))
					return CertificateTypeEnum.A1;
				else if (FullName.Contains("A3"))
					return CertificateTypeEnum.A3;
				else
					return CertificateTypeEnum.None;
			}
		}

		public CertificateInfo() { }

		public CertificateInfo(X509Certificate2 certificate)
		{
			// The subject is split on commas and "CN=" is removed from the first part, so "CN=Loja
			// Exemplo, O=X, C=BR" gives ShortName "Loja Exemplo"; a first part such as "O=X" is
			// kept unchanged.
			string[] nameArray = certificate.SubjectName.Name.Split(',');
			this.ShortName = nameArray[0].Replace("CN=", string.Empty);
			this.FullName = certificate.SubjectName.Name;
			this.Certificate = certificate;
		}
	}
}
