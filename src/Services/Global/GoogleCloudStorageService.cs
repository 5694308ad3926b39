using System.Security.Cryptography;
using System.Text;
using Google.Cloud.Storage.V1;
using syreren.Utils.ResponseTypes;

namespace syreren.Services.Global
{
    /// <summary>
    /// Files in a Google Cloud Storage bucket. Endpoint, bucket and URL signing come from the
    /// GoogleCloudStorage settings.
    /// </summary>
    public class GoogleCloudStorageService : IGoogleCloudStorageService
    {
        private readonly StorageClient _client;
        private readonly UrlSigner _urlSigner;
        private readonly IConfiguration _configuration;

        public GoogleCloudStorageService(IConfiguration configuration)
        {
            _configuration = configuration;
            _client = new StorageClientBuilder
            {
                BaseUri = configuration["GoogleCloudStorage:BaseUri"],
                UnauthenticatedAccess = true
            }.Build();
            _urlSigner = UrlSigner.FromBlobSigner(new HmacBlobSigner(configuration["GoogleCloudStorage:SignerId"], configuration["GoogleCloudStorage:SigningKey"]));
        }

        public async Task<ResponseType> UploadAsync(IFormFile file, string filePath)
        {
            try
            {
                using var stream = file.OpenReadStream();
                await _client.UploadObjectAsync(_configuration["GoogleCloudStorage:Bucket"], filePath, file.ContentType, stream);
                return new ResponseType { StatusCode = 200, Message = "File uploaded successfully.", Data = filePath };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }

        public async Task<string> GetAsync(string filePath, int minutes)
        {
            var endpoint = new Uri(_configuration["GoogleCloudStorage:BaseUri"]);
            var options = UrlSigner.Options.FromDuration(TimeSpan.FromMinutes(minutes))
                .WithScheme(endpoint.Scheme)
                .WithHost(endpoint.Authority);
            return await _urlSigner.SignAsync(UrlSigner.RequestTemplate.FromBucket(_configuration["GoogleCloudStorage:Bucket"]).WithObjectName(filePath), options);
        }

        /// <summary>
        /// Signs URLs with an HMAC key from the settings.
        /// </summary>
        private class HmacBlobSigner(string id, string key) : UrlSigner.IBlobSigner
        {
            public string Id => id;
            public string Algorithm => "GOOG4-HMAC-SHA256";

            public string CreateSignature(byte[] data, UrlSigner.BlobSignerParameters parameters) =>
                Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), data));

            public Task<string> CreateSignatureAsync(byte[] data, UrlSigner.BlobSignerParameters parameters, CancellationToken cancellationToken) =>
                Task.FromResult(CreateSignature(data, parameters));
        }
    }
}
