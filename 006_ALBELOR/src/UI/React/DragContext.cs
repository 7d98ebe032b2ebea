/*
 * Tracks which keyed nodes are currently drag sources and drop targets, reference-counting each
 * key and mode pair so that repeated starts or enters need matching ends or leaves. Drag applies a
 * batch of operations and then notifies every distinct registered callback. Drop notifies them,
 * clears all entries and sends a final Finish to the same callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.React
{
    public class DragContext
    {
        /// <summary>
        /// One entry per key and mode; Count records how many unmatched Start or Enter operations
        /// it has received.
        /// </summary>
        private class DragEntry
        {
            public object Key;
            public DragMode Mode;
            internal Action<DragContext, DragAction, VNode> OnDrag;
            public int Count;

            public DragEntry(object key, DragMode mode)
            {
                Key = key;
                Mode = mode;
            }
        }

        private List<DragEntry> Entries = new List<DragEntry>();

        /// <summary>
        /// Keys of the wrong type, and null keys, are dropped by OfType.
        /// </summary>
        public IEnumerable<T> SourcesOfType<T>()
        {
            return Entries
                    .Where(e => e.Mode == DragMode.Source)
                    .Select(e => e.Key)
                    .OfType<T>();
        }

        public IEnumerable<T> TargetsOfType<T>()
        {
            return Entries
                    .Where(e => e.Mode == DragMode.Target)
                    .Select(e => e.Key)
                    .OfType<T>();
        }

        internal void Drop()
        {
            DoCallbacksWithAction(DragAction.Drop);
        }

        internal void Drag(List<DragItem> dragItems)
        {
            if (dragItems != null)
            {
                foreach (DragItem d in dragItems)
                {
                    VNode n = d.Node;
                    if (n != null)
                    {
                        object key = n.Key;
                        Action<DragContext, DragAction, VNode> onDrag = n.OnDrag;
                        switch (d.Operation)
                        {
                        case DragItem.Operations.Start:
                            AddEntry(key, DragMode.Source, onDrag);
                            break;
                        case DragItem.Operations.End:
                            RemoveEntry(key, DragMode.Source);
                            break;
                        case DragItem.Operations.Enter:
                            AddEntry(key, DragMode.Target, onDrag);
                            break;
                        case DragItem.Operations.Leave:
                            RemoveEntry(key, DragMode.Target);
                            break;
                        }
                    }
                }
            }
            // Runs even when dragItems is null or empty, so callbacks still hear about each drag
            // step.
            DoCallbacksWithAction(DragAction.Drag);
        }

        private void DoCallbacksWithAction(DragAction callbackAction)
        {
            // Callbacks are collected once, without nulls and with duplicates removed by delegate
            // equality, so a handler shared by several nodes runs once per action; each call gets
            // a null node.
            Action<DragContext, DragAction, VNode>[] callbacks = Entries
                    .Select(e => e.OnDrag)
                    .Where(d => d != null)
                    .Distinct()
                    .ToArray();
            foreach (var d in callbacks)
                d(this, callbackAction, null);

            if (callbackAction == DragAction.Drop)
            {
                // The array was taken before clearing, so Finish reaches the handlers registered
                // at drop time even though no entry remains.
                Entries.Clear();
                foreach (var d in callbacks)
                    d(this, DragAction.Finish, null);
            }
        }

        private void AddEntry(object key, DragMode mode, Action<DragContext, DragAction, VNode> onDrag)
        {
            // Keys are compared with Equals, and the same key can have both a Source entry and a
            // Target entry.
            DragEntry entry = Entries.FirstOrDefault(e => object.Equals(e.Key, key) && e.Mode == mode);
            if (entry == null)
            {
                entry = new DragEntry(key, mode);
                Entries.Add(entry);
            }
            entry.Count++;
            // A later registration without a handler keeps the earlier handler.
            if (onDrag != null)
                entry.OnDrag = onDrag;
        }

        private void RemoveEntry(object key, DragMode mode)
        {
            DragEntry entry = Entries.FirstOrDefault(e => object.Equals(e.Key, key) && e.Mode == mode);
            if (entry != null)
            {
                // Example: two Enter operations for one key give Count 2, and one Leave keeps the
                // entry with Count 1; a Leave for an unknown key does nothing.
                entry.Count--;
                if (entry.Count <= 0)
                    Entries.Remove(entry);
            }
        }
    }
}
