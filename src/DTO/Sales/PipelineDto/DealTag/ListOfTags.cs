namespace syreren.DTO.Sales.PipelineDto.DealTag
{
    /// <summary>
    /// A tag to put on a deal: an existing one by Id, or (Id empty) a new one by Name.
    /// </summary>
    public class ListOfTags
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
