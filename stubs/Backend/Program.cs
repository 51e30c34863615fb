// Stand-in for the app's backend: starts it on the address given with --urls, e.g.
// dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080
Backend.Server.Create(args).Run();
