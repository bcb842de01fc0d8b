using Melnoren.Zeebe;

var builder = WebApplication.CreateBuilder(args);

// The OAuth token supplier keeps its token in the app's distributed cache.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddHealthChecks();

builder.ConfigureZeebe();

var app = builder.Build();

app.MapHealthChecks("/health");

app.Run();
