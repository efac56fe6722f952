// Stand-in for the app's servers: the start. dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--seed FILE]
namespace Server;

static class Program {
	static Task Main(string[] args) {
		return App.Build(args).RunAsync();
	}
}
