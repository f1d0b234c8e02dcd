/*
 * Parses the server's reply to a notification-token registration into timestamps and a certificate
 * type. ParseJson handles raw text and server error replies, and it delegates field reading to
 * ParseNotificationRegistryInformationDictionary. Both methods return null and set the out Error
 * on failure.
 */
using System;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Util;
using System.Collections;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
  public class NotificationRegistryInformation
  {
    public enum CertificateTypes
    {
      Development,
      Production,
    }

    public NotificationRegistryInformation()
    {
    }

    public DateTime CreatedAt { get; protected set; }
    public DateTime UpdatedAt { get; protected set; }
    public CertificateTypes CertificateType { get; protected set; }

    public static NotificationRegistryInformation ParseJson(string json, out Error error)
    {
      NotificationRegistryInformation notificationRegistryInformation = null;

      try
      {
        IDictionary dict = (IDictionary)Json.Deserialize(json);
        // A non-null "error" entry means the server rejected the request, so the whole text is
        // handed to Error.ParseJson instead of being parsed as a record.
        if (dict["error"] != null){
          notificationRegistryInformation = null;
          error = Error.ParseJson(json);
          return null;
        }else{
          notificationRegistryInformation = ParseNotificationRegistryInformationDictionary(dict, out error);
          if(error != null){
            if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
              Debug.LogError(json);
            }
            return null;
          }
        }
        return notificationRegistryInformation;
      }
      catch
      {
        // This catch records no exception detail. The error message is just the code's name.
        error = new Error(Error.ErrorCode.InvalidJson, Error.ErrorCode.InvalidJson.ToString());
        return null;
      }
    }

    public static NotificationRegistryInformation ParseNotificationRegistryInformationDictionary(IDictionary dict, out Error error)
    {
      NotificationRegistryInformation notificationRegistryInformation = new NotificationRegistryInformation();
      error = null;

      try
      {
        // Each field is optional, and a missing one keeps its default: DateTime.MinValue for the
        // timestamps and Development, the first enum value, for the type.
        if (dict.Contains("created_at"))
        {
          notificationRegistryInformation.CreatedAt = DateTime.Parse((string)dict["created_at"]);
        }
        if (dict.Contains("updated_at"))
        {
          notificationRegistryInformation.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
        }
        if (dict.Contains("type"))
        {
          // The type is matched case-insensitively, so "production" and "PRODUCTION" both give
          // Production. An unknown name throws and is reported as InvalidJson.
          notificationRegistryInformation.CertificateType = (CertificateTypes)Enum.Parse(typeof(CertificateTypes), (string)dict["type"], true);
        }
      }
      catch (System.Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }

      return notificationRegistryInformation;
    }
  }
}
