namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// JSON keys read by the Models; each value equals its name.
	/// </summary>
	public static class Const
	{
		public static class Param
		{
			public const string app = "app";
			public const string created_at = "created_at";
			public const string description = "description";
			public const string end_at = "end_at";
			public const string error = "error";
			public const string events = "events";
			public const string group_id = "group_id";
			public const string groups = "groups";
			public const string hidden = "hidden";
			public const string id = "id";
			public const string image_large_url = "image_large_url";
			public const string image_thumbnail_url = "image_thumbnail_url";
			public const string image_url = "image_url";
			public const string last_read_message_id = "last_read_message_id";
			public const string latest_message = "latest_message";
			public const string members = "members";
			public const string members_count = "members_count";
			public const string messages = "messages";
			public const string meta = "meta";
			public const string name = "name";
			public const string pair = "pair";
			public const string parent_genre = "parent_genre";
			public const string participants = "participants";
			public const string start_at = "start_at";
			public const string sticker = "sticker";
			public const string subscribed = "subscribed";
			public const string text = "text";
			public const string type = "type";
			public const string updated_at = "updated_at";
			public const string user = "user";
			public const string user_id = "user_id";
			public const string video = "video";
			public const string video_status = "video_status";
			public const string web_site_url = "web_site_url";
		}
	}
}
