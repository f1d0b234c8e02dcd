/*
 * Rotates banner ads in a UI slot: each cell fetches one banner creative, loads its image, waits
 * hidden, then fades in, reports the listing and spawns its successor behind it. Callbacks and
 * methods only set the requested state in _mode, and Update applies it to mode, one transition per
 * frame. After interval seconds, once the successor reports Waiting, the cell fades out, calls the
 * successor's Show and destroys itself. A click reports a conversion and opens the app's store
 * page, guarded by a flag shared by all cells.
 */
using UnityEngine;
using System.Collections;
using System;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid;

namespace Cyvanix.AppSteroid.UI
{
    public class AUIBannerCell : MonoBehaviour
    {
        public enum Mode
        {
            None = -1,
            Start,
            Iitializing,
            Waiting,
            Showing,
            Hiding,
            Destroy

        }
        [HideInInspector]
        public Mode mode = Mode.None;
        /// <summary>
        /// Never assigned here, so _mode starts at default(Mode), which is Start (value 0), while
        /// mode starts at None; the first Update sees the difference and launches Init.
        /// </summary>
        private Mode _mode;
        public Cyvanix.AppSteroid.Models.Creative Creative;
        public float interval = 20;
        public float fadeDuraion = 0.5f;
        public AUIRawImageTextureSetter bannerImage;
        public UnityEngine.UI.Graphic image;
        /// <summary>
        /// Static, so one click blocks clicks on every banner cell until some cell is enabled or
        /// the app is paused or resumed.
        /// </summary>
        private static bool interactive = true;
        public GameObject prfbBannerCell;
        public GameObject prfbAppDetail;

        private AUIBannerCell nextBanner;

        public event System.Action OnAccessCompleted;
        public event System.Action OnInitialized;

		// Use this for initialization
		void Start ()
        {
            // Hides the image instantly, so a newly spawned cell stays invisible until it is
            // shown.
            this.image.CrossFadeAlpha(0, 0, true);
		}

        private void OnEnable ()
        {
            interactive = true;
	    }
	
        /// <summary>
        /// Polls once per frame until the manager is ready and an ad session id exists, then
        /// requests a creative; setting Iitializing moves mode off Start, so a later failure that
        /// sets Start again is seen by Update as a change and retried.
        /// </summary>
        private IEnumerator Init ()
        {
            while (!AUIManager.Instance.Initialized)
            {
                yield return 1;
            }
            while (string.IsNullOrEmpty(FAS.AdSessionId))
            {
                yield return 1;
            }
            this.GetCreative();
            this._mode = Mode.Iitializing;
        }

        private void GetCreative ()
        {
            FASAdvertisement.GetCreatives (Creative.CreativeType.Banner,1,this.OnGetCreatives);
        }

        private void OnGetCreatives (System.Collections.Generic.IList<Cyvanix.AppSteroid.Models.Creative> creatives, Cyvanix.AppSteroid.Models.Error error)
        {
            // Unity's overloaded null check, for when the cell was destroyed before the callback
            // arrived.
            if (this == null)
            {
                return;
            }
            if(this.OnAccessCompleted != null)
            {
                this.OnAccessCompleted();
            }
            // Anything but exactly one creative is a failure; with retryInterval 2 and _mode back
            // at Start, Update counts down about two seconds of frames before rerunning Init.
            if (error != null || creatives.Count != 1)
            {
                this.retryInterval = 2;
                this._mode = Mode.Start;
                return;
            }

            SetCreative(creatives[0]);


        }
        private void SetCreative (Creative creative)
        {
            this.Creative = creative;

            // Portrait art only when the screen is taller than wide; a square screen such as
            // 1080x1080 takes the landscape image.
            string imgUrl = Screen.height > Screen.width ? this.Creative.Banner.GetImageUrl(Cyvanix.AppSteroid.Models.BannerImage.OrientationType.Portrait) : this.Creative.Banner.GetImageUrl(Cyvanix.AppSteroid.Models.BannerImage.OrientationType.Landscape);
            if (!string.IsNullOrEmpty(imgUrl))
            {
                this.bannerImage.fade = false;
                this.bannerImage.Set(imgUrl, (obj) =>
                    {

                        if (obj.GetTexture() == null)
                        {
                            // retryInterval was already counted down to zero or below before Init
                            // ran, so this retry starts on the next frame.
                            this._mode = Mode.Start;
                            return;
                        }
                        // Waiting means loaded and ready; the showing banner hides only once its
                        // successor reaches this state.
                        this._mode = Mode.Waiting;
                        if(this.OnInitialized != null)
                        {
                            this.OnInitialized();
                        }
                    }
                );
            }
            else
            {
                this.retryInterval = 2;
                this._mode = Mode.Start;
            }
        }

        private void GenerateNextBanner ()
        {
            this.image.CrossFadeAlpha(1, fadeDuraion, true);

            this.nextBanner = GameObject.Instantiate(this.prfbBannerCell).GetComponent<AUIBannerCell>();
            this.nextBanner.transform.SetParent(this.transform.parent, false);
            // As first sibling the successor is drawn beneath this cell while it loads, and is
            // uncovered when this cell fades out and is destroyed.
            this.nextBanner.transform.SetAsFirstSibling();
            this.nextBanner.name = "banner";

        }

        // Update is called once per frame
        float shownTime;
        float hidingTime;
        float retryInterval;
        void Update()
        {
            // The branches below run once per transition; mode is updated at the end so they do
            // not repeat.
            if (this._mode != this.mode)
            {
                if (this._mode == Mode.Start)
                {
                    if (this.retryInterval > 0)
                    {
                        // mode is left unchanged, so this branch runs again each frame until the
                        // delay is used up.
                        this.retryInterval -= Time.deltaTime;
                        return;
                    }
                    this.StartCoroutine(this.Init());
                }
                else if (this._mode == Mode.Showing)
                {
                    this.image.CrossFadeAlpha(1, fadeDuraion, true);
                    this.SendListed();
                    this.GenerateNextBanner();
                }
                else if (this._mode == Mode.Hiding)
                {
                    this.image.CrossFadeAlpha(0, fadeDuraion, true);
                }
                else if (this._mode == Mode.Destroy)
                {
                    // Returns before updating mode, since the object is destroyed after handing
                    // the slot to its successor.
                    this.nextBanner.Show();
                    GameObject.Destroy(this.gameObject);
                    return;
                }

                this.mode = this._mode;
            }


            if (this.mode == Mode.Showing)
            {
                this.shownTime += Time.deltaTime;
                if (this.nextBanner == null)
                {
                    GenerateNextBanner();
                }
                else if (this.shownTime > this.interval && this.nextBanner.mode == Mode.Waiting)
                {
                    this.Hide();
                }
            }
            else if (this.mode == Mode.Hiding)
            {
                this.hidingTime += Time.deltaTime;
                // With fadeDuraion 0.5 the cell reaches Destroy on the first frame after half a
                // second of fading out.
                if (this.hidingTime > fadeDuraion)
                {
                    this._mode = Mode.Destroy;
                }
            }
        }

        public void Show ()
        {
            this._mode = Mode.Showing;
        }

        private void Hide ()
        {
            this._mode = Mode.Hiding;
        }

        //外部から
        public void OnClick ()
        {
            if (this.Creative != null)
            {
                this.GoToAppDetail(this.Creative.App);
            }
        }

        /// <summary>
        /// Opens the store page of this.Creative's app once the conversion report returns, even
        /// when it reports an error.
        /// </summary>
        public void GoToAppDetail(App app)
        {
            if (!interactive)
            {
                return;
            }
            interactive = false;
            FASAdvertisement.SendConverted(this.Creative.Id,
                (e) =>
                {
                if (e != null)
                {
                    Debug.LogError("SendGoneToStore : " + e.ToString());
                }
                    if (this.Creative != null)
                    {
                        if (Application.platform == RuntimePlatform.IPhonePlayer)
                        {
                            // The itms-apps scheme opens the URL in the App Store app instead of
                            // the browser.
                            Application.OpenURL(this.Creative.App.StoreUrl.Replace("https://", "itms-apps://"));
                        }
                        else
                        {
                            Application.OpenURL(this.Creative.App.StoreUrl);
                        }
                    }
                }
            );
                
        }

        /// <summary>
        /// Runs on both pause and resume, re-enabling clicks after the user leaves for the store
        /// and returns.
        /// </summary>
        private void OnApplicationPause (bool paused)
        {
            interactive = true;
        }

        private void SendListed ()
        {
            FASAdvertisement.SendListed(
            this.Creative.Id, (error) =>
            {
                if (error != null)
                {
                    Debug.LogError(GetType().FullName + " : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + error);

                }
            }
            );
        }
    }
}
