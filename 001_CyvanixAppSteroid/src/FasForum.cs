/*
 * Static forum entry points that forward each request to the shared forum service on
 * FAS.Instance.Client, so callers never hold a service reference. Results arrive asynchronously
 * through the supplied callback, not as return values. Many calls come in pairs: one overload
 * hands the caller the ListMeta paging data, and the other wraps the callback in a delegate that
 * drops it and passes only the items and the error. When no page is given, DefaultPageNumber is
 * requested. The video overloads chain two requests: they upload the file first and create the
 * thread or comment only after the upload succeeds.
 */
using System;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using UnityEngine;

namespace Cyvanix.AppSteroid
{
	public class FASForum
	{
		/// <summary>
		/// Page requested by every overload here that takes no page argument, for both thread and
		/// comment lists.
		/// </summary>
		private static readonly uint DefaultPageNumber = 1;

		/// <summary>
		/// Requests page 1 and adapts the service's three-argument callback to a two-argument one.
		/// ListMeta is discarded, so callers of this overload cannot tell from the result whether
		/// more pages exist.
		/// </summary>
		public static void GetForumThreads(Action<IList<Thread>,
			Error> callback)
		{
			FAS.Instance.Client.ForumService.GetThreadList(
				DefaultPageNumber,
				delegate (IList<Thread> threads, ListMeta meta, Error error)
				{
					callback(threads, error);
				}
			);
		}

		/// <summary>
		/// Same adaptation for an explicit page: for page 3, the callback gets only page 3's
		/// threads and the error, with no paging metadata.
		/// </summary>
		public static void GetForumThreads(uint page, Action<IList<Thread>,
			Error> callback)
		{
			FAS.Instance.Client.ForumService.GetThreadList(
				page,
				delegate (IList<Thread> threads, ListMeta meta, Error error)
				{
					callback(threads, error);
				}
			);
		}

		/// <summary>
		/// The caller's callback goes through unwrapped, so ListMeta reaches it unchanged.
		/// </summary>
		public static void GetForumThreads(Action<IList<Thread>,
			ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetThreadList(DefaultPageNumber, callback);
		}

		public static void GetForumThreads(uint page, Action<IList<Thread>,
			ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetThreadList(page, callback);
		}

		/// <summary>
		/// Both search overloads pass a fixed true as the last argument, so callers cannot vary it
		/// through this class.
		/// </summary>
		public static void GetForumThreads(String query, Action<IList<Thread>,
			ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetThreadList(DefaultPageNumber, query,
				callback, true);
		}

		public static void GetForumThreads(uint page, String query,
			Action<IList<Thread>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetThreadList(page, query, callback, true);
		}

		/// <summary>
		/// No page or query is passed, so which cached threads come back is left entirely to the
		/// service.
		/// </summary>
		public static void GetForumThreadsFromCache(Action<IList<Thread>, ListMeta, Error> callback) {
			FAS.Instance.Client.ForumService.GetThreadListFromCache(callback);
		}

		/// <summary>
		/// page defaults to 1 and perPage to 25. The service call here takes the callback first,
		/// unlike the other list calls in this class.
		/// </summary>
		public static void GetUnopenedThreadList(Action<IList<Thread>, ListMeta, Error> callback, uint page=1, uint perPage=25)
		{
			FAS.Instance.Client.ForumService.GetUnopenedThreadList(
				callback,
				page,
				perPage
			);
		}

		/// <summary>
		/// Only page is adjustable, defaulting to 1; this service call takes page before callback.
		/// </summary>
		public static void GetFollowingThreadList(Action<IList<Thread>, ListMeta, Error> callback, uint page=1)
		{
			FAS.Instance.Client.ForumService.GetFollowingThreadList(
				page,
				callback
			);
		}

		/// <summary>
		/// Title-less form: String.Empty is passed as the title, so both CreateThread overloads
		/// reach the same service method.
		/// </summary>
		public static void CreateThread(String text, Texture2D clipImage, Action<Thread, Error> callback)
		{
			FAS.Instance.Client.ForumService.CreateThread(String.Empty, text, clipImage, callback);
		}

		public static void CreateThread(String title, String text, Texture2D clipImage, Action<Thread, Error> callback)
		{
			FAS.Instance.Client.ForumService.CreateThread(title, text, clipImage, callback);
		}

		/// <summary>
		/// Creates the thread in two steps. It first uploads the video through
		/// FASVideo.UploadVideo, reporting progress through uploadProgressCallback, and then
		/// creates the thread from the returned video's Id. No title is accepted, so the thread is
		/// created with an empty title.
		/// </summary>
		public static void CreateVideoThread(
			String text,
			String videoFilePath,
			Texture2D videoThumbnail,
			Action<Thread, Error> callback,
			Action<float> uploadProgressCallback
		)
		{
			FASVideo.UploadVideo(videoFilePath, videoThumbnail,delegate(Video video, Error videoUploadError)
					{
						// On upload failure the thread is never requested. The callback gets a
						// null thread plus the upload error, so callers handle failures of both
						// steps through one path.
						if(videoUploadError != null)
						{
							callback(null, videoUploadError);
						}
						else
						{
							// Resolves to the (text, videoID, callback) overload, which supplies
							// String.Empty as the title.
							CreateVideoThread(text, video.Id, callback);
						}
					},
					uploadProgressCallback
				);
		}

		/// <summary>
		/// Attaches a video that is already uploaded, by its id, such as the Id from an earlier
		/// FASVideo.UploadVideo result.
		/// </summary>
		public static void CreateVideoThread(String title, String text, String videoID, Action<Thread, Error> callback)
		{
			FAS.Instance.Client.ForumService.CreateVideoThread(title, text, videoID, callback);
		}

		public static void CreateVideoThread(String text, String videoID, Action<Thread, Error> callback)
		{
			FAS.Instance.Client.ForumService.CreateVideoThread(String.Empty, text, videoID, callback);
		}

		public static void DeleteThread(String id, Action<Error> callback)
		{
			FAS.Instance.Client.ForumService.DeleteThread(id, callback);
		}

		/// <summary>
		/// Page 1 of the thread's comments; the wrapping delegate drops ListMeta.
		/// </summary>
		public static void GetThreadComments(String threadId,
			Action<IList<Comment>, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetCommentList(
				threadId,
				DefaultPageNumber,
				delegate (IList<Comment> comments, ListMeta meta, Error error)
				{
					callback(comments, error);
				}
			);
		}

		public static void GetThreadComments(String threadId, uint page,
			Action<IList<Comment>, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetCommentList(
				threadId,
				page,
				delegate (IList<Comment> comments, ListMeta meta, Error error)
				{
					callback(comments, error);
				}
			);
		}

		public static void GetThreadComments(String threadId,
			Action<IList<Comment>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetCommentList(
				threadId,
				DefaultPageNumber,
				callback
			);
		}

		public static void GetThreadComments(String threadId, uint page,
			Action<IList<Comment>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetCommentList(
				threadId,
				page,
				callback
			);
		}
		/// <summary>
		/// Asks for the span fromPage through toPage in one service call. How those pages are
		/// merged into the single list given to callback is decided by the service.
		/// </summary>
		public static void GetThreadComments(
			String threadId, uint fromPage, uint toPage,
			Action<IList<Comment>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetCommentList(
				threadId,
				fromPage,
				toPage,
				callback
			);
		}

		public static void Subscribe(String threadId, Action<Thread, Error> callback)
		{
			FAS.Instance.Client.ForumService.SubscribeThread(threadId,callback);
		}

		public static void Unsubscribe(String threadId, Action<Error> callback)
		{
			FAS.Instance.Client.ForumService.UnsubscribeThread(threadId,callback);
		}

		public static void GetThread(String threadId, Action<Thread, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetThread(threadId,callback);
		}

		public static void EditThreadTitle(String threadId, String title, Action<Thread, Error> callback)
		{
			FAS.Instance.Client.ForumService.EditThreadTitle(threadId, title, callback);
		}

		public static void GetComment(String commentId, Action<Comment, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetComment(commentId,callback);
		}

		public static void AddComment(String threadId, String text, Action<Comment, Error> callback)
		{
			// The cast is required: a bare null would match both the Texture2D and the String
			// videoID overloads of ForumService.AddComment, and the call would not compile.
			FAS.Instance.Client.ForumService.AddComment(threadId, text, (Texture2D)null, callback);
		}

		public static void AddComment(String threadId, String text, Texture2D clipImage, Action<Comment, Error> callback)
		{
			FAS.Instance.Client.ForumService.AddComment(threadId, text, clipImage, callback);
		}

		/// <summary>
		/// Uploads through VideoService.UploadVideo directly, unlike CreateVideoThread, which goes
		/// through FASVideo, and passes text to the upload as well. The comment is added only after
		/// a successful upload, through the String videoID overload, with the same text.
		/// </summary>
		public static void AddComment(
			String threadId,
			String text, 
			String videoFilePath,
			Texture2D videoThumbnail, 
			Action<Comment, Error> callback,
			Action<float> uploadProgressCallback
		)
		{
			FAS.Instance.Client.VideoService.UploadVideo(videoFilePath, videoThumbnail, text,
				delegate(Video video, Error videoUploadError)
					{
						// A failed upload ends the chain: callback gets a null comment and the
						// upload error, and no comment is created.
						if(videoUploadError != null)
						{
							callback(null, videoUploadError);
						}
						else
						{
							AddComment(threadId, text, video.Id, callback);
						}
					},
					uploadProgressCallback
				);
		}
		public static void AddComment(
			String threadId, 
			String text, 
			String videoID, 
			Action<Comment, Error> callback
		)
		{
			FAS.Instance.Client.ForumService.AddComment(threadId, text, videoID, callback);
		}

		/// <summary>
		/// The two EditComment overloads differ only in the attachment: this one takes a video id,
		/// the next one an image.
		/// </summary>
		public static void EditComment(String commentId, String text, String videoID, Action<Comment, Error> callback)
		{
			FAS.Instance.Client.ForumService.EditComment(commentId, text, videoID, callback);
		}

		public static void EditComment(String commentId, String text, Texture2D calipImage, Action<Comment, Error> callback)
		{
			FAS.Instance.Client.ForumService.EditComment(commentId, text, calipImage, callback);
		}

		public static void DeleteComment(String commentId, Action<Error> callback)
		{
			FAS.Instance.Client.ForumService.DeleteComment(commentId,callback);
		}

		public static void LikeComment(String commentId, Action<Comment, Error> callback)
		{
			FAS.Instance.Client.ForumService.LikeComment(commentId, callback);
		}

		public static void UnlikeComment(String commentId, Action<Error> callback)
		{
			FAS.Instance.Client.ForumService.UnlikeComment(commentId, callback);
		}

		/// <summary>
		/// kind and reason are forwarded unchanged, and the reported comment is handed back to the
		/// callback.
		/// </summary>
		public static void ReportComment(String commentId, ForumService.ReportKind kind, String reason,
			Action<Comment, Error> callback)
		{
			FAS.Instance.Client.ForumService.ReportComment(commentId, kind, reason, callback);
		}

		/// <summary>
		/// Passes null in the slot that the perPage overload fills with a count, leaving the page
		/// size to the service.
		/// </summary>
		public static void GetCommentList(uint page, String query,
			Action<IList<Comment>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetCommentList(page, null, query, callback);
		}

		public static void GetCommentList(uint page, uint perPage, String query,
			Action<IList<Comment>, ListMeta, Error> callback) {
			FAS.Instance.Client.ForumService.GetCommentList(page, perPage, query, callback);
		}

		/// <summary>
		/// Query search on page 1, also with null in the page-size slot.
		/// </summary>
		public static void GetCommentList(String query,
			Action<IList<Comment>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.ForumService.GetCommentList(DefaultPageNumber, null, query, callback);
		}

		public static void MarkAsReadComment(String commentId,
		Action<Error> callback)
		{
			FAS.Instance.Client.ForumService.MarkAsReadComment(commentId, callback);
		}

		/// <summary>
		/// Takes the whole Thread object rather than an id and forwards it as is to
		/// MarkAsOpenedThread.
		/// </summary>
		public static void MarkAsOpendThread(Thread thread,
		Action<Error> callback)
		{
			FAS.Instance.Client.ForumService.MarkAsOpenedThread(thread, callback);
		}
	}
}
