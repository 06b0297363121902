/*
 * Carries a page id, plus a flag marking whether the page change happens during initialisation, as
 * event arguments.
 */
using System;

namespace MobileDiagnosticApp.Core.Services
{
    public class ModuleSetPageArgs : EventArgs
    {
        public int PageId { get; set; }
        public bool OnInit { get; set; }
        public ModuleSetPageArgs(int pageId, bool isInit = false)
        {
            PageId = pageId;
            OnInit = isInit;
        }
    }
}
