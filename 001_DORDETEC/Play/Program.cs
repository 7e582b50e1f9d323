using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: builds the scene, then plays the engine's host part from one command a line, read from
/// standard input or from the file named as the argument. The engine's log is printed as it comes.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Host.Logged += Console.WriteLine;
		Scene.RegisterResources();
		Scene.Build();
		var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		string line;
		while (!Host.QuitRequested && (line = input.ReadLine()) != null)
		{
			var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			var argument = words.Length > 1 ? words[1].Trim() : "";
			switch (words.Length > 0 ? words[0] : "")
			{
				case "":
					break;
				case "wait":
					Wait(float.Parse(argument, CultureInfo.InvariantCulture));
					break;
				case "click":
					var xy = argument.Split(' ');
					if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
					{
						Host.Click(x, y);
					}
					else if (Scene.Find(argument) is Rect rect)
					{
						Host.Click(rect.center.x, rect.center.y);
					}
					else
					{
						Console.WriteLine("No text \"" + argument + "\" on the screen.");
					}
					break;
				case "button":
					var nameAndTime = argument.Split(' ', 2);
					var held = nameAndTime.Length > 1 ? float.Parse(nameAndTime[1], CultureInfo.InvariantCulture) : 0f;
					Host.ButtonDown(nameAndTime[0]);
					Host.RunFrame();
					Wait(held - Host.FrameLength);
					Host.ButtonUp(nameAndTime[0]);
					Host.RunFrame();
					break;
				case "key" when Enum.TryParse<KeyCode>(argument, true, out var key):
					Host.KeyDown(key);
					Host.RunFrame();
					break;
				case "screen":
					foreach (var d in Host.Drawn)
					{
						Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,6:0} {1,6:0} {2,6:0} {3,6:0}  {4}", d.Rect.x, d.Rect.y, d.Rect.width, d.Rect.height,
							d.Text != null ? "\"" + d.Text + "\"" + (d.Texture != null ? " on " + d.Texture : "") : d.Texture));
					}
					break;
				case "quit":
					Host.Quit();
					return 0;
				default:
					Console.WriteLine("Unknown command: " + line);
					break;
			}
		}
		Host.Quit();
		return 0;
	}

	/// <summary>
	/// Runs frames of 1/30 s until the seconds have passed or the game quits.
	/// </summary>
	static void Wait(float seconds)
	{
		for (var t = seconds; t > 0 && !Host.QuitRequested; t -= Host.FrameLength)
		{
			Host.RunFrame();
		}
	}
}
