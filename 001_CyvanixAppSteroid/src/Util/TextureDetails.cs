/*
 * Holds a Texture2D with plain fields for its reference count, last access time, size in kilobytes
 * and an auto-release flag. It has no behavior of its own.
 */
using System;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
        public class TextureDetails
        {
          public bool                                 autoRelease     ;
          public int                                  referenceCount  ;
          public DateTime                             lastAccessAt    ;
          public int                                  memSizeKB       ;
          public Texture2D                            texture         ;
        }
}
