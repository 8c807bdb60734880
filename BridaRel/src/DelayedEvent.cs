/*
 * Wraps a FileSystemEventArgs with a settable Delayed flag and lets one wrapped event be compared
 * with another to decide whether it repeats it.
 */
using System.IO;

namespace BridaRel
{
    internal class DelayedEvent
    {
        #region Private Fields

        private readonly FileSystemEventArgs _args;
        private bool _delayed = false;

        #endregion

        #region Constructors

        public DelayedEvent(FileSystemEventArgs args)
        {
            _args = args;
        }

        #endregion

        #region Public Properties

        public FileSystemEventArgs Args
        {
            get { return _args; }
        }

        public bool Delayed
        {
            get { return _delayed; }
            set { _delayed = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true when both events match in change type, full path and name and are either
        /// both plain events or both renames with the same old path and name. It is also true when
        /// this event is Created and the other is Changed on the same path and name, but not the
        /// reverse. A null or non-DelayedEvent argument gives false.
        /// </summary>
        public virtual bool IsDuplicate(object obj)
        {
            var e = obj as DelayedEvent;
            if (e == null) return false;
            var a = _args;
            var b = _args as RenamedEventArgs;
            var ea = e._args;
            var eb = e._args as RenamedEventArgs;
            return a != null && ea != null && a.ChangeType == ea.ChangeType && a.FullPath == ea.FullPath &&
                   a.Name == ea.Name &&
                   (b == null && eb == null || (b != null && eb != null && b.OldFullPath == eb.OldFullPath &&
                                                b.OldName == eb.OldName)) ||
                   a != null && ea != null && a.ChangeType == WatcherChangeTypes.Created &&
                   ea.ChangeType == WatcherChangeTypes.Changed && a.FullPath == ea.FullPath && a.Name == ea.Name;
        }

        #endregion
    }
}
