/*
 * Callback signatures for reporting an exception, per-file progress by index and name, a start and
 * a finish message.
 */
using System;

namespace BackIIsLog
{
    public delegate void DelegateDoException(Exception ex);
    public delegate void DelegateProgressBarPerformStep(int fileIndex, string filename);
    public delegate void DelegateStart();
    public delegate void DelegateThreadFinished(string message);
}
