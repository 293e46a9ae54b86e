/*
 * Exposes the shared file list and current file's pages to the UI and creates new files at the
 * head of the list.
 */
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.MateFiles.Pages;
using EventCore;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Com.Zenvelin.Mate.ViewModels
{
    public class FilesModel : NotifyObject
    {
        public ObservableCollection<FileContent> FileContents
        {
            get
            {
                return Global.FileContents;
            }
        }

        public MateGlobal Global
        {
            get { return MateGlobal.Instance; }
        }
        bool isEnterSpecilWord;
        public bool IsEnterSpecilWord
        {
            get { return isEnterSpecilWord; }
            set { isEnterSpecilWord = value; RaisePropertyChanged("IsEnterSpecilWord"); }
        }
        public SlidePages CurPages
        {
            get
            {
                // Each read builds a new SlidePages from the current file's pages plus a trailing
                // SlidePage.Empty placeholder, so the view gets one more item than the file has
                // pages.
                if (Global.CurrentFile == null)
                    return null;
                var item = new SlidePages(Global.CurrentFile.SlidePages);
                item.Add(SlidePage.Empty);
                return item;
            }
        }

        public FilesModel() { }
        internal FileContent AddNew()
        {
            FileContent file = new FileContent() { HasChanged = false };
            // The first entry stays first. With 3 files the new one lands at index 1. With 0 or 1
            // files it is appended, at index 0 or 1.
            if (FileContents.Count > 1)
            {
                FileContents.Insert(1, file);
            }
            else
            {
                FileContents.Add(file);
            }
            // Inserts into the local list before telling the web interface about the file.
            WebInterfaces.Main.CreateFile(file);
            return file;
        }
    }
}
