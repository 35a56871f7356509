// Stand-in for the outside servers (station directory, presets, image search, radio streams,
// log sink, upgrade feed), written from the program's callers.
// Start: dotnet run -- --urls http://127.0.0.1:5080 (or ASPNETCORE_URLS); it listens on 127.0.0.1 only.
using StandInServer;

var config = new ConfigurationBuilder()
    .AddEnvironmentVariables("ASPNETCORE_")
    .AddCommandLine(args)
    .Build();

StandInApp.Create(config["urls"] ?? StandInApp.DefaultUrl).Run();
