// Stand-in for the AWSSDK.SecretsManager package, which is not served here, and for the
// AWS Secrets Manager service behind it. Only what VATReportingFiler calls: the secrets are
// looked up in a local JSON file { "secret id": "secret string", ... } named by the
// environment variable SECRETS_MANAGER_STORE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.SecretsManager.Model;

namespace Amazon.SecretsManager
{
    public interface IAmazonSecretsManager
    {
        Task<GetSecretValueResponse> GetSecretValueAsync(GetSecretValueRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonSecretsManagerClient : IAmazonSecretsManager
    {
        public AmazonSecretsManagerClient(RegionEndpoint region)
        {
        }

        public async Task<GetSecretValueResponse> GetSecretValueAsync(GetSecretValueRequest request, CancellationToken cancellationToken = default)
        {
            var store = Environment.GetEnvironmentVariable("SECRETS_MANAGER_STORE");
            var secrets = string.IsNullOrEmpty(store) || !File.Exists(store)
                ? new Dictionary<string, string>()
                : JsonSerializer.Deserialize<Dictionary<string, string>>(await File.ReadAllTextAsync(store, cancellationToken));
            if (request.SecretId == null || !secrets.TryGetValue(request.SecretId, out var secretString))
            {
                throw new AmazonServiceException($"Secrets Manager can't find the specified secret: {request.SecretId}");
            }
            return new GetSecretValueResponse { SecretString = secretString };
        }
    }
}

namespace Amazon.SecretsManager.Model
{
    public class GetSecretValueRequest
    {
        public string SecretId { get; set; }
    }

    public class GetSecretValueResponse
    {
        public string SecretString { get; set; }
    }
}
