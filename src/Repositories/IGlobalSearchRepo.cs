/*
 * Declares one asynchronous search that takes a term and a GlobalSearchFilter and returns a
 * ResponseType.
 */
using syreren.Utils.Enums;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories
{
    public interface IGlobalSearchRepo
    {
        Task<ResponseType> SearchAsync(string searchTerm, GlobalSearchFilter filter);
    }
}
