using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's bridge to the web page that embeds it. The page sends an event with the player's
/// SendMessage("ExternalInterface", "OnExternalEvent", "EVENT|DATA"); the data part may be left out.
/// The game calls the page's functions through Application.ExternalCall, with the Flash object's id
/// first.
/// </summary>
public class ExternalCommunication : MonoBehaviour {

	/// <summary>
	/// Shared by every ExternalInterface object, and each handler is kept once, so a handler hears
	/// each event once however many objects there are and however often it was added.
	/// </summary>
	private static List<ExternalEventSimple> handlers = new List<ExternalEventSimple>();

	public static void Add(ExternalEventSimple handler) {
		if(!handlers.Contains(handler))
			handlers.Add(handler);
	}

	private void OnExternalEvent(string message) {
		int separator = message.IndexOf('|');
		string evt = separator < 0 ? message : message.Substring(0, separator);
		string data = separator < 0 ? "" : message.Substring(separator + 1);
		foreach(ExternalEventSimple handler in handlers.ToArray())
			handler(evt, data);
	}

	public static void CallFlashFunction(string function, string flashId, params object[] args) {
		object[] callArgs = new object[args.Length + 1];
		callArgs[0] = flashId;
		args.CopyTo(callArgs, 1);
		Application.ExternalCall(function, callArgs);
	}

	public static void CallCompletedLoading(string flashId) {
		CallFlashFunction("completion", flashId);
	}

	public static void LoadProgress(string flashId, float progress) {
		CallFlashFunction("progress", flashId, progress);
	}
}
