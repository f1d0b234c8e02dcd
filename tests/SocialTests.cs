/*
 * Runs the SDK's social calls against the server from AppServerFixture. xUnit builds a new
 * instance for each test, so every test first points the data folder at the fixture's folder and
 * boots the SDK, starting logged in as the current user. Call turns each callback API into a
 * returned tuple shaped like the callback's arguments, so results are read straight after the
 * call. Tests that need a second user sign one up, which leaves that user logged in, then switch
 * with LogInAs. Titles and group names get a random suffix so searches by them match only this
 * run's objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestCalls;

/// <summary>
/// The SDK's social jobs through the AppServer stand-in, from an SDK booted as the player boots it:
/// forum, groups and their messages, friendships, the developer's direct messages, custom messages.
/// </summary>
[Collection("Engine")]
public class SocialTests
{
	public SocialTests(AppServerFixture server)
	{
		// Set before BootSdk so the booted SDK reads and writes its saved users and token in the
		// fixture's folder.
		Application.DataFolder = server.DataFolder;
		BootSdk();
	}

	static string Unique(string name)
	{
		// Appends the first six hex digits of a fresh Guid, so "Team " becomes a name like "Team "
		// plus six characters.
		return name + Guid.NewGuid().ToString("N").Substring(0, 6);
	}

	static User Current()
	{
		// Last throws if no saved user has the current id.
		return FASUser.LoadSignedUpUsers().Last(u => u.Id == FAS.CurrentUser.Id);
	}

	static Thread NewThread(string title, string text)
	{
		// The null sits where AddComment passes its image.
		var (thread, error) = Call<Thread>(cb => FASForum.CreateThread(title, text, null, cb));
		Assert.Null(error);
		return thread;
	}

	static Comment AddComment(string threadId, string text, Texture2D image = null)
	{
		var (comment, error) = Call<Comment>(cb => FASForum.AddComment(threadId, text, image, cb));
		Assert.Null(error);
		return comment;
	}

	[Fact]
	public void ThreadWithItsCommentIsReadBackThroughTheForum()
	{
		string title = Unique("Best chains ");
		Thread thread = NewThread(title, "Post your best chain here.");
		// The creator is subscribed to a new thread, and its opening text counts as comment 1, so
		// the first reply gets Order 2.
		Assert.True(thread.Subscribed);
		Comment reply = AddComment(thread.Id, "Seven in a row!");
		Assert.Equal(2u, reply.Order);

		var (comments, meta, listError) = Call<Comment>(cb => FASForum.GetThreadComments(thread.Id, cb));
		Assert.Null(listError);
		Assert.Equal(new[] { "Post your best chain here.", "Seven in a row!" }, comments.Select(c => c.Text).ToArray());
		// Searching by the unique title lets Single hold even with earlier threads on the server.
		var (found, foundMeta, findError) = Call<Thread>(cb => FASForum.GetForumThreads(title, cb));
		Assert.Equal(thread.Id, found.Single().Id);
		Assert.Equal(2u, found.Single().CommentCount);
		Assert.Equal(FAS.CurrentUser.Id, found.Single().User.Id);

		var (liked, likeError) = Call<Comment>(cb => FASForum.LikeComment(reply.Id, cb));
		Assert.True(liked.Like);
		Assert.Equal(1u, liked.LikeCount);
		// Item2 is the error half of the (comment, error) tuple; a null means the report was
		// accepted.
		Assert.Null(Call<Comment>(cb => FASForum.ReportComment(reply.Id, ForumService.ReportKind.spam, "ads", cb)).Item2);
		// This callback gives only an Error, so Call returns it directly.
		Assert.Null(Call<Error>(cb => FASForum.MarkAsReadComment(reply.Id, cb)));
		var (edited, editError) = Call<Thread>(cb => FASForum.EditThreadTitle(thread.Id, title + "!", cb));
		Assert.Equal(title + "!", edited.Title);
		// The edited thread reports the read mark left by MarkAsReadComment on the reply, order 2.
		Assert.Equal(reply.Id, edited.LastReadCommentId);
		Assert.Equal(2u, edited.LastReadCommentOrder);

		Assert.Null(Call<Error>(cb => FASForum.DeleteThread(thread.Id, cb)));
		// After deletion the lookup's error, Item2, carries 404.
		Assert.Equal(404, Call<Thread>(cb => FASForum.GetThread(thread.Id, cb)).Item2.Code);
	}

	[Fact]
	public void CommentCellShowsItsImageAndOpensItsThread()
	{
		Thread thread = NewThread(Unique("Screenshots "), "Show your board.");
		Texture2D shot = new Texture2D(8, 6);
		// 8 × 6 = 48 pixels, so the array exactly fills the texture; the loaded size is checked
		// against these numbers.
		shot.SetPixels32(new Color32[48]);
		Comment comment = AddComment(thread.Id, "My board", shot);
		Assert.NotNull(comment.ImageThumbnailUrl);

		// Only the parts the cell and forum use are built: the two Text fields and a RawImage
		// beside the texture setter.
		GameObject forumObject = new GameObject("Forum");
		AUIForum forum = forumObject.AddComponent<AUIForum>();
		forum.threadTitle = new GameObject("ThreadTitle").AddComponent<Text>();
		forum.threadComment = new GameObject("ThreadComment").AddComponent<Text>();
		GameObject cellObject = new GameObject("CommentCell");
		AUICommentGridCell cell = cellObject.AddComponent<AUICommentGridCell>();
		GameObject imageObject = new GameObject("Image");
		imageObject.AddComponent<RawImage>();
		cell.image = imageObject.AddComponent<AUIRawImageTextureSetter>();

		cell.SetComment(comment, forum);
		// The image arrives asynchronously, so frames are run until the texture is set; a false
		// result means it never was.
		Assert.True(Engine.Run(30f, () => cell.image.GetTexture() != null), "the image was not loaded");
		Assert.Equal(8, cell.image.GetTexture().width);
		Assert.Equal(6, cell.image.GetTexture().height);
		// Clicking opens the thread in the forum, seen when its Text fields fill.
		cell.OnClicked();
		Assert.True(Engine.Run(30f, () => forum.threadComment.text == "My board"), "the thread was not opened");
		Assert.Equal(thread.Title, forum.threadTitle.text);
		// Destroyed so these objects do not stay in the scene for later tests.
		UnityEngine.Object.Destroy(forumObject);
		UnityEngine.Object.Destroy(cellObject);
	}

	[Fact]
	public void GroupWithAMemberAndAMessageIsSeenByBoth()
	{
		User owner = Current();
		User member = SignUpAndLogIn("Friend");
		// SignUpAndLogIn left the new user logged in, so the owner logs back in before creating
		// the group.
		LogInAs(owner);
		string name = Unique("Team ");
		var (group, createError) = Call<Group>(cb => FASGroup.CreateGroup(name, cb));
		Assert.Null(createError);
		var (added, addError) = Call<Member>(cb => FASGroup.AddMember(group.Id, member.Id, cb));
		Assert.Equal(member.Id, added.Id);
		var (sent, sendError) = Call<GroupMessage>(cb => FASGroup.SendGroupMessage(group.Id, "Ready for the event?", cb));
		Assert.Null(sendError);
		Assert.Equal(GroupMessage.ContentType.Text, sent.Type);
		Assert.Null(Call<Error>(cb => FASGroup.MarkAsReadGroupMessage(group.Id, sent.Id, cb)));
		var (read, readError) = Call<Group>(cb => FASGroup.GetGroup(group.Id, cb));
		Assert.Equal(sent.Id, read.LastReadMessageId);
		// Members are listed creator first, then the added member.
		Assert.Equal(new[] { owner.Id, member.Id }, read.MessageMembers.Select(m => m.Id).ToArray());

		LogInAs(member);
		var (groups, groupsError) = Call<IList<Group>>(cb => FASGroup.GetGroupMessageGroupList(cb));
		Group seen = groups.Single(g => g.Id == group.Id);
		Assert.Equal(name, seen.Name);
		Assert.Equal("Ready for the event?", seen.LatestMessage.Text);
		var (messages, messagesError) = Call<IList<GroupMessage>>(cb => FASGroup.GetGroupMessageList(group.Id, cb));
		Assert.Equal(owner.Id, messages.Single().User.Id);
		var (members, membersError) = Call<IList<Member>>(cb => FASGroup.GetGroupMemberList(group.Id, cb));
		Assert.Equal(2, members.Count);
		// Ends logged in as the first user again, as the next test expects to start from the
		// current user.
		LogInAs(owner);
	}

	[Fact]
	public void FriendshipRequestAcceptedByTheOtherUserMakesThemFriends()
	{
		User asking = Current();
		User asked = SignUpAndLogIn("Friend");
		LogInAs(asking);
		var (request, requestError) = Call<FriendshipRequest>(cb => FASFriendship.SendFriendshipRequest(asked.Id, cb));
		Assert.Null(requestError);
		Assert.Equal(FriendshipRequest.Statuses.requesting, request.Status);
		var (requesting, requestingMeta, requestingError) = Call<Friend>(cb => FASFriendship.GetFriendshipRequestingUsersList(asking.Id, cb));
		// Before acceptance the asker sees the asked user as Requesting.
		Assert.Equal(User.FriendStatuses.Requesting, requesting.Single(f => f.Id == asked.Id).FriendStatus);

		LogInAs(asked);
		var (requested, requestedMeta, requestedError) = Call<Friend>(cb => FASFriendship.GetFriendshipRequestedUsersList(asked.Id, cb));
		Assert.Equal(new[] { asking.Id }, requested.Select(f => f.Id).ToArray());
		// Acceptance names the asking user, and the answer's InvitingUser is that user.
		var (accepted, acceptError) = Call<FriendshipRequest>(cb => FASFriendship.AcceptFriendshipRequest(asking.Id, cb));
		Assert.Null(acceptError);
		Assert.Equal(FriendshipRequest.Statuses.friend, accepted.Status);
		Assert.Equal(asking.Id, accepted.InvitingUser.Id);

		LogInAs(asking);
		var (friends, friendsError) = Call<IList<Friend>>(cb => FASFriendship.GetAccountFriendList(cb));
		Assert.Equal(User.FriendStatuses.Friend, friends.Single(f => f.Id == asked.Id).FriendStatus);
		var (theirs, theirsError) = Call<IList<Friend>>(cb => FASFriendship.GetUserFriendList(asked.Id, cb));
		Assert.Equal(new[] { asking.Id }, theirs.Select(f => f.Id).ToArray());
		Assert.Null(Call<Error>(cb => FASFriendship.UnFriend(asked.Id, cb)));
		// Item1 is the friend list after UnFriend.
		Assert.DoesNotContain(Call<IList<Friend>>(cb => FASFriendship.GetAccountFriendList(cb)).Item1, f => f.Id == asked.Id);
	}

	[Fact]
	public void SeededDirectMessagesAreMarkedRead()
	{
		User before = Current();
		// A newly signed-up user gets the server's two seeded messages, listed newest first.
		SignUpAndLogIn("Friend");
		var (unread, meta, error) = Call<DirectMessage>(cb => FASDirectMessage.GetDirectMessageList(1, true, cb));
		Assert.Null(error);
		Assert.Equal(new[] { "dm2", "dm1" }, unread.Select(d => d.Id).ToArray());
		Assert.True(unread.All(d => d.Unread));
		var (first, firstError) = Call<DirectMessage>(cb => FASDirectMessage.GetDirectMessage("dm1", cb));
		Assert.Equal("Welcome to Prirerex", first.Subject);

		// The true flag asks for unread messages only: after marking all read that list is empty,
		// while false lists both, now read.
		Assert.Null(Call<Error>(cb => FASDirectMessage.MarkAsReadAllDirectMessages(cb)));
		Assert.Empty(Call<DirectMessage>(cb => FASDirectMessage.GetDirectMessageList(1, true, cb)).Item1);
		var (all, allMeta, allError) = Call<DirectMessage>(cb => FASDirectMessage.GetDirectMessageList(1, false, cb));
		Assert.Equal(2, all.Count(d => !d.Unread));
		LogInAs(before);
	}

	[Fact]
	public void SentCustomMessageIsListed()
	{
		// The parameters go out as a JSON string and come back parsed, so stage reads as the long
		// 3 that the JSON reader gives for integers.
		var (sent, error) = Call<CustomMessage>(cb => FASCustomMessage.SendCustomMessage("lobby", "cheer", null, "{\"stage\":3}", "Go!", null, true, false, cb));
		Assert.Null(error);
		var (list, meta, listError) = Call<CustomMessage>(cb => FASCustomMessage.GetCustomMessageList(cb));
		Assert.Null(listError);
		CustomMessage listed = list.Single(m => m.Id == sent.Id);
		Assert.Equal("cheer", listed.Action);
		Assert.Equal(3L, listed.Params["stage"]);
	}

	[Fact]
	public void CommentsComeInPagesAndTheThreadIsOpenedAtItsLastPage()
	{
		Thread thread = NewThread(Unique("Long talk "), "comment 1");
		// Comments 2 to 21 plus the opening text make 21, and each new comment's Order is its
		// position.
		for (int i = 2; i <= 21; i++)
		{
			Assert.Equal((uint)i, AddComment(thread.Id, "comment " + i).Order);
		}
		// One page holds 20, so 21 comments need 2 pages and page 2 is next.
		var (page1, meta1, error1) = Call<Comment>(cb => FASForum.GetThreadComments(thread.Id, cb));
		Assert.Equal(20, page1.Count);
		Assert.Equal(21u, meta1.TotalCount);
		Assert.Equal(2u, meta1.TotalPages);
		Assert.Equal(2u, meta1.NextPage);
		// Asking for pages 1 and 2 returns all 21 in order with no page after them.
		var (both, meta2, error2) = Call<Comment>(cb => FASForum.GetThreadComments(thread.Id, 1, 2, cb));
		Assert.Equal(Enumerable.Range(1, 21).Select(i => (uint?)i).ToArray(), both.Select(c => c.Order).ToArray());
		Assert.Null(meta2.NextPage);

		// A comment by another user makes the subscribed thread unopened; opening it marks its last page's last comment.
		User starter = Current();
		SignUpAndLogIn("Friend");
		AddComment(thread.Id, "comment 22");
		LogInAs(starter);
		var (unopened, unopenedMeta, unopenedError) = Call<Thread>(cb => FASForum.GetUnopenedThreadList(cb));
		Thread seen = unopened.Single(t => t.Id == thread.Id);
		// Marking takes the Thread object as fetched from the unopened list.
		Assert.Null(Call<Error>(cb => FASForum.MarkAsOpendThread(seen, cb)));
		Assert.DoesNotContain(Call<Thread>(cb => FASForum.GetUnopenedThreadList(cb)).Item1, t => t.Id == thread.Id);
	}

	[Fact]
	public void ErrorAnswersBecomeTheCallbacksErrorOnBothTransports()
	{
		// WebClient: the answer's body is read (code and message).
		var (thread, threadError) = Call<Thread>(cb => FASForum.GetThread("no-such-thread", cb));
		// Both the code and the detail come from the answer's body.
		Assert.Null(thread);
		Assert.Equal(404, threadError.Code);
		Assert.Equal("thread not found", threadError.Detail);
		// WWW: the HTTP status.
		var (group, groupError) = Call<Group>(cb => FASGroup.GetGroup("no-such-group", cb));
		Assert.Null(group);
		// Only the status is checked here; no detail is asserted.
		Assert.Equal(404, groupError.Code);
	}

	[Fact]
	public void ExpiredOrRefusedTokenLogsInAgain()
	{
		// Expired on the device (the saved token too): the service logs in again first, then makes the call.
		AccessToken token = FAS.Instance.Client.AccessToken;
		string old = token.Token;
		token.expiresAt = DateTime.Now.AddSeconds(-1);
		// Saved so the stored token is expired too, one second in the past, and the SDK cannot
		// fall back to it.
		token.Save();
		var (threads, meta, error) = Call<Thread>(cb => FASForum.GetForumThreads(cb));
		Assert.Null(error);
		// A different token proves a new log-in came before the call.
		Assert.NotEqual(old, FAS.Instance.Client.AccessToken.Token);
		Assert.True(FASUser.IsLoggedIn());

		// Refused by the server (code 100): the call fails, and the SDK logs in again behind it.
		FAS.Instance.Client.AccessToken.Token = "stale";
		// Only the in-memory token is replaced, so the server refuses it.
		var (thread, refused) = Call<Thread>(cb => FASForum.GetThread("any", cb));
		Assert.Equal((int)Error.ErrorCode.NotAuthorized, refused.Code);
		// The new log-in happens after the failed callback, so frames are run until it lands.
		Assert.True(Engine.Run(30f, () => FASUser.IsLoggedIn() && FAS.Instance.Client.AccessToken.Token != "stale"), "no new log-in");
		// Item3 is the error of the (list, meta, error) tuple; a null shows the fresh token works.
		Assert.Null(Call<Comment>(cb => FASForum.GetCommentList("", cb)).Item3);
	}
}
