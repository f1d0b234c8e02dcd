using System;
using UnityEngine;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// The SDK UI's single manager, made on first use and kept across scenes. The UI counts as
    /// initialized once the SDK is (FAS.Initialized), and the escape key (Android's back button)
    /// is passed on to OnEscapeTapped, which open screens hook to close themselves; hooking it
    /// makes the manager, so the taps are watched from then on.
    /// </summary>
    public class AUIManager : MonoBehaviour
    {
        private static AUIManager instance;
        private static Action onEscapeTapped;

        public static AUIManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject gameObj = new GameObject("AUIManager");
                    DontDestroyOnLoad(gameObj);
                    instance = gameObj.AddComponent<AUIManager>();
                }
                return instance;
            }
        }

        public static event Action OnEscapeTapped
        {
            add
            {
                instance = Instance;
                onEscapeTapped += value;
            }
            remove
            {
                onEscapeTapped -= value;
            }
        }

        public bool Initialized
        {
            get { return FAS.Initialized; }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && onEscapeTapped != null)
            {
                onEscapeTapped();
            }
        }
    }
}
