/*
 * Wraps a COM filter object and a temporary file so that both are released by an explicit Dispose
 * or, failing that, by the finalizer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Codeproject.IndexingService.COMTypeDef
{
    class MixedIFilterClass: IFilterClass, IDisposable
    {
        public override string TmpFilePath { get; set; }
        public override object InternalObj { get; set; }

        ~MixedIFilterClass()
        {
            this.Dispose(false);
        }


        protected virtual void Dispose(Boolean disposing)
        {
            if (InternalObj != null)
            {
                Marshal.ReleaseComObject(InternalObj);
                InternalObj = null;
            }
            if (TmpFilePath != null)
            {
                try
                {
                    // A failed delete is swallowed and leaves the path set, so a later call tries
                    // again.
                    File.Delete(TmpFilePath);
                    TmpFilePath = null;
                }
                catch { }
            }
            if (disposing)
            {
                // Only an explicit Dispose suppresses the finalizer, because cleanup has already
                // run.
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

}
