// The start: `dotnet run --project example [-- basics|sequences]`, commands on standard input.
using System;

var host = new Host(args.Length > 0 ? args[0] : "game");
string line;
while ((line = Console.ReadLine()) != null) Console.Write(host.Do(line));
