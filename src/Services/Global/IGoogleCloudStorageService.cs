using syreren.Utils.ResponseTypes;

namespace syreren.Services.Global
{
    public interface IGoogleCloudStorageService
    {
        /// <summary>
        /// Stores the file at filePath in the bucket; StatusCode 200 when stored.
        /// </summary>
        Task<ResponseType> UploadAsync(IFormFile file, string filePath);

        /// <summary>
        /// A URL that reads the object at filePath for the given minutes.
        /// </summary>
        Task<string> GetAsync(string filePath, int minutes);
    }
}
