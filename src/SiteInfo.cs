/*
 * Reads a JSON status object, where the state is Online only when "up" is the boolean true.
 * Players is set from "online" only in that case and stays -1 otherwise, and Unknown is never
 * returned here.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

internal static class SiteInfo {
	public enum ServerState { Unknown, Online, Offline }

	public static ServerState ParseOnline(string json, out int players) {
		players = -1;
		Dictionary<string, object> data =
			new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
		object value;
		bool up = data.TryGetValue("up", out value) && value is bool && (bool)value;
		if (up && data.TryGetValue("online", out value) && value != null) {
			players = Convert.ToInt32(value);
		}
		return up ? ServerState.Online : ServerState.Offline;
	}
}
