using System;
using System.Diagnostics;
using PwdiProject;

namespace PwdiProjectPresentation
{
    /// <summary>
    /// Traces entering the calling method and, on dispose, leaving it.
    /// </summary>
    public class ScopesLogger : IDisposable
    {
        private readonly string _scope;

        public ScopesLogger()
        {
            var method = new StackFrame(1).GetMethod();
            _scope = method.DeclaringType?.Name + "." + method.Name;
            Trace.WriteLine("Enter " + _scope);
        }

        public void Dispose()
        {
            Trace.WriteLine("Leave " + _scope);
        }
    }

    /// <summary>
    /// Holds the project's lock while it lives; on dispose saves the project when NeedUpdate, then releases the lock.
    /// </summary>
    public class ProjectLocker : IDisposable
    {
        private readonly ProjectDocument _document;

        public ProjectLocker(ProjectDocument document)
        {
            _document = document;
            Locked = document.Lock();
        }

        public bool Locked { get; }
        public bool NeedUpdate { get; set; }

        public void Dispose()
        {
            if (!Locked) return;
            if (NeedUpdate) _document.Save();
            _document.Unlock();
        }
    }
}
