/*
 * Looks up string secrets in AWS Secrets Manager through a single client built in the constructor.
 * The client's region is resolved once, when the object is created. It comes from EC2 instance
 * metadata if present, otherwise from the AWSREGION environment variable, otherwise eu-west-1. The
 * client property is settable, so another IAmazonSecretsManager can replace it after construction.
 */
using System;
using System.Threading.Tasks;
using Amazon;
using Amazon.SecretsManager;
using Amazon.SecretsManager.Model;
using Amazon.Util;

namespace VATReportingFiler.Data
{
    public class AWSSecretsManager
    { 
        public IAmazonSecretsManager SecretsManager { get; set; }

        public AWSSecretsManager()
        {
            string region = GetAwsRegion();
            SecretsManager = new AmazonSecretsManagerClient(RegionEndpoint.GetBySystemName(region));
        }

        public async Task<string> GetSecretValue(string passwordSecret)
        {
            GetSecretValueRequest request = new GetSecretValueRequest()
            {
                SecretId = passwordSecret
            };

            GetSecretValueResponse response = await SecretsManager.GetSecretValueAsync(request);
            passwordSecret = null;
            return response.SecretString;
        }

        /// <summary>
        /// Each lookup is tried in order and the first non-null value wins, so on an EC2 host the
        /// environment variable is ignored.
        /// </summary>
        private static string GetAwsRegion()
        {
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
