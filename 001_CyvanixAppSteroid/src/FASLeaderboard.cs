/*
 * Exposes a static facade over the leaderboard service reached through
 * FAS.Instance.Client.LeaderboardService, covering leaderboard lists, score reporting and lookup,
 * rankings, a user's rank, events and eventboards. Nearly every method forwards its arguments in a
 * single call and hands the caller's callback to the service, so results arrive through that
 * callback rather than a return value. Shorter overloads fill in defaults before forwarding:
 * Period.Whole for the period, false for onlyFriends, BestScore for sorting and
 * LeaderboardService.DefaultPageNumber for the page. List overloads whose callback lacks ListMeta
 * wrap it in a lambda that passes on only the list and the error. A separate group of static
 * fields holds totalization clock settings written by three setter methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using UnityEngine;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// All members are static, so the class holds no instance state and the totalization settings
	/// below are shared by every caller.
	/// </summary>
	public class FASLeaderboard {

		// Times for calculation
		public static int utcOffset = 0;
		/// <summary>
		/// The daily and weekly start times default to midnight, and the week defaults to starting
		/// on Monday. The setters below clamp the hour to 0–23 and the minute to 0–59 before
		/// storing. utcOffset, declared just above, defaults to 0.
		/// </summary>
		public static int dailyStartTimeHour = 0;
		public static int dailyStartTimeMinute = 0;
		public static DayOfWeek weeklyStartDayOfWeek = DayOfWeek.Monday;
		public static int weeklyStartTimeHour = 0;
		public static int weeklyStartTimeMinute = 0;

		/// <summary>
		/// Period selects the span that a ranking or a rank covers. Overloads that omit it pass
		/// Whole.
		/// </summary>
		public enum Period{
			Daily,
			Weekly,
			Whole
		};

        /* Set UTC offset for your location
		 * default : 0 */
        public static void SetTotalizationClockUtcOffset(int utcOffset) {
			// The offset is stored as given, with no clamping or validation, unlike the start-time
			// setters below.
			FASLeaderboard.utcOffset = utcOffset;
		}

		/* Set start time for daily totalization
		 * default : 00:00 */
		public static void SetDailyTotalizationStartTime(int hour, int minute) {
			// sanitize
			FASLeaderboard.dailyStartTimeHour = Mathf.Clamp (hour, 0, 23);
			// Mathf.Clamp moves out-of-range input to the nearest bound instead of rejecting it.
			// For example, hour 25 becomes 23, hour -1 becomes 0 and minute 75 becomes 59, so a
			// bad value silently becomes an edge time.
			FASLeaderboard.dailyStartTimeMinute = Mathf.Clamp (minute, 0, 59);
		}

		/* Set start time for weekly totalization
		 * default : Monday, 00:00 */
		public static void SetWeeklyTotalizationStartTime(DayOfWeek dayOfWeek, int hour, int minute) {
			// The day of week is stored as given. Only the hour and minute are clamped, by the
			// same rules as the daily setter.
			FASLeaderboard.weeklyStartDayOfWeek = dayOfWeek;
			FASLeaderboard.weeklyStartTimeHour = Mathf.Clamp (hour, 0, 23);
			FASLeaderboard.weeklyStartTimeMinute = Mathf.Clamp (minute, 0, 59);
		}


        #region Leaderboard

        // 利用可能なランキング一覧の取得
        [Obsolete("Please use GetLeaderboardList")]
		public static void GetLeaderboards(Action<IList<Leaderboard>, Error> callback) {
			// Adapts the service's three-argument callback to the older two-argument form. The
			// lambda discards ListMeta and passes the list and the error through. With no page
			// given, the service's own no-page overload is called rather than DefaultPageNumber.
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList((IList<Leaderboard> leaderboards, ListMeta meta, Error error) =>
                callback(leaderboards, error));
        }

		/// <summary>
		/// Unlike the other GetLeaderboards overloads, this one keeps ListMeta and hands the
		/// callback straight to the service without wrapping it.
		/// </summary>
		[Obsolete("Please use GetLeaderboardList")]
		public static void GetLeaderboards(uint page, Action<IList<Leaderboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList (page, callback);
		}

		[Obsolete("Please use GetLeaderboardList")]
		public static void GetLeaderboards(Action<IList<Leaderboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList (callback);
		}

		[Obsolete("Please use GetLeaderboardList")]
		public static void GetLeaderboards(uint page, Action<IList<Leaderboard>, Error> callback) {
			// Uses the same meta-dropping wrapper as the first overload, but for an explicit page.
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList (page, (IList<Leaderboard> leaderboards, ListMeta meta, Error error) =>
                callback(leaderboards, error));
        }


		[Obsolete]
		public static void GetLeaderboardList(Action<IList<Leaderboard>, Error> callback) {
			// The body is identical to the first obsolete GetLeaderboards overload, and both drop
			// ListMeta.
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList((IList<Leaderboard> leaderboards, ListMeta meta, Error error) =>
                callback(leaderboards, error));
        }

		/// <summary>
		/// This is the preferred form for paged lists. The callback receives ListMeta alongside the
		/// leaderboards, so callers can read values such as TotalCount.
		/// </summary>
		public static void GetLeaderboardList(uint page, Action<IList<Leaderboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList (page, callback);
		}

		/// <summary>
		/// Without a page argument this calls the service's no-page overload, so the page used is
		/// chosen there, not here.
		/// </summary>
		public static void GetLeaderboardList(Action<IList<Leaderboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList (callback);
		}

		/// <summary>
		/// The obsolete page overload applies the same meta-dropping wrapper as GetLeaderboards
		/// with a page.
		/// </summary>
		[Obsolete]		
		public static void GetLeaderboardList(uint page, Action<IList<Leaderboard>, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetLeaderboardList (page, (IList<Leaderboard> leaderboards, ListMeta meta, Error error) =>
                callback(leaderboards, error));
        }
        #endregion

        #region Score

        // 指定したランキングの取得
        public static void GetLeaderboard(string leaderboardId, Action<Leaderboard, Error> callback) {
			// Fetches one leaderboard by id. The callback gets a Leaderboard and an Error, with no
			// list meta.
			FAS.Instance.Client.LeaderboardService.GetLeaderboard (leaderboardId, callback);
		}

		public static void ReportScore(string leaderboardId, int value, Action<Score, Error> callback) {
			// Sends value to the given leaderboard. The Score handed to the callback is whatever
			// the service returns.
			FAS.Instance.Client.LeaderboardService.ReportScore (leaderboardId, value, callback);
		}

		/// <summary>
		/// This overload also forwards createdAt to the service, while the other ReportScore sends
		/// no timestamp.
		/// </summary>
		public static void ReportScore(string leaderboardId, int value, DateTime createdAt, Action<Score, Error> callback) {
			FAS.Instance.Client.LeaderboardService.ReportScore (leaderboardId, value, createdAt, callback);
		}

		// 指定したスコアの取得
		public static void GetScore(string leaderboardId, string scoreId, Action<Score, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetScore (leaderboardId, scoreId, callback);
		}

		// 指定したスコアの削除
		public static void DeleteScore(string leaderboardId, string scoreId, Action<Error> callback) {
			// The callback receives only an Error, because deletion yields no model.
			FAS.Instance.Client.LeaderboardService.DeleteScore (leaderboardId, scoreId, callback);
		}

		// 特定のユーザーのスコアの取得
		[Obsolete]		
		public static void GetUserScores(string leaderboardId, string userId, Leaderboard.UsedScoreTypes sortBy, uint page, Action<IList<Score>, Error> callback) {
			// Every GetUserScores overload passes DateTime.MinValue as the date argument of
			// GetUserScoreList, so none lets the caller choose that value.
			FAS.Instance.Client.LeaderboardService.GetUserScoreList(leaderboardId, userId, DateTime.MinValue, sortBy, page, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

        /// <summary>
        /// The full form lets the caller pick the sort order and the page, and it receives
        /// ListMeta.
        /// </summary>
        public static void GetUserScores(string leaderboardId, string userId, Leaderboard.UsedScoreTypes sortBy, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserScoreList (leaderboardId, userId, DateTime.MinValue, sortBy, page, callback);
		}

		[Obsolete]
		public static void GetUserScores(string leaderboardId, string userId, Leaderboard.UsedScoreTypes sortBy, Action<IList<Score>, Error> callback) {
			// Omits the page, so LeaderboardService.DefaultPageNumber is sent explicitly, and the
			// meta is dropped by the wrapper.
			FAS.Instance.Client.LeaderboardService.GetUserScoreList (leaderboardId, userId, DateTime.MinValue, sortBy, LeaderboardService.DefaultPageNumber, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// Omits the page, so DefaultPageNumber is used, while ListMeta is kept.
		/// </summary>
		public static void GetUserScores(string leaderboardId, string userId, Leaderboard.UsedScoreTypes sortBy, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserScoreList (leaderboardId, userId, DateTime.MinValue, sortBy, LeaderboardService.DefaultPageNumber, callback);
		}

		[Obsolete]
		public static void GetUserScores(string leaderboardId, string userId, uint page, Action<IList<Score>, Error> callback) {
			// Omits sortBy, which defaults to Leaderboard.UsedScoreTypes.BestScore. The list and
			// error are passed on without the meta.
			FAS.Instance.Client.LeaderboardService.GetUserScoreList (leaderboardId, userId, DateTime.MinValue, Leaderboard.UsedScoreTypes.BestScore, page, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// Omits sortBy, which falls back to BestScore. The page is caller-chosen.
		/// </summary>
		public static void GetUserScores(string leaderboardId, string userId, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserScoreList (leaderboardId, userId, DateTime.MinValue, Leaderboard.UsedScoreTypes.BestScore, page, callback);
		}

		[Obsolete]
		public static void GetUserScores(string leaderboardId, string userId, Action<IList<Score>, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserScoreList (leaderboardId, userId, DateTime.MinValue, Leaderboard.UsedScoreTypes.BestScore, LeaderboardService.DefaultPageNumber, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// Omits both sortBy and page, so BestScore and DefaultPageNumber are used.
		/// </summary>
		public static void GetUserScores(string leaderboardId, string userId, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserScoreList (leaderboardId, userId, DateTime.MinValue, Leaderboard.UsedScoreTypes.BestScore, LeaderboardService.DefaultPageNumber, callback);
		}

		// ランキングの取得
		[Obsolete]
		public static void GetRanking(string leaderboardId, Period period, bool onlyFriends, Action<IList<Score>, Error> callback) {
			// The obsolete ranking overloads share one pattern. They fill missing arguments with
			// defaults and wrap the callback to drop ListMeta.
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, period, onlyFriends, LeaderboardService.DefaultPageNumber, (IList<Score> scores, ListMeta meta, Error error) => 
                callback(scores, error));
		}

		/// <summary>
		/// Passes LeaderboardService.DefaultPageNumber as the page. GetNumberOfPlayers resolves to
		/// this overload.
		/// </summary>
		public static void GetRanking(string leaderboardId, Period span, bool onlyFriends, Action<IList<Score>, ListMeta, Error> callback) {
			Period period = span;
            FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, period, onlyFriends, LeaderboardService.DefaultPageNumber, callback);
        }

        [Obsolete]
        public static void GetRanking(string leaderboardId, Period period, Action<IList<Score>, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, period, false, LeaderboardService.DefaultPageNumber, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// Omits onlyFriends, which is sent as false.
		/// </summary>
		public static void GetRanking(string leaderboardId, Period period, Action<IList<Score>, ListMeta, Error> callback) {
			Period p = period;
            FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, p, false, LeaderboardService.DefaultPageNumber, callback);
        }

		[Obsolete]
        public static void GetRanking(string leaderboardId, bool onlyFriends, Action<IList<Score>, Error> callback) {
			// Period is omitted and sent as Period.Whole, and the meta is dropped.
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, onlyFriends, LeaderboardService.DefaultPageNumber, (IList<Score> scores, ListMeta meta, Error error) => 
                callback(scores, error));
		}

		/// <summary>
		/// Omits the period, so Period.Whole is sent together with the caller's onlyFriends.
		/// </summary>
		public static void GetRanking(string leaderboardId, bool onlyFriends, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, onlyFriends, LeaderboardService.DefaultPageNumber, callback);
		}

		[Obsolete]
		public static void GetRanking(string leaderboardId, Action<IList<Score>, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, false, LeaderboardService.DefaultPageNumber, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// The bare form sends Period.Whole, onlyFriends false and DefaultPageNumber.
		/// </summary>
		public static void GetRanking(string leaderboardId, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, false, LeaderboardService.DefaultPageNumber, callback);
		}

		[Obsolete]
		public static void GetRanking(string leaderboardId, Period span, bool onlyFriends, uint page, Action<IList<Score>, Error> callback) {
			Period period = span;
			// This is the obsolete counterpart of the full ranking overload below, and only the
			// callback shape differs.
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, period, onlyFriends, page, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));

        }

		/// <summary>
		/// The full form takes every argument and forwards the caller's callback unchanged.
		/// </summary>
		public static void GetRanking(string leaderboardId, Period span, bool onlyFriends, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			Period period = span;
            FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, period, onlyFriends, page, callback);
		}

		[Obsolete]
		public static void GetRanking(string leaderboardId, Period span, uint page, Action<IList<Score>, Error> callback) {
			Period period = span;
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, period, false, page, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// The caller sets the page and the period, and onlyFriends is sent as false.
		/// </summary>
		public static void GetRanking(string leaderboardId, Period span, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			Period period = span;
            FAS.Instance.Client.LeaderboardService.GetRanking(leaderboardId, period, false, page, callback);
        }

		[Obsolete]
		public static void GetRanking(string leaderboardId, bool onlyFriends, uint page, Action<IList<Score>, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, onlyFriends, page, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// The caller sets the page and onlyFriends, and the period is Whole.
		/// </summary>
		public static void GetRanking(string leaderboardId, bool onlyFriends, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, onlyFriends, page, callback);
		}

		[Obsolete]
		public static void GetRanking(string leaderboardId, uint page, Action<IList<Score>, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, false, page, (IList<Score> scores, ListMeta meta, Error error) =>
                callback(scores, error));
        }

		/// <summary>
		/// Only the page is chosen by the caller. The period is Whole and onlyFriends is false.
		/// </summary>
		public static void GetRanking(string leaderboardId, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetRanking (leaderboardId, Period.Whole, false, page, callback);
		}
		#endregion

		#region User Rank

		/// <summary>
		/// Each GetUserRank overload has an obsolete GetUserRanking twin with an identical body,
		/// and both call the service's GetUserRanking. The callback receives a single Rank rather
		/// than a list, so there is no page or ListMeta.
		/// </summary>
		public static void GetUserRank(string leaderboardId, string userId, Period span, bool onlyFriends, Action<Rank, Error> callback) {
			Period period = span;
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, period, onlyFriends, callback);
		}
		/// <summary>
		/// Kept with an Obsolete message pointing to GetUserRank. It forwards exactly the same
		/// arguments.
		/// </summary>
		[Obsolete("Please use GetUserRank")]
		public static void GetUserRanking(string leaderboardId, string userId, Period span, bool onlyFriends, Action<Rank, Error> callback) {
			Period period = span;
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, period, onlyFriends, callback);
		}

		/// <summary>
		/// onlyFriends is omitted and sent as false.
		/// </summary>
		public static void GetUserRank(string leaderboardId, string userId, Period span, Action<Rank, Error> callback) {
			Period period = span;
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, period, false, callback);
		}

		[Obsolete("Please use GetUserRank")]
		public static void GetUserRanking(string leaderboardId, string userId, Period span, Action<Rank, Error> callback) {
			Period period = span;
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, period, false, callback);
		}

		/// <summary>
		/// The period is omitted and sent as Period.Whole.
		/// </summary>
		public static void GetUserRank(string leaderboardId, string userId, bool onlyFriends, Action<Rank, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, Period.Whole, onlyFriends, callback);
		}

		[Obsolete("Please use GetUserRank")]
		public static void GetUserRanking(string leaderboardId, string userId, bool onlyFriends, Action<Rank, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, Period.Whole, onlyFriends, callback);
		}

		/// <summary>
		/// Both defaults apply here: Period.Whole and onlyFriends false.
		/// </summary>
		public static void GetUserRank(string leaderboardId, string userId, Action<Rank, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, Period.Whole, false, callback);
		}

		[Obsolete("Please use GetUserRank")]
		public static void GetUserRanking(string leaderboardId, string userId, Action<Rank, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetUserRanking (leaderboardId, userId, Period.Whole, false, callback);
		} 
		#endregion

		#region Event

		/// <summary>
		/// Without a page, DefaultPageNumber is sent. The service takes the page before status,
		/// matching the paged overload below.
		/// </summary>
		public static void GetEventList(GameEvent.Status status, Action<IList<GameEvent>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventList (LeaderboardService.DefaultPageNumber, status, callback);
		}

		public static void GetEventList(uint page, GameEvent.Status status, Action<IList<GameEvent>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventList (page, status, callback);
		}

		/// <summary>
		/// Fetches a single GameEvent by id, with no paging.
		/// </summary>
		public static void GetEvent(string eventId, Action<GameEvent, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEvent (eventId, callback);
		}

		#endregion

		#region Eventboard

		/// <summary>
		/// Lists the eventboards of one game event. The page again comes before the id in the
		/// service call.
		/// </summary>
		public static void GetEventboardList(string gameEventId, Action<IList<Eventboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardList (LeaderboardService.DefaultPageNumber, gameEventId, callback);
		}

		public static void GetEventboardList(uint page, string gameEventId, Action<IList<Eventboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardList (page, gameEventId, callback);
		}

		/// <summary>
		/// Lists eventboards without naming an event, using DefaultPageNumber when no page is
		/// given.
		/// </summary>
		public static void GetAllEventboardList(Action<IList<Eventboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetAllEventboardList (LeaderboardService.DefaultPageNumber, callback);
		}

		public static void GetAllEventboardList(uint page, Action<IList<Eventboard>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetAllEventboardList (page, callback);
		}

		public static void GetEventboard(string eventboardId, Action<Eventboard, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboard (eventboardId, callback);
		}

		/// <summary>
		/// Eventboard rankings take no Period. These overloads default onlyFriends to false and the
		/// page to DefaultPageNumber.
		/// </summary>
		public static void GetEventboardRanking(string eventboardId, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardRanking (eventboardId, false, LeaderboardService.DefaultPageNumber, callback);
		}

		public static void GetEventboardRanking(string eventboardId, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardRanking (eventboardId, false, page, callback);
		}

		public static void GetEventboardRanking(string eventboardId, bool onlyFriends, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardRanking (eventboardId, onlyFriends, LeaderboardService.DefaultPageNumber, callback);
		}

		public static void GetEventboardRanking(string eventboardId, bool onlyFriends, uint page, Action<IList<Score>, ListMeta, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardRanking (eventboardId, onlyFriends, page, callback);
		}

		/// <summary>
		/// Like GetUserRank, this returns one Rank with no paging. onlyFriends defaults to false
		/// here.
		/// </summary>
		public static void GetEventboardUserRank(string eventboardId, string userId, Action<Rank, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardUserRanking (eventboardId, userId, false, callback);
		}

		public static void GetEventboardUserRank(string eventboardId, string userId, bool onlyFriends, Action<Rank, Error> callback) {
			FAS.Instance.Client.LeaderboardService.GetEventboardUserRanking (eventboardId, userId, onlyFriends, callback);
		}
		
		#endregion

		/// <summary>
		/// Counts players by requesting a ranking and reading ListMeta.TotalCount, rather than
		/// counting the returned score list, which is ignored.
		/// </summary>
		public static void GetNumberOfPlayers(string leaderboardId, Period period, bool onlyFriends, Action<int> callback) {
			// The lambda takes three parameters, so overload resolution picks the non-obsolete
			// ListMeta form of GetRanking, which sends DefaultPageNumber as the page.
			GetRanking(leaderboardId, period, onlyFriends, (l, meta, e) => {
				if (e != null) {
					// Any error is reported as -1, and the Error itself is not passed on. Callers
					// must treat -1 as failure, distinct from a real count such as 0.
					callback(-1);
				} else {
					// meta is read only when no error was reported. Its TotalCount is cast to int
					// before being passed on, so a TotalCount of 42 arrives as 42.
					callback((int)meta.TotalCount);
				}
			}); 
		}
	}
}
