/*
 * Persists values in the browser's localStorage through JS interop. Each value is serialized to
 * JSON and passed through encode before writing, and through decode before reading, so a read
 * reverses a write. A missing key reads back as the type's default.
 */
using Microsoft.JSInterop;
using System.Text;
using System.Text.Json;

namespace wMalice_Code
{
    public interface ILocalStorageService
    {
        Task<T> GetItem<T>(string key);
        Task SetItem<T>(string key, T value);
        Task RemoveItem(string key);
    }

    public class LocalStorageService : ILocalStorageService
    {
        private IJSRuntime _jsRuntime;
        /// <summary>
        /// While true, encode and decode return text unchanged, so stored entries are plain JSON;
        /// when false they hold Base64 of the UTF-8 bytes, so entries must be read under the same
        /// setting they were written with.
        /// </summary>
        private bool debug = true;
        public LocalStorageService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task<T> GetItem<T>(string key)
        {
            string stored = await _jsRuntime.InvokeAsync<string>("localStorage.getItem", key);
            // localStorage.getItem yields null for an absent key, so default(T) is returned
            // without deserializing, which is null for reference types.
            if (stored == null)
            {
                return default;
            }
            return JsonSerializer.Deserialize<T>(decode(stored));
        }

        public async Task SetItem<T>(string key, T value)
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.setItem", key, encode( JsonSerializer.Serialize(value)));
        }

        public async Task RemoveItem(string key)
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", key);
        }

        string encode(string txt)
        {
            if (debug)
            {
                return txt;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(txt));
        }

        string decode(string txt)
        {
            if (debug)
            {
                return txt;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(txt));
        }
    }
}
