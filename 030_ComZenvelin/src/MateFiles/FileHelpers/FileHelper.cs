/*
 * Keeps a process-wide, lazily created helper that holds per-user cache and thumbnail folders and
 * edits the pages of the file being worked on. Init, called with a user id, sets the folders once.
 * UnInstances discards the helper so the next Instances call starts uninitialised. Page operations
 * act on CurContent, which is the file from CreateFile or, when none was set, MateGlobal's current
 * file. MovePageIndex and DeletePage reuse AddNewPage for insertion and index normalisation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.Msgs;
using Com.Zenvelin.Mate.UIControls;
using Com.Zenvelin.MateFiles.Pages;
using EventCore;
using Com.Zenvelin.Mate;
using Newtonsoft.Json;
using Com.Zenvelin.MateFiles;


namespace Com.Zenvelin.MateFiles.FileHelpers
{
    internal class FileHelper : IHelper
    {
        private static FileHelper helper;

        private bool isInit;

        private string cacheFolder;
        public string CacheFolder
        {
            get { return cacheFolder; }
            set { cacheFolder = value; }
        }

        private string thumbsFolder;
        public string ThumbsFolder
        {
            get { return thumbsFolder; }
            set { thumbsFolder = value; }
        }
        public FileHelper()
        {
            
        }

        public static FileHelper Instances()
        {
            if (helper == null)
            {
                helper = new FileHelper();
            }
            return helper;
        }
        public static bool UnInstances()
        {
            if (helper != null)
            {
                helper.UnInit();
                helper = null;
            }
            return true;
        }

        private FileContent curContent;
        public FileContent CurContent
        {
            get
            {
                // Until CreateFile or the setter assigns a file, page edits go to the global
                // current file.
                return curContent ?? MateGlobal.Instance.CurrentFile;
            }
            set
            {
                curContent = value;
            }
        }

        public void Dispose()
        {
            UnInit();
        }

        public void Init(object objs)
        {
            if (isInit)
            { return; }
            isInit = true;

            // A null user id leaves both paths at the base folders.
            CacheFolder = Path.Combine(Constants.CacheFolder, objs?.ToString() ?? "");
            ThumbsFolder = Path.Combine(Constants.ThumbsFolder, objs?.ToString() ?? "");
        }

        public void UnInit()
        {
            if (!isInit)
            { return; }
            // Only the flag is cleared; the folder paths stay as they were until Init runs again.
            isInit = false;
        }

        public FileContent LoadFile(string strFilePath)
        {
            return FileContent.Create(strFilePath);
        }

        public bool SaveFile(FileContent fileContent, string strFilePath = null)
        {
            if (string.IsNullOrEmpty(strFilePath))
            {
                // With no path, the file is saved as "<FileId>.ijson" in the user's cache folder.
                // The result is true whenever Save returns.
                strFilePath = Path.Combine(this.CacheFolder, fileContent.FileId + ".ijson");
            }
            fileContent.Save(strFilePath);
            return true;
        }

        public FileContent CreateFile()
        {
            curContent = new FileContent(){ HasChanged = false };         
            
            return curContent;
        }

        public SlidePage AddNewPage(ref int index, SlidePage slide = null)
        {
            if (slide == null)
            { slide = new SlidePage(); }
            // Only 0 to PageCount-1 insert in place. Negative or past-end values append, and
            // index is rewritten to the new last position.
            if (index >= 0 && index < this.CurContent.PageCount)
            {
                this.CurContent.SlidePages.Insert(index, slide);
            }
            else
            {
                this.CurContent.SlidePages.Add(slide);
                index = this.CurContent.PageCount - 1;
            }
            return slide;
        }

        public int DeletePage(SlidePage slidePage, bool needNew = false)
        {
            // A page not in the file returns -1 and nothing changes.
            var del = this.CurContent.IndexOf(slidePage);
            if (del > -1)
            {
                this.CurContent.Remove(slidePage);
                // Returns the index of the page before the deleted one. Deleting index 2 returns
                // 1. Deleting index 0 gives -1, which becomes 0.
                del--;
                if (needNew && this.CurContent.PageCount == 0)
                {
                    // Index -1 is out of range, so the blank page is appended and del is rewritten
                    // to 0.
                    AddNewPage(ref del);
                }
                if (del < 0) { del = 0; }
            }
            return del;
        }

        public int MovePageIndex(SlidePage slidePage, int newIdx)
        {
            // newIdx counts positions after removal. Moving A in [A,B,C] to 2 leaves [B,C], where
            // 2 equals the page count, so A is appended and 2 is returned.
            this.CurContent.SlidePages.Remove(slidePage);
            this.AddNewPage(ref newIdx, slidePage);
            return newIdx;
        }

    }

}
