/*
 * Contract for a copy job: it starts from paths and signals when it begins and finishes.
 */
using System;

namespace SyriNex.WPF.IO
{
    interface IUICopyTask
    {
        event EventHandler CopyTaskBegins;
        event EventHandler CopyTaskFinished;
        void Start(Object[] axPaths);
    }
}
