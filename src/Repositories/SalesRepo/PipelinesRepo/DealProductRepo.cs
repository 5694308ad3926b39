/*
 * Serves the product side of sales deals: listing a pipeline's product catalogue, listing a deal's
 * attached products with search, sorting and paging, attaching an existing or newly created
 * product to a deal, editing an attachment and removing it. Every method reads the caller from the
 * JWT claims and limits reads and writes to rows owned by a parent account id, taken either from
 * GetParentIdAsync or from the user's ParentId with the user's own Id as fallback. Each write
 * saves through the shared DatabaseContext and then records an HTML-encoded entry in both the deal
 * log and the product log. Every method catches all exceptions and turns them into a ResponseType
 * with status 500, so callers branch on StatusCode rather than catching.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using syreren.Configurations;
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.ProductDto;
using syreren.Models;
using syreren.Repositories.SalesRepo.ProductsRepo;
using syreren.Utils;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

/// <summary>
/// Implements IDealProductRepo over EF Core; each public method reports its outcome through
/// ResponseType.StatusCode (200, 403, 404, 409 or 500) instead of throwing.
/// </summary>
public class DealProductRepo : IDealProductRepo

{
    /// <summary>
    /// One context instance serves the queries, the transactions in the add paths and the
    /// ExtractParentId helper, so all work within one call shares a single change tracker.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IJwtToken _jwtToken;
    /// <summary>
    /// Writers for the deal activity log and the product activity log; every write method below
    /// calls both after its own changes are saved.
    /// </summary>
    private readonly IDealLogRepo _dealLogRepo;
    private readonly ITimezoneHelper _timezoneHelper;
    private readonly IProductLogsRepo _productLogsRepo;


    public DealProductRepo(DatabaseContext _context, IJwtToken jwtToken, IDealLogRepo _dealLogRepo, ITimezoneHelper _timezoneHelper, IProductLogsRepo _productLogsRepo)
    {
        this._context = _context;
        _jwtToken = jwtToken;
        this._dealLogRepo = _dealLogRepo;
      
        this._timezoneHelper = _timezoneHelper;
        this._productLogsRepo = _productLogsRepo;

    }

    //GET PIPELINE PRODUCTS
    public async Task<ResponseType> GetProductsList(Guid pipelineId, string? search)
    {
        // Lists the products of one pipeline that are owned by the caller's parent id and not
        // flagged IsDeleted, sorted by name in the database. The optional search is applied
        // afterwards in memory as a case-insensitive substring match on Name.
        var response = new ResponseType();
        try
        {
            var userid = _jwtToken.ExtractUserId();
            ExtractParentId ExtractParentId = new ExtractParentId(_context);
            var parentId = await ExtractParentId.GetParentIdAsync(userid);
            // The ownership, pipeline and IsDeleted filters all run in SQL, so products flagged
            // IsDeleted are excluded even though their rows still exist.
            var query = _context.Products.Where(p => p.UserId == parentId && p.PipelineId == pipelineId && p.IsDeleted == false);
            // ProductCode exposes the product's own ProductId field, while Id is the row key;
            // AddProductInDeal matches dto.id against that row key.
            var productList = await query.Select(p => new
            {
                p.Id,
                p.Name,
                p.Price,
                ProductCode = p.ProductId

            })
            .OrderBy(p => p.Name)
            .ToListAsync();

            if (!string.IsNullOrEmpty(search))
            {
                productList = productList.Where(x => x.Name.ToLower().Contains(search.ToLower())).ToList();
            }
            // The empty check runs after the search filter, so a search that matches nothing also
            // returns 404 here. GetProducts behaves differently in that case and returns 200 with
            // an empty page.
            if (!productList.Any())
            {
                response.StatusCode = 404;
                response.Message = "No products found!";
                return response;
            }

            var totalItemCount = await query.CountAsync();

            response.StatusCode = 200;
            response.Data = productList;
            response.Message = "Products fetched successfully!";

            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            // The inner exception's message takes priority because EF Core wraps database errors
            // and carries the detail there; when there is no inner exception, the outer message is
            // used.
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }

    //GET DEAL PRODUCTS
    public async Task<ResponseType> GetProducts(Guid dealId, PaginationFilter paginationFilter, string search, string order, string sortBy)
    {
        // Loads every attachment of the deal whose product belongs to the caller's parent id, then
        // applies search, sorting and paging in memory to that full list.
        var response = new ResponseType();
        try
        {
            // A new PaginationFilter is built from the incoming page number and size, and the
            // values it holds drive both the Skip/Take and the page metadata below.
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var userid = _jwtToken.ExtractUserId();
            ExtractParentId ExtractParentId = new ExtractParentId(_context);
            var parentId = await ExtractParentId.GetParentIdAsync(userid);

            // Fetch all products
            var query = _context.DealProducts.Include(dp => dp.Product);
            // Price, Quantity and Discount are read from the DealProduct row, so an attachment
            // keeps its own price even if the catalogue price changes. TotalAmount applies
            // Discount as a percentage off Price times Quantity. CreatedAt is converted to the
            // caller's timezone, formatted with the caller's date format (both read from the
            // token) and returned as a string.
            var productList = await query
           .Where(dp => dp.Product.UserId == parentId && dp.DealId == dealId)
           .Select(dp => new
           {
               dp.Id,
               dp.ProductId,
               ProductCode = dp.Product.ProductId,
               dp.Product.Name,
               dp.Price,
               dp.Quantity,
               dp.Discount,
               TotalAmount = dp.Price * dp.Quantity * (1 - dp.Discount / 100),
               CreatedAt = _timezoneHelper.ConvertToLocalTime(dp.CreatedAt, _jwtToken.ExtractTimezone()).ToString(_jwtToken.ExtractDateFormat()),
           })
           .OrderBy(p => p.Name)
           .ToListAsync();


            // This 404 is decided before searching. A deal that has attachments but no search hit
            // returns 200 with an empty Items list and zero totals.
            if (!productList.Any())
            {
                response.StatusCode = 404;
                response.Message = "No products found!";
                return response;
            }

            if (!string.IsNullOrEmpty(search))
            {
                productList = productList.Where(x => x.Name.ToLower().Contains(search.ToLower())).ToList();
            }

            // Sorting is skipped when order is empty or "none", which keeps the name order from
            // the query. "asc" in any letter case sorts ascending, and any other value sorts
            // descending.
            if (!string.IsNullOrEmpty(order) && !string.Equals(order, "none", StringComparison.OrdinalIgnoreCase))
            {
                // sortBy is matched case-insensitively; a null or unrecognised column falls to
                // default and keeps the name order.
                switch (sortBy?.ToLower())
                {
                    case "name":
                        productList = order.ToLower() == "asc" ? productList.OrderBy(p => p.Name).ToList() : productList.OrderByDescending(p => p.Name).ToList();
                        break;
                    case "price":
                        productList = order.ToLower() == "asc" ? productList.OrderBy(p => p.Price).ToList() : productList.OrderByDescending(p => p.Price).ToList();
                        break;
                    case "quantity":
                        productList = order.ToLower() == "asc" ? productList.OrderBy(p => p.Quantity).ToList() : productList.OrderByDescending(p => p.Quantity).ToList();
                        break;
                    case "discount":
                        productList = order.ToLower() == "asc" ? productList.OrderBy(p => p.Discount).ToList() : productList.OrderByDescending(p => p.Discount).ToList();
                        break;
                    case "totalamount":
                        productList = order.ToLower() == "asc" ? productList.OrderBy(p => p.TotalAmount).ToList() : productList.OrderByDescending(p => p.TotalAmount).ToList();
                        break;

                    default:
                        break;

                }
            }

            //Apply pagination
            var paginatedList = productList.Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize).ToList();

            // totalItems counts the list after the search, not every attachment of the deal.
            // Example: 25 matches with PageNumber 2 and PageSize 10 skip 10 and take 10, giving
            // HasNextPage true (20 < 25), HasPreviousPage true and NumberOfPages 3.
            var totalItems = productList.Count;

            response.StatusCode = 200;
            // A page number past the end still returns 200 with an empty Items list, and the
            // metadata still reports the full count.
            response.Data = new
            {
                HasNextPage = validFilter.PageNumber * validFilter.PageSize < totalItems,
                HasPreviousPage = validFilter.PageNumber > 1,
                validFilter.PageNumber,
                validFilter.PageSize,
                TotalNumberOfItems = totalItems,
                NumberOfPages = (int)Math.Ceiling((double)totalItems / validFilter.PageSize),
                Items = paginatedList
            };
            response.Message = "Products fetched successfully!";
            return response;

        }

        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }

    //ADD PRODUCT TO THE DEAL
    public async Task<ResponseType> AddProductInDeal(AddProductInDealDto dto)
    {
        // The transaction opens before any check, and the insert is committed only after both log
        // calls return. The 403 and 404 early returns leave without committing.
        var transaction = await _context.Database.BeginTransactionAsync();
        var response = new ResponseType();
        try
        {
            var userid = _jwtToken.ExtractUserId();
            // Loads the caller's user row directly instead of calling GetParentIdAsync; a missing
            // user row is reported as 403.
            var user = await _context.Users.Include(usr => usr.Parent).FirstOrDefaultAsync(usr => usr.Id == userid);

            if (user == null)
            {
                response.StatusCode = 403;
                response.Message = "Unauthenticated user! Please make sure you have valid permissions to access.";
                return response;
            }
            // Team members act on their parent's data: ParentId is used when present, and a
            // top-level user with a null ParentId uses their own Id.
            Guid? parentId = user.ParentId ?? user.Id;

            // Pipeline, deal and product are checked against the same parent id in that order, and
            // the first one that is not found returns its own 404 message.
            var isPipeline = await _context.Pipelines.AnyAsync(pipe => pipe.Id == dto.pipelineId && pipe.UserId == parentId);
            if (!isPipeline)
            {
                response.StatusCode = 404;
                response.Message = "No such pipeline exist with the provided pipeline slug";
                return response;
            }

            // The deal entity is kept rather than just tested for existence, because its Name goes
            // into both log entries.
            var isDeal = await _context.Deals.FirstOrDefaultAsync(deal => deal.Id == dto.dealId && deal.UserId == parentId);
            if (isDeal == null)
            {
                response.StatusCode = 404;
                response.Message = "No such deal exist with the provided deal slug";
                return response;
            }

            // Loading the product makes the context track it, which lets dealProducts.Product be
            // filled in after SaveChanges for the log text below.
            var isExist = await _context.Products.FirstOrDefaultAsync(p => p.Id == dto.id && p.UserId == parentId);
            if (isExist == null)
            {
                response.StatusCode = 404;
                response.Message = "No such product exist with the provided product slug";
                return response;
            }

             // A quantity of 0 is stored as 1, and any other value, including a negative one, is
             // stored as given. Adding the same product twice creates a second attachment row,
             // since no duplicate check is made.
             var dealProducts = new DealProduct
            {
                DealId = dto.dealId,
                ProductId = dto.id,
                Price = dto.price,
                Quantity = dto.quantity == 0 ? 1 : dto.quantity,
                Discount = dto.Discount,
            };
            
            _context.DealProducts.Add(dealProducts);
            await _context.SaveChangesAsync();

            // Deal and product names are HTML-encoded before they are placed in the markup,
            // because the log text is stored as HTML.
            await _dealLogRepo.CreatDealLog(userid,dto.dealId,$"<div>Created new product<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Deal</span  ><strong> {System.Net.WebUtility.HtmlEncode(isDeal.Name)} </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Product</span><strong> {System.Net.WebUtility.HtmlEncode(dealProducts.Product.Name)}</strong></div></div>");
       
            // ProductId is nullable on DealProduct; .Value reads the id that was just set from
            // dto.id.
            await _productLogsRepo.CreateProductLog(userid,dealProducts.ProductId.Value,$"<div>Attached product<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Product</span  ><strong>  {System.Net.WebUtility.HtmlEncode(dealProducts.Product.Name)}  </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Deal</span><strong> {System.Net.WebUtility.HtmlEncode(isDeal.Name)}</strong></div></div>");
       
            // The commit comes after both log writes, so an exception from either of them lands in
            // the catch, which rolls back the inserted row.
            await transaction.CommitAsync();

            response.StatusCode = 200;
            response.Message = "Product added to deal successfully.";
            return response;
        }
        catch (Exception ex)
        {
            await transaction.RollbackAsync();
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }

    }

    public async Task<ResponseType> CreateDealProduct(CreateProductInDealDto dto)
    {
        // Creates a new catalogue product in the given pipeline and attaches it to the deal within
        // one transaction, after the same user, pipeline and deal checks as AddProductInDeal.
        var transaction = await _context.Database.BeginTransactionAsync();
        var response = new ResponseType();
        try
        {
            var userid = _jwtToken.ExtractUserId();

            var user = await _context.Users.Include(usr => usr.Parent).FirstOrDefaultAsync(usr => usr.Id == userid);
            if (user == null)
            {
                response.StatusCode = 403;
                response.Message = "Unauthenticated user! Please make sure you have valid permissions to access.";
                return response;
            }

            Guid? parentId = user.ParentId ?? user.Id;

            var isPipeline = await _context.Pipelines.AnyAsync(pipe => pipe.Id == dto.pipelineId && pipe.UserId == parentId);
            if (!isPipeline)
            {
                response.StatusCode = 404;
                response.Message = "No such pipeline exist with the provided pipeline";
                return response;
            }

            var isDeal = await _context.Deals.FirstOrDefaultAsync(deal => deal.Id == dto.dealId && deal.UserId == parentId);
            if (isDeal == null)
            {
                response.StatusCode = 404;
                response.Message = "No such deal exist with the provided deal";
                return response;
            }

            // Product codes must be unique per parent account. Any existing product with the same
            // ProductId under this parent returns 409, whatever its pipeline and even if it is
            // flagged IsDeleted.
            var isExist = await _context.Products.AnyAsync(p => p.UserId == parentId && p.ProductId == dto.productCode);    
            if (isExist)
            {
                response.StatusCode = 409;
                response.Message = $"Product id `{dto.productCode}` already registered.";
                return response;
            }

            // The new product starts as Active, records the caller as creator and the parent as
            // owner, so it is shared with the parent's team members.
            var product = new Product
            {
                Name = dto.name,
                Price = dto.price,
                ProductId = dto.productCode,
                Status = Utils.Enums.ProductStatus.Active.ToString(),
                CreatedById = userid,
                UserId = parentId,
                PipelineId = dto.pipelineId,

            };

            _context.Products.Add(product);

            // product.Id is read right after Add but before SaveChanges, so the key must already
            // be set at that point for the link to reach the new product. Both rows are written by
            // the single save below.
            var dealProducts = new DealProduct
            {
                DealId = dto.dealId,
                ProductId = product.Id,
                Price = dto.price,
                Quantity = dto.quantity == 0 ? 1 : dto.quantity,
                Discount = dto.Discount
            };
            _context.DealProducts.Add(dealProducts);
            await _context.SaveChangesAsync();
            // dealProducts.Product resolves to the product added above because the same context
            // tracks both entities.
            await _dealLogRepo.CreatDealLog(userid, dto.dealId, $"<div>Created new product<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Deal</span  ><strong> {System.Net.WebUtility.HtmlEncode(isDeal.Name)} </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Product</span><strong> {System.Net.WebUtility.HtmlEncode(dealProducts.Product.Name)}</strong></div></div>");
            
            await _productLogsRepo.CreateProductLog(userid,dealProducts.ProductId.Value,$"<div>Attached product<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Product</span  ><strong>  {System.Net.WebUtility.HtmlEncode(dealProducts.Product.Name)}  </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Deal</span><strong> {System.Net.WebUtility.HtmlEncode(isDeal.Name)}</strong></div></div>");
       
            await transaction.CommitAsync();

            response.StatusCode = 200;
            response.Message = "Product created and added to deal successfully.";
            return response;
        }
        catch(Exception ex)
        {
            await transaction.RollbackAsync();
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }

    public async Task<ResponseType> UpdateDealProduct(Guid Id, UpdateProductInDealDto dto)
    {
        // Updates one attachment's price, quantity and discount and renames the product given by
        // dto.productId. No transaction is opened, so the saved changes stay in place even if a
        // later log write fails and the caller receives 500.
        var response = new ResponseType();
        try
        {
            var userid = _jwtToken.ExtractUserId();
            ExtractParentId ExtractParentId = new ExtractParentId(_context);
            var parentId = await ExtractParentId.GetParentIdAsync(userid);

            // dto.productId and dto.dealId are strings; a value that is not a valid Guid makes
            // Guid.Parse throw, and the catch reports it as 500.
            var product = await _context.Products.FirstOrDefaultAsync(p => p.Id == Guid.Parse(dto.productId) && p.UserId == parentId);
            if (product == null)
            {
                response.StatusCode = 404;
                response.Message = "No product found.";
                return response;
            }

            // The attachment must match the id, the deal and a product owned by the parent. Deal
            // is loaded eagerly because its Name appears in both log entries.
            var dealProduct = await _context.DealProducts
                    .Include(dp => dp.Deal)
                    .FirstOrDefaultAsync(dp => dp.Id == Id && dp.DealId == Guid.Parse(dto.dealId) && dp.Product.UserId == parentId);

            if (dealProduct == null)
            {
                response.StatusCode = 404;
                response.Message = "No deal product found.";
                return response;
            }

            dealProduct.Price = dto.price;
            dealProduct.Quantity = dto.quantity == 0 ? 1 : dto.quantity;
            dealProduct.Discount = dto.Discount;
            // Name is stored on the shared Product row, so renaming here changes the name
            // everywhere the product appears, including in other deals.
            product.Name = dto.Name;

            _context.Products.Update(product);
            _context.DealProducts.Update(dealProduct);
            await _context.SaveChangesAsync();

            await _dealLogRepo.CreatDealLog(userid,dealProduct.DealId,$"<div>Product details updated<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Deal</span  ><strong> {System.Net.WebUtility.HtmlEncode(dealProduct.Deal.Name)} </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Product</span><strong> {System.Net.WebUtility.HtmlEncode(dealProduct.Product.Name)}</strong></div></div>");
       
            await _productLogsRepo.CreateProductLog(userid,dealProduct.ProductId.Value,$"<div>Product details updated<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Product</span  ><strong>  {System.Net.WebUtility.HtmlEncode(dealProduct.Product.Name)}  </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Deal</span><strong> {System.Net.WebUtility.HtmlEncode(dealProduct.Deal.Name)}</strong></div></div>");
       
            response.StatusCode = 200;
            response.Message = "Deal product updated successfully.";
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }

    public async Task<ResponseType> DeleteProduct(Guid Id, Guid DealId)
    {
        // Removes only the link row between the deal and the product, and the Product itself is
        // kept. Deal and Product are loaded eagerly because their names are needed for the log
        // text after the removal.
        var response = new ResponseType();
        try
        {
            var userid = _jwtToken.ExtractUserId();
            ExtractParentId ExtractParentId = new ExtractParentId(_context);
            var parentId = await ExtractParentId.GetParentIdAsync(userid);

            var dealProduct = await _context.DealProducts
                    .Include(dp => dp.Deal)
                    .Include(dp => dp.Product)
                    .FirstOrDefaultAsync(dp => dp.Id == Id && dp.DealId == DealId && dp.Product.UserId == parentId);

            // A wrong DealId or a product owned by another parent gives the same 404 as an unknown
            // attachment id.
            if (dealProduct == null)
            {
                response.StatusCode = 404;
                response.Message = "No deal product found.";
                return response;
            }

            _context.DealProducts.Remove(dealProduct);
            await _context.SaveChangesAsync();
         // The removed entity's navigations stay in memory after the save, which lets the log
         // entries below still name the deal and the product.
         await _dealLogRepo.CreatDealLog(userid,dealProduct.DealId,$"<div>Product deleted<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Deal</span  ><strong> {System.Net.WebUtility.HtmlEncode(dealProduct.Deal.Name)} </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Product</span><strong> {System.Net.WebUtility.HtmlEncode(dealProduct.Product.Name)}</strong></div></div>");
       
            await _productLogsRepo.CreateProductLog(userid,dealProduct.ProductId.Value,$"<div>Product deleted<br /><div></div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;font-weight: 500;'>Product</span  ><strong>  {System.Net.WebUtility.HtmlEncode(dealProduct.Product.Name)}  </strong></div><div><span style='display: inline-block;background-color: #9c9c9c;color: white;padding: 4px 8px;border-radius: 4px;font-size: 12px;margin-top: 5px;'>Deal</span><strong> {System.Net.WebUtility.HtmlEncode(dealProduct.Deal.Name)}</strong></div></div>");
       
            response.StatusCode = 200;
            response.Message = "Product deleted from the deal successfully.";
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }


}
