/*
 * FASClient is the SDK's central client, built around a Unity MonoBehaviour. Its constructor
 * creates an empty AccessToken and then every service, passing itself to each one. The services
 * read the token, configuration and other services back through this object; AppsService, for
 * example, checks AccessToken and calls UserServece.ReLogIn before each request. The MonoBehaviour
 * runs a coroutine that waits each frame until FAS.Initialized becomes true. From then on it calls
 * NotificationService.Process once per frame. GetMono exposes the same MonoBehaviour to code that
 * needs one.
 */
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using System.Collections;
using UnityEngine;

namespace Cyvanix.AppSteroid
{
    public class FASClient
    {
        #region プロパティ
        /// <summary>
        /// User is backed by the protected field user, which starts as a new User. It is null only
        /// if someone assigns null.
        /// </summary>
        public User User
        {
            get
            {
                return this.user;
            }
            set
            {
                this.user = value;
            }
        }

        /// <summary>
        /// The constructor replaces this with a fresh AccessToken. Services call IsValid on it
        /// before each request and send its Token as the session header.
        /// </summary>
        public AppSteroid.Models.AccessToken AccessToken
        {
            get;
            set;
        }

        /// <summary>
        /// The name is spelled UserServece. Services call ReLogIn on it when the token is invalid,
        /// so renaming it means updating every caller.
        /// </summary>
        public UserService UserServece
        {
            get;
            protected set;
        }

        public NotificationService NotificationService
        {
            get;
            protected set;
        }


        public ForumService ForumService
        {
            get;
            protected set;
        }

        public KeyValueDataStorageService KeyValueDataStorageService
        {
            get;
            protected set;
        }

        public GroupService GroupService
        {
            get;
            protected set;
        }

        public FriendshipService FriendshipService
        {
            get;
            protected set;
        }

        public SecurityService SecurityService
        {
            get;
            protected set;
        }

        public UtilityService UtilityService
        {
            get;
            protected set;
        }

        public LeaderboardService LeaderboardService
        {
            get;
            protected set;
        }

        public DirectMessageService DirectMessageService
        {
            get;
            protected set;
        }

        public MatchMakingService MatchMakingService
        {
            get;
            protected set;
        }

        public CustomMessageService CustomMessageService
        {
            get;
            protected set;
        }

        public VideoService VideoService
        {
            get;
            protected set;
        }

        public StickerService StickerService
        {
            get;
            protected set;
        }

        public AdvertisementService AdvertisementService
        {
            get;
            protected set;
        }

        public AppsService AppsService
        {
            get;
            protected set;
        }

        public PlayStatsService PlayStatsService
        {
            get;
            protected set;
        }

        #endregion

        /// <summary>
        /// This is the host for the notification coroutine and is returned by GetMono. The
        /// coroutine runs only while this MonoBehaviour can run coroutines.
        /// </summary>
        private MonoBehaviour mono;

        protected User user = new User();

        #region コンストラクタ
        /// <summary>
        /// AccessToken is assigned before the services are built, so nothing sees a null token.
        /// Services only receive this instance here and do not call back into it during
        /// construction in the code shown.
        /// </summary>
        public FASClient(MonoBehaviour mono)
        {
            this.mono = mono;
            this.AccessToken = new AppSteroid.Models.AccessToken();

            this.UserServece = new UserService(this);
            this.NotificationService = new NotificationService(this);
            this.ForumService = new ForumService(this);
            this.KeyValueDataStorageService = new KeyValueDataStorageService(this);
            this.GroupService = new GroupService(this);
            this.FriendshipService = new FriendshipService(this);
            this.SecurityService = new SecurityService(this);
            this.LeaderboardService = new LeaderboardService(this);
            this.DirectMessageService = new DirectMessageService(this);
            this.MatchMakingService = new MatchMakingService(this);
            this.CustomMessageService = new CustomMessageService(this);
            this.UtilityService = new UtilityService(this);
            this.VideoService = new VideoService(this);
            this.StickerService = new StickerService(this);
            this.AdvertisementService = new AdvertisementService(this);
            this.AppsService = new AppsService(this);
            this.PlayStatsService = new PlayStatsService(this);

            // The coroutine is started last, so NotificationService already exists when Process is
            // first reached.
            mono.StartCoroutine(UpdateNotification());
        }
        #endregion

        public MonoBehaviour GetMono()
        {
            return this.mono;
        }

        /// <summary>
        /// In a Unity coroutine, yield return 1 waits one frame. The first yield delays any check
        /// by one frame. The loop then polls FAS.Initialized once per frame. After that, Process
        /// runs once per frame with no exit condition, so the coroutine stops only when its host
        /// stops it.
        /// </summary>
        private IEnumerator UpdateNotification()
        {
            yield return 1;
            while (!FAS.Initialized)
            {
                yield return 1;
            }
            while (true)
            {
                this.NotificationService.Process();
                yield return 1;
            }
        }
    }
}
