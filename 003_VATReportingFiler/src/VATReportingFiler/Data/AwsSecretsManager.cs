/*
 * Looks up secret strings in AWS Secrets Manager. The client's region comes from EC2 instance
 * metadata when available, otherwise from the AWSREGION environment variable, otherwise from a
 * fixed default.
 */
using System.Threading.Tasks;
using Amazon;
using Amazon.Util;
using Amazon.SecretsManager.Model;
using Amazon.SecretsManager;
using System;
using System.Security.Authentication;

namespace VATReportingFiler.Data
{
    public class AwsSecretsManager
    {

        /// <summary>
        /// The setter lets callers replace the client that the constructor created.
        /// </summary>
        public IAmazonSecretsManager SecretsManager { get; set; }

        public AwsSecretsManager()
        {
            var region = GetAwsRegion();
            SecretsManager = new AmazonSecretsManagerClient(RegionEndpoint.GetBySystemName(region));
        }

        public async Task<string> GetSecretValue(string passwordSecret)
        {
            var request = new GetSecretValueRequest
            {
                SecretId = passwordSecret
            };
            // The secret is fetched by name or ARN; only its text form is returned, not a binary
            // value.
            var response = await SecretsManager.GetSecretValueAsync(request);
            passwordSecret = null;
            return (response.SecretString);
        }

        private static string GetAwsRegion()
        {
            // Instance metadata yields a region only when running on EC2, so elsewhere the checks
            // fall through.
            if (EC2InstanceMetadata.Region != null)
            {
                return EC2InstanceMetadata.Region.SystemName;
            }
            if (Environment.GetEnvironmentVariable("AWSREGION") != null)
            {
                return Environment.GetEnvironmentVariable("AWSREGION");
            }

            return "eu-west-1";
        }
    }
}
