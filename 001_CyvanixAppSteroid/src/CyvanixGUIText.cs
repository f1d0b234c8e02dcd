/*
 * Holds the app's user-facing strings in one static key-to-text table and hands them out by key.
 * SetUp fills the table once. Get builds it on first use with the language taken from FASConfig,
 * then looks the key up. Every caller shares the same static Dictionary, and once it exists, later
 * SetUp calls change nothing. A lookup that throws is logged and answered with an empty string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid
{
    /// <summary>
    /// Static-only holder for the display strings. Callers read text through Get rather than
    /// touching the table directly.
    /// </summary>
    public class CyvanixGUIText
    {
        /// <summary>
        /// Null until the first SetUp runs. Being non-null is the only sign that the table is
        /// built, and nothing shown here resets it, so the first build lasts for the rest of the
        /// run.
        /// </summary>
        private static Dictionary<string, string> dictionary = null;

        /// <summary>
        /// Builds the table at most once. Because of the early return, a second call keeps the
        /// first table, even when it passes a different systemLanguage.
        /// </summary>
        public static void SetUp(SystemLanguage systemLanguage)
        {
            if(dictionary != null)
            {
                return;
            }

            // The field is assigned before any entry is added. If one of the Add calls below
            // threw, the field would stay non-null with only part of the entries, and the early
            // return would block any rebuild.
            dictionary = new Dictionary<string, string>();

            // Dictionary.Add throws ArgumentException on a repeated key, so each new entry needs a
            // key not used elsewhere in this method. Keys are compared case-sensitively, which is
            // why pairs such as "Friends"/"FRIENDS" and "To"/"to" can coexist with different text.
            dictionary.Add("Done", "Done");
            dictionary.Add("Yes", "Yes");
            dictionary.Add("No", "No");
            dictionary.Add("Search", "Search");
            dictionary.Add("OK", "OK");
            dictionary.Add("Cancel", "Cancel");
            dictionary.Add("Start", "Start");

            // Published Messages
            dictionary.Add("now", "Now");
            // The text starts with a space, so appending it straight after another value, such as
            // "5 minutes", keeps a gap between them.
            dictionary.Add("ago", " ago");

            // Singular, plural and short unit forms are separate keys. The table does no
            // pluralising, so the caller must pick the right key for its number.
            dictionary.Add("minute", "minute");
            dictionary.Add("min", "min");
            dictionary.Add("minutes", "minutes");
            dictionary.Add("hour", "hour");
            dictionary.Add("hours", "hours");
            dictionary.Add("day", "day");
            dictionary.Add("days", "days");

            dictionary.Add("WriteAComment", "Write a comment...");

            dictionary.Add("NewComment", "New Comment...");

            dictionary.Add("send", "send");
            dictionary.Add("Edit", "Edit");

            dictionary.Add("Forum", "Forum");
            dictionary.Add("Thread", "Thread");
            dictionary.Add("Leaderboards", "Leaderboards");
            dictionary.Add("MyProfile", "My Profile");

            dictionary.Add("Delete", "Delete");
            dictionary.Add("Subscribe", "Subscribe");
            dictionary.Add("Unsubscribe", "Unsubscribe");
            dictionary.Add("Loading", "Loading...");

            dictionary.Add("NewThread", "New Thread");
            dictionary.Add("EditProfile", "Edit Profile");
            dictionary.Add("Submit", "Submit");
            dictionary.Add("Username", "User name");
            dictionary.Add("Description", "description");
            dictionary.Add("Copy", "Copy");
            dictionary.Add("Create", "Create");
            dictionary.Add("Close", "Close");
            dictionary.Add("Profile", "Profile");
            dictionary.Add("ChooseImage", "Choose Image");
            dictionary.Add("ChooseVideo", "Choose Video");

            dictionary.Add("TextTooLong", "Text too long");
            dictionary.Add("CopyText", "Copy Text");
            dictionary.Add("EditText", "Edit Text");

            dictionary.Add("SaveImage", "Save Image");

            dictionary.Add("AddImage", "Add Image");
            dictionary.Add("AddImageFromLibrary", "Add Image from Library");
            dictionary.Add("AddImageFromCamera", "Add Image from Camera");

            dictionary.Add("ChangeImage", "Change Image");
            dictionary.Add("ChangeImageFromLibrary", "Change Image from Library");
            dictionary.Add("ChangeImageFromCamera", "Change Image from Camera");

            dictionary.Add("Report", "Report");

            dictionary.Add("OpenLink", "Open the link");

            // Report Type
            dictionary.Add("pornography", "Pornography");
            // Report-type keys are lower case with underscores, unlike the PascalCase keys
            // elsewhere, so a lookup must use exactly this spelling.
            dictionary.Add("violence", "Violence");
            dictionary.Add("infringement", "Infringement");
            dictionary.Add("harassment", "Harassment");
            dictionary.Add("personal_information", "Personal information");
            dictionary.Add("illegal", "Illegal");
            dictionary.Add("spam", "Spam");
            dictionary.Add("offensive", "Offensive");
            dictionary.Add("other", "Other");

            dictionary.Add("ReportSent", "Report was sent.");

            // Alert Messages
            dictionary.Add("Error", "Error");
            dictionary.Add("ServerError", "A server error has been detected. Please try again later.");
            dictionary.Add("Offline", "Network connection error. Please try again later.");
            // Several error keys share the same sentence. Keeping them as separate keys lets one
            // message be reworded without touching the others.
            dictionary.Add("ThreadCreateError", "An unknown error has occured. Please try again later.");
            dictionary.Add("CommentCreateError", "An unknown error has occured. Please try again later.");
            dictionary.Add("CommentEditError", "An unknown error has occured. Please try again later.");
            dictionary.Add("LoginError", "Login failed. Please try again.");
            dictionary.Add("LoginErrorAndRetry", "Login failed. Do you want to retry?");
            dictionary.Add("ScheduledMaintenance", "We are currently down for scheduled maintenance. We will be back soon. Thank you for your patience.");
            dictionary.Add("UnscheduledMaintenance", "We are currently down for unscheduled maintenance. We will be back soon. Thank you for your patience.");
            dictionary.Add("RegisterError", "Remote notification service error.");
            dictionary.Add("UnknownError", "An unknown error has occured. Please try again later.");
            dictionary.Add("ProfileUpdateError", "An unknown error has occured. Please try again later.");
            dictionary.Add("ProfileUpdateSuccess", "Your profile has been updated.");
            dictionary.Add("UserNotFound", "Can not find user.");
            dictionary.Add("TimeOut", "Connection to server timed out. Please try again later.");
            dictionary.Add("TimeOutUpload", "Could not upload data. Please try again later. ");
            dictionary.Add("LonelyGroupError", "Cannot send a message to an empty group.");
            dictionary.Add("VideoUploadError", "Video uploading failed. Please try again.");

            // Image to Post Actionsheet
            dictionary.Add("ChoosePhoto", "Choose Image from Library");
            dictionary.Add("ChooseMovie", "Choose Video from Library");
            dictionary.Add("TakePhoto", "Take a Photo");
            dictionary.Add("CancelPhoto", "Cancel selected image");

            dictionary.Add("CancelVideo", "Cancel selected video");

            dictionary.Add("ConfirmDeleteThread", "Are you sure you want to delete the whole thread?");
            dictionary.Add("ConfirmDeleteComment", "Are you sure you want to delete this comment?");

            dictionary.Add("ThreadNone", "This thread was deleted.");
            dictionary.Add("VideoNone", "This video was deleted.");

            dictionary.Add("Today", "Today");

            // Leaderboards
            dictionary.Add("Weekly", "Weekly");
            dictionary.Add("Total", "Total");
            dictionary.Add("You", "You");
            dictionary.Add("AllPlayers", "All Players");

            // The "#" marker is stored as-is. Nothing in this class replaces it with the actual
            // count.
            dictionary.Add("FriendRequestCount", "You have # friend requests");
            dictionary.Add("Add", "Add");
            dictionary.Add("Confirm", "Confirm");
            dictionary.Add("Ignore", "Ignore");
            dictionary.Add("Hide", "Hide");
            dictionary.Add("NotNow", "Not Now");
            dictionary.Add("Friend", "Friend");
            dictionary.Add("Unfriend", "Unfriend");
            dictionary.Add("FRIENDS", "FRIENDS");

            dictionary.Add("Friends", "Friends");
            dictionary.Add("FriendList", "Friend List");

            dictionary.Add("Requesting", "Requesting");
            dictionary.Add("Requested", "Requested");

            dictionary.Add("FriendRequests", "Friend Requests");

            dictionary.Add("AddFriend", "Add Friend");

            dictionary.Add("RequestSent", "Request Sent");
            dictionary.Add("Message", "Message");

            dictionary.Add("ConfirmUnfriend", "Are you sure you want to unfriend?");

            dictionary.Add("Messages", "Messages");
            dictionary.Add("NewMessage", "New Message");

            dictionary.Add("Members", "Members");
            dictionary.Add("MemberList", "Member List");

            dictionary.Add("To", "To:");

            dictionary.Add("LiveHelp", "Live Help");


            dictionary.Add("AddContact", "Add Contact");

            dictionary.Add("PlusAddContact", "+ Add Contact");

            // Starts with a space so it can follow a user name directly.
            dictionary.Add("SentAPhoto", " sent a photo.");

            dictionary.Add("NotArrowDeletePair", "Cannot remove member from a pair group.");


            dictionary.Add("GroupNone", "This group was deleted.");
            dictionary.Add("NobodyElse", "Nobody else");
            dictionary.Add("Groups", "Groups");
            dictionary.Add("ConfirmDeleteGroup", "Are you sure you want to delete this group? ");
            dictionary.Add("ConfirmRemoveMember", "Are you sure you want to remove this member? ");
            dictionary.Add("ConfirmLeaveGroup", "Are you sure you want to leave from this group?");

            dictionary.Add("NoSelectedMember", "Please select member.");

            dictionary.Add("Accept", "Accept");
            dictionary.Add("Decline", "Decline");

            dictionary.Add("GroupCalls", "Group Calls");
            dictionary.Add("Call", "Call");
            dictionary.Add("End", "End");

            dictionary.Add("Calling", "Calling");

            dictionary.Add("SpeakerVolume", "Speaker Volume");
            dictionary.Add("MicrophoneVolume", "Microphone Volume");

            dictionary.Add("ConfirmToCall", "Group call");

            dictionary.Add("GroupConferenceMemberLimitation", "Oops! Too many members in the group. Try again with under 4 people.");

            dictionary.Add("VoiceChatAlredayExists", "Some group conference is already exists.");

            dictionary.Add("VoiceChatConnectingNotification", "Voice chat is connecting");

            dictionary.Add("VoiceChatError", "Can't take your call right now. Hit me up later.");

            dictionary.Add("MatchMaking", "Match making");
            dictionary.Add("MultiplayerGame", "Multiplayer Game");
            dictionary.Add("Players", "Players");
            dictionary.Add("PlayersAvailable", "players available");

            dictionary.Add("MatchMakingCanceled", "This match making request was canceled or timeout.");

            dictionary.Add("AutoMatch", "Waiting for Player...");

            dictionary.Add("MatchDisposed", "Not enough players. Please try again. ");

            dictionary.Add("InviteFriend", "Invite friend or wait for opponent");

            // "%num" is a literal token in the stored text. Get returns it unreplaced.
            dictionary.Add("SelectFrindsOvered", "You can invite up to %num players");

            dictionary.Add("SelectFrinds", "Select Friends");

            dictionary.Add("WaitingForPlayers", "Waiting for Players...");

            dictionary.Add("SelectOpponents", "Select Opponents");

            dictionary.Add("to", "to");

            // The player-status keys do not map one-to-one to distinct texts: Cancelled and
            // Declined both read "Cancelled", and Accepted and Matching both read "Joined".
            dictionary.Add("PlayerStatusInvited", "Inviting...");
            dictionary.Add("PlayerStatusCancelled", "Cancelled");
            dictionary.Add("PlayerStatusDeclined", "Cancelled");
            dictionary.Add("PlayerStatusAccepted", "Joined");
            dictionary.Add("PlayerStatusMatching", "Joined");

            // The "\n" escape splits the text into a title line and a body line. "%gametitle"
            // occurs once on each line, and "%username" once in the body.
            dictionary.Add("MatchInvitation", "%gametitle\n%username invites you to play %gametitle!");

            dictionary.Add("CreateMatchMakingRequestError", "Your request cannot be processed at this time. Please try again later. ");

            dictionary.Add("AddUser", "Add User");
            dictionary.Add("InputUserCode", "Please input User Code.");

            dictionary.Add("Title", "Title");

            dictionary.Add("Videos", "Videos");
            // Leading space, so a video count can come right before it.
            dictionary.Add("VideosUploaded", " videos uploaded.");

            dictionary.Add("Share", "Share");

            dictionary.Add("Select", "Select");

            dictionary.Add("ConfirmDeleteVideo", "Are you sure you want to delete this video?");

            // Ends with a space, so whatever follows is separated from "from".
            dictionary.Add("VideoSharingEmailSubjectPrefix", "Check out Play Video from ");
            dictionary.Add("FacebookError", "Cannot share to Facebook. Please check your account settings.");
            dictionary.Add("TwitterError", "Cannot share to Twitter. Please check your account settings.");

            dictionary.Add("VideoUploadErrorAndRetry", "Server connection error. Do you want to retry?");

            dictionary.Add("TweetError", "Cannot tweet. Please try again later.");
            dictionary.Add("TweetOvered", "Your message must be less than 117 characters.");
            // The trailing space leaves room for the count to be appended after "was".
            dictionary.Add("TweetIsTooLong", "Your message must be less than 117 characters. Your count was ");

            dictionary.Add("CopyToCameraRoll", "Copy to Camera Roll");

            dictionary.Add("DirectMessage", "Direct Message");
            dictionary.Add("DirectMessages", "Direct Messages");

            // Last entry added. Any key requested through Get that is not added above takes the
            // failure path in Get.
            dictionary.Add("NameHasAlredyBeenTaken", "This name has alredy been taken.");
        }


        /// <summary>
        /// Returns the text for key, building the table first when needed. Every exception inside
        /// the try is caught: a missing key (KeyNotFoundException), a null key
        /// (ArgumentNullException) or a failure reading FASConfig.Instance. Each is logged and
        /// turned into string.Empty, so callers get a blank label instead of an exception. For
        /// example, Get("Done") returns "Done", while Get("done") fails the case-sensitive lookup
        /// and returns "".
        /// </summary>
        public static string Get(string  key)
        {
            try
            {
                if (dictionary == null)
                {
                    // Lazy build, so Get works without an earlier explicit SetUp call. The
                    // language comes from the shared FASConfig instance.
                    SetUp(FASConfig.Instance.systemLanguage);
                }
                return dictionary[key];
            }
            catch (System.Exception e)
            {
                // Logs the key on its own line before the exception, so the unknown key is visible
                // beside the stack trace.
                Debug.Log(key);
                Debug.LogException(e);
                return string.Empty;
            }
        }
    }


}
