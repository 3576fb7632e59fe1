/*
 * Gives a BackgroundWorker a reference to its form, so delegates called from the worker thread can
 * run on that form's UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Extractor
{
    /// <summary>A BackgroundWorker that runs a delegate on its form's thread.</summary>
    public class FormBackgroundWorker : BackgroundWorker
    {
        private Form _form;

        public FormBackgroundWorker(Form form)
        {
            _form = form;
        }

        public object Invoke(Delegate method, params object[] args)
        {
            // With no form, or when the caller is already on the form's thread, the delegate runs
            // directly on the current thread.
            if (_form != null && _form.InvokeRequired)
                return _form.Invoke(method, args);
            return method.DynamicInvoke(args);
        }
    }
}
