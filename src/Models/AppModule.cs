/*
 * A named module record with an integer Index; Name starts empty rather than null.
 */
namespace syreren.Models
{
    public class AppModule : BaseModel
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
