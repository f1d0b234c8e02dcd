using UnityEngine;
using UnityEngine.UI;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// The forum screen. GoToThread opens a thread: it is fetched through FASForum, then its title
    /// and a comment are shown and logged. With focusComment the comment shown is the one the
    /// thread was opened from, otherwise the thread's own first comment. This plain screen does
    /// not act on showCommentInput or markAsOpened.
    /// </summary>
    public class AUIForum : MonoBehaviour
    {
        public Text threadTitle;
        public Text threadComment;

        public void GoToThread(string threadId, Comment comment, bool focusComment, bool showCommentInput, bool markAsOpened)
        {
            FASForum.GetThread(threadId, (thread, error) =>
            {
                if (error != null)
                {
                    Debug.LogError("AUIForum GoToThread " + threadId + " : " + error);
                    return;
                }
                Comment shown = focusComment ? comment : thread.Comment;
                threadTitle.text = thread.Title;
                threadComment.text = shown.Text;
                Debug.Log("[AUIForum] thread " + thread.Id + " \"" + thread.Title + "\" at comment " + shown.Id + ": " + shown.Text);
            });
        }
    }
}
