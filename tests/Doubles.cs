/*
 * Test doubles for the browser and server: a JS runtime that keeps localStorage in a dictionary,
 * an API that records which database it was asked for, and a navigation manager fixed to one base
 * address.
 */
using MaliceLite;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using wPostGet_All;

namespace tests
{
    // Keeps the browser's localStorage in a dictionary and answers the three calls LocalStorageService makes.
    class FakeJSRuntime : IJSRuntime
    {
        public Dictionary<string, string> Store = new();

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args)
        {
            object result = null;
            switch (identifier)
            {
                // A missing key gives null from GetValueOrDefault, as getItem does for an absent
                // entry.
                case "localStorage.getItem": result = Store.GetValueOrDefault((string)args[0]); break;
                case "localStorage.setItem": Store[(string)args[0]] = (string)args[1]; break;
                case "localStorage.removeItem": Store.Remove((string)args[0]); break;
                default: throw new NotSupportedException(identifier);
            }
            // setItem and removeItem leave result null, which casts cleanly to any reference or
            // nullable TValue.
            return ValueTask.FromResult((TValue)result);
        }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args)
            => InvokeAsync<TValue>(identifier, args);
    }

    // Records the database it was asked for and answers settings for it, valid one hour.
    class FakeApi : IClientToApi
    {
        public string Asked;

        public Task<APIJson> GetApiParamsFromServerAsync(string selectedDB)
        {
            Asked = selectedDB;
            return Task.FromResult(new APIJson { SelectedDB = selectedDB, EndDate = DateTime.Now.AddHours(1) });
        }
    }

    class TestNav : NavigationManager
    {
        /// <summary>
        /// The base URI serves as both base and current address, so the manager starts on that
        /// address.
        /// </summary>
        public TestNav(string baseUri) => Initialize(baseUri, baseUri);
    }
}
