namespace syreren.Repositories.SalesRepo.ProductsRepo
{
    public interface IProductLogsRepo
    {
        Task CreateProductLog(Guid userId, Guid productId, string text);
    }
}
