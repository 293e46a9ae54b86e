/*
 * Backs the edit view with an active flag, a cached size and access to the shared MateGlobal
 * state; its lifecycle hooks are empty.
 */
using System;
using System.Windows;
using log4net;
using static Com.Zenvelin.Utils.BasicUtil;
using Com.Zenvelin.Mate.Dictionaries;
using EventCore;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.Mate.ViewModels
{
    public class EditViewModel : NotifyObject
    {
        protected bool isActived;
        protected Size actualSize;
        public Size ActualSize
        {
            // Setting ActualSize raises no change notification, so bindings to it do not refresh.
            get { return actualSize; }
            set
            { actualSize = value; }
        }

        public bool IsActived
        {
            get
            {
                return isActived;
            }
            set
            {
                isActived = value;
                RaisePropertyChanged("IsActived");
            }
        }

        public MateGlobal Global
        {
            get { return MateGlobal.Instance; }
        }

        public EditViewModel()
        {
            // Init and UnInit have empty bodies, so construction and disposal only flip flags and
            // log.
            Init();
        }

        public void Init()
        { }

        public void UnInit()
        { }

        #region Dispose

        #region IDisposable Support
        private bool disposedValue = false; // 要检测冗余调用
        #endregion
       
        public void Dispose()
        {
            // Logged on every call, including repeats after the first disposal.
            Log.Info("EditView Dispose:" + disposedValue.ToString());
            if (!disposedValue)
            {
                disposedValue = true;
               
                UnInit();
               
            }
        }
        #endregion


    }
}
