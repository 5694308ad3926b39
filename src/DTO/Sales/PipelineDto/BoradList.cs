using syreren.Utils.Enums;

namespace syreren.DTO.Sales.PipelineDto
{
    /// <summary>
    /// A board given when a pipeline is created.
    /// </summary>
    public class BoradList
    {
        public int index { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public BoardType BoardType { get; set; }
    }

    /// <summary>
    /// A board given when a pipeline is updated: a known Id renames it, an unknown one adds it.
    /// </summary>
    public class UpdateBoradList
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int index { get; set; }
        public string Color { get; set; }
    }
}
