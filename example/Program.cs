/*
 * Boots the WebAssembly client: mounts App at the #app element, registers storage, the API client
 * and the memory services as singletons, then runs the host.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using wMalice_Code;
using wPostGet_All;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<example.App>("#app");
builder.Services.AddSingleton<ILocalStorageService, LocalStorageService>();
builder.Services.AddSingleton<IClientToApi>(new ClientToApi("main", TimeSpan.FromHours(1)));
builder.Services.AddSingleton<IwMaliceMemoryService, wMaliceMemoryService>();
builder.Services.AddSingleton<wMaliceMemoryService_User>();
await builder.Build().RunAsync();
