/*
 * Keeps a per-thread stack of ICompletable items and exposes the innermost one not yet completed
 * as Current. Assigning Current pushes an item. Reading it first pops completed items off the top,
 * so finished items are discarded lazily.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.Runtime
{
    internal class CurrentHelper<T> where T : class, ICompletable
    {
        /// <summary>
        /// A [ThreadStatic] field exists once per closed T and per thread, so all
        /// CurrentHelper&lt;T&gt; instances on one thread share this stack. Its initializer would
        /// run on one thread only, which is why the getter creates it.
        /// </summary>
        [ThreadStatic]
        private static Stack<T> _completables;

        private static Stack<T> Completables
        {
            get
            {
                if (_completables == null)
                {
                    _completables = new Stack<T>();
                }
                return _completables;
            }
        }

        public T Current
        {
            get
            {
                T instance = default(T);
                Stack<T> completables = Completables;

                if (completables.Count > 0)
                {
                    instance = completables.Peek();
                    // Example: with A (open) below B (completed), reading Current pops B and
                    // returns A. A null on top stops the loop and is returned.
                    while (instance != null && instance.Completed)
                    {
                        completables.Pop();
                        if (completables.Count > 0)
                        {
                            instance = completables.Peek();
                        }
                        else
                        {
                            instance = default(T);
                        }
                    }
                }

                return instance;
            }
            set
            {
                Completables.Push(value);
            }
        }
    }
}
