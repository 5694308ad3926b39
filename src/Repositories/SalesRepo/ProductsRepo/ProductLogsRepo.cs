using syreren.Configurations;
using syreren.Models;

namespace syreren.Repositories.SalesRepo.ProductsRepo
{
    public class ProductLogsRepo : IProductLogsRepo
    {
        private readonly DatabaseContext _context;

        public ProductLogsRepo(DatabaseContext _context)
        {
            this._context = _context;
        }

        public async Task CreateProductLog(Guid userId, Guid productId, string text)
        {
            _context.ProductLogs.Add(new ProductLog
            {
                UserId = userId,
                ProductId = productId,
                Text = text
            });
            await _context.SaveChangesAsync();
        }
    }
}
