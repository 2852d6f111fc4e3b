using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test boots the game as the start program does, with its own empty save folder.
public abstract class Game : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets a new folder.
	/// </summary>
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

	// Every cell of a board, and every dot on it.
	private protected static IEnumerable<VectorI> Cells(GameDotsBox g)
	{
		// Cell index c gives column c % width and row c / width; with width 7, c = 9 gives (2, 1).
		return Enumerable.Range(0, g.map.CellsWidth * g.height).Select(c => new VectorI(c % g.map.CellsWidth, c / g.map.CellsWidth));
	}

	private protected static IEnumerable<Dot> Dots(GameDotsBox g)
	{
		return Cells(g).Select(g.GRID).Where(d => d != null);
	}

	// Every line of n neighbouring dots of one colour on a board: across and up or down, or in the 8 directions.
	private protected static IEnumerable<VectorI[]> Lines(GameDotsBox g, int n, bool diagonal = false)
	{
		// Lines need not be straight, since a path may turn at any dot; a straight line is found
		// twice, once from each end.
		return Cells(g).Where(c => g.GRID(c) != null).SelectMany(c => Lines(g, n, diagonal, new List<VectorI> { c }));
	}

	static IEnumerable<VectorI[]> Lines(GameDotsBox g, int n, bool diagonal, List<VectorI> path)
	{
		var a = path[path.Count - 1];
		if (path.Count == n)
			yield return path.ToArray();
		else
			foreach (var d in diagonal ? VectorI.CROSS_DIR_9.Skip(1) : new[] { VectorI.right, VectorI.left, VectorI.up, VectorI.down })
			{
				var c = new VectorI(a.x + d.x, a.y + d.y);
				// A cell is added only when it lies on the board, is not yet in the path, and
				// holds a dot of the last dot's colour.
				if (c.x >= 0 && c.y >= 0 && c.x < g.map.CellsWidth && c.y < g.height && !path.Contains(c) && g.GRID(c)?.CompareID == g.GRID(a).CompareID)
					foreach (var l in Lines(g, n, diagonal, new List<VectorI>(path) { c }))
						yield return l;
			}
	}

	public void Dispose()
	{
		// Recursive, so everything the game saved in the folder goes too.
		Directory.Delete(Folder, true);
	}
}
