/*
 * Loads the X509 client certificate that signs SII requests, from one of two sources. The first
 * source is the Windows certificate stores, searched by thumbprint. The second is a database-held
 * certificate record, whose password, when one is set, is fetched from AWS Secrets Manager by
 * secret name.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using VATReportingFiler.Data;

namespace VATReportingFiler
{
    public class CertificateRepository
    {
        public X509Certificate2 GetFromCertificateStore(string thumbprint)
        {
            // The current user's store is searched first and the local machine store second, so
            // the same thumbprint in both resolves to the user copy; null means neither store had
            // it.
            return GetFromThisMachine(thumbprint, StoreLocation.CurrentUser) ??
                   GetFromThisMachine(thumbprint, StoreLocation.LocalMachine);
        }

        public async Task<X509Certificate2> GetFromAwsSecretsStore(Certificate certificate)
        {
            if (certificate == null) throw new InvalidOperationException("Certificate stored in database is null");

            // With no password secret, the stored bytes are passed to the certificate constructor
            // as they are; with one, the same Content field is read as UTF-8 base64 text and
            // decoded before use.
            if (string.IsNullOrEmpty(certificate.PasswordSecret))
                return new X509Certificate2(certificate.Content);

            var awsSecretsManager = new AwsSecretsManager();
            var certificatePassword = await awsSecretsManager.GetSecretValue(certificate.PasswordSecret);

            try
            {
                return new X509Certificate2(Convert.FromBase64String(Encoding.UTF8.GetString(certificate.Content)),
                    certificatePassword);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Writes the exception to the console, then rethrows it with its stack intact so
                // the caller still sees the failure.
                throw;
            }
        }

        private X509Certificate2 GetFromThisMachine(string thumbprint, StoreLocation storeLocation)
        {
            using (var store = new X509Store(StoreName.My, storeLocation))
            {
                // OpenExistingOnly makes Open throw rather than create the "My" store if it does
                // not exist at this location.
                store.Open(OpenFlags.OpenExistingOnly);

                // The thumbprint may have invisible characters which should be stripped out.
                var thumbprintClean = new string(thumbprint.Where(c => c < 128).ToArray());

                var certificates =
                    store.Certificates.Find(X509FindType.FindByThumbprint, thumbprintClean, false);
                // validOnly is false, so expired or untrusted certificates still match; the first
                // match is returned and the using block disposes the store.
                if (certificates.Count > 0)
                {
                    return certificates[0];
                }

                store.Close();
            }

            return null;
        }
    }
}
