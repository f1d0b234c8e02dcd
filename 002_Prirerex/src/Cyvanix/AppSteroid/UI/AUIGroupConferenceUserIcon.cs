/*
 * Animates one participant icon in a group-call row by growing or shrinking the parent
 * LayoutElement's preferred width and fading the image and name alphas. Awake records the designed
 * width, sets it to zero and hides the parent, so nothing shows until Calling, Joined or Waiting
 * turns it back on. Joined and Waiting tween the width back to the recorded value and then fade
 * in, and Waiting also schedules Left after a timeout. Left fades both graphics out, then tweens
 * the width to zero and hides the parent again. The state field and the one pending wait coroutine
 * are shared across calls, and Joined, Waiting and Left each cancel that pending timeout first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// Awake also needs a LayoutElement on the parent transform, which this attribute does not
    /// enforce.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class AUIGroupConferenceUserIcon : MonoBehaviour
    {
        public enum Status
        {
            None,
            Calling,
            Joined,
            Left,
            Waiting,
        }

        [HideInInspector]
        public Status state = Status.None;
        static readonly FasTween.EaseType easetype = FasTween.EaseType.easeOutExpo;

        RawImage image;
        LayoutElement layoutElement;
        /// <summary>
        /// Width set in the layout, read once in Awake; every grow tween targets it and every
        /// shrink ends at zero.
        /// </summary>
        float preferredWidth;

        public Text textName;

        IEnumerator waitingCroutine = null;
        /// <summary>
        /// Handle of the timeout started by Waiting, set to null when stopped so a later call does
        /// not stop it twice.
        /// </summary>
        Coroutine waitCoroutine = null;

        void Awake()
        {
            image = GetComponent<RawImage>();
            layoutElement = transform.parent.GetComponent<LayoutElement>();
            preferredWidth = layoutElement.preferredWidth;
            // Setting the width to zero before hiding means the first grow tween starts from zero.
            layoutElement.preferredWidth = 0;
            transform.parent.gameObject.SetActive(false);
        }

        public void Calling()
        {
            state = Status.Calling;
            transform.parent.gameObject.SetActive(true);

            // A zero duration applies the alpha at once, and the width also jumps to full with no
            // tween.
            image.CrossFadeAlpha(0.5f, 0, true);
            textName.CrossFadeAlpha(1, 0, true);

            layoutElement.preferredWidth = preferredWidth;
        }

        public void Joined(float animDuration)
        {
            if (waitCoroutine != null)
            {
                StopCoroutine(waitCoroutine);
                waitCoroutine = null;
            }
            transform.parent.gameObject.SetActive(true);
            // Already joined: skip the fade and tween and only make sure the width is full.
            if (state == Status.Joined)
            {
                layoutElement.preferredWidth = preferredWidth;
                return;
            }
            else if (state == Status.Left || state == Status.None)
            {
                // For example, a new member starting from None goes invisible here, then grows
                // from width 0 and fades in once the tween ends.
                image.CrossFadeAlpha(0, 0, true);
                textName.CrossFadeAlpha(0, 0, true);
            }
            else if (state == Status.Waiting || state == Status.Calling)
            {
                image.CrossFadeAlpha(0.5f, 0, true);
                textName.CrossFadeAlpha(0.5f, 0, true);
            }
            else
            {
                image.CrossFadeAlpha(1, 0, true);
                textName.CrossFadeAlpha(1, 0, true);
            }
            state = Status.Joined;

            // The tween starts from the current width, so after Calling or Waiting it runs from
            // full to full (say 80 to 80) and only delays the fade-in by animDuration.
            FasTween.ValueTo(gameObject, FasTween.Hash("from", layoutElement.preferredWidth, "to", preferredWidth, "time", animDuration, "easetype", easetype,
            "onupdate", "LayoutUpdate", "oncomplete", "JoinLayoutComplete", "oncompleteparams", animDuration));
        }
        /// <summary>
        /// Receives each tween value; the tween hash names it by string in Joined, Waiting and
        /// AbsentCoroutine.
        /// </summary>
        void LayoutUpdate(float value)
        {
            layoutElement.preferredWidth = value;
        }

        void JoinLayoutComplete(float animDuration)
        {
            StartCoroutine(JoinedCoroutine(animDuration));
        }
        IEnumerator JoinedCoroutine(float animDuration)
        {
            // Yielding a non-null value waits one frame before fading to full opacity.
            yield return 1;
            image.CrossFadeAlpha(1, animDuration, true);
            textName.CrossFadeAlpha(1, animDuration, true);
        }

        public void Waiting(float animDuration, float waitingTime)
        {
            if (waitCoroutine != null)
            {
                StopCoroutine(waitCoroutine);
                waitCoroutine = null;
            }
            state = Status.Waiting;
            transform.parent.gameObject.SetActive(true);
            FasTween.ValueTo(gameObject, FasTween.Hash("from", layoutElement.preferredWidth, "to", preferredWidth, "time", animDuration, "easetype", easetype,
            "onupdate", "LayoutUpdate", "oncomplete", "WaitLayoutComplete", "oncompleteparams", animDuration));
            // The timeout runs alongside the tween; if neither Joined nor Left comes within
            // waitingTime seconds, this calls Left.
            waitCoroutine = StartCoroutine(WaitingToLeftCoroutine(waitingTime, animDuration));
        }

        void WaitLayoutComplete(float animDuration)
        {
            // A half-transparent image with a fully visible name marks the waiting look.
            image.CrossFadeAlpha(0.5f, animDuration, true);
            textName.CrossFadeAlpha(1, animDuration, true);
        }
        IEnumerator WaitingToLeftCoroutine(float waitingTime, float animDuration)
        {
            yield return new WaitForSeconds(waitingTime);
            Left(animDuration);
        }


        public void Left(float animDuration)
        {
            if (waitCoroutine != null)
            {
                StopCoroutine(waitCoroutine);
                waitCoroutine = null;
            }

            state = Status.Left;

            // Unity cannot start a coroutine on an inactive object, so a hidden icon only changes
            // state and keeps its width.
            if(gameObject.activeInHierarchy)StartCoroutine(AbsentCoroutine(animDuration));
        }
        IEnumerator AbsentCoroutine(float animDuration)
        {
            image.CrossFadeAlpha(0, animDuration, true);
            textName.CrossFadeAlpha(0, animDuration, true);
            // The width shrinks only after the fade ends, so removal takes twice animDuration.
            yield return new WaitForSeconds(animDuration);
            FasTween.ValueTo(gameObject, FasTween.Hash("from", layoutElement.preferredWidth, "to", 0f, "time", animDuration, "easetype", easetype,
            "onupdate", "LayoutUpdate", "oncomplete", "LeftLayoutComplete"));
        }

        void LeftLayoutComplete()
        {
            layoutElement.preferredWidth = 0;
            // Returns to the hidden, zero-width condition set in Awake, so the next show grows
            // from zero.
            transform.parent.gameObject.SetActive(false);
        }
    }
}
