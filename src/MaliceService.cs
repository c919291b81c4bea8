/*
 * Keeps API connection parameters and the current user cached in memory and mirrored into browser
 * storage, discarding entries whose EndDate has passed. wMaliceMemoryService also relays
 * layout-refresh and connect notifications to subscribers. When it has no valid parameters cached
 * or stored, it asks the server through IClientToApi and writes the result back.
 * wMaliceMemoryService_User caches ApiUser the same way under the key ClientUserType, which Init
 * must set before reads or writes. Both read paths use a filling flag, so overlapping callers poll
 * every 5 ms and take turns.
 */
using Microsoft.AspNetCore.Components;
using AmiCommun;
using AmiLite;
using wPostGet_All;
using MaliceLite;
namespace wMalice_Code
{
    public class wExt
    {
        /// <summary>
        /// True when the base URI contains any of three host substrings; it is a plain substring
        /// test, so those strings anywhere in the URI also match.
        /// </summary>
        public static bool Local127(NavigationManager nav)
        {
            return nav.BaseUri.Contains("portal.example") || nav.BaseUri.Contains("localhost") || nav.BaseUri.Contains("127.0.0.1");
        }
    }



    public interface IwMaliceMemoryService
    {
        event Action OnLayoutNeedRefresh;
        event Action<LoginJson> OnConnect;
        public Task<string> ApiParamsGetCurrentDb();
        public Task<APIJson> ApiParamsGetAsync();
        
        public Task ApiParamsSetAsync(APIJson value);

        void LayoutRefresh();
        void Connect(LoginJson loginJson);
        public Task Clear();

        void ClearEvents();
    }


    public class wMaliceMemoryService : IwMaliceMemoryService
    {
        ILocalStorageService LocalStorageService;
        IClientToApi ClientToApi;
        APIJson _ApiParams;
        bool filling = false;
        public event Action OnLayoutNeedRefresh;
        public event Action<LoginJson> OnConnect;

        public void LayoutRefresh()
        {
            OnLayoutNeedRefresh?.Invoke();
        }
        /// <summary>
        /// Drops every subscriber of both events, so components must subscribe again to receive
        /// later notifications.
        /// </summary>
        public void ClearEvents()
        {
            OnLayoutNeedRefresh=null;
            OnConnect=null;
        }

        public void Connect(LoginJson loginJson)
        {
            OnConnect?.Invoke(loginJson);
        }


        /// <summary>
        /// Reads storage directly rather than the in-memory copy, and accepts an expired entry when
        /// IsDebug is set; with no entry, or an expired non-debug one, the result is the empty
        /// string.
        /// </summary>
        public async Task<string> ApiParamsGetCurrentDb()
        {
            APIJson stored = await LocalStorageService.GetItem<APIJson>("API");
            if (stored != null)
            {
                if (stored.IsDebug || stored.EndDate > DateTime.Now)
                {
                    return stored.SelectedDB;
                }
            }
            return "";

        }
        /// <summary>
        /// Loads from storage on first use and discards expired entries. For example, a stored
        /// entry with EndDate in the past, IsDebug true and SelectedDB "A" is not cached, yet "A"
        /// is passed to the server request so the same database is asked for again.
        /// </summary>
        public async Task<APIJson> ApiParamsGetAsync()
        {
            // Waits while another call is inside the checking block; the flag is set right after,
            // and cleared in finally even if storage access throws.
            while (filling)
            {
                await Task.Delay(5);
            }
            filling = true;
            string debugSelectedDB = "";
            try
            {
                if (_ApiParams==null)
                {

                    APIJson stored = await LocalStorageService.GetItem<APIJson>("API");
                    if (stored != null)
                    {
                        if(stored.EndDate> DateTime.Now)
                        {
                            _ApiParams = stored;
                            Console.WriteLine("ApiParamsGetAsync : found in localstorage");
                        }
                        else
                        {
                            if (stored.IsDebug)
                            {
                                debugSelectedDB=stored.SelectedDB;
                            }
                            Console.WriteLine("ApiParamsGetAsync : found in localstorage, but expired");
                        }

                    }
                    else
                    {
                        Console.WriteLine("ApiParamsGetAsync : not found");
                    }
                }
                else
                {
                    // Unlike the storage check above, an entry whose EndDate equals the current
                    // time is still kept here.
                    if (_ApiParams.EndDate<DateTime.Now)
                    {
                        Console.WriteLine("ApiParamsGetAsync : found in memory, but expired");
                        if (_ApiParams.IsDebug)
                        {
                            debugSelectedDB = _ApiParams.SelectedDB;
                        }
                        _ApiParams = null;
                        LocalStorageService.RemoveItem("API");
                   
                    }
                    else
                    {
                        Console.WriteLine("ApiParamsGetAsync : found in memory");
                    }
                }
            }
            finally
            {
                filling = false;
            }
            // Runs after the flag is released; without a ClientToApi the method can return null.
            // The fetched value goes through ApiParamsSetAsync so later calls and page reloads
            // find it in storage.
            if (_ApiParams==null && ClientToApi!=null)
            {
                _ApiParams = await ClientToApi.GetApiParamsFromServerAsync(debugSelectedDB);
                await ApiParamsSetAsync(_ApiParams);
            }
            return _ApiParams;
        }
        public async Task ApiParamsSetAsync(APIJson value)
        {
            Console.WriteLine("ApiParamsSetAsync");
            _ApiParams = value;
            await LocalStorageService.SetItem<APIJson>("API", _ApiParams);
        }

        /// <summary>
        /// Forgets only the in-memory copy; the stored entry stays, so the next ApiParamsGetAsync
        /// reloads it if it has not expired.
        /// </summary>
        public async Task Clear()
        {
            Console.WriteLine("APIClear");
            _ApiParams = null;
        }

        #region services
        public wMaliceMemoryService(ILocalStorageService localStorageService, IClientToApi clientToApi)
        {
            LocalStorageService = localStorageService;
            ClientToApi = clientToApi;
        }

        #endregion



    }


    public class wMaliceMemoryService_User : IClientToApiUser
    {
        ILocalStorageService LocalStorageService;
        ApiUser _User;
        bool filling = false;

        public async Task<ApiUser> UserGetAsync()
        {
            // Same waiting scheme as ApiParamsGetAsync, but with no server fallback, so null is
            // returned when nothing valid is cached or stored.
            while (filling)
            {
                await Task.Delay(5);
            }
            filling = true;
            try
            {
                if (_User == null)
                {

                    ApiUser stored = await LocalStorageService.GetItem<ApiUser>(ClientUserType);
                    if (stored != null)
                    {
                        if (stored.EndDate > DateTime.Now)
                        {
                            _User = stored;
                            Console.WriteLine("UserGetAsync : found in localstorage " + stored.Name);
                        }
                        else
                        {
                            // Expired stored entries are deleted, so the next read finds nothing
                            // under the key.
                            LocalStorageService.RemoveItem(ClientUserType);
                            Console.WriteLine("UserGetAsync : found in localstorage, but expired " + stored.Name);
                        }

                    }
                }
                else
                {
                    if (_User.EndDate < DateTime.Now)
                    {
                        Console.WriteLine("UserGetAsync in memory : expired " + _User.Name);
                        _User = null;
                        LocalStorageService.RemoveItem(ClientUserType);

                    }
                    else
                    {
                        Console.WriteLine("UserGetAsync in memory : found " + _User.Name);
                    }
                }
            }
            finally
            {
                filling = false;
            }

            return _User;
        }
        public async Task UserSetAsync(ApiUser value)
        {
            Console.WriteLine("UserSetAsync");
            _User = value;
            await LocalStorageService.SetItem<ApiUser>(ClientUserType, _User);
        }

        /// <summary>
        /// Serves as the localStorage key for the user entry; set through Init.
        /// </summary>
        public string ClientUserType { get; set; }
        public string www { get; set; }

        /// <summary>
        /// Unlike the parameters service, clears the stored entry as well as the memory copy.
        /// </summary>
        public async Task Clear()
        {
            Console.WriteLine("UserClear");
            _User = null;
            await LocalStorageService.RemoveItem(ClientUserType);
        }
  
        public wMaliceMemoryService_User(ILocalStorageService localStorageService)
        {
            LocalStorageService = localStorageService;
        }
        public void Init(string clientUserType)
        {
            ClientUserType = clientUserType;
        }
    }

    public static class wMaliceMemoryBase
    {
        /// <summary>
        /// Static, so this one instance is shared by all code that uses it for the lifetime of the
        /// app.
        /// </summary>
        public static AmiCommun.ListParams MemoryParams = new ListParams("");

    }
}
