/*
 * Forwards sticker lookups to the client's sticker service: a paged list of sticker sets with list
 * metadata, or one set or sticker by id, each answered through its callback.
 */
using System;
using System.Collections.Generic;

using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid {

	public class FASSticker {

		public static void GetStickerSetList (uint page, Action<IList<StickerSet>,ListMeta, Error> callback) {
			FAS.Instance.Client.StickerService.GetStickerSetList (page, callback);
		}

		public static void GetStickerSet (string id, Action<StickerSet, Error> callback) {
			FAS.Instance.Client.StickerService.GetStickerSet (id, callback);
		}
		
		public static void GetSticker (string id, Action<Sticker, Error> callback) {
			FAS.Instance.Client.StickerService.GetSticker (id, callback);
		}
	}
}
