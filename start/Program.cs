// The start: boots the game under the engine stand-in, starts the score server stand-in on a free
// loopback port, then runs frames and reads typed commands, one a line (see README).
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args) {
		// Port 0 makes ScoreServer pick a free port; leaving the block disposes it, closing the
		// listener after Engine.Quit.
		using(ScoreServer server = new ScoreServer(0)) {
			ServerConnection.servlet = server.Url;
			// Answered is raised on the server's background thread, so these lines can interleave
			// with frame output.
			server.Answered += delegate(string request, string reply) { Console.WriteLine("server <- " + request + " -> " + reply); };
			Engine.LevelLoaded += delegate(string level) { Console.WriteLine("level " + level); };
			Engine.PageCalled += delegate(string function, object[] callArgs) { Console.WriteLine("page <- " + Engine.PageCalls[Engine.PageCalls.Count - 1]); };
			Levels.Boot();
			string line;
			while((line = Console.ReadLine()) != null && line.Trim() != "quit")
				Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
			Engine.Quit();
		}
	}

	/// <summary>
	/// Invariant culture makes 0.5 parse the same in any locale; frames casts to int, so frames 2.9
	/// runs 2.
	/// </summary>
	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static void Run(string[] words) {
		if(words.Length == 0) return;
		try {
			switch(words[0]) {
				case "frames": Engine.Frames((int)Number(words[1])); break;
				// press and click run one frame at once, while axis only sets a value for later
				// frames.
				case "press": Engine.PressKey(words[1]); Engine.Frame(); break;
				case "axis": Engine.SetAxis(words[2], Number(words[1])); break;
				case "click": Engine.Click(Number(words[1]), Number(words[2])); Engine.Frame(); break;
				// Splitting on spaces means DATA can hold no spaces, and any words after it are
				// dropped.
				case "page": Engine.SendMessage("ExternalInterface", "OnExternalEvent", words.Length > 2 ? words[1] + "|" + words[2] : words[1]); break;
				case "screen":
					foreach(Drawn d in Engine.LastDrawn) Console.WriteLine("  " + d);
					break;
				default: Console.WriteLine("unknown command: " + words[0]); break;
			}
		} catch(Exception e) when (e is IndexOutOfRangeException || e is FormatException) {
			Console.WriteLine("usage: frames N | press KEY | axis VALUE NAME | click X Y | page EVENT [DATA] | screen | quit");
		}
	}
}
