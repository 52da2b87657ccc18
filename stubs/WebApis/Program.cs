// Runs the web-service stand-ins alone: `dotnet run --project stubs/WebApis [-- PORT]`.
var server = new WebApis.Server(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine("Web-service stand-ins at " + server.Address);
foreach (var (variable, path) in WebApis.Server.Services)
    Console.WriteLine(variable + "=" + server.Address + path);
Console.WriteLine("Enter ends them.");
Console.ReadLine();
