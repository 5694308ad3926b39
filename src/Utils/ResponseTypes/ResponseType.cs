namespace syreren.Utils.ResponseTypes
{
    /// <summary>
    /// Represents the response type object.
    /// </summary>
    public class ResponseType
    {
        /// <summary>
        /// Gets or sets the response message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the status code of the response.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the data of the response.
        /// </summary>
        public object Data { get; set; }
    }
}
