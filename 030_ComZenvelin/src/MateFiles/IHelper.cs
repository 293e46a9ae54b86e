/*
 * A file helper loads a path into a FileContent, saves one back reporting success, and exposes
 * setup and teardown.
 */
using System;
using Com.Zenvelin.MateFiles.Pages;

namespace Com.Zenvelin.MateFiles
{
    public interface IHelper : IDisposable
    {
        FileContent LoadFile(String strFilePath);
        bool SaveFile(FileContent fileContent, String strFilePath);
        void Init(object objs);
        void UnInit();
    }
}
