namespace syreren.Utils.ResponseTypes
{
    /// <summary>
    /// Represents a dynamic response type.
    /// </summary>
    /// <typeparam name="T">The type of the data property.</typeparam>
    public class DynamicResponseType<T>
    {
        /// <summary>
        /// Gets or sets the response message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the HTTP status code.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the response data.
        /// </summary>
        public T Data { get; set; }
    }
}
