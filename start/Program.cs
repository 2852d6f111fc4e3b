// The start program: boots the game to its main menu, then reads commands from standard input (or a file).
using System;
using System.IO;

static class Program
{
	static int Main(string[] args)
	{
		string data = Environment.GetEnvironmentVariable("DOTS_DATA") ?? Path.Combine(Environment.CurrentDirectory, "run");
		Host.Boot(data);
		Console.Write(Host.Screen());
		var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null && Host.Command(line)) { }
		return 0;
	}
}
