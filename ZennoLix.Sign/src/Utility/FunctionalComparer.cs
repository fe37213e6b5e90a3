/*
 * Wraps a delegate as an IComparer so a lambda can be handed to sorting APIs; Compare forwards
 * both arguments as given, so the delegate's negative, zero or positive result alone decides the
 * order.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Sign.Utility
{
    public class FunctionalComparer<T> : IComparer<T>
    {
        private Func<T, T, int> comparer;

        public FunctionalComparer(Func<T, T, int> comparer)
        {
            this.comparer = comparer;
        }
        public static IComparer<T> Create(Func<T, T, int> comparer)
        {
            return new FunctionalComparer<T>(comparer);
        }
        public int Compare(T x, T y)
        {
            return comparer(x, y);
        }
    }
}
