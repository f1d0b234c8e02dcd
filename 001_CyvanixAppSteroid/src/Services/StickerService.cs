/*
 * Fetches sticker sets and stickers from the API over HTTPS and delivers the parsed models through
 * callbacks. Each public method first checks the client's access token. If the token is invalid,
 * it asks the user service to log in again, then re-runs itself on success or reports NotLogIn on
 * failure. With a valid token it builds a GET request carrying the same four headers, runs it
 * through WebClientRunner and hands the response text to the matching model parser. Transport
 * failures become an Error built from the response, paired with an empty list or a null result.
 */
namespace Cyvanix.AppSteroid.Services
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Net;
  using Cyvanix.AppSteroid.Models;
  using Cyvanix.AppSteroid.Util;

  public class StickerService
  {
    /// <summary>
    /// Supplies the access token and the user service for every request. It is set by the
    /// constructor.
    /// </summary>
    protected FASClient client;

    public StickerService(FASClient client)
    {
      this.client = client;
    }

    /// <summary>
    ///   <para>Default Page Number.</para>
    /// </summary>
    private static readonly uint DefaultPageNumber = 1;

    /// <summary>
    /// Get StickerSet List.
    /// </summary>
    /// <param name="page">Number of the page to get.</param>
    /// <param name="callback">Callback that will be evoked when API respond.</param>
    public void GetStickerSetList(uint page, Action<IList<StickerSet>, ListMeta, Error> callback)
    {
      // Returning after starting ReLogIn means the request only goes out from the retried call,
      // once login has succeeded.
      if (!client.AccessToken.IsValid())
      {
        client.UserServece.ReLogIn(loginError =>
        {
          if (loginError == null)
          {
            GetStickerSetList(page, callback);
          }
          else
          {
            // The list callback still gets an empty list rather than null, along with null meta.
            callback(new List<StickerSet>(), null, new Error(Error.ErrorCode.NotLogIn));
          }
        });
        return;
      }

      IList<StickerSet> listStickerSet = null;
      Error error = null;
      ListMeta meta = null;

      WebClientRequest request = new WebClientRequest();
      request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
      // The session token is read when the request is built, after the validity check above.
      request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
      request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
      // The SDK version header is the platform constant and the version joined by a slash.
      request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
      // Page 1 uses the bare path, and any other page adds a query. For example, page 3 gives
      // /sticker_sets?page=3 and page 0 gives /sticker_sets?page=0.
      request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/sticker_sets" + (page == DefaultPageNumber ? string.Empty : "?page=" + page.ToString());

      WebClientRunner.Get(request, delegate (WebClientResponse response)
      {
        if (response.Status == WebExceptionStatus.Success)
        {
          // The parser's list, meta and error are passed on as they are, so a parse failure
          // reaches the callback with error set.
          StickerSet.ParseJsonStickerSetList(response.Text, out listStickerSet, out meta, out error);
          callback(listStickerSet, meta, error);
        }
        else
        {
          error = new Error(response);
          // A failed transfer reports an empty list and null meta, so callers can iterate the list
          // without a null check.
          callback(new List<StickerSet>(), null, error);
        }
      });
    }

    /// <summary>
    /// Get StickerSet.
    /// </summary>
    /// <param name="id">Id of the sticker set to get.</param>
    /// <param name="callback">Callback that will be evoked when API respond.</param>
    public void GetStickerSet(string id, Action<StickerSet, Error> callback)
    {
      if (!client.AccessToken.IsValid())
      {
        client.UserServece.ReLogIn(loginError =>
        {
          if (loginError == null)
          {
            // A successful re-login repeats the whole call, token check included.
            GetStickerSet(id, callback);
          }
          else
          {
            callback(null, new Error(Error.ErrorCode.NotLogIn));
          }
        });
        return;
      }

      StickerSet resultSs = null;
      Error error = null;

      WebClientRequest request = new WebClientRequest();
      request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
      request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
      request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
      request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
      // The id is appended to the path exactly as given, so an empty id requests /sticker_sets/.
      request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/sticker_sets/" + id;

      WebClientRunner.Get(request, delegate (WebClientResponse response)
      {
        if (response.Status != WebExceptionStatus.Success)
        {
          error = new Error(response);
          callback(null, error);
        }
        else
        {
          // An API error body or malformed JSON comes back from ParseJson as a null set with error
          // set.
          resultSs = StickerSet.ParseJson(response.Text, out error);
          callback(resultSs, error);
        }
      });
    }

    /// <summary>
    /// Get Sticker.
    /// </summary>
    /// <param name="id">Id of the sticker to get.</param>
    /// <param name="callback">Callback that will be evoked when API respond.</param>
    public void GetSticker(string id, Action<Sticker, Error> callback)
    {
      if (!client.AccessToken.IsValid())
      {
        client.UserServece.ReLogIn(loginError =>
        {
          if (loginError == null)
          {
            // Same retry-after-login pattern as the sticker set calls, reporting NotLogIn with a
            // null sticker if login fails.
            GetSticker(id, callback);
          }
          else
          {
            callback(null, new Error(Error.ErrorCode.NotLogIn));
          }
        });
        return;
      }

      Sticker sticker = null;
      Error error = null;

      WebClientRequest request = new WebClientRequest();
      request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
      request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
      request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
      request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
      // The headers match the sticker set calls, and only the /stickers/ path differs.
      request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/stickers/" + id;

      WebClientRunner.Get(request, delegate (WebClientResponse response)
      {
        if (response.Status != WebExceptionStatus.Success)
        {
          error = new Error(response);
          callback(null, error);
        }
        else
        {
          // A null sticker with a non-null error means the body was an API error or could not be
          // parsed.
          sticker = Sticker.ParseJson(response.Text, out error);
          callback(sticker, error);
        }
      });
    }
  }
}
