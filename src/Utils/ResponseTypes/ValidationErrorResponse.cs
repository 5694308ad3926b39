/*
 * Holds a validation failure payload: a status, a title and per-field error lists.
 */
namespace syreren.Utils.ResponseTypes
{
    public class ValidationErrorResponse
    {
        public int Status { get; set; }
        public string title { get; set; }
        public Dictionary<String, List<String>>? Errors { get; set; }
        public bool customFieldErrors { get; set; } = true;
    }
}
