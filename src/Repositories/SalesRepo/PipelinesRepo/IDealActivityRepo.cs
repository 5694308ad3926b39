namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    /// <summary>
    /// Activities of one deal. Nothing calls it yet, so it declares no members.
    /// </summary>
    public interface IDealActivityRepo
    {
    }
}
