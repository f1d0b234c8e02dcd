/*
 * Shows the thumbnail of one forum comment and opens its thread when tapped. SetComment stores the
 * comment and the forum and loads the image at once only if the cell is active in the hierarchy;
 * otherwise OnEnable loads it when the cell is next enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid;

namespace Cyvanix.AppSteroid.UI {
	
	
	public class AUICommentGridCell : MonoBehaviour {

        public Cyvanix.AppSteroid.Models.Comment Comment { get; protected set; }

        //UI
        public AUIRawImageTextureSetter image;


        public void OnEnable()
        {
            if(this.Comment != null)
            {
                this.StartCoroutine(Set());
            }
        }

        private AUIForum auiForum;
        /// <summary>
        /// Uses the video thumbnail when the comment's video is Ready and the image thumbnail
        /// otherwise; delayCount is handed to the image setter before each load, and OnEnable
        /// always passes 0.
        /// </summary>
        private IEnumerator Set (int delayCount = 0)
        {
            yield return 1;//disable - enableを高速に実行しないため
			if(!this.gameObject.activeSelf){
				yield break;
			}
            if (this.Comment.VideoState == Comment.VideoStatus.Ready)
            {
                this.image.delayCount = delayCount;
                this.image.Set(this.Comment.Video.ThumbnailUrl);

            }
            else
            {
                this.image.delayCount = delayCount;
                this.image.Set(this.Comment.ImageThumbnailUrl);
            }
        }

        public void SetComment (Comment comment, AUIForum auiForum, int delayCount = 0)
        {
            this.Comment = comment;
            this.auiForum = auiForum;
            if (this.gameObject.activeInHierarchy)
            {
                this.StartCoroutine(this.Set(delayCount));
            }
        }

        public void OnClicked ()
        {
            this.auiForum.GoToThread(this.Comment.ThreadId, this.Comment, true, false, false);
        }
	}

}
