// Stands in for the chat web service that GallaVia.RenviNix talks to, with its state in memory.
// Usage: dotnet run --project stubs/GallaViaServer [prefix], the prefix defaulting to http://127.0.0.1:8080/
using GallaViaServer;

var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
var server = new ChatServer(prefix);
server.Start();
Console.WriteLine("GallaVia stand-in service listening on " + prefix);
Thread.Sleep(Timeout.Infinite);
