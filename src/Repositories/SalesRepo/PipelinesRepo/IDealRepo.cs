namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    /// <summary>
    /// Deals of a pipeline. Nothing calls it yet, so it declares no members.
    /// </summary>
    public interface IDealRepo
    {
    }
}
