/*
 * Logging contract with error, debug, info, warn and wtf levels; Error and Wtf also accept an
 * exception.
 */
using System;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface ISystemLog
    {
        void Error(string msg);
        void Error(string msg, Exception ex);
        void Debug(string msg);
        void Info(string msg);
        void Warn(string msg);
        void Wtf(string msg);
        void Wtf(string msg, Exception ex);
    }
}
