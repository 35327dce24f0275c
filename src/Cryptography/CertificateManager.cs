#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Shared.Cryptography.Interface.Certificate;
using Shared.Debug;

#endregion

namespace Shared.Cryptography
{
	/// <summary>
	/// Keeps certificates in the current user's store named by the constructor argument, matched by
	/// alias (see AliasOf) among certificates not yet expired.
	/// </summary>
	public class CertificateManager : ICertificateManager
	{
		private static readonly string SHA512OID;
		private readonly string _certificateStoreName;

		private const string ClientAuthenticationOid = "1.3.6.1.5.5.7.3.2";

		private static readonly HashSet<string> CryptographicProvidersWithSHA512Support = new HashSet<string>
		{
			"Microsoft Enhanced RSA and AES Cryptographic Provider",
			"Microsoft Base Smart Card Crypto Provider"
		};

		static CertificateManager()
		{
			// Resolved once per process and passed as the hash OID to every RSA SignData call
			// below.
			SHA512OID = CryptoConfig.MapNameToOID("SHA512");
		}

		public CertificateManager(string certificateStoreName)
		{
			_certificateStoreName = certificateStoreName;
		}

		#region Read

		public byte[] GetCertificate(string alias)
		{
			// Null when no unexpired certificate carries this alias.
			return FetchCertificate(alias)?.RawData;
		}

		public byte[] GetP12(string alias, string encryptPassword)
		{
			var cert = FetchCertificate(alias);
			try
			{
				// Exporting fails when the key was not stored as exportable; the entry is then
				// deleted rather than left half usable.
				return cert?.Export(X509ContentType.Pfx, encryptPassword);
			}
			catch (CryptographicException e)
			{
				Log.Error($"Failed to export '{alias}' p12 certificate from the store. Deleting it. Reason: {e.Message}");
				DeleteCert(alias);
			}

			return null;
		}

		/// <summary>
		/// Always reads the personal store, not the store given to the constructor.
		/// </summary>
		public List<X509Certificate2> FindAuthenticationCertificates()
		{
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			var authenticationCertificates = store.Certificates.Cast<X509Certificate2>().Where(cert =>
				HasPrivateKey(cert) &&
				HasSubjectAlternativeName(cert) &&
				HasClientAuthenticationPurpose(cert)
			).ToList();
			store.Close();
			return authenticationCertificates;
		}

		private static bool HasPrivateKey(X509Certificate2 certificate)
		{
			return certificate.HasPrivateKey;
		}

		private static bool HasSubjectAlternativeName(X509Certificate2 certificate)
		{
			// A certificate qualifies only when it carries a UPN name; an empty result counts as
			// none.
			return !string.IsNullOrEmpty(certificate.GetNameInfo(X509NameType.UpnName, forIssuer: false));
		}

		private static bool HasClientAuthenticationPurpose(X509Certificate2 certificate)
		{
			var extensionsEnumerator = certificate.Extensions.GetEnumerator();
			while (extensionsEnumerator.MoveNext())
			{
				var extension = extensionsEnumerator.Current;
				// Errors while reading one extension are swallowed so the remaining extensions are
				// still checked.
				try
				{
					var enhancedKeyUsages = extension as X509EnhancedKeyUsageExtension;
					var enhancedKeyUsageOids = enhancedKeyUsages?.EnhancedKeyUsages
											   ?? new OidCollection();
					// The client authentication OID must appear in an enhanced key usage
					// extension; a certificate with no such extension is rejected.
					var isClientAuthenticationCapable = enhancedKeyUsageOids.Cast<Oid>().Any(ek => ek.Value == ClientAuthenticationOid);
					if (isClientAuthenticationCapable)
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
			}
			return false;
		}

		#endregion

		#region Write

		public void StoreCertificate(string alias, byte[] certificate)
		{
			StoreCertificate(alias, new X509Certificate2(certificate));
		}

		public void StoreP12(string alias, byte[] p12, string decryptPassword)
		{
			// Exportable is required so GetP12 can later export this entry with its key.
			StoreCertificate(alias, new X509Certificate2(p12, decryptPassword,
				X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
		}

		public string StoreAuthenticationP12(byte[] p12, string decryptPassword)
		{
			var certificate = new X509Certificate2(p12, decryptPassword, X509KeyStorageFlags.PersistKeySet);
			// Goes to the personal store under the certificate's own friendly name so
			// FindAuthenticationCertificates can find it.
			StoreCertificate(nameof(StoreName.My), certificate.FriendlyName, certificate);
			return certificate.GetNameInfo(X509NameType.SimpleName, false);
		}

		public void StoreCertificate(string alias, X509Certificate2 certificate)
		{
			StoreCertificate(_certificateStoreName, alias, certificate);
		}

		private static void StoreCertificate(string storeName, string alias, X509Certificate2 certificate)
		{
			var store = new X509Store(storeName, StoreLocation.CurrentUser);
			try
			{
				store.Open(OpenFlags.ReadWrite);
				// Only an unexpired entry is replaced; expired entries with the same alias stay in
				// the store.
				var existingCertificate = FindCert(store.Certificates, alias, DateTime.UtcNow);
				if (existingCertificate != null)
				{
					// Same hash code means the same certificate is already stored, so nothing is
					// written.
					if (existingCertificate.GetHashCode() == certificate.GetHashCode())
					{
						return;
					}

					store.Remove(existingCertificate);
				}

				// The alias is written as the friendly name because lookups match on it; off Windows
				// the name cannot be set, and AliasOf reads the simple name instead.
				if (PlatformInformation.DetectOs() == Debug.OperatingSystem.Windows)
				{
					certificate.FriendlyName = alias;
				}

				store.Add(certificate);
			}
			catch (CryptographicException e)
			{
				Log.Error($"Failed to store '{alias}' p12 certificate in the store. Reason: {e.Message}");
			}
			finally
			{
				store.Close();
			}
		}

		#endregion

		#region Remove

		public void RemoveCertificate(string alias)
		{
			DeleteCert(alias);
		}

		/// <summary>
		/// Intentionally empty; see the note below.
		/// </summary>
		public void Wipe()
		{
			// Wiping the cert store is dangerous. It could remove
			// a managed root CA (if the device is a managed endpoint).
			// Do nothing, but leave this interface implementation in
			// in case of mobile future.
		}


		#endregion

		#region Helpers

		private X509Certificate2 FetchCertificate(string alias)
		{
			var store = new X509Store(_certificateStoreName, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);

			var certificate = FindCert(store.Certificates, alias, DateTime.UtcNow);

			store.Close();

			return certificate;
		}

		private static X509Certificate2 FindCert(X509Certificate2Collection certificateCollection, string alias, DateTime validTime)
		{
			return
				certificateCollection.Cast<X509Certificate2>()
				.Where(certificate => certificate.NotAfter > validTime)
				.FirstOrDefault(certificate => AliasOf(certificate) == alias);
		}

		/// <summary>
		/// The friendly name on Windows; elsewhere, where no friendly name can be stored, the
		/// certificate's simple name, the name StoreAuthenticationP12 returns.
		/// </summary>
		private static string AliasOf(X509Certificate2 certificate)
		{
			return PlatformInformation.DetectOs() == Debug.OperatingSystem.Windows ? certificate.FriendlyName : certificate.GetNameInfo(X509NameType.SimpleName, false);
		}

		private void DeleteCert(string alias)
		{
			var store = new X509Store(_certificateStoreName, StoreLocation.CurrentUser);
			store.Open(OpenFlags.MaxAllowed);

			var certificate = FindCert(store.Certificates, alias, DateTime.UtcNow);

			if (certificate != null)
			{
				try
				{
					store.Remove(certificate);
				}
				catch (Exception e)
				{
					Log.Error($"Failed to delete certificate '{alias}' from the store. Reason: {e.Message}");
				}
			}

			store.Close();
		}
		#endregion

		public static byte[] ExtractDer(X509Certificate2 certificate)
		{
			return certificate.Export(X509ContentType.Cert);
		}

		public static byte[] SignDataSHA512RSA(X509Certificate2 certificate, byte[] data, out bool requiresPin)
		{
			// PrivateKey is the certificate's own cached key object, so it is not disposed here.
			var rsa = certificate.PrivateKey as RSACryptoServiceProvider;
			if (rsa != null)
			{
				// A key that is not accessible, or is protected, reports that a PIN may be
				// prompted.
				requiresPin = !rsa.CspKeyContainerInfo.Accessible || rsa.CspKeyContainerInfo.Protected;
				if (CryptographicProvidersWithSHA512Support.Contains(rsa.CspKeyContainerInfo.ProviderName))
				{
					// SignData should have worked, but CspKeyContainerInfo might fail when the provider does not have SHA512 in its white list, even if OID is supported.
					return rsa.SignData(data, SHA512OID);
				}

				// With no container there is nothing to reopen, so the private parameters are
				// exported into a temporary provider, which needs an exportable key.
				if (string.IsNullOrEmpty(rsa.CspKeyContainerInfo.KeyContainerName)) // no container name -> ephemeral key, copied into an in-memory provider
				{
					using (var inMemoryRsa = new RSACryptoServiceProvider())
					{
						try
						{
							RSAParameters keyParameters = rsa.ExportParameters(true);
							inMemoryRsa.ImportParameters(keyParameters);
							return inMemoryRsa.SignData(data, SHA512OID);
						}
						catch (CryptographicException e)
						{
							Log.Error($"Failed sign data with given certificate. Reason: {e.Message}");
							// On failure the caller gets null with no PIN flag.
							requiresPin = false;
							return null;
						}
					}
				}

				// KeyNumber 1 is the exchange key and 2 the signature key, matching the key
				// the certificate uses.
				var containerRsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = rsa.CspKeyContainerInfo.KeyContainerName, KeyNumber = rsa.CspKeyContainerInfo.KeyNumber == KeyNumber.Exchange ? 1 : 2 });
				containerRsa.PersistKeyInCsp = true;
				using (containerRsa)
				{
					return containerRsa.SignData(data, SHA512OID);
				}
			}
			// Non-CSP keys (for example CNG) are not signed here on Windows and return null; on
			// other platforms, where no key is a CSP key, the RSA key signs the same way.
			requiresPin = false;
			if (PlatformInformation.DetectOs() == Debug.OperatingSystem.Windows)
			{
				return null;
			}

			using (var key = certificate.GetRSAPrivateKey())
			{
				return key?.SignData(data, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
			}
		}

		public static X509Certificate2 ReadCert(string path, string password)
		{
			try
			{
				return new X509Certificate2(path, password, X509KeyStorageFlags.Exportable);
			}
			catch (Exception e)
			{
				if (e is CryptographicException)
				{
					Log.Error($"Invalid certificate file '{path}' and message '{e.Message}'");
				}
				else if (e is System.IO.FileNotFoundException)
				{
					Log.Error($"Couldn't find certificate file '{path}'");
				}
				else
				{
					Log.Error($"Couldn't parse certificate file '{path}' unknown error '{e.Message}'");
				}
			}

			// Every failure is logged and returns null; nothing is thrown.
			return null;
		}
	}
}
