using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test boots the game as the start program does, with its own empty save folder.
public abstract class Game : IDisposable
{
	protected readonly string Folder = Path.Combine(Path.GetTempPath(), "dots-test-" + Guid.NewGuid().ToString("N"));

	protected Game()
	{
		Host.Boot(Folder);
	}

	// The next start of the program, on the same save folder.
	protected void Restart()
	{
		Host.Boot(Folder);
	}

	public void Dispose()
	{
		Directory.Delete(Folder, true);
	}
}
