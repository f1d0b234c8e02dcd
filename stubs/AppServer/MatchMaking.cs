// Stand-in for the SDK's backend, in memory: match making (Services/MatchMakingService.cs). Requests
// (create, the matching one, cancel — sent as POST with _method=delete), invitations (accept, decline —
// _method=put; cancel by the inviter — _method=delete), matches (the user's list, get, join, the game
// context, dispose and complete — _method=put).
// A request without invitees joins the oldest waiting match of its segment that has room, else opens a
// new one; a request with invitees opens an inviting match. A match is complete when it is full, or,
// while inviting, when no invitation is left open and it has its minimum; "complete" ends a match early
// only when it has its minimum. A decline disposes the match unless the request sent
// cancel_on_decline=false; a disposed match's requests end with it. A context update names the next
// player; the updatedCount it sends must be the current count. The other players get a push
// (Notifications) for an invitation, a context and a match's completion or disposal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public class MatchRecord
	{
		public string Id;
		/// <summary>waiting, inviting, complete or disposed.</summary>
		public string Status;
		public string Segment;
		public int MinPlayers;
		public int MaxPlayers;
		public bool CancelOnDecline = true;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
		public List<PlayerRecord> Players = new List<PlayerRecord>();
		public string ContextValue;
		public string ContextUpdatedBy;
		public string ContextNextPlayer;
		public DateTime ContextUpdatedAt;
		public long ContextUpdatedCount;
	}

	public class PlayerRecord
	{
		public string UserId;
		/// <summary>matching, matched, invited, accepted, cancelled or declined.</summary>
		public string Status;
	}

	public class MatchMakingRequestRecord
	{
		public string Id;
		public string UserId;
		/// <summary>matching or matched.</summary>
		public string Status = "matching";
		public string Segment;
		public int MinPlayers;
		public int MaxPlayers;
		public string MatchId;
		public List<string> InvitationIds = new List<string>();
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
	}

	public class InvitationRecord
	{
		public string Id;
		public string MatchId;
		public string InvitingUserId;
		public string UserId;
		public string Message;
		/// <summary>invited, accepted, matched, declined or expired.</summary>
		public string Status = "invited";
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
	}

	public partial class Store
	{
		public readonly List<MatchRecord> Matches = new List<MatchRecord>();
		public readonly List<MatchMakingRequestRecord> MatchMakingRequests = new List<MatchMakingRequestRecord>();
		public readonly List<InvitationRecord> MatchMakingInvitations = new List<InvitationRecord>();
	}

	public static class MatchMaking
	{
		static readonly string[] Joined = { "matching", "matched", "accepted" };

		static List<PlayerRecord> JoinedPlayers(MatchRecord m)
		{
			return m.Players.Where(p => Joined.Contains(p.Status)).ToList();
		}

		static object UserJson(Store store, string userId, HttpRequest request)
		{
			UserRecord user;
			return userId != null && store.Users.TryGetValue(userId, out user) ? Users.Json(user, request, false) : null;
		}

		/// <summary>A match as Match.ParseMatchDictionary reads it. Call inside store.Gate.</summary>
		public static Dictionary<string, object> MatchJson(Store store, MatchRecord m, HttpRequest request)
		{
			return new Dictionary<string, object> {
				{ "id", m.Id },
				{ "status", m.Status },
				{ "segment", m.Segment },
				{ "created_at", Api.Time(m.CreatedAt) },
				{ "updated_at", Api.Time(m.UpdatedAt) },
				{ "current_min_players", m.MinPlayers },
				{ "current_max_players", m.MaxPlayers },
				{ "players", m.Players.Select(p => new Dictionary<string, object> { { "status", p.Status }, { "user", UserJson(store, p.UserId, request) } }).ToList() }
			};
		}

		static Dictionary<string, object> InvitationJson(Store store, InvitationRecord i, HttpRequest request)
		{
			return new Dictionary<string, object> {
				{ "id", i.Id },
				{ "inviting_user", UserJson(store, i.InvitingUserId, request) },
				{ "invitation_message", i.Message },
				{ "status", i.Status },
				{ "created_at", Api.Time(i.CreatedAt) },
				{ "updated_at", Api.Time(i.UpdatedAt) },
				{ "match", MatchJson(store, store.Matches.Find(m => m.Id == i.MatchId), request) }
			};
		}

		static Dictionary<string, object> RequestJson(Store store, MatchMakingRequestRecord r, HttpRequest request)
		{
			return new Dictionary<string, object> {
				{ "id", r.Id },
				{ "status", r.Status },
				{ "segment", r.Segment },
				{ "created_at", Api.Time(r.CreatedAt) },
				{ "updated_at", Api.Time(r.UpdatedAt) },
				{ "user", UserJson(store, r.UserId, request) },
				{ "match", MatchJson(store, store.Matches.Find(m => m.Id == r.MatchId), request) },
				{ "min_number_of_players", r.MinPlayers },
				{ "max_number_of_players", r.MaxPlayers },
				{ "invitations", r.InvitationIds.Select(id => InvitationJson(store, store.MatchMakingInvitations.Find(i => i.Id == id), request)).ToList() }
			};
		}

		/// <summary>The game context as GameContext.ParseGameContextDictionary reads it; users only when set.</summary>
		static Dictionary<string, object> ContextJson(Store store, MatchRecord m, HttpRequest request)
		{
			Dictionary<string, object> d = new Dictionary<string, object> { { "value", m.ContextValue }, { "updated_count", m.ContextUpdatedCount } };
			if (m.ContextUpdatedCount > 0) d["updated_at"] = Api.Time(m.ContextUpdatedAt);
			if (m.ContextUpdatedBy != null) d["updated_by"] = UserJson(store, m.ContextUpdatedBy, request);
			if (m.ContextNextPlayer != null) d["next_player"] = UserJson(store, m.ContextNextPlayer, request);
			return d;
		}

		static MatchMakingRequestRecord NewRequest(Store store, string userId, MatchRecord m)
		{
			DateTime now = DateTime.UtcNow;
			MatchMakingRequestRecord r = new MatchMakingRequestRecord {
				Id = store.NewId(), UserId = userId, Segment = m.Segment, MinPlayers = m.MinPlayers, MaxPlayers = m.MaxPlayers, MatchId = m.Id, CreatedAt = now, UpdatedAt = now
			};
			store.MatchMakingRequests.Add(r);
			return r;
		}

		/// <summary>Tells the joined players but the acting one that the match changed.</summary>
		static void PushMatch(Store store, MatchRecord m, string actor, HttpRequest request)
		{
			foreach (PlayerRecord p in JoinedPlayers(m).Where(p => p.UserId != actor))
			{
				Notifications.Push(store, p.UserId, "match_making/match", "updated", MatchJson(store, m, request));
			}
		}

		static void SetStatus(MatchRecord m, string status)
		{
			m.Status = status;
			m.UpdatedAt = DateTime.UtcNow;
		}

		static void Complete(Store store, MatchRecord m, string actor, HttpRequest request)
		{
			SetStatus(m, "complete");
			foreach (PlayerRecord p in JoinedPlayers(m)) p.Status = "matched";
			foreach (MatchMakingRequestRecord r in store.MatchMakingRequests.Where(r => r.MatchId == m.Id)) { r.Status = "matched"; r.UpdatedAt = m.UpdatedAt; }
			foreach (InvitationRecord i in store.MatchMakingInvitations.Where(i => i.MatchId == m.Id && i.Status == "accepted")) { i.Status = "matched"; i.UpdatedAt = m.UpdatedAt; }
			PushMatch(store, m, actor, request);
		}

		static void Dispose(Store store, MatchRecord m, string actor, HttpRequest request)
		{
			SetStatus(m, "disposed");
			store.MatchMakingRequests.RemoveAll(r => r.MatchId == m.Id);
			foreach (InvitationRecord i in store.MatchMakingInvitations.Where(i => i.MatchId == m.Id && i.Status == "invited")) { i.Status = "expired"; i.UpdatedAt = m.UpdatedAt; }
			PushMatch(store, m, actor, request);
		}

		/// <summary>Completes a full match, or an inviting one with no invitation open and its minimum.</summary>
		static void Settle(Store store, MatchRecord m, string actor, HttpRequest request)
		{
			int joined = JoinedPlayers(m).Count;
			if (joined >= m.MaxPlayers || (m.Status == "inviting" && !m.Players.Any(p => p.Status == "invited") && joined >= m.MinPlayers))
			{
				Complete(store, m, actor, request);
			}
		}

		static int FormInt(IFormCollection form, string name, int fallback)
		{
			int value;
			return int.TryParse(form[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		static IResult Forbidden()
		{
			return Social.Forbidden("not a player of the match");
		}

		static IResult Unprocessable(string message)
		{
			return Api.Error(422, 422, "unprocessable", message);
		}

		/// <summary>The answer for the match, or 404.</summary>
		static IResult OnMatch(Store store, HttpRequest request, string id, Func<MatchRecord, UserRecord, IResult> answer)
		{
			return Social.AsUser(store, request, me => {
				MatchRecord match = store.Matches.Find(m => m.Id == id);
				return match == null ? Api.NotFound("match") : answer(match, me);
			});
		}

		/// <summary>The session user's invitation (sent: one the user sent) moved to the status while open allows its status, then the answer; else 404 or 422.</summary>
		static IResult OnInvitation(Store store, HttpRequest request, string id, bool sent, Func<string, bool> open, string status, Func<InvitationRecord, MatchRecord, UserRecord, IResult> answer)
		{
			return Social.AsUser(store, request, me => {
				InvitationRecord invitation = store.MatchMakingInvitations.Find(i => i.Id == id && (sent ? i.InvitingUserId : i.UserId) == me.Id);
				if (invitation == null) return Api.NotFound("invitation");
				if (!open(invitation.Status)) return Unprocessable("the invitation is " + invitation.Status);
				invitation.Status = status;
				invitation.UpdatedAt = DateTime.UtcNow;
				return answer(invitation, store.Matches.Find(m => m.Id == invitation.MatchId), me);
			});
		}

		public static void Map(WebApplication app, Store store)
		{
			// Create: min_number_of_players (2 when absent), max_number_of_players (at least the
			// minimum), invite_users[], invitation_message, segment, cancel_on_decline.
			app.MapPost("/match_making/requests", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					int min = FormInt(form, "min_number_of_players", 2);
					int max = FormInt(form, "max_number_of_players", Math.Max(min, 2));
					string segment = string.IsNullOrEmpty(form["segment"]) ? null : (string)form["segment"];
					string[] invitees = form["invite_users[]"].Where(id => !string.IsNullOrEmpty(id) && id != me.Id).ToArray();
					if (invitees.Any(id => !store.Users.ContainsKey(id))) return Api.NotFound("invited user");
					DateTime now = DateTime.UtcNow;
					MatchRecord match = null;
					if (invitees.Length == 0)
					{
						match = store.Matches.Find(m => m.Status == "waiting" && m.Segment == segment && JoinedPlayers(m).Count < m.MaxPlayers && !m.Players.Any(p => p.UserId == me.Id));
					}
					if (match == null)
					{
						match = new MatchRecord {
							Id = store.NewId(), Status = invitees.Length == 0 ? "waiting" : "inviting", Segment = segment, MinPlayers = min, MaxPlayers = max,
							CancelOnDecline = form["cancel_on_decline"] != "false", CreatedAt = now, UpdatedAt = now
						};
						store.Matches.Add(match);
					}
					match.Players.Add(new PlayerRecord { UserId = me.Id, Status = "matching" });
					MatchMakingRequestRecord mine = NewRequest(store, me.Id, match);
					mine.MinPlayers = min;
					mine.MaxPlayers = max;
					foreach (string id in invitees)
					{
						InvitationRecord invitation = new InvitationRecord {
							Id = store.NewId(), MatchId = match.Id, InvitingUserId = me.Id, UserId = id, Message = form["invitation_message"], CreatedAt = now, UpdatedAt = now
						};
						store.MatchMakingInvitations.Add(invitation);
						mine.InvitationIds.Add(invitation.Id);
						match.Players.Add(new PlayerRecord { UserId = id, Status = "invited" });
					}
					foreach (string id in mine.InvitationIds)
					{
						InvitationRecord invitation = store.MatchMakingInvitations.Find(i => i.Id == id);
						Notifications.Push(store, invitation.UserId, "match_making/invitation", "created", InvitationJson(store, invitation, request));
					}
					Settle(store, match, me.Id, request);
					return Api.Json(RequestJson(store, mine, request), 201);
				});
			});

			app.MapGet("/match_making/requests/matching", (HttpRequest request) => Social.AsUser(store, request, me => {
				MatchMakingRequestRecord matching = store.MatchMakingRequests.LastOrDefault(r => r.UserId == me.Id && r.Status == "matching");
				if (matching == null) return Api.NotFound("matching request");
				return Api.Json(RequestJson(store, matching, request));
			}));

			// Cancel: the user leaves the match; a match not complete that no one is left in is disposed.
			app.MapDelete("/match_making/requests/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				MatchMakingRequestRecord mine = store.MatchMakingRequests.Find(r => r.Id == id && r.UserId == me.Id);
				if (mine == null) return Api.NotFound("request");
				store.MatchMakingRequests.Remove(mine);
				MatchRecord match = store.Matches.Find(m => m.Id == mine.MatchId);
				foreach (PlayerRecord p in match.Players.Where(p => p.UserId == me.Id && Joined.Contains(p.Status))) p.Status = "cancelled";
				if ((match.Status == "waiting" || match.Status == "inviting") && JoinedPlayers(match).Count == 0) Dispose(store, match, me.Id, request);
				return Results.NoContent();
			}));

			// Accept: the invited user joins the match with a request of their own, which is the answer.
			app.MapPut("/match_making/invitations/{id}/accept", (string id, HttpRequest request) => OnInvitation(store, request, id, false, s => s == "invited", "accepted", (invitation, match, me) => {
				match.Players.Find(p => p.UserId == me.Id && p.Status == "invited").Status = "accepted";
				MatchMakingRequestRecord mine = NewRequest(store, me.Id, match);
				Settle(store, match, me.Id, request);
				return Api.Json(RequestJson(store, mine, request));
			}));

			// Decline: also after accepting (the invited user leaves the match).
			app.MapPut("/match_making/invitations/{id}/decline", (string id, HttpRequest request) => OnInvitation(store, request, id, false, s => s != "declined" && s != "expired", "declined", (invitation, match, me) => {
				match.Players.Find(p => p.UserId == me.Id && (p.Status == "invited" || Joined.Contains(p.Status))).Status = "declined";
				store.MatchMakingRequests.RemoveAll(r => r.MatchId == match.Id && r.UserId == me.Id);
				if (match.CancelOnDecline && match.Status != "disposed") Dispose(store, match, me.Id, request);
				else if (match.Status == "inviting") Settle(store, match, me.Id, request);
				return Social.Empty();
			}));

			// Cancel an invitation: by the inviting user, while it is open.
			app.MapDelete("/match_making/invitations/{id}", (string id, HttpRequest request) => OnInvitation(store, request, id, true, s => s == "invited", "expired", (invitation, match, me) => {
				match.Players.Find(p => p.UserId == invitation.UserId && p.Status == "invited").Status = "cancelled";
				Settle(store, match, me.Id, request);
				return Results.NoContent();
			}));

			// The matches the user plays or is invited to, the newest first.
			app.MapGet("/match_making/matches", (HttpRequest request) => Social.AsUser(store, request, me => {
				List<MatchRecord> mine = store.Matches.Where(m => m.Players.Any(p => p.UserId == me.Id)).Reverse().ToList();
				return Api.List(request, "matches", mine, m => MatchJson(store, m, request));
			}));

			app.MapGet("/match_making/matches/{id}", (string id, HttpRequest request) => OnMatch(store, request, id, (match, me) =>
				Api.Json(MatchJson(store, match, request))));

			// Join a waiting match that has room; the answer is the user's new request.
			app.MapPost("/match_making/matches/{id}/join", (string id, HttpRequest request) => OnMatch(store, request, id, (match, me) => {
				if (match.Status != "waiting" || JoinedPlayers(match).Count >= match.MaxPlayers || match.Players.Any(p => p.UserId == me.Id && Joined.Contains(p.Status)))
				{
					return Unprocessable("the match takes no more players");
				}
				match.Players.Add(new PlayerRecord { UserId = me.Id, Status = "matching" });
				MatchMakingRequestRecord mine = NewRequest(store, me.Id, match);
				Settle(store, match, me.Id, request);
				return Api.Json(RequestJson(store, mine, request), 201);
			}));

			app.MapGet("/match_making/matches/{id}/context", (string id, HttpRequest request) => OnMatch(store, request, id, (match, me) => {
				if (!JoinedPlayers(match).Any(p => p.UserId == me.Id)) return Forbidden();
				return Api.Json(ContextJson(store, match, request));
			}));

			// Update: value (kept as sent), next_player_id (a player of the match), updatedCount (when
			// sent, the count the update was based on: another count is a conflict).
			app.MapPost("/match_making/matches/{id}/context", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return OnMatch(store, request, id, (match, me) => {
					List<PlayerRecord> players = JoinedPlayers(match);
					if (!players.Any(p => p.UserId == me.Id)) return Forbidden();
					string next = form["next_player_id"];
					if (!string.IsNullOrEmpty(next) && !players.Any(p => p.UserId == next)) return Unprocessable("the next player is not a player of the match");
					long basedOn;
					if (long.TryParse(form["updatedCount"], NumberStyles.Integer, CultureInfo.InvariantCulture, out basedOn) && basedOn != match.ContextUpdatedCount)
					{
						return Api.Error(409, 409, "conflict", "the context was updated since");
					}
					match.ContextValue = form["value"];
					match.ContextUpdatedBy = me.Id;
					match.ContextNextPlayer = string.IsNullOrEmpty(next) ? null : next;
					match.ContextUpdatedAt = DateTime.UtcNow;
					match.ContextUpdatedCount++;
					foreach (PlayerRecord p in players.Where(p => p.UserId != me.Id))
					{
						Notifications.Push(store, p.UserId, "match_making/context", "created", ContextJson(store, match, request));
					}
					return Api.Json(ContextJson(store, match, request), 201);
				});
			});

			app.MapPut("/match_making/matches/{id}/dispose", (string id, HttpRequest request) => OnMatch(store, request, id, (match, me) => {
				if (!match.Players.Any(p => p.UserId == me.Id)) return Forbidden();
				if (match.Status != "disposed") Dispose(store, match, me.Id, request);
				return Api.Json(MatchJson(store, match, request));
			}));

			// Complete now: only with the match's minimum of players.
			app.MapPut("/match_making/matches/{id}/complete", (string id, HttpRequest request) => OnMatch(store, request, id, (match, me) => {
				if (!match.Players.Any(p => p.UserId == me.Id)) return Forbidden();
				if (match.Status == "waiting" || match.Status == "inviting")
				{
					if (JoinedPlayers(match).Count < match.MinPlayers) return Unprocessable("the match has fewer players than its minimum");
					Complete(store, match, me.Id, request);
				}
				else if (match.Status == "disposed")
				{
					return Unprocessable("the match is disposed");
				}
				return Api.Json(MatchJson(store, match, request));
			}));
		}
	}
}
