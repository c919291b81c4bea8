// Stand-in for the maker's wPostGet_All library, which no registry serves: only what src/ uses.
using AmiLite;
using MaliceLite;

namespace wPostGet_All
{
    public interface IClientToApi
    {
        Task<APIJson> GetApiParamsFromServerAsync(string selectedDB);
    }

    public interface IClientToApiUser
    {
        Task<ApiUser> UserGetAsync();
        Task UserSetAsync(ApiUser value);
        Task Clear();
    }
}
