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

    // Stand-in for the maker's API client and its server, which can't be had: answers settings for
    // the asked database, or for the default one when asked with "", valid for the given lifetime.
    public class ClientToApi : IClientToApi
    {
        string DefaultDb;
        TimeSpan Lifetime;

        public ClientToApi(string defaultDb, TimeSpan lifetime)
        {
            DefaultDb = defaultDb;
            Lifetime = lifetime;
        }

        public Task<APIJson> GetApiParamsFromServerAsync(string selectedDB)
        {
            return Task.FromResult(new APIJson { SelectedDB = string.IsNullOrEmpty(selectedDB) ? DefaultDb : selectedDB, EndDate = DateTime.Now + Lifetime });
        }
    }
}
